using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Tests
{
    /// <summary>Self-signed RSA certificates made for a test with the openssl command.</summary>
    internal static class TestCertificates
    {
        public const string Password = "test";

        /// <summary>Makes a certificate with its private key; returns the path of its PFX file.</summary>
        public static string CreatePfx(string subject = "/CN=Torritix Test")
        {
            string dir = TestDirs.Create();
            Run(dir, "req -x509 -newkey rsa:2048 -keyout key.pem -out cert.pem -days 2 -nodes -subj \"" + subject + "\"");
            Run(dir, "pkcs12 -export -out cert.pfx -inkey key.pem -in cert.pem -passout pass:" + Password
                + " -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            return Path.Combine(dir, "cert.pfx");
        }

        public static X509Certificate2 Create(string subject = "/CN=Torritix Test")
        {
            return new X509Certificate2(CreatePfx(subject), Password, X509KeyStorageFlags.Exportable);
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
