using Authentication;
using Xunit;

namespace Tests.Authentication
{
    public class AuthManagerTests
    {
        [Fact]
        public void SosCredential_AcceptsItsUserAndPasswordOnly()
        {
            TestMachine.StartFactory();
            AuthManager auth = AuthManager.Instance;
            string hash = auth.CreateSaltedPasswordHash("Pa55word!");

            string credential = auth.GenerateSOSCredential(@"TORRITIX\alice", hash);

            Assert.NotEmpty(credential);
            Assert.True(auth.CheckUserPasswordHash("alice", credential, hash));
            Assert.True(auth.CheckUserCredential(@"PC-7\alice", credential, "Pa55word!"));
            Assert.False(auth.CheckUserCredential("bob", credential, "Pa55word!"));
            Assert.False(auth.CheckUserCredential("alice", credential, "pa55word!"));
            Assert.False(auth.CheckUserCredential("alice", "not base64", "Pa55word!"));
        }
    }
}
