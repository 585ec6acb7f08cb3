// A stand-in for Windows' WMI (System.Management): it serves instances from a repository file (Repository.cs).
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class PropertyData
    {
        internal PropertyData(string name, object value, CimType type)
        {
            Name = name;
            Value = value;
            Type = type;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }

        public CimType Type { get; private set; }

        // The repository file holds no qualifiers
        public List<QualifierData> Qualifiers { get; } = new List<QualifierData>();
    }
}
