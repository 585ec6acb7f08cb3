// A stand-in for Windows' WMI (System.Management): it serves instances from a repository file (Repository.cs).
using System;

namespace System.Management
{
    public class QualifierData
    {
        public string Name { get; private set; }
    }
}
