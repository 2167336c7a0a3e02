using System;
using System.Linq;
using System.Management;

namespace utilities
{
    /// <summary>An object of a BCD store (BcdObject), or one of its elements that names an object (BcdIdElement).</summary>
    public class BCDObject
    {
        private readonly ManagementBaseObject _object;
        private readonly string _storePath;

        internal BCDObject(ManagementBaseObject bcdObject, string storePath)
        {
            _object = bcdObject;
            _storePath = storePath;
        }

        /// <summary>The GUID of the object ("{9dea862c-...}"), or of the object the element names.</summary>
        public string Id => Convert.ToString(_object["Id"]);

        /// <summary>The element of that type (e.g. 0x23000003, the boot manager's default object); null when it has none.</summary>
        public BCDObject GetElement(uint type)
        {
            var path = new ManagementPath($"BcdObject.Id=\"{Id}\",StoreFilePath=\"{WmiBcdstore.Escape(_storePath)}\"");
            var bcdObject = new ManagementObject(WmiBcdstore.Scope, path, null);
            ManagementBaseObject inParams = bcdObject.GetMethodParameters("GetElement");
            inParams["Type"] = type;
            var element = bcdObject.InvokeMethod("GetElement", inParams, null)["Element"] as ManagementBaseObject;
            return element == null ? null : new BCDObject(element, _storePath);
        }

        /// <summary>
        /// The path of the device that the element names (its Device's Path, e.g. "\sources\sos.wim" of a RAM disk);
        /// empty when it names none.
        /// </summary>
        public override string ToString()
        {
            var device = PropertyValue(_object, "Device") as ManagementBaseObject;
            return device == null ? string.Empty : Convert.ToString(PropertyValue(device, "Path"));
        }

        // The indexer throws for a property that the object's class doesn't have.
        private static object PropertyValue(ManagementBaseObject obj, string name)
        {
            return obj.Properties.Cast<PropertyData>().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
        }
    }
}
