/*
 * Reports whether two certificate names appear in the db buffer and whether the first name appears
 * in the dbx buffer. Each buffer is decoded as ASCII and searched case-insensitively with the name
 * used as a regex pattern. The length arguments only decide whether a search runs, since the whole
 * array is decoded either way; a flag stays false when its length is zero.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace utilities
{
    public class SecureBootDatabaseInfo
    {
        private const string WINDOWS_PRODUCTION_PCA_2011 = "Windows Production PCA 2011";
        private const string WINDOWS_UEFI_CA_2023 = "Windows UEFI CA 2023";

        public bool IsPCA2011CertInDb { get; set; }

        public bool IsCA2023CertInDb { get; set; }
        public bool IsPCA2011CertInDbx { get; set; }

        public static SecureBootDatabaseInfo ParseBuffer(byte[] buffer, uint length, byte[] bufferDbx, uint lengthDbx)
        {
            SecureBootDatabaseInfo info = new SecureBootDatabaseInfo();

            if (length > 0)
            {
                // ASCII decoding turns non-ASCII bytes into '?', which does not affect finding the
                // plain-ASCII names inside the certificate data.
                string infoString = System.Text.Encoding.ASCII.GetString(buffer);
                info.IsPCA2011CertInDb = Regex.IsMatch(infoString, WINDOWS_PRODUCTION_PCA_2011, RegexOptions.IgnoreCase);
                info.IsCA2023CertInDb = Regex.IsMatch(infoString, WINDOWS_UEFI_CA_2023, RegexOptions.IgnoreCase);
            }


            if (lengthDbx > 0)
            {
                // Only the PCA 2011 name is searched for in dbx, so IsCA2023CertInDb has no dbx
                // counterpart.
                string infoString = System.Text.Encoding.ASCII.GetString(bufferDbx);
                info.IsPCA2011CertInDbx = Regex.IsMatch(infoString, WINDOWS_PRODUCTION_PCA_2011, RegexOptions.IgnoreCase);

            }

            return info;
        }

    }
}
