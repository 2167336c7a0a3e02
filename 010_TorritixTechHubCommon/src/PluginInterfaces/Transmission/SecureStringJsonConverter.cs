using System;
using System.Runtime.InteropServices;
using System.Security;
using Newtonsoft.Json;

namespace Torritix.TechHub.Common.PluginInterfaces.Transmission
{
    /// <summary>
    /// For being able to serialize and deserialize a secure string.
    /// </summary>
    public class SecureStringJsonConverter : JsonConverter<SecureString>
    {
        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, SecureString value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // The secret goes into the JSON output as readable text.
            var stringValue = ConvertToUnsecureString(value);
            writer.WriteValue(stringValue);
        }

        /// <inheritdoc />
        public override SecureString ReadJson(JsonReader reader, Type objectType, SecureString existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            // Null tokens, non-string tokens and empty strings all become null, so an empty
            // password reads back as null, not as an empty SecureString.
            if (reader.TokenType == JsonToken.Null || !((reader.Value as string)?.Length > 0))
            {
                return null;
            }

            var value = (string)reader.Value;
            if (!(value?.Length > 0))
            {
                return null;
            }

            return ConvertToSecureString(value);
        }

        /// <summary>
        /// Converts a secure string to a standard string type
        /// </summary>
        /// <param name="secureString"> the secure string to convert</param>
        /// <returns>the converted string</returns>
        private string ConvertToUnsecureString(SecureString secureString)
        {
            var unmanagedString = IntPtr.Zero;
            try
            {
                // The finally block zeroes and frees this unmanaged copy even if PtrToStringUni
                // throws. The returned managed string is not zeroed.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// Convert a string to a secure string
        /// </summary>
        /// <param name="plainText">the string to convert</param>
        /// <returns>the converted secure string</returns>
        private SecureString ConvertToSecureString(string plainText)
        {
            var secureString = new SecureString();
            foreach (var c in plainText)
            {
                secureString.AppendChar(c);
            }

            // Read-only so that holders of the deserialized secret cannot change it; a later
            // AppendChar would throw.
            secureString.MakeReadOnly();
            return secureString;
        }
    }
}
