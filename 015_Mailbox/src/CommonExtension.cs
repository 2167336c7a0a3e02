/*
 * Checks that an AccountType or UserRole lies strictly between 0 and its MaximumCount member, so
 * zero, negative and out-of-range casts fail.
 */
namespace Mailbox
{
    using System.CodeDom.Compiler;

    /// <summary>
    /// Common enum value check
    /// </summary>
    public static class CommonExtension
    {
        public static bool IsValid(this AccountType type)
        {
            return (type > 0) && (type < AccountType.MaximumCount);
        }

        public static bool IsValid(this UserRole role)
        {
            return (role > 0) && (role < UserRole.MaximumCount);
        }
    }
}
