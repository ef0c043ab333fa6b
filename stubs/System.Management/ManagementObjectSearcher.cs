// Stand-in for WMI (System.Management): every queried class is one device whose properties
// all answer this machine's own identity, its machine-id.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(string query)
        {
        }

        public IEnumerable<ManagementObject> Get() =>
            new[] { new ManagementObject(File.ReadAllText("/etc/machine-id").Trim()) };
    }

    public class ManagementObject
    {
        private readonly string _machineId;

        internal ManagementObject(string machineId) => _machineId = machineId;

        public object this[string propertyName] => _machineId;
    }
}
