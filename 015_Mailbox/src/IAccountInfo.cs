/*
 * Describes an account that can report its validity, its account type and a display name.
 */
namespace Mailbox
{
    public interface IAccountInfo
    {
        bool IsValid();
        AccountType GetAcctType();
        string DisplayName { get; }
    }
}
