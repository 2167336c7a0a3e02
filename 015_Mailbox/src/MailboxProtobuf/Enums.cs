/*
 * Integer codes for account type, user role, SOS repair status and Wi-Fi security used by the
 * protobuf mailbox.
 */
namespace MailboxProtobuf
{
    public enum AcctType
    {
        Unknown = 0,
        Local = 1,
        MSA = 2
    }

    public enum UserRole
    {
        Admin = 0,
        User = 1,
        Guest = 2
    }

    public enum SosRepairStatus
    {
        /// <summary>
        /// No member is zero, so an unset field holds an unnamed value.
        /// </summary>
        Notstarted = 1,
        Passed = 2,
        Failed = 3,
        Inprogress = 4,
        Canceled = 5
    }

    public enum WifiSecurity
    {
        None = 1,
        WEP = 2,
        WPAPSK = 3,
        WPA2PSK = 4
    }
}
