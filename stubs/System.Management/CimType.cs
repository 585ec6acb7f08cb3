// A stand-in for Windows' WMI (System.Management): it serves instances from a repository file (Repository.cs).
using System;

namespace System.Management
{
    public enum CimType
    {
        String,
        UInt32,
        UInt64,
        Object,
    }
}
