// A stand-in for Windows' WMI (System.Management): it serves instances from a repository file (Repository.cs).
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObjectCollection
    {
        private List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public int Count
        {
            get { return Instances().Count; }
        }

        public List<ManagementObject>.Enumerator GetEnumerator()
        {
            return Instances().GetEnumerator();
        }

        // As in WMI, an invalid class throws when its result is counted or enumerated
        private List<ManagementObject> Instances()
        {
            if (instances == null)
                throw new ManagementException("Invalid class");
            return instances;
        }
    }
}
