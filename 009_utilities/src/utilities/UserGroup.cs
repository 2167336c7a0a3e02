using System.Collections.Generic;

namespace utilities
{
    /// <summary>A local group (a builtin alias of the SAM hive) and the SIDs of its members.</summary>
    public class UserGroup
    {
        public UserGroup(int groupId, string name, List<string> memberSids)
        {
            GroupId = groupId;
            Name = name;
            MemberSids = memberSids;
        }

        public int GroupId { get; private set; }
        public string Name { get; private set; }
        public List<string> MemberSids { get; private set; }
    }
}
