namespace Mailbox
{
    /// <summary>
    /// Unkonwn, Local and MSA are the account kinds. MaximumCount is a count of them and is not a
    /// real type.
    /// </summary>
    public enum AccountType
    {
        Unkonwn = 0,
        Local = 1,
        MSA = 2,
        MaximumCount = 3,
    }

    public enum MailboxType { Json, ProtoBuffer, Unknown };

    public enum Results
    {
        Success,            // The operation succeeded.
        Overflow,           // Operation failed because of a buffer overflow.
        StringOverflow,     // Operation failed because of a string overflow.
        DoesNotExist,       // Item does not exist.
        Existed,            // The item already existed.
        BadParameter,       // Cannot recognize the item type.
        Failure,            // The requested operation failed.
        AccessDenied,       // Access security denied the requested operation.
        Unknown             // Unknown failure.
    }

    /// <summary>
    /// Numbering starts at 0 here, while MailboxProtobuf.SosRepairStatus starts at 1 and has no
    /// SelfHealType_Unknown.
    /// </summary>
    public enum SosRepairStatus
    {
        Notstarted,
        Passed,
        Failed,
        Inprogress,
        Canceled,
        SelfHealType_Unknown
    }

    /// <summary>
    /// WPA3 and WPA3SAE have no counterpart in MailboxProtobuf.WifiSecurity.
    /// </summary>
    public enum WifiSecurity
    {
        None = 1,
        WEP = 2,
        WPAPSK = 3,
        WPA2PSK = 4,
        WPA3 = 5,
        WPA3SAE = 6
    }

    /// <summary>
    /// Admin is 3 here but 0 in MailboxProtobuf.UserRole, so never cast between them.
    /// </summary>
    public enum UserRole : int
    {
        Invalid = 0,
        Guest = 1,
        User = 2,
        Admin = 3,
        MaximumCount = 4
    }
}
