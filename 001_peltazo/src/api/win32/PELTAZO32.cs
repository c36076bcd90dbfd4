using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace peltazo.api.win32
{
    //启动应用程序到用户桌面需要的一系列Win32 API
    public abstract class PELTAZO32:Shlwapi
    {
        /// <summary>
        /// 把令牌句柄安全性添加到某个台式机的访问控制列表（ACL）
        /// Header: Declared in PELTAZODriver.h  Library: PELTAZODriver.lib
        /// </summary>
        /// <param name="hToken">
        /// Token to add to the desktop handle's ACL.
        /// Call CopySid to copy the desktop's user SID to a new buffer, and call
        /// GetTokenInformation to copy the session authentication ID to another new buffer. 
        /// </param>
        /// <param name="hWinsta">Windows station handle.</param>
        /// <param name="hDesk">Desktop handle.</param>
        /// <returns>If the function succeeds, the return value is TRUE.
        /// If the function fails, the return value is FALSE. To get extended error information, call GetLastError. </returns>
        [DllImport("PELTAZODriver.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool AddDacl(IntPtr hToken,IntPtr hWinsta,IntPtr hDesk);

        /// <summary>
        /// 把令牌句柄安全性从某个台式机的访问控制列表（ACL）移除
        /// Header: Declared in PELTAZODriver.h Library: PELTAZODriver.lib
        /// </summary>
        /// <param name="hToken">Token to remove from the desktop handle's ACL.</param>
        /// <param name="hWinsta">Windows station handle.</param>
        /// <param name="hDesk">Desktop handle.</param>
        /// <returns>If the function succeeds, the return value is TRUE.
        /// If the function fails, the return value is FALSE. To get extended error information, call GetLastError.</returns>
        [DllImport("PELTAZODriver.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RemoveDacl(IntPtr hToken, IntPtr hWinsta, IntPtr hDesk);

    }

    public abstract class Shlwapi:WTSApi32
    {
        /// <summary>
        /// Flag values passed to AssocQueryString; only ASSOCF_NOTRUNCATE is used, which makes the
        /// call fail rather than cut off a long result.
        /// </summary>
        private const uint ASSOCF_INIT_NOREMAPCLSID = 0x00000001;
        private const uint ASSOCF_INIT_BYEXENAME = 0x00000002;
        private const uint ASSOCF_OPEN_BYEXENAME = 0x00000002;
        private const uint ASSOCF_INIT_DEFAULTTOSTAR = 0x00000004;
        private const uint ASSOCF_INIT_DEFAULTTOFOLDER = 0x00000008;
        private const uint ASSOCF_NOUSERSETTINGS = 0x00000010;
        private const uint ASSOCF_NOTRUNCATE = 0x00000020;
        private const uint ASSOCF_VERIFY = 0x00000040;
        private const uint ASSOCF_REMAPRUNDLL = 0x00000080;
        private const uint ASSOCF_NOFIXUPS = 0x00000100;
        private const uint ASSOCF_IGNOREBASECLASS = 0x00000200;
        private const uint ASSOCF_INIT_IGNOREUNKNOWN = 0x00000400;

        /// <summary>
        /// Values follow the shell ASSOCSTR numbering starting at 1, so members must stay in this
        /// order; only ASSOCSTR_EXECUTABLE is used here.
        /// </summary>
        enum ASSOCSTR : uint
        {
            ASSOCSTR_COMMAND = 1,
            ASSOCSTR_EXECUTABLE,
            ASSOCSTR_FRIENDLYDOCNAME,
            ASSOCSTR_FRIENDLYAPPNAME,
            ASSOCSTR_NOOPEN,
            ASSOCSTR_SHELLNEWVALUE,
            ASSOCSTR_DDECOMMAND,
            ASSOCSTR_DDEIFEXEC,
            ASSOCSTR_DDEAPPLICATION,
            ASSOCSTR_DDETOPIC,
            ASSOCSTR_INFOTIP,
            ASSOCSTR_QUICKTIP,
            ASSOCSTR_TILEINFO,
            ASSOCSTR_CONTENTTYPE,
            ASSOCSTR_DEFAULTICON,
            ASSOCSTR_SHELLEXTENSION

        }

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern UInt32 AssocQueryString(UInt32 flags, UInt32 str, String ext,
        String cmd, [Out]System.Text.StringBuilder path, [Out, In] ref UInt32 dwOut);

        public Shlwapi()
        {
        }

        /// <summary>
        /// Returns the full path of the executable that opens files with the given extension, such
        /// as ".txt", through the "open" verb, or an empty string if it cannot be found.
        /// </summary>
        public  string GetCommandline(string extension)
        {
            uint length = 0;
            Shlwapi.AssocQueryString(Shlwapi.ASSOCF_NOTRUNCATE, (uint)Shlwapi.ASSOCSTR.ASSOCSTR_EXECUTABLE, extension, "open", null, ref length);
            // The first call passes a null buffer only to learn the needed length; it comes back
            // as a character count that includes the terminating null, and one more is added as
            // margin. If the lookup fails there, length stays 0 and the second call reports the
            // failure.
            System.Text.StringBuilder returnString = new System.Text.StringBuilder((int)length + 1);
            // The same flags, string kind, extension and "open" verb must be used as in the sizing
            // call, or the length may not fit the text returned. length is passed in as the
            // buffer capacity and updated again.
            long success = Shlwapi.AssocQueryString(Shlwapi.ASSOCF_NOTRUNCATE, (uint)Shlwapi.ASSOCSTR.ASSOCSTR_EXECUTABLE, extension, "open", returnString, ref length);
            // AssocQueryString returns an HRESULT, so any nonzero value, including warnings such
            // as buffer-too-small, is treated as failure.
            if (success != 0)
            {
                // Callers get an empty string, never null, when no program is registered for the
                // extension.
                return string.Empty;
            }
            return returnString.ToString();
        }
    }

    public abstract  class WTSApi32:Winspool
    {
        /// <summary>
        /// 检索与指定会话关联的用户令牌
        /// Windows NT/2000/XP: Included in Windows XP and Windows .NET Server.
        /// </summary>
        /// <param name="SessionId">Specifies the session ID.
        /// To get a list of session IDs, use the WTSEnumerateSessions function.
        /// </param>
        /// <param name="phToken">WTSQueryUserToken sets the handle specified by this parameter to the token for the user.</param>
        /// <returns>If the function succeeds, the return value is TRUE.
        /// If the function fails, the return value is FALSE. To get extended error information, call GetLastError.</returns>
        [DllImport("Wtsapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool WTSQueryUserToken(uint SessionId, out IntPtr phToken);

    }
}
