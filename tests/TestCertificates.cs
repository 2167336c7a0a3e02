using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Tests
{
    /// <summary>Self-signed RSA certificates made for a test with the openssl command.</summary>
    internal static class TestCertificates
    {
        private const string Password = "test";

        /// <summary>Makes a certificate with its private key (CN=Torritix Test), read from the PFX file that openssl writes.</summary>
        public static X509Certificate2 Create()
        {
            string dir = TestDirs.Create();
            Run(dir, "req -x509 -newkey rsa:2048 -keyout key.pem -out cert.pem -days 2 -nodes -subj \"/CN=Torritix Test\"");
            Run(dir, "pkcs12 -export -out cert.pfx -inkey key.pem -in cert.pem -passout pass:" + Password
                + " -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            return new X509Certificate2(Path.Combine(dir, "cert.pfx"), Password, X509KeyStorageFlags.Exportable);
        }

        private static void Run(string dir, string arguments)
        {
            var info = new ProcessStartInfo("openssl", arguments)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new System.InvalidOperationException("openssl " + arguments + ": " + errors);
            }
        }
    }
}
