using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using peltazo.api.win32;
using peltazo.api.exceptions;

namespace peltazo.api.tools
{
    /// <summary>
    /// The processes of this PC: name, id, session and owner.
    /// </summary>
    public sealed class Process32Snapshot : Advapi32
    {
        private const uint TH32CS_SNAPPROCESS = 0x00000002;
        private const uint PROCESS_QUERY_INFORMATION = 0x0400;
        private const int TokenUser = 1;

        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        private struct PROCESSENTRY32
        {
            public uint dwSize;
            public uint cntUsage;
            public uint th32ProcessID;
            public IntPtr th32DefaultHeapID;
            public uint th32ModuleID;
            public uint cntThreads;
            public uint th32ParentProcessID;
            public int pcPriClassBase;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
            public string szExeFile;
        }

        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern IntPtr CreateToolhelp32Snapshot(uint dwFlags, uint th32ProcessID);

        [DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool ProcessIdToSessionId(uint dwProcessId, out uint pSessionId);

        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

        [DllImport("advapi32.dll", SetLastError=true)]
        private static extern bool GetTokenInformation(IntPtr TokenHandle, int TokenInformationClass,
            IntPtr TokenInformation, int TokenInformationLength, out int ReturnLength);

        [DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool LookupAccountSid(string lpSystemName, IntPtr Sid, StringBuilder lpName,
            ref uint cchName, StringBuilder ReferencedDomainName, ref uint cchReferencedDomainName, out SID_NAME_USE peUse);

        private static Process32Snapshot instance = new Process32Snapshot();

        public static Process32Snapshot INSTANCE
        {
            get { return instance; }
        }

        private Process32Snapshot()
        {
        }

        public ArrayList List()
        {
            ArrayList list = new ArrayList();
            IntPtr snapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
            if (snapshot == Kernel32.INVALID_HANDLE_VALUE)
            {
                throw new PeltazoException(GetErrorCode(), GetErrorMessage());
            }
            try
            {
                PROCESSENTRY32 entry = new PROCESSENTRY32();
                entry.dwSize = (uint)Marshal.SizeOf(entry);
                for (bool more = Process32First(snapshot, ref entry); more; more = Process32Next(snapshot, ref entry))
                {
                    PROCESS_INFORMATION info = new PROCESS_INFORMATION();
                    info.process_name = entry.szExeFile;
                    info.process_id = entry.th32ProcessID;
                    ProcessIdToSessionId(entry.th32ProcessID, out info.session_id);
                    Owner(entry.th32ProcessID, ref info);
                    list.Add(info);
                }
            }
            finally
            {
                Close(snapshot);
            }
            return list;
        }

        /// <summary>
        /// The user and domain of the process token; left empty when it can't be read.
        /// </summary>
        private void Owner(uint process_id, ref PROCESS_INFORMATION info)
        {
            IntPtr process = OpenProcess(PROCESS_QUERY_INFORMATION, false, process_id);
            IntPtr token = IntPtr.Zero;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                int length;
                if (process == IntPtr.Zero || !OpenProcessToken(process, TOKEN_QUERY, out token))
                {
                    return;
                }
                GetTokenInformation(token, TokenUser, IntPtr.Zero, 0, out length);
                buffer = Marshal.AllocHGlobal(length);
                if (!GetTokenInformation(token, TokenUser, buffer, length, out length))
                {
                    return;
                }
                StringBuilder name = new StringBuilder(256);
                StringBuilder domain = new StringBuilder(256);
                uint name_length = 256;
                uint domain_length = 256;
                SID_NAME_USE use;
                if (LookupAccountSid(null, Marshal.ReadIntPtr(buffer), name, ref name_length, domain, ref domain_length, out use))
                {
                    info.user = name.ToString();
                    info.domain = domain.ToString();
                }
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
                if (token != IntPtr.Zero)
                {
                    Close(token);
                }
                if (process != IntPtr.Zero)
                {
                    Close(process);
                }
            }
        }
    }
}
