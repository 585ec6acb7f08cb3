// A stand-in for Windows' WMI (System.Management): it serves instances from a repository file (Repository.cs).
using System;

namespace System.Management
{
    public class ManagementScope
    {
        // The namespace is not looked at: the repository file holds one
        public ManagementScope(string path)
        {
        }
    }
}
