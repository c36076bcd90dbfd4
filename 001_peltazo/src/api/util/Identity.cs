using System;
using peltazo.api.win32;
using peltazo.api.exceptions;

namespace peltazo.api.util
{
    /// <summary>
    /// Logs a session's user on and runs the calling thread as that user.
    /// </summary>
    public sealed class Identity : Advapi32
    {
        private static Identity instance = new Identity();

        public static Identity INSTANCE
        {
            get { return instance; }
        }

        private Identity()
        {
        }

        /// <summary>
        /// "L" (no domain in the request) is the local account database, "."; any other name is
        /// kept, so a resolved name resolves to itself.
        /// </summary>
        public string GetDomainName(string domain)
        {
            return domain == "L" ? "." : domain;
        }

        /// <summary>
        /// Checks the user's credentials; a failure throws with the Win32 error.
        /// </summary>
        public void LogonNormal(string user_id, string password, string domain)
        {
            IntPtr token;
            if (!LogonUser(user_id, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
            {
                throw new PeltazoException(GetErrorCode(), GetErrorMessage());
            }
            Close(token);
        }

        /// <summary>
        /// Runs the calling thread as the user; the token for ImpersonateOff, or zero with the
        /// last error kept.
        /// </summary>
        public IntPtr ImpersonateOn(string user_id, string password, string domain)
        {
            IntPtr token;
            if (!LogonUser(user_id, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
            {
                return IntPtr.Zero;
            }
            if (!ImpersonateLoggedOnUser(token))
            {
                Close(token);
                return IntPtr.Zero;
            }
            return token;
        }

        public void ImpersonateOff(IntPtr token)
        {
            RevertToSelf();
            Close(token);
        }
    }
}
