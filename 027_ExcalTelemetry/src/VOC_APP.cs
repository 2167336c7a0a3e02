using System;
using System.Text;
using utilities;

namespace Excal.Telemetry
{
    /// <summary>
    /// Voice-of-customer (feedback) events. Their data holds the customer's own text, so the event file keeps it
    /// hex-encoded (after "HEX:"); reading unpacks it and leaves other data as it is.
    /// </summary>
    public static class VOC_APP
    {
        private const string HexPrefix = "HEX:";

        public static string PackFeedBackComment(string data, bool pack)
        {
            if (string.IsNullOrEmpty(data))
            {
                return data;
            }

            if (pack)
            {
                return HexPrefix + BitConverter.ToString(Encoding.UTF8.GetBytes(data)).Replace("-", string.Empty);
            }

            if (!data.StartsWith(HexPrefix, StringComparison.Ordinal))
            {
                return data;
            }

            byte[] bytes = Utils.HexStrToByte(data.Substring(HexPrefix.Length));
            return bytes == null ? data : Encoding.UTF8.GetString(bytes);
        }
    }
}
