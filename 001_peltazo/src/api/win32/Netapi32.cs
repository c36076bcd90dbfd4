using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace peltazo.api.win32
{
	/// <summary>
	/// Second in the chain that Advapi32 heads. Each layer adds its declarations, so a concrete
	/// class further down sees every one of them.
	/// </summary>
	public abstract class Netapi32 : peltazo.api.win32.Advapi32
	{
        #region Const Definition
        /// <summary>
        /// Passed as the preferred buffer length so NetUserEnum and NetShareEnum size the buffer
        /// themselves and try to return every entry in one call.
        /// </summary>
        private const uint MAX_PREFERRED_LENGTH = 0xffffffff;
        private const uint ERROR_SUCCESS = 0;
        /// <summary>
        /// Returned when more entries remain. The entries already in the buffer are still valid and
        /// must be read and freed before the next call.
        /// </summary>
        private const uint ERROR_MORE_DATA = 234;

        private const uint FILTER_TEMP_DUPLICATE_ACCOUNT = 0x1;
        private const uint FILTER_NORMAL_ACCOUNT = 0x2;
        private const uint FILTER_INTERDOMAIN_TRUST_ACCOUNT = 0x8;
        private const uint FILTER_WORKSTATION_TRUST_ACCOUNT = 0x10;
        private const uint FILTER_SERVER_TRUST_ACCOUNT = 0x20;
        /// <summary>
        /// Zero as the filter means no account-type filter is applied to NetUserEnum.
        /// </summary>
        private const uint FILTER_ALL = 0;

        protected const uint STYPE_DISKTREE = 0;
        protected const uint STYPE_PRINTQ = 1;
        protected const uint STYPE_DEVICE = 2;
        protected const uint STYPE_IPC = 3;
        /// <summary>
        /// High-bit flag that is ORed onto the base share type, so special shares report a value
        /// such as 0x80000000 rather than 0 for a disk tree.
        /// </summary>
        protected const uint STYPE_SPECIAL = 0x80000000;
        protected const uint ACCESS_NONE = 0;
        protected const uint ACCESS_READ = 0x01;
        protected const uint ACCESS_WRITE = 0x02;
        protected const uint ACCESS_CREATE = 0x04;
        protected const uint ACCESS_EXEC = 0x08;
        protected const uint ACCESS_DELETE = 0x10;
        protected const uint ACCESS_ATRIB = 0x20;
        protected const uint ACCESS_PERM = 0x40;
        protected const uint ACCESS_ALL = 0x7f;
        private const uint ACCESS_GROUP = 0x8000;
        #endregion

        #region Structure Definition
        /// <summary>
        /// Not passed to any call here. Its string fields marshal as LPWStr only when the struct is
        /// copied out with PtrToStructure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
        private struct USER_INFO_1
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string usri1_name;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string usri1_password;
            public uint usri1_password_age;
            public uint usri1_priv;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string usri1_home_dir;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string usri1_comment;
            public uint usri1_flags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string usri1_script_path;
        }

        /// <summary>
        /// The fields follow the native level-2 layout in order. Strings stay as IntPtr because
        /// they point into the buffer from NetUserEnum and are read with PtrToStringUni before that
        /// buffer is freed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
        private struct USER_INFO_2
        {
            public IntPtr usri2_name;
            public IntPtr usri2_password;
            public uint usri2_password_age;
            public uint usri2_priv;
            public IntPtr usri2_home_dir;
            public IntPtr usri2_comment;
            public uint usri2_flags;
            public IntPtr usri2_script_path;
            public uint usri2_auth_flags;
            public IntPtr usri2_full_name;
            public IntPtr usri2_usr_comment;
            public IntPtr usri2_parms;
            public IntPtr usri2_workstations;
            public uint usri2_last_logon;
            public uint usri2_last_logoff;
            public uint usri2_acct_expires;
            public uint usri2_max_storage;
            public uint usri2_units_per_week;
            public IntPtr usri2_logon_hours;
            public uint usri2_bad_pw_count;
            public uint usri2_num_logons;
            public IntPtr usri2_logon_server;
            public uint usri2_country_code;
            public uint usri2_code_page;
        }

        /// <summary>
        /// Same layout rule as USER_INFO_2. The IntPtr fields point into the NetShareEnum buffer
        /// and go invalid once NetApiBufferFree runs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
        private struct SHARE_INFO_2
        {
            public IntPtr shi2_netname;
            public uint shi2_type;
            public IntPtr shi2_remark;
            public uint shi2_permissions;
            public uint shi2_max_uses;
            public uint shi2_current_uses;
            public IntPtr shi2_path;
            public IntPtr shi2_passwd;
        }

        /// <summary>
        /// The native level-100 record, with its natural alignment. Reordering or adding fields
        /// changes the offsets of computername and langroup.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
        private struct WKSTA_INFO_100
        {
            public uint platform_id;
            public IntPtr computername;
            public IntPtr langroup;
            public uint ver_major;
            public uint ver_minor;
        }
        #endregion

        #region SDK Definition
        /// <summary>
        /// The server name is passed as IntPtr.Zero by the callers to mean the local machine. The
        /// resume handle must be kept across calls so each call continues where the last one
        /// stopped.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern uint NetUserEnum(
            IntPtr server_name,
            uint dw_level,
            uint dw_filter,
            ref IntPtr buf,
            uint dw_maxlen,
            ref uint dw_entry,
            ref uint dw_total,
            ref uint dw_resume
        );

        /// <summary>
        /// Releases buffers allocated by the Net* calls. Memory from those calls must not be freed
        /// with Marshal.FreeHGlobal.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern int NetApiBufferFree(
            IntPtr pbuf
        );

        [DllImport("Netapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern int NetWkstaGetInfo(
            IntPtr server_name,
            uint dw_level,
            out IntPtr pbuf
        );

        [DllImport("Netapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern uint NetShareEnum(
            IntPtr server,
            uint level,
            ref IntPtr pbuf,
            uint buf_size,
            ref uint entry,
            ref uint total,
            ref uint resume
        );
        #endregion

        #region Implementation

        /// <summary>
        /// Returns the workgroup or domain name of the local machine, or null when NetWkstaGetInfo
        /// fails.
        /// </summary>
        protected static string GetWorkGroup()
        {
            IntPtr pBuffer = IntPtr.Zero;
            // Level 100 selects the WKSTA_INFO_100 layout. A nonzero status means pBuffer is not
            // usable.
            if(NetWkstaGetInfo(IntPtr.Zero,100,out pBuffer) != 0)
                return null;

            WKSTA_INFO_100 ws=(WKSTA_INFO_100)Marshal.PtrToStructure(
                pBuffer,typeof(WKSTA_INFO_100)
            );
            string group_name=Marshal.PtrToStringUni(ws.langroup);
            NetApiBufferFree(pBuffer);

            return group_name;
        }

        /// <summary>
        /// Returns one tab-separated line per local account: name, password field, privilege, flags
        /// and auth flags. The numbers are given as decimal text, so flags 0x201 appear as "513".
        /// </summary>
        protected static ArrayList EnumUser()
        {
            ArrayList list = new ArrayList();

            Type type=typeof(USER_INFO_2);
            int size=Marshal.SizeOf(type); 

            IntPtr serverName=IntPtr.Zero;
            IntPtr pBuffer=IntPtr.Zero;
            // resume starts at 0 so the first call begins at the first account. NetUserEnum
            // updates it, and the loop passes it back unchanged.
            uint retVal=0,entries=0,total=0,resume=0;

            do
            {
                retVal=NetUserEnum(serverName,2,FILTER_ALL,ref pBuffer,
                    MAX_PREFERRED_LENGTH,
                    ref entries,ref total,ref resume
                );
                // Both statuses carry entries. Any other status ends the loop with whatever was
                // collected so far, which can be an empty list.
                if(retVal == ERROR_SUCCESS || retVal== ERROR_MORE_DATA)
                {
                    for(int i=0;i<entries;i++)
                    {
                        // Records are packed contiguously. Entry i starts at i*size bytes into the
                        // buffer, so with size 88 the third entry is at offset 176.
                        IntPtr p=new IntPtr(pBuffer.ToInt64()+i*size);
                        USER_INFO_2 ui=(USER_INFO_2)Marshal.PtrToStructure(p,type);

                        string name=Marshal.PtrToStringUni(ui.usri2_name);
                        string pass=Marshal.PtrToStringUni(ui.usri2_password);
                        string priv=ui.usri2_priv.ToString();
                        string flag=ui.usri2_flags.ToString();
                        string auth=ui.usri2_auth_flags.ToString();

                        list.Add(name + "\t" + pass + "\t" + priv + "\t" + flag + "\t" + auth);
                    }
                    // Freed on every successful pass, so each ERROR_MORE_DATA round gets a new
                    // buffer from the next call.
                    NetApiBufferFree(pBuffer);
                }
            }while(retVal == ERROR_MORE_DATA);

            return list;
        }

        /// <summary>
        /// Returns one tab-separated line per share: name, type, max uses, permissions and path.
        /// Paging works the same way as in EnumUser.
        /// </summary>
        protected static ArrayList EnumShared()
        {
            ArrayList list = new ArrayList();

            Type type=typeof(SHARE_INFO_2);
            int size=Marshal.SizeOf(type);

            IntPtr serverName=IntPtr.Zero;
            IntPtr pBuffer=IntPtr.Zero;
            uint retVal=0,entries=0,total=0,resume=0;

            do
            {
                retVal=NetShareEnum(serverName,2,ref pBuffer,MAX_PREFERRED_LENGTH,
                    ref entries,ref total,ref resume
                );
                if(retVal == ERROR_SUCCESS || retVal== ERROR_MORE_DATA)
                {
                    for(int i=0;i<entries;i++)
                    {
                        IntPtr p=new IntPtr(pBuffer.ToInt64()+i*size);
                        SHARE_INFO_2 ui=(SHARE_INFO_2)Marshal.PtrToStructure(p,type);
                        string name=Marshal.PtrToStringUni(ui.shi2_netname);
                        // The type includes STYPE_SPECIAL when set, so it can print as a large
                        // decimal value rather than 0 to 3.
                        string type_=ui.shi2_type.ToString();
                        // The max uses value is printed as raw unsigned text. An unlimited share
                        // appears as the all-ones value rather than as a word.
                        string max=ui.shi2_max_uses.ToString();
                        string perm=ui.shi2_permissions.ToString();
                        string path=Marshal.PtrToStringUni(ui.shi2_path);
                        list.Add(name + "\t" + type_ + "\t" + max + "\t" + perm + "\t" + path);
                    }
                    NetApiBufferFree(pBuffer);
                }
            }while(retVal == ERROR_MORE_DATA);

            return list;
        }
        #endregion
	}
}
