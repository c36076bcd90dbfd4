using System;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace peltazo.api.win32
{
	/// <summary>
	/// Adds the userenv declarations used to load profiles and build environment blocks for another
	/// user's token.
	/// </summary>
	public abstract class Userenv : peltazo.api.win32.Netapi32
    {
        protected const uint CREATE_NEW_CONSOLE=0x00000010;
        protected const uint NORMAL_PRIORITY_CLASS=0x00000020;
        /// <summary>
        /// Needed with CreateProcessAsUser when the environment comes from CreateEnvironmentBlock,
        /// because that block holds wide characters.
        /// </summary>
        protected const uint CREATE_UNICODE_ENVIRONMENT=0x00000400;

        #region SDK Definition
        /// <summary>
        /// The profile directory calls share one pattern: pass a buffer and its capacity in
        /// characters. On a too-small buffer they return false and set lpcchSize to the length
        /// needed.
        /// </summary>
        [DllImport("userenv.dll", CharSet=CharSet.Auto, SetLastError=true)]
        protected static extern bool GetAllUsersProfileDirectory(
            StringBuilder dir,
            ref int lpcchSize
        );

        [DllImport("userenv.dll", CharSet=CharSet.Auto, SetLastError=true)]
        protected static extern bool GetDefaultUserProfileDirectory(
            StringBuilder dir,
            ref int lpcchSize
        );

        [DllImport("userenv.dll", CharSet=CharSet.Auto, SetLastError=true)]
        protected static extern bool GetProfilesDirectory(
            StringBuilder dir,
            ref int lpcchSize
        );

        [DllImport("userenv.dll", CharSet=CharSet.Auto, SetLastError=true)]
        protected static extern bool GetUserProfileDirectory(
			IntPtr hToken,
            StringBuilder dir,
            ref int lpcchSize
        );

        /// <summary>
        /// A successful load must be matched by UnloadUserProfile with the same token and the
        /// hProfile returned in PROFILEINFO.
        /// </summary>
        [DllImport("Userenv.dll", CharSet=CharSet.Auto, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        protected static extern bool LoadUserProfile(
            IntPtr hToken,
            ref PROFILEINFO lpProfileInfo
        );

        [DllImport("Userenv.dll", CharSet=CharSet.Auto, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        protected static extern bool UnloadUserProfile(
            IntPtr hToken,
            IntPtr hProfile
        );

        /// <summary>
        /// bInherit chooses whether the current process environment is merged in. A block created
        /// here must be released with DestroyEnvironmentBlock.
        /// </summary>
        [DllImport("Userenv.dll", CharSet=CharSet.Auto, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        protected static extern bool CreateEnvironmentBlock(
            out IntPtr lpEnvironment,
            IntPtr hToken,
            bool bInherit
        );

        [DllImport("Userenv.dll", CharSet=CharSet.Auto, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        protected static extern bool DestroyEnvironmentBlock(
            IntPtr lpEnvironment
        );
        #endregion
    }
}
