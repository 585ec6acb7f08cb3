// A stand-in for Windows' WMI (System.Management): it serves instances from a repository file (Repository.cs).
using System;

namespace System.Management
{
    public class ManagementPath
    {
        private string path;

        public ManagementPath(string path)
        {
            this.path = path;
        }

        public override string ToString()
        {
            return path;
        }
    }
}
