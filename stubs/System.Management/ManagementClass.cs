// A stand-in for Windows' WMI (System.Management): it serves instances from a repository file (Repository.cs).
using System;

namespace System.Management
{
    public class ManagementClass
    {
        private string className;

        // A class path such as \\.\root\wmi:GV_gibrPortInfo; the namespace is not looked at
        public ManagementClass(string path)
        {
            className = path.Substring(path.LastIndexOf(':') + 1);
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Repository.Instances(className));
        }
    }
}
