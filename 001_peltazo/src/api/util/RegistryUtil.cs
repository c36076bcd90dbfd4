/*
 * Lists a user's persistent mapped network drives that use that user's own credentials, read from
 * the Network key of the user's registry hive. The account name is turned into a string SID, which
 * names the hive under HKEY_USERS. If that hive is not mounted, the user's NTUSER.DAT is loaded
 * there with the restore and backup privileges enabled. A single shared instance is exposed.
 */
using System;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using peltazo.api.win32;
using peltazo.api.exceptions;

namespace peltazo.api.util {
	/// <summary>
	/// レジストリユーティリティ。
	/// </summary>
	class RegistryUtil : User32 {

		/// <summary>
		/// レジストリユーティリティインスタンス。
		/// </summary>
		private static RegistryUtil instance = new RegistryUtil();

		/// <summary>
		/// レジストリユーティリティインスタンス
		/// </summary>
		public static RegistryUtil INSTANCE {
			get {
				return instance;
			}
		}

		/// <summary>
		/// 同じユーザのネットワークドライブリストを取得。
		/// </summary>
		public Hashtable getNetworkDriveWhenSameUser(String uid, String pwd, String domain) {

			Hashtable result = new Hashtable();

			String username = uid;

			if (domain != null && domain != "" && domain != "." && !String.Equals(domain, Netapi32.GetWorkGroup(), StringComparison.OrdinalIgnoreCase)) {
				username = domain + @"\" + username;
			}

			String SID = getTextSID(username);

			if (SID == null || SID.Length == 0) {
				return result;
			}

			// If the user's hive is not mounted under HKEY_USERS, it is loaded under the SID name
			// and unloaded again once read. If the profile is unknown, the result is empty.
			bool loaded = false;
			using (RegistryKey sid_key = Registry.Users.OpenSubKey(SID)) {
				// RegLoad returns false only when the SID has no ProfileList entry. It throws if
				// the load itself fails.
				if (sid_key == null && !(loaded = RegLoad(SID))) {
					return result;
				}
			}

			try {
				using (RegistryKey network_key = Registry.Users.OpenSubKey(SID + @"\Network")) {
					if (network_key == null) {
						return result;
					}
					String[] sub_keys = network_key.GetSubKeyNames();
					// Each subkey under Network is named after a drive letter.
					foreach (String sub_key in sub_keys) {
						using (RegistryKey sub = network_key.OpenSubKey(sub_key)) {
							Object _username = sub.GetValue("UserName");
							Boolean same_user = false;
							// A UserName of 0 or an empty string counts as the user's own
							// credentials. A string name is compared with uid ignoring case,
							// without the domain prefix.
							if (_username.Equals(0) || _username.Equals("")) {
								same_user = true;
							// 文字列
							} else if (_username is String) {
								String tmp_ = (String)_username;
								if(tmp_.ToLower().Equals(uid.ToLower())) {
									same_user = true;
								}
							}
							if (same_user) {
								String drive_letter = sub.Name.Substring(sub.Name.LastIndexOf('\\') + 1);
								// A subkey ending in "\Network\Z" becomes key "Z:" mapped to its
								// RemotePath. Subkey names are unique, so Add never meets a
								// duplicate.
								result.Add(drive_letter + ":", sub.GetValue("RemotePath"));
							}
						}
					}
				}
			} finally {
				// Unloads only a hive this method loaded, so a hive mounted by a signed-in user
				// stays in place.
				if (loaded) {
					Advapi32.RegUnLoadKey(HKEY_USERS, SID);
				}
			}
			return result;
		}

		/// <summary>
		/// 指定位置に存在するハイブをロードする。
		/// </summary>
		private bool RegLoad(String sid) {

			// Finds the profile folder for the SID from ProfileList, then loads its NTUSER.DAT
			// under HKEY_USERS with the SID as the key name.
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + sid)) {
				if (key == null) {
					return false;
				}
				IntPtr hToken = IntPtr.Zero;
				try {
					String path;
					TOKEN_PRIVILEGES restore_tok = new TOKEN_PRIVILEGES();
					TOKEN_PRIVILEGES backup_tok = new TOKEN_PRIVILEGES();
					LUID restore_luid = default(LUID);
					LUID backup_luid = default(LUID);

					path = ((String)key.GetValue("ProfileImagePath")) + "\\\\NTUSER.DAT";

					// Get the privilege of restore
					Advapi32.OpenProcessToken(Kernel32.GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out hToken);
					Advapi32.LookupPrivilegeValue(IntPtr.Zero, SE_RESTORE_NAME, out restore_luid);
					Advapi32.LookupPrivilegeValue(IntPtr.Zero, SE_BACKUP_NAME, out backup_luid);

					restore_tok.PrivilegeCount = 1;
					restore_tok.Attributes = SE_PRIVILEGE_ENABLED;
					restore_tok.Luid = restore_luid;

					backup_tok.PrivilegeCount = 1;
					backup_tok.Attributes = SE_PRIVILEGE_ENABLED;
					backup_tok.Luid = backup_luid;

					Advapi32.AdjustTokenPrivileges(hToken, false, ref restore_tok, 1024, IntPtr.Zero, IntPtr.Zero);
					Advapi32.AdjustTokenPrivileges(hToken, false, ref backup_tok, 1024, IntPtr.Zero, IntPtr.Zero);

					if (Advapi32.RegLoadKey(HKEY_USERS, sid, path) != ERROR_SUCCESS) {
						throw new Exception("レジストリハイブのロードに失敗しました : " + path);
					}
				} finally {
					if (hToken != IntPtr.Zero) {
						Close(hToken);
					}
				}
			}
			return true;

		}

		/// <summary>
		/// SIDを文字列にして返す。
		/// </summary>
		private String getTextSID(String accountName) {
			// Uses the two-call pattern. The first LookupAccountName call passes no buffer so
			// Windows reports the sizes it needs. The second call fills buffers of those sizes.
			Byte[] sid = null; // SID
			uint sidLength = 0; // variable to hold length of SID
			StringBuilder domainName = new StringBuilder(); // domainName
			uint domainNameCapacity = (uint)domainName.Capacity; // domainName length
			Advapi32.SID_NAME_USE sidType; // variable to receive type of SID
			int error = 0;

			if (!Advapi32.LookupAccountName(null, accountName, sid, ref sidLength, domainName, ref domainNameCapacity, out sidType)) {
				error = Marshal.GetLastWin32Error();
				// Only these two errors trigger the sized retry. Any other error is thrown as
				// PeltazoException.
				if (error == ERROR_INSUFFICIENT_BUFFER || error == ERROR_INVALID_FLAGS) {
					sid = new Byte[sidLength];
					domainName.EnsureCapacity((int)domainNameCapacity);
					error = 0;
					if (!Advapi32.LookupAccountName(null, accountName, sid, ref sidLength, domainName, ref domainNameCapacity, out sidType)) {
						error = Marshal.GetLastWin32Error();
					}
				}
			}

			if (error == 0) {

				IntPtr pointer; // memory location of converted SID
				// Converts the binary SID to its text form, which begins with "S-1-".
				if (!Advapi32.ConvertSidToStringSid(sid, out pointer)) {
					error = Marshal.GetLastWin32Error();
					throw new PeltazoException(error, "Could not convert sid to string. Error");
				}
				String textSID = Marshal.PtrToStringAuto(pointer);

				Marshal.FreeHGlobal(pointer); // free memory

				return textSID;

			} else {
				throw new PeltazoException(error, "Error");
			}
		}
	}
}
