using System;
using System.Collections;
using System.Runtime.InteropServices;
using peltazo.api.win32;
using peltazo.api.util;
using peltazo.api.exceptions;

namespace peltazo.api.switcher
{
    /// <summary>
    /// Starts a linked application as the session's user, on the interactive desktop when asked.
    /// </summary>
    public sealed class Executor : PELTAZO32
    {
        private const uint READ_CONTROL = 0x00020000;

        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine,
            IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags,
            IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        private static Executor instance = new Executor();

        public static Executor INSTANCE
        {
            get { return instance; }
        }

        private Executor()
        {
        }

        /// <summary>
        /// The program registered to open files of this extension, or "".
        /// </summary>
        public string GetExecutablePath(string extension)
        {
            return GetCommandline(extension);
        }

        /// <summary>
        /// Starts "path" args as the user, with the network drive ("Z:\t\\server\share") connected
        /// for it; the new process's id.
        /// </summary>
        public int Run(string user_id, string password, string domain, string path, string args, string network_drive, bool indesktop)
        {
            IntPtr token;
            if (!LogonUser(user_id, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
            {
                throw new PeltazoException(GetErrorCode(), GetErrorMessage());
            }
            IntPtr hWinsta = IntPtr.Zero;
            IntPtr hDesk = IntPtr.Zero;
            IntPtr environment = IntPtr.Zero;
            try
            {
                if (network_drive != null)
                {
                    string[] drive = network_drive.Split('\t');
                    Hashtable drives = new Hashtable();
                    drives.Add(drive[0], drive[1]);
                    ImpersonateLoggedOnUser(token);
                    try
                    {
                        NetworkDrive.INSTANCE.mount(drive[0], drives);
                    }
                    finally
                    {
                        RevertToSelf();
                    }
                }

                STARTUPINFO si = new STARTUPINFO();
                si.cb = Marshal.SizeOf(si);
                if (indesktop)
                {
                    hWinsta = OpenWindowStation("winsta0", false, READ_CONTROL | WRITE_DAC);
                    hDesk = OpenDesktop("default", 0, false, READ_CONTROL | WRITE_DAC | DESKTOP_WRITEOBJECTS | DESKTOP_READOBJECTS);
                    if (hWinsta == IntPtr.Zero || hDesk == IntPtr.Zero || !AddDacl(token, hWinsta, hDesk))
                    {
                        throw new PeltazoException(GetErrorCode(), GetErrorMessage());
                    }
                    si.lpDesktop = "winsta0\\default";
                }
                if (!CreateEnvironmentBlock(out environment, token, false))
                {
                    throw new PeltazoException(GetErrorCode(), GetErrorMessage());
                }

                PROCESS_INFORMATION pi;
                if (!CreateProcessAsUser(token, null, "\"" + path + "\" " + args, IntPtr.Zero, IntPtr.Zero, false,
                    NORMAL_PRIORITY_CLASS | CREATE_NEW_CONSOLE | CREATE_UNICODE_ENVIRONMENT, environment, null, ref si, out pi))
                {
                    throw new PeltazoException(GetErrorCode(), GetErrorMessage() + "\r\n" + path);
                }
                Close(pi.hThread);
                Close(pi.hProcess);
                return pi.dwProcessId;
            }
            finally
            {
                if (environment != IntPtr.Zero)
                {
                    DestroyEnvironmentBlock(environment);
                }
                if (hDesk != IntPtr.Zero)
                {
                    RemoveDacl(token, hWinsta, hDesk);
                    CloseDesktop(hDesk);
                }
                if (hWinsta != IntPtr.Zero)
                {
                    CloseWindowStation(hWinsta);
                }
                Close(token);
            }
        }
    }
}
