// A stand-in for Windows' WMI (System.Management): it serves instances from a repository file (Repository.cs).
using System;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message)
            : base(message)
        {
        }
    }
}
