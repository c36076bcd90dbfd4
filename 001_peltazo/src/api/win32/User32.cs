using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace peltazo.api.win32
{
	/// <summary>
	/// Adds window station and desktop calls, used to open a station and desktop and read or change
	/// their security.
	/// </summary>
	public abstract class User32 : peltazo.api.win32.Userenv
    {
        /// <summary>
        /// Standard right to change an object's DACL. It is requested together with the desktop
        /// rights when the security of a station or desktop is changed.
        /// </summary>
        protected const uint WRITE_DAC=0x00040000;
        protected const uint DESKTOP_WRITEOBJECTS=0x00000080;
        protected const uint DESKTOP_READOBJECTS=0x00000001;

        #region SDK Definition
        [DllImport("User32.dll", CharSet=CharSet.Auto, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        protected static extern IntPtr GetProcessWindowStation();

        [DllImport("User32.dll", CharSet=CharSet.Auto, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        protected static extern bool SetProcessWindowStation(
            IntPtr hWinSta
        );

        /// <summary>
        /// The returned handle is zero on failure and must be closed with CloseWindowStation, not
        /// CloseHandle.
        /// </summary>
        [DllImport("User32.dll", CharSet=CharSet.Auto, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        protected static extern IntPtr OpenWindowStation(
            string lpszWinSta,
            bool fInherit,
            uint dwDesiredAccess
        );

        [DllImport("User32.dll", CharSet=CharSet.Auto, CallingConvention=CallingConvention.StdCall)]
        protected static extern bool CloseWindowStation(
            IntPtr hWinSta
        );

        /// <summary>
        /// Desktop names are resolved within the current process window station, so
        /// SetProcessWindowStation must come first when another station is targeted.
        /// </summary>
        [DllImport("User32.dll", CharSet=CharSet.Auto, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        protected static extern IntPtr OpenDesktop(
            string lpszDesktop,
            uint dwFlags,
            bool fInherit,
            uint dwDesiredAccess
        );

        [DllImport("User32.dll", CharSet=CharSet.Auto, CallingConvention=CallingConvention.StdCall)]
        protected static extern bool CloseDesktop(
            IntPtr hDesktop
        );

        [DllImport("User32.dll", CharSet=CharSet.Auto, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        protected static extern bool WaitForInputIdle(
            IntPtr hProcess,
            uint dwMilliseconds
        );

        /// <summary>
        /// Called with a zero buffer and nLength 0 to learn lpnLengthNeeded. It is then called
        /// again with a buffer of at least that size.
        /// </summary>
        [DllImport("User32.dll", CharSet=CharSet.Auto, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        protected static extern bool GetUserObjectSecurity(
            IntPtr hObj,
            [In] ref uint pSIRequested,
            IntPtr pSD,
            uint nLength,
            out uint lpnLengthNeeded
        );

        [DllImport("User32.dll", CharSet=CharSet.Auto, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        protected static extern bool SetUserObjectSecurity(
            IntPtr hObj,
            [In] ref SECURITY_INFORMATION pSIRequested,
            [MarshalAs(UnmanagedType.LPStruct)] SECURITY_DESCRIPTOR pSD
        );
        #endregion
    }
}
