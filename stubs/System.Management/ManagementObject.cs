// A stand-in for Windows' WMI (System.Management): it serves instances from a repository file (Repository.cs).
using System;

namespace System.Management
{
    public class ManagementObject : ManagementBaseObject
    {
        public ManagementObject(ManagementPath path)
        {
            Path = path;
        }

        public ManagementPath Path { get; private set; }

        // Reads the instance anew from the repository
        public void Get()
        {
            ManagementObject found = Repository.Load().Find(o => o.Path.ToString() == Path.ToString());
            if (found == null)
                throw new ManagementException("Not found: " + Path);
            properties = found.properties;
        }
    }
}
