/*
 * Lists printers and ports through the inherited spooler helpers and attaches a network address or
 * host name to each printer. Ports are listed first. Each port's address comes from searching the
 * print monitor keys under HKEY_LOCAL_MACHINE for the key that holds an IPADDRESS value. Printers
 * are then matched to ports by port name. A single shared instance is exposed. A given user's
 * default printer is read by logging that user on, loading their profile and impersonating them.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using peltazo.api.win32;
using peltazo.api.exceptions;

namespace peltazo.api.util {
	/// <summary>
	/// 印刷ユーティリティ。
	/// </summary>
	public sealed class Printer : Winspool {

		private static Printer printer = new Printer();

		/// <summary>
		/// 印刷インスタンス取得。
		/// </summary>
		public static Printer PRINTER {
			get {
				return printer;
			}
		}

		/// <summary>
		/// 印刷コンストラクタ。
		/// </summary>
		private Printer() {
		}

		/// <summary>
		/// デフォルトのプリンタを取得する。
		/// </summary>
		public String GetDefaultPrinter() {
			return DefaultPrinter();
		}

		/// <summary>
		/// ユーザのデフォルトプリンタを取得する。
		/// </summary>
		/// <param name="uid">ユーザＩＤ</param>
		/// <param name="pwd">パスワード</param>
		/// <param name="domain">ドメイン</param>
		public String GetDefaultPrinter(String uid, String pwd, String domain) {

			// The sequence is logon, load profile, impersonate, read, revert, unload, close. The
			// profile is loaded first so the user's own registry settings are present while
			// impersonating. Each failure releases what was acquired so far and throws
			// PeltazoException with the Win32 error code.
			String result = null;

			String domainName = Identity.INSTANCE.GetDomainName(domain);
			IntPtr hToken = default(IntPtr);

			if (!Advapi32.LogonUser(uid, domainName, pwd, Advapi32.LOGON32_LOGON_INTERACTIVE, Advapi32.LOGON32_PROVIDER_DEFAULT, out hToken)) {
				throw new PeltazoException(GetErrorCode(), GetErrorMessage());
			}
			PROFILEINFO profileInfo = new PROFILEINFO();
			// LoadUserProfile requires dwSize to hold the structure's size.
			profileInfo.dwSize = (uint)Marshal.SizeOf(profileInfo);
			profileInfo.lpUserName = uid;

			if (Userenv.LoadUserProfile(hToken, ref profileInfo)) {
				if (Advapi32.ImpersonateLoggedOnUser(hToken)) {
					result = DefaultPrinter();
					Advapi32.RevertToSelf();
				} else {
					// The error code is captured before UnloadUserProfile and Close, which could
					// overwrite the last error.
					int error1 = GetErrorCode();
					Userenv.UnloadUserProfile(hToken, profileInfo.hProfile);
					Close(hToken);
					throw new PeltazoException(error1, GetErrorMessage(error1));
				}
				Userenv.UnloadUserProfile(hToken, profileInfo.hProfile);

			} else {
				Close(hToken);
				throw new PeltazoException(GetErrorCode(), GetErrorMessage());
			}
			Close(hToken);
			return result;

		}

		/// <summary>
		/// プリンタのデフォルトを変更する。
		/// </summary>
		/// <param name="printer_name">プリンタ名</param>
		public bool SetDefaultPrinter(String printer_name) {
			return DefaultPrinter(printer_name);
		}

		/// <summary>
		/// ネットワークプリンタ一覧を取得する。
		/// </summary>
		public PRINTER_INFO[] ListNetworkPrinters() {
			// Keeps only printers whose port resolved to an address, in their original order.
			// Printers on local or unmatched ports have a null ip_addr and are dropped.
			ArrayList printers = new ArrayList();
			foreach (PRINTER_INFO pinfo in ListAllPrinters()) {
				if (pinfo.ip_addr != null) {
					printers.Add(pinfo);
				}
			}
			int i = 0;
			PRINTER_INFO[] ninfos = new PRINTER_INFO[printers.Count];
			foreach (PRINTER_INFO info in printers) {
				ninfos[i++] = info;
			}
			return ninfos;
		}

		/// <summary>
		/// プリンタ一覧を取得する。
		/// </summary>
		public PRINTER_INFO[] ListAllPrinters() {
			// Ports are resolved once, so each printer is matched by scanning this array rather
			// than searching the registry again.
			PORT_INFO[] ports = EnumPortsEx();
			PRINTER_INFO[] pinfoArray = EnumPrinters();
			for (int i = 0; i < pinfoArray.Length; i++) {
				// Port names are compared with exact, case-sensitive equality, and the first match
				// wins. With no match, ip_addr stays null.
				pinfoArray[i].ip_addr = GetIPAddr(pinfoArray[i].port_name, ports);
			}
			return pinfoArray;
		}

		/// <summary>
		/// プリンタ一覧を取得する。
		/// </summary>
		private PRINTER_INFO[] EnumPrinters() {
			// Each row from ListPrinters is read as name, port and driver at indexes 0 to 2.
			ArrayList list = printer.ListPrinters();
			PRINTER_INFO[] result = new PRINTER_INFO[list.Count];
			int i = 0;
			foreach (String[] row in list) {
				result[i].printer_name = row[0];
				result[i].port_name = row[1];
				result[i++].printer_drivers = row[2];
			}
			return result;
		}

		/// <summary>
		/// ポート一覧を取得する。
		/// </summary>
		private PORT_INFO[] EnumPortsEx() {
			PORT_INFO[] ports = EnumPorts();
			for (int i = 0; i < ports.Length; i++) {
				// Two steps: find the key that holds IPADDRESS, then read the address from it.
				ports[i].ip_subkey_path = GetPortNamePath(ports[i]);
				ports[i].ip_addr = GetIPAddr(ports[i].ip_subkey_path);
			}
			return ports;
		}

		/// <summary>
		/// ポート一覧を取得する。
		/// </summary>
		private PORT_INFO[] EnumPorts() {
			ArrayList list = printer.ListPorts();
			PORT_INFO[] result = new PORT_INFO[list.Count];
			int i = 0;
			foreach (String[] row in list) {
				result[i].pPortName = row[0];
				result[i].pDescription = row[1];
				result[i].pMonitorName = row[2];
				result[i++].fPortType = row[3];
			}
			return result;
		}

		/// <summary>
		/// IPアドレスのパスを取得する。
		/// </summary>
		private String GetPortNamePath(PORT_INFO p) {
			String path = null;
			// Port types "9" and "11" are looked up under the standard TCP/IP port monitor. Any
			// other type uses the monitor key named by the port description.
			if ("9".Equals(p.fPortType) || "11".Equals(p.fPortType)) {
				using (RegistryKey hKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port", false)) {
					path = GetPortNamePath(hKey, p.pPortName);
				}
				// No key with the port's name means the port has no address, so null is returned.
				if (path == null) {
					return path;
				}
				using (RegistryKey hKey = Registry.LocalMachine.OpenSubKey(path, false)) {
					return GetPortValuePath(hKey, "IPADDRESS");
				}
			} else {
				using (RegistryKey hKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\" + p.pDescription)) {
					path = GetPortNamePath(hKey, p.pPortName);
				}
				if (path == null) {
					return path;
				}
				using (RegistryKey hKey = Registry.LocalMachine.OpenSubKey(path)) {
					return GetPortValuePath(hKey, "IPADDRESS");
				}
			}
		}
	
		/// <summary>
		/// IPアドレスのパスを取得する。
		/// </summary>
		private String GetPortNamePath(RegistryKey hKey, String target_name) {
			// Depth-first search for a subkey named exactly target_name, descending only into keys
			// that have subkeys. Returns its path relative to HKEY_LOCAL_MACHINE, or null.
			String path = null;
			if (hKey != null) {

				foreach (String sKey in hKey.GetSubKeyNames()) {

					// Stops the scan once a recursive call into an earlier sibling has found the
					// key.
					if (path != null) break;

					if (sKey.Equals(target_name)) {
						// Cutting at the first backslash drops the hive name. For example, Name
						// "HKEY_LOCAL_MACHINE\SYSTEM\Ports" with target "IP_1" gives
						// "SYSTEM\Ports\IP_1", the form OpenSubKey on LocalMachine expects.
						path = hKey.Name.Substring(hKey.Name.IndexOf(@"\") + 1) + @"\" + target_name;
						break;
					}

					using (RegistryKey childKey = hKey.OpenSubKey(sKey)) {
						if (childKey.SubKeyCount > 0) {
							path = GetPortNamePath(childKey, target_name);
						}
					}
				}
			}
			return path;
		}

		/// <summary>
		/// IPアドレスのパスを取得する。
		/// </summary>
		private String GetPortValuePath(RegistryKey hKey, String target_name) {
			// Checks this key's value names case-insensitively before searching children
			// depth-first, so the shallowest matching key on the first branch wins.
			String path = null;
			if (hKey != null) {
				foreach (String valueName in hKey.GetValueNames()) {
					if (valueName != null && target_name.ToUpper().Equals(valueName.ToUpper())) {
						path = hKey.Name.Substring(hKey.Name.IndexOf("\\") + 1);
						break;
					}
				}
				if (path == null) {
					foreach (String sKey in hKey.GetSubKeyNames()) {
						using (RegistryKey childKey = hKey.OpenSubKey(sKey)) {
							path = GetPortValuePath(childKey, target_name);
						}
						if (path != null) {
							break;
						}
					}
				}
			}
			return path;
		}

		/// <summary>
		/// IPアドレスを取得する。
		/// </summary>
		private String GetIPAddr(String path) {
			if (path != null) {
				using (RegistryKey hKey = Registry.LocalMachine.OpenSubKey(path)) {
					String ip_addr = (String)hKey.GetValue("IPADDRESS");
					String host_name = (String)hKey.GetValue("HOSTNAME");
					// A non-empty HOSTNAME is returned in preference to IPADDRESS, so ip_addr can
					// hold a host name.
					if (host_name != null && host_name != "") {
						return host_name;
					}
					return ip_addr;
				}
			} else {
				return null;
			}
		}

		/// <summary>
		/// IPアドレスを取得する。
		/// </summary>
		private String GetIPAddr(String port_name, PORT_INFO[] ports) {
			String result = null;
			foreach (PORT_INFO port in ports) {
				if (port.pPortName == port_name) {
					result = port.ip_addr;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// ポート情報。
		/// </summary>
		private struct PORT_INFO {
			/// <summary>
			/// The first four fields come from a ListPorts row. EnumPortsEx fills ip_subkey_path
			/// and ip_addr.
			/// </summary>
			public String pPortName;
			public String pDescription;
			public String pMonitorName;
			public String fPortType;
			public String ip_subkey_path;
			public String ip_addr;
		}
	}
}
