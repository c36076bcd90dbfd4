/*
 * Mirrors Windows security enumerations for interop: impersonation levels, flags selecting owner,
 * group, DACL or SACL parts, and access-token types.
 */
using System;
using System.Security.Principal;

namespace peltazo.api.win32
{
    public enum SECURITY_IMPERSONATION_LEVEL : int
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }

    /// <summary>
    /// Values combine by bitwise OR; for example, owner 0x1 | DACL 0x4 gives 0x5.
    /// </summary>
    [Flags()]
    public enum SECURITY_INFORMATION : uint
    {
        OWNER_SECURITY_INFORMATION = 0x00000001,
        GROUP_SECURITY_INFORMATION = 0x00000002,
        DACL_SECURITY_INFORMATION = 0x00000004,
        SACL_SECURITY_INFORMATION = 0x00000008,
        UNPROTECTED_SACL_SECURITY_INFORMATION = 0x10000000,
        UNPROTECTED_DACL_SECURITY_INFORMATION = 0x20000000,
        PROTECTED_SACL_SECURITY_INFORMATION = 0x40000000,
        PROTECTED_DACL_SECURITY_INFORMATION = 0x80000000
    }

    public enum TOKEN_TYPE : int
    {
        /// <summary>
        /// Numbering starts at 1, so default(TOKEN_TYPE) is 0 and matches no member.
        /// </summary>
        TokenPrimary = 1,
        TokenImpersonation = 2
    }
}
