/*
 * Converts objects to and from XElement with XmlSerializer. Serialize adds an override so the
 * Settings member named by Replace_Component_Node_Name is written as "component" elements of the
 * concrete component class chosen by componentType, and keeps one serializer per type, component
 * type and default namespace. Deserialize builds a plain serializer without that override. Both
 * log failures and return null or default instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using UnattendUtils.Components;

namespace UnattendUtils.Helper
{
    public class SerializerHelper
    {
        /// <summary>
        /// Member name on Settings whose XML mapping Serialize overrides.
        /// </summary>
        public const string Replace_Component_Node_Name = "ComponentBases";

        /// <summary>
        /// Serializers built with XmlAttributeOverrides are not reused by the framework, so each
        /// distinct key is built once here; the key needs componentType and defaultNamespace
        /// because both change the generated mapping.
        /// </summary>
        private static readonly ConcurrentDictionary<Tuple<Type, ComponentType, string>, XmlSerializer> serializerCache = new ConcurrentDictionary<Tuple<Type, ComponentType, string>, XmlSerializer>();

        /// <summary>
        /// serialize input value to XElement
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="input"></param>
        /// <param name="ns">xml namespaces</param>
        /// <param name="defaultNamespace">for posh xml serialize seems no ns reference?</param>
        /// <param name="componentType"></param>
        /// <returns></returns>
        public static XElement Serialize<T>(T input, XmlSerializerNamespaces ns = null, string defaultNamespace = null, ComponentType componentType = ComponentType.UnKnown)
        {
            // Null input returns null before any serializer is built or cached.
            if (input == null)
            {
                LogWrapper.Logger.Warn("SerializerHelper Serialize, input is null!");
                return null;
            }

            XElement element = null;
            MemoryStream datastream = new MemoryStream();
            try
            {
                XmlSerializer xSer = serializerCache.GetOrAdd(Tuple.Create(typeof(T), componentType, defaultNamespace), key =>
                {
                    XmlAttributeOverrides xOverrides = new XmlAttributeOverrides();
                    XmlAttributes xAttr = new XmlAttributes();
                    // Elements are named "component" and typed as the concrete class, so the
                    // serializer emits that class's own members; for UnKnown the type argument is
                    // null.
                    xAttr.XmlElements.Add(new XmlElementAttribute("component", getComponentType(componentType)));

                    xOverrides.Add(typeof(Settings), Replace_Component_Node_Name, xAttr);
                    return new XmlSerializer(typeof(T), xOverrides, null, null, defaultNamespace);
                });

                xSer.Serialize(datastream, input, ns);
                // Rewinds the stream just written; without this XElement.Load would start at the
                // end and fail.
                datastream.Position = 0;
                element = XElement.Load(datastream);
                LogWrapper.Logger.Info($"SerializerHelper Serialize success! defaultNamespace is {defaultNamespace}");
            }
            catch (Exception sException)
            {
                // Any failure, including one while building the serializer, gives null.
                LogWrapper.Logger.Error($"SerializerHelper Serialize exception: {sException.ToString()}");
                element = null;
            }

            return element;
        }

        /// <summary>
        /// get component base type
        /// </summary>
        /// <param name="componentType"></param>
        /// <returns></returns>
        private static Type getComponentType(ComponentType componentType)
        {
            // Only Deployment, InternationalCore and ShellSetup map to a class; every other value
            // returns null.
            switch (componentType)
            {
                case ComponentType.Deployment: //Microsoft-Windows-Deployment
                    return typeof(DeploymentComponent);
                case ComponentType.InternationalCore: //Microsoft-Windows-International-Core
                    return typeof(InternationalCoreComponent);
                case ComponentType.ShellSetup:
                    return typeof(ShellSetupComponent);
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// deserialize restore value from input xml element
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element"></param>
        /// <param name="defaultNamespace">for posh xml serialize seems no ns reference?</param>
        /// <returns></returns>
        public static T Deserialize<T>(XElement element, string defaultNamespace = null)
        {
            if (element == null)
            {
                LogWrapper.Logger.Warn("SerializerHelper Deserialize, element is null!");
                return default(T);
            }

            T t = default(T);
            try
            {
                // No overrides here, so component elements are read with the mapping declared on
                // the types themselves.
                XmlSerializer xSer = new XmlSerializer(typeof(T), defaultNamespace);

                var temp = xSer.Deserialize(element.CreateReader());
                // A result of another type is discarded rather than cast, leaving default(T).
                if (temp is T tInfo)
                {
                    t = tInfo;
                }
                else
                {
                    LogWrapper.Logger.Warn($"SerializerHelper ParseToMStream, type of [{temp.GetType()}] is not same type of [{typeof(T)}]! set result to default value.");
                    t = default(T);
                }
            }
            catch (Exception sException)
            {
                LogWrapper.Logger.Error("SerializerHelper ParseToMStream exception: " + sException.ToString());
                t = default(T);
            }

            return t;
        }
    }
}
