using System.IO;
using System.Security.Cryptography.X509Certificates;
using CryptoUtilities;
using Xunit;

namespace Tests.CryptoUtilities
{
    public class CipherTests
    {
        [Fact]
        public void CertCipher_EncryptsDecryptsAndVerifiesSignatures()
        {
            X509Certificate2 cert = TestCertificates.Create();
            var publicCipher = new CertCipher(cert, isPublicKey: true);
            var privateCipher = new CertCipher(cert, isPublicKey: false);

            string secret = publicCipher.EncryptToString("partition key");
            Assert.Equal("partition key", privateCipher.DecryptFromString(secret));

            string file = Path.Combine(TestDirs.Create(), "manifest.xml");
            File.WriteAllText(file, "<manifest version=\"1\"/>");
            string signature = publicCipher.GetSignatureOfFileAsString(file);
            Assert.True(privateCipher.VerifySignature(file, signature));

            File.AppendAllText(file, " ");
            Assert.False(privateCipher.VerifySignature(file, signature));
            Assert.False(privateCipher.VerifySignature(file, "not base64!"));
            Assert.Null(publicCipher.GetSignatureOfFileAsString(file + ".missing"));
        }

        [Fact]
        public void CryptoUtils_HashesStringsAndFilesWithSha256()
        {
            const string abcHash = "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD";
            string file = Path.Combine(TestDirs.Create(), "abc.txt");
            File.WriteAllText(file, "abc");

            Assert.Equal(abcHash, CryptoUtils.GenerateSHA256HashToHexString(System.Text.Encoding.UTF8.GetBytes("abc")), ignoreCase: true);
            Assert.Equal(abcHash, CryptoUtils.GenSHA256HashStringFromFile(file), ignoreCase: true);
            Assert.Equal("abc", CryptoUtils.SecureStringToString(CryptoUtils.StringToSecureString("abc")));
        }

        [Fact]
        public void MBoxCipher_EncryptsWithTheKeyOfThisMachine()
        {
            TestMachine.StartFactory();
            MBoxCipher cipher = MBoxCipher.GetInstance();

            string secret = cipher.EncryptToString("wifi password");
            Assert.Equal("wifi password", cipher.DecryptFromString(secret));
            Assert.Equal("wifi password", new MachineCipher(TestMachine.ServiceTag).DecryptFromString(secret));
            Assert.NotEqual("wifi password", new MachineCipher("OTHERTAG").DecryptFromString(secret));

            string dir = TestDirs.Create();
            File.WriteAllText(Path.Combine(dir, "plain.json"), "{\"Users\":[]}");
            Assert.True(cipher.EncryptFile(Path.Combine(dir, "plain.json"), Path.Combine(dir, "mailbox.data")));
            Assert.NotEqual("{\"Users\":[]}", File.ReadAllText(Path.Combine(dir, "mailbox.data")));
            Assert.True(cipher.DecryptFile(Path.Combine(dir, "mailbox.data"), Path.Combine(dir, "back.json")));
            Assert.Equal("{\"Users\":[]}", File.ReadAllText(Path.Combine(dir, "back.json")));

            // a file that is not encrypted with this key: no output, and the call says so
            Assert.False(cipher.DecryptFile(Path.Combine(dir, "plain.json"), Path.Combine(dir, "wrong.json")));
            Assert.False(File.Exists(Path.Combine(dir, "wrong.json")));
        }

        /// <summary>The cipher that a machine with the given service tag and this board and platform would derive.</summary>
        private class MachineCipher : AlgorithemicCipher
        {
            public MachineCipher(string serviceTag)
            {
                seed1 = "s:" + serviceTag;
                seed2 = "s:" + TestMachine.MotherboardPPID;
                seed3 = "s:" + TestMachine.PlatformId;
                InitRijndaelManaged();
            }
        }
    }
}
