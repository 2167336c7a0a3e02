using System.Linq;
using System.Management;

namespace utilities
{
    /// <summary>A BCD store opened through the BCD WMI provider (root\WMI, class BcdStore).</summary>
    public class WmiBcdstore
    {
        internal static ManagementScope Scope => new ManagementScope(@"root\WMI");

        private readonly string _storePath;

        /// <summary>The store file (e.g. the ESP's EFI\Microsoft\Boot\BCD).</summary>
        public WmiBcdstore(string storePath)
        {
            _storePath = storePath;
        }

        /// <summary>The store's objects of that type (boot manager, OS loaders, ...).</summary>
        public BCDObject[] EnumerateObjects(BCDObjectType type)
        {
            var store = new ManagementObject(Scope, new ManagementPath($"BcdStore.FilePath=\"{Escape(_storePath)}\""), null);
            ManagementBaseObject inParams = store.GetMethodParameters("EnumerateObjects");
            inParams["Type"] = (uint)type;
            var objects = (ManagementBaseObject[])store.InvokeMethod("EnumerateObjects", inParams, null)["Objects"];
            return (objects ?? new ManagementBaseObject[0]).Select(o => new BCDObject(o, _storePath)).ToArray();
        }

        /// <summary>Deletes the store's object with that id.</summary>
        public void DeleteObject(string id)
        {
            var store = new ManagementObject(Scope, new ManagementPath($"BcdStore.FilePath=\"{Escape(_storePath)}\""), null);
            ManagementBaseObject inParams = store.GetMethodParameters("DeleteObject");
            inParams["Id"] = id;
            store.InvokeMethod("DeleteObject", inParams, null);
        }

        internal static string Escape(string value) => value.Replace("\\", "\\\\");
    }
}
