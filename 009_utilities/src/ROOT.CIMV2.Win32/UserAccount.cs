using System.Linq;
using System.Management;

namespace ROOT.CIMV2.Win32
{
    /// <summary>
    /// Typed wrapper of the WMI class root\CIMV2:Win32_UserAccount (the shape of a generated management class),
    /// with the members that the suite reads.
    /// </summary>
    public class UserAccount
    {
        private readonly ManagementBaseObject _account;

        public UserAccount(ManagementBaseObject account)
        {
            _account = account;
        }

        public static UserAccount[] GetInstances()
        {
            using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_UserAccount"))
                return searcher.Get().Cast<ManagementBaseObject>().Select(account => new UserAccount(account)).ToArray();
        }

        public string Description => (string)_account["Description"];
        public bool Disabled => (bool)_account["Disabled"];
        public string FullName => (string)_account["FullName"];
        public bool LocalAccount => (bool)_account["LocalAccount"];
        public string Name => (string)_account["Name"];
        public string SID => (string)_account["SID"];
    }
}
