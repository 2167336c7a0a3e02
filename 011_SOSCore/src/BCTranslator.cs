/*
 * Turns the raw bytes of a firmware settings variable into a key/value table and pulls Wi-Fi
 * details out of it. parseBcInfo reads the bytes as ASCII, cuts them at the last NUL and splits
 * them on newlines. It keeps the first "key=value" for each key and passes each value through
 * parse, which Base64-decodes it when it carries a {base64} marker. extractNetwork then takes that
 * table, Base64-decodes the SSID and passphrase entries, and returns them with the network type in
 * a read-only BCNetwork. It returns null when the SSID is missing or decoding fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;

namespace SOSCore
{
    internal class BCTranslator
    {
        /// <summary>
        /// Keys looked up by extractNetwork; only network.ssid is required, and the other two
        /// default to empty strings.
        /// </summary>
        static private string NetworkSSID = "network.ssid";
        static private string NetwrokPWD = "network.passphrase";
        static private string NetworkType = "network.type";


        /// <summary>
        /// Parse uefi settings into a dictionary
        /// </summary>
        /// <param name="data">uefi settings data from uefi variable</param>
        /// <returns>uefi settings</returns>
        static public Dictionary<string, string> parseBcInfo(byte[] data)
        {
            // Null or empty input yields null rather than an empty table, so callers must test for
            // null.
            if (data == null || data.Length == 0)
            {
                return null;
            }

            string strData = Encoding.ASCII.GetString(data);
            // Text from the last NUL onward is dropped, while NULs before it stay in the string.
            // Example: "a=1\nb=2\0\0" has its last NUL at index 8 and becomes "a=1\nb=2\0", so the
            // value of b keeps one NUL.
            int nzPos = strData.LastIndexOf((char)0);
            string fstr = nzPos >= 0 ? strData.Substring(0, nzPos) : strData;
            // Only '\n' separates entries, so a '\r' before it stays at the end of the value.
            string[] args = fstr.Split(new char[] { '\n' });
 
            Dictionary<string, string> tab = new Dictionary<string, string>();
            foreach(string s in args)
            {
                if (!String.IsNullOrEmpty(s))
                {
                    // Only the first '=' splits, so "k=a=b" gives key "k" and value "a=b". off > 0
                    // rejects lines with no '=' and lines that start with one.
                    int off = s.IndexOf('=');
                    if (off > 0)
                    {
                        string key = s.Substring(0, off);
                        if(!String.IsNullOrEmpty(key))
                        {
                            // For a duplicated key the first occurrence wins and later ones are
                            // ignored.
                            if (!tab.ContainsKey(key))
                            {
                                // parse can throw FormatException on bad Base64, and nothing here
                                // catches it, so it reaches the caller. A null result, which comes
                                // from an empty Base64 payload, drops the entry.
                                string value = parse(s.Substring(off + 1));
                                if (value != null)
                                {
                                    tab.Add(key, value);
                                }
                            }
                        }
                    }
                }
            }

            return tab;
        }

        /// <summary>
        /// Extract SSID/Passwd from uefi settings
        /// </summary>
        /// <param name="tab">uefi settings</param>
        /// <returns>SSID/Passwd</returns>
        static public BCNetwork extractNetwork(Dictionary<string, string> tab)
        {
            // Without an SSID, null is returned; a missing password or type is allowed.
            if (tab == null || !tab.ContainsKey(NetworkSSID))
            {
                return null;
            }

            try
            {
                // An empty password string decodes to an empty byte array, so a network without a
                // passphrase entry ends up with an empty passphrase.
                string encodedPwd = string.Empty;

                if (tab.ContainsKey(NetwrokPWD))
                {
                    encodedPwd = tab[NetwrokPWD].ToString();
                }

                string netType = string.Empty;
                if(tab.ContainsKey(NetworkType))
                {
                    netType = tab[NetworkType].ToString();
                }

                // both SSID and password are encoded in uefi setting
                byte[] ssidBytes = Convert.FromBase64String(tab[NetworkSSID].ToString());
                string ssid = Encoding.UTF8.GetString(ssidBytes);

                byte[] pwdBytes = Convert.FromBase64String(encodedPwd);
                string pwd = Encoding.UTF8.GetString(pwdBytes);
                encodedPwd = null;

                // The passphrase is handed over as a SecureString; ConvertNetwork in SOSUtils
                // turns it back into a plain string.
                BCNetwork net = new BCNetwork(ssid, CryptoUtilities.CryptoUtils.StringToSecureString(pwd), netType);
                pwd = null;
                return net;
            }
            catch (Exception ex)
            {
                // Any failure, such as invalid Base64 in either value, is logged, and the method
                // falls through to return null.
                LogWrapper.Logger.Error("Exception when invoking extractNetwork(): " + ex?.ToString());
            }

            return null;
        }

        /// <summary>
        /// Parse uefi setting
        /// </summary>
        /// <param name="encodedValue">uefi setting line with leading { for encoding, to be base64, and trailing } for end of encoding specification</param>
        /// <returns>uefi setting</returns>
        static private string parse(string encodedValue)
        {
            // Values without an encoder marker, or with one other than base64 (compared ignoring
            // case), come back unchanged. Example: "{base64}XYZ" decodes the text "XYZ" after the
            // first '}', while "{hex}41" is returned as "{hex}41".
            string strValue = encodedValue;
            string encoder = extractEncoder(encodedValue);

            if (!string.IsNullOrEmpty(encoder) && string.Compare(encoder, "base64", true) == 0)
            {
                int pos = encodedValue.IndexOf('}');
                if(pos >= 0)
                {
                    strValue = base64Decode(encodedValue.Substring(pos + 1));
                }
            }

            return strValue;
        }

        /// <summary>
        /// Extract encoder
        /// </summary>
        /// <param name="text">uefi setting line with encoder specificaiton</param>
        /// <returns>encoder string. empty if no encoder specification</returns>
        static private string extractEncoder(string text)
        {
            // Returns the text between the first '{' and the first '}', so "{base64}abc" yields
            // "base64". Either brace missing yields an empty string. The braces need not lead the
            // value: in "x{base64}abc" the "x" is dropped when parse decodes.
            int start = text.IndexOf('{');
            if (start == -1)
            {
                return string.Empty;
            }

            int end = text.IndexOf('}');
            if (end == -1)
            {
                return string.Empty;
            }

            return text.Substring(start + 1, end - start - 1);
        }

        /// <summary>
        /// base64 decode
        /// </summary>
        /// <param name="encodedStr">base64 encoded string</param>
        /// <returns>decoded string</returns>
        static private string base64Decode(string encodedStr)
        {
            // Returns null for an empty payload, which makes parseBcInfo skip the key; invalid
            // Base64 throws FormatException.
            if(string.IsNullOrEmpty(encodedStr))
            {
                return null;
            }
            byte[] data = System.Convert.FromBase64String(encodedStr);
            return Encoding.UTF8.GetString(data);
        }

    }

    /// <summary>
    /// Read-only result of extractNetwork: the SSID as text, the passphrase as a SecureString, and
    /// the raw type string, which may be empty.
    /// </summary>
    public class BCNetwork
    {
        public BCNetwork(string ssid, SecureString pwd, string type)
        {
            SSID = ssid;
            Passphrase = pwd;
            Type = type;
        }

        public string SSID { get; }
        public SecureString Passphrase { get; }

        public string Type { get; }
    }

}
