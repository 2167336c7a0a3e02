using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;

namespace utilities
{
    /// <summary>
    /// Reads the local accounts from the SAM hive (HKLM\SAM, readable by SYSTEM): users with their names and last
    /// logon, builtin groups with their members.
    /// </summary>
    public static class SamHiveUtils
    {
        // User record "V": (offset, length) pairs of its strings, offsets counted from the end of the 0xCC header.
        private const int VHeaderSize = 0xCC;
        private const int VUserName = 0x0C;
        private const int VFullName = 0x18;
        // User record "F": last logon (FILETIME).
        private const int FLastLogon = 0x08;
        // Group record "C": name (offset, length) and members (offset, -, count) after its 0x34 header.
        private const int CHeaderSize = 0x34;
        private const int CName = 0x10;
        private const int CMembers = 0x28;
        private const int CMemberCount = 0x30;

        /// <summary>The users under root\usersKeyPath (one subkey per RID in hex), with an empty group list.</summary>
        public static List<UserInfo> EnumerateUsers(RegistryKey root, string usersKeyPath)
        {
            var users = new List<UserInfo>();
            using (RegistryKey usersKey = root.OpenSubKey(usersKeyPath))
            {
                if (usersKey == null)
                    return users;
                foreach (string ridName in usersKey.GetSubKeyNames())
                {
                    int rid;
                    if (!int.TryParse(ridName, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rid))
                        continue;
                    using (RegistryKey userKey = usersKey.OpenSubKey(ridName))
                    {
                        byte[] v = userKey.GetValue("V") as byte[];
                        byte[] f = userKey.GetValue("F") as byte[];
                        if (v == null)
                            continue;
                        string loginName = ReadString(v, VHeaderSize, VUserName);
                        string fullName = ReadString(v, VHeaderSize, VFullName);
                        string lastLogon = f != null && f.Length >= FLastLogon + 8
                            ? DateTime.FromFileTimeUtc(BitConverter.ToInt64(f, FLastLogon)).ToString("o") : string.Empty;
                        users.Add(new UserInfo(string.IsNullOrEmpty(fullName) ? loginName : fullName, loginName, null,
                            new List<string>(), lastLogon, rid.ToString(CultureInfo.InvariantCulture), null, null));
                    }
                }
            }
            return users;
        }

        /// <summary>The groups under root\aliasesKeyPath (one subkey per RID in hex) with their members' SIDs.</summary>
        public static List<UserGroup> ExtractGroups(RegistryKey root, string aliasesKeyPath)
        {
            var groups = new List<UserGroup>();
            using (RegistryKey aliasesKey = root.OpenSubKey(aliasesKeyPath))
            {
                if (aliasesKey == null)
                    return groups;
                foreach (string ridName in aliasesKey.GetSubKeyNames())
                {
                    int rid;
                    if (!int.TryParse(ridName, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rid))
                        continue;
                    using (RegistryKey groupKey = aliasesKey.OpenSubKey(ridName))
                    {
                        byte[] c = groupKey.GetValue("C") as byte[];
                        if (c == null)
                            continue;
                        var members = new List<string>();
                        int offset = BitConverter.ToInt32(c, CMembers) + CHeaderSize;
                        int count = BitConverter.ToInt32(c, CMemberCount);
                        for (int i = 0; i < count && offset < c.Length; i++)
                        {
                            var sid = new SecurityIdentifier(c, offset);
                            members.Add(sid.Value);
                            offset += sid.BinaryLength;
                        }
                        groups.Add(new UserGroup(rid, ReadString(c, CHeaderSize, CName), members));
                    }
                }
            }
            return groups;
        }

        /// <summary>Adds to each user the names of the groups that have a member SID ending in the user's RID.</summary>
        public static void MatchingGroup(List<UserInfo> users, List<UserGroup> groups)
        {
            foreach (UserInfo user in users)
            {
                foreach (UserGroup group in groups)
                {
                    if (group.MemberSids.Any(sid => sid.EndsWith("-" + user.UserID, StringComparison.Ordinal)))
                        user.UserGroups.Add(group.Name);
                }
            }
        }

        /// <summary>Sets each user's avatar to the picture in the folder named after the user's login name.</summary>
        public static void MatchingAvatar(List<UserInfo> users, string picturesFolder)
        {
            if (!Directory.Exists(picturesFolder))
                return;
            string[] pictures = Directory.GetFiles(picturesFolder);
            foreach (UserInfo user in users)
            {
                user.UserAvatar = pictures.FirstOrDefault(p =>
                    string.Equals(Path.GetFileNameWithoutExtension(p), user.UserLoginName, StringComparison.OrdinalIgnoreCase));
            }
        }

        private static string ReadString(byte[] record, int headerSize, int entry)
        {
            int offset = BitConverter.ToInt32(record, entry) + headerSize;
            int length = BitConverter.ToInt32(record, entry + 4);
            if (length <= 0 || offset + length > record.Length)
                return string.Empty;
            return Encoding.Unicode.GetString(record, offset, length);
        }
    }
}
