/*
 * Wraps a few Windows API calls: reading the last Win32 error code and its system message text,
 * and reading the computer's workgroup or domain name through NetWkstaGetInfo.
 */
using System;
using System.Runtime.InteropServices;

namespace peltazo.tools.service.util
{
    public sealed class win32api
    {
        [DllImport("Kernel32.dll", CharSet=CharSet.Auto)]
        private static extern unsafe int FormatMessage(  int dwFlags, ref IntPtr lpSource, 
            int dwMessageID, int dwLanguageId, ref String lpBuffer, int nSize,
            IntPtr* Arguments);
 
        //デバイスハンドルを閉じる
        [DllImport("kernel32.dll", CharSet=CharSet.Auto)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Sequential Unicode layout that matches the level-100 workstation info record. The two
        /// names are pointers into the buffer the API allocates.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
        private struct WKSTA_INFO_100
        {
            public uint platform_id;
            public IntPtr computername;
            public IntPtr langroup;
            public uint ver_major;
            public uint ver_minor;
        };

        [DllImport("Netapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
        private static extern
            int NetWkstaGetInfo(IntPtr server_name, uint dw_level,
            out IntPtr pbuf);

        [DllImport("Netapi32.dll", SetLastError=true)]
        private static extern int NetApiBufferFree(IntPtr pbuf);

        public static int GetErrorCode()
        {
            // Returns the error recorded by the most recent call declared with SetLastError=true,
            // such as NetWkstaGetInfo.
            return Marshal.GetLastWin32Error();
        }

        public static string GetErrorMessage()
        {
            return GetErrorMessage( Marshal.GetLastWin32Error()) ;
        }

        public static String GetErrorMessage(int ErrorCode)
        {
            IntPtr lpSource = IntPtr.Zero; 
            int FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
            int FORMAT_MESSAGE_IGNORE_INSERTS  = 0x00000200;
            int FORMAT_MESSAGE_FROM_SYSTEM     = 0x00001000;
            // The combined flags are 0x1300. The system allocates the output buffer, looks the
            // code up in the system message table, and leaves insert markers as written.
            int FORMAT_MESSAGE_INFO            = 
                FORMAT_MESSAGE_ALLOCATE_BUFFER |
                FORMAT_MESSAGE_IGNORE_INSERTS  |
                FORMAT_MESSAGE_FROM_SYSTEM ;
 
            String Msg="";
            unsafe
            {
                FormatMessage   (FORMAT_MESSAGE_INFO,  
                                    ref lpSource, 
                                    ErrorCode,             // エラーコード
                                    0, 

                                    ref Msg, 512,
                                    &lpSource) ;
            }
            return Msg;
        }

        public static String GetWorkGroup()
        {
            IntPtr pbuf;
            // A null server name queries the local computer, and level 100 selects the
            // WKSTA_INFO_100 layout. Any nonzero status returns null.
            if( NetWkstaGetInfo( IntPtr.Zero, 100, out pbuf) != 0)
            {
                return null;
            }

            WKSTA_INFO_100 info = 
                (WKSTA_INFO_100)Marshal.PtrToStructure(pbuf, typeof(WKSTA_INFO_100));

            // The name is copied into a managed string before NetApiBufferFree releases the buffer
            // it points into; reversing these two lines would read freed memory.
            String WorkGroup    = Marshal.PtrToStringUni( info.langroup);
            NetApiBufferFree( pbuf);

            return WorkGroup;
        }
    }

}
