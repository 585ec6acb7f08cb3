// A stand-in for Windows' WMI (System.Management): it serves instances from a repository file (Repository.cs).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
            : this(query.QueryString)
        {
        }

        // SELECT * FROM Class [WHERE Prop = 'value'], with WQL's \\ and \' escapes
        public ManagementObjectCollection Get()
        {
            // Unlike WMI, which takes full WQL, this stub ignores the scope and matches only
            // SELECT * with at most one equality test, compared without case.
            Match match = Regex.Match(queryString,
                @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'((?:[^\\']|\\.)*)')?\s*$", RegexOptions.IgnoreCase);
            List<ManagementObject> instances = match.Success ? Repository.Instances(match.Groups[1].Value) : null;
            if (instances != null && match.Groups[2].Success)
            {
                string value = Regex.Replace(match.Groups[3].Value, @"\\(.)", "$1");
                instances = instances.FindAll(o =>
                    String.Equals(Convert.ToString(o[match.Groups[2].Value]), value, StringComparison.OrdinalIgnoreCase));
            }
            return new ManagementObjectCollection(instances);
        }
    }
}
