using System;
using System.Collections.Generic;
using System.Management;

namespace Microsoft.WMI.Storage
{
    /// <summary>The instances of a Storage WMI class (root\Microsoft\Windows\Storage), each wrapped.</summary>
    internal static class StorageQuery
    {
        internal static TCollection GetInstances<TCollection, T>(string className, Func<ManagementObject, T> wrap)
            where TCollection : List<T>, new()
        {
            var instances = new TCollection();
            using (var searcher = new ManagementObjectSearcher(new ManagementScope(diskmgmt.PartitionUtils.StorageScope), new ObjectQuery("SELECT * FROM " + className)))
            {
                foreach (ManagementObject instance in searcher.Get())
                    instances.Add(wrap(instance));
            }
            return instances;
        }
    }
}
