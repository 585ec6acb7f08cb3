// A stand-in for Windows' WMI (System.Management): it serves instances from a repository file (Repository.cs).
using System;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// System.Management throws a ManagementException when asked for a property the object lacks;
    /// this stub returns null instead.
    /// </summary>
    public class ManagementBaseObject
    {
        internal List<PropertyData> properties = new List<PropertyData>();

        // null for a property that the instance does not list
        public object this[string propertyName]
        {
            get
            {
                PropertyData property = properties.Find(p => p.Name == propertyName);
                return property == null ? null : property.Value;
            }
        }

        /// <summary>
        /// This stub returns a plain List, where System.Management returns a
        /// PropertyDataCollection.
        /// </summary>
        public List<PropertyData> Properties
        {
            get { return properties; }
        }

        // A name Outer.Inner makes Outer an embedded object holding Inner
        internal void SetProperty(string name, string type, string value)
        {
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                ManagementBaseObject embedded = (ManagementBaseObject)this[name.Substring(0, dot)];
                if (embedded == null)
                {
                    embedded = new ManagementBaseObject();
                    properties.Add(new PropertyData(name.Substring(0, dot), embedded, CimType.Object));
                }
                embedded.SetProperty(name.Substring(dot + 1), type, value);
            }
            else if (value == null)
                properties.Add(new PropertyData(name, null, CimType.Object));
            else if (type == "string")
                properties.Add(new PropertyData(name, value, CimType.String));
            else if (type == "string[]")
                properties.Add(new PropertyData(name, value.Split(','), CimType.String));
            else if (type == "uint32")
                properties.Add(new PropertyData(name, UInt32.Parse(value), CimType.UInt32));
            else if (type == "uint64")
                properties.Add(new PropertyData(name, UInt64.Parse(value), CimType.UInt64));
            else
                throw new ManagementException("Unknown type " + type + " of " + name);
        }
    }
}
