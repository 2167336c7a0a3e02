using System;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;

namespace WcfServiceHost
{
    /// <summary>
    /// Declarative demand that the caller's principal (the WCF client's Windows identity) belongs to the group of a
    /// well-known SID, such as BUILTIN\Administrators.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public sealed class RolePermissionAtrribute : CodeAccessSecurityAttribute
    {
        public RolePermissionAtrribute(SecurityAction action) : base(action)
        {
        }

        public WellKnownSidType WellKnowSid { get; set; }

        public override IPermission CreatePermission()
        {
            if (Unrestricted)
            {
                return new PrincipalPermission(PermissionState.Unrestricted);
            }
            string role = new SecurityIdentifier(WellKnowSid, null).Translate(typeof(NTAccount)).Value;
            return new PrincipalPermission(null, role);
        }
    }
}
