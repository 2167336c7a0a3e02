/*
 * Saves an object to a file and loads it back as DataContract XML through DataContractSerializer.
 * Both methods log any exception's message and carry on: Deserialize then returns default(T), and
 * Serialize returns with nothing written, or with a partial or truncated file.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using LogWrapper;

namespace utilities
{
    public class BinarySerializer
    {
        public static T Deserialize<T>(string file)
        {
            try
            {
                using (Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = XmlDictionaryReader.CreateTextReader(stream, XmlDictionaryReaderQuotas.Max))
                {
                    var ser = new DataContractSerializer(type:typeof(T));
                    // Passing true makes ReadObject check that the root element's name and
                    // namespace match the contract of T, so a file written for another type fails
                    // and is logged.
                    var retVal = ser.ReadObject(reader, true);
                    return (T)retVal;
                }
            }
            catch(Exception ex)
            {
                Logger.Error(ex.Message);
            }

            return default(T);
        }

        public static void Serialize<T>(T obj, string file)
        {
            try
            {
                // FileMode.Create truncates an existing file, and opening happens before
                // obj.GetType(), so a null obj still empties the target file before the
                // NullReferenceException is logged.
                using (Stream stream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // Uses the runtime type rather than T, so a derived object is written with its
                    // own contract; reading it back with the base type as T may fail that
                    // root-name check.
                    var ser = new DataContractSerializer(type:obj.GetType());
                    ser.WriteObject(stream, obj);
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

    }
}
