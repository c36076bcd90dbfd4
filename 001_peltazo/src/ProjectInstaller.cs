/*
 * Registers the program as an automatically starting Windows service running as LocalSystem, and
 * manages what surrounds it from the install and uninstall events. After registration, a handler
 * adds a Windows Firewall entry for the service executable, makes the service interactive through
 * the Service Control Manager, then starts it. Before uninstall, the service is stopped and the
 * firewall entry is removed. Both firewall steps find the executable through WMI, so the service
 * must still be registered when they run.
 */
namespace peltazo {
	using NetFwTypeLib;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Configuration.Install;
	using System.Linq;
	using System.Management;
	using System.ServiceProcess;
	using System.Runtime.InteropServices;

	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer {

		private System.ComponentModel.IContainer components = null;
		private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
		private System.ServiceProcess.ServiceInstaller serviceInstaller1;

		public ProjectInstaller() {
			InitializeComponent();
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the two child installers. The process installer uses the LocalSystem account, so
		/// no user name or password is supplied. The service installer registers
		/// Service.SERVICE_NAME with automatic start and wires its handlers. The base class runs
		/// Installers in list order.
		/// </summary>
		private void InitializeComponent() {
			this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
			// 
			// serviceProcessInstaller1
			// 
			this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.serviceProcessInstaller1.Password = null;
			this.serviceProcessInstaller1.Username = null;
			this.serviceProcessInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceProcessInstaller1_AfterInstall);
			// 
			// serviceInstaller1
			// 
			this.serviceInstaller1.Description = "PELTAZO Service Lite - 自動連携サービス (Contoso Ltd)";
			this.serviceInstaller1.DisplayName = "PELTAZO Service Lite";
			this.serviceInstaller1.ServiceName = Service.SERVICE_NAME;
			this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			this.serviceInstaller1.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller1_BeforeUninstall);
			this.serviceInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller1_AfterInstall);
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
				this.serviceProcessInstaller1,
				this.serviceInstaller1});
		}

		#region WindowAPI_サービスの対話をサービスに許可するを有効にする

		public struct SERVICE_DESCRIPTION {
			public string lpDescription;
		}

		public struct SERVICE_FAILURE_ACTIONS {
			public int dwResetPeriod;
			public string lpRebootMsg;
			public string lpCommand;
			public int cActions; // This refers to the number of elements that the buffer in the SC_HANDLE param actually contains, not to the buffer size.
			public int lpsaActions; // Memory Address...In our case it should be IntPtr.Zero since we don't want to restart the computer if our service stops.
		}

		private const int SC_MANAGER_ALL_ACCESS = 983103;
		private const int SERVICE_ALL_ACCESS = 983551;
		private const int SERVICE_CONFIG_DESCRIPTION = 0x1;
		private const int SERVICE_CONFIG_FAILURE_ACTIONS = 0x02;
		private const int SERVICE_NO_CHANGE = -1;
		private const int ERROR_ACCESS_DENIED = 0x5;
		private const int SERVICE_WIN32_OWN_PROCESS = 0x00000010;
		private const int SERVICE_INTERACTIVE_PROCESS = 0x00000100;

		[DllImport("advapi32.dll", EntryPoint = "OpenSCManager")]
		public static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, Int32 dwDesiredAccess);
		[DllImport("advapi32.dll", EntryPoint = "OpenService")]
		public static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, Int32 dwDesiredAccess);
		[DllImport("advapi32.dll", EntryPoint = "LockServiceDatabase")]
		public static extern IntPtr LockServiceDatabase(IntPtr hSCManager);

		/// <summary>
		/// ChangeServiceFailureActions and ChangeServiceDescription bind to the same
		/// ChangeServiceConfig2 entry point under two names, so each can marshal its own structure
		/// by reference.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig2")]
		public static extern bool ChangeServiceFailureActions(IntPtr hService, int dwInfoLevel, [MarshalAs(UnmanagedType.Struct)] ref SERVICE_FAILURE_ACTIONS lpInfo);
		[DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig2")]
		public static extern bool ChangeServiceDescription(IntPtr hService, int dwInfoLevel, [MarshalAs(UnmanagedType.Struct)] ref SERVICE_DESCRIPTION lpInfo);
		/// <summary>
		/// Each pointer argument passed as IntPtr.Zero leaves that setting unchanged, so the caller
		/// can alter only the service type.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfigW")]
		public static extern bool ChangeServiceConfig(IntPtr hService, int dwServiceType, int dwStartType, int dwErrorControl, IntPtr pBinaryPathName, IntPtr pLoadOrderGroup, IntPtr pdwTagId, IntPtr pDependencies, IntPtr pServiceStartName, IntPtr pPassword, IntPtr pDisplayName);
		[DllImport("advapi32.dll", EntryPoint = "CloseServiceHandle")]
		public static extern bool CloseServiceHandle(IntPtr hSCObject);
		[DllImport("advapi32.dll", EntryPoint = "UnlockServiceDatabase")]
		public static extern bool UnlockServiceDatabase(IntPtr hSCManager);
		[DllImport("kernel32.dll", EntryPoint = "GetLastError")]
		public static extern int GetLastError();

		/// <summary>
		/// Runs three stages in order: firewall entry, service type, service start. A return in the
		/// second stage, after a failed open, lock or change, also skips the start. An exception
		/// there is only logged, and the start is still attempted.
		/// </summary>
		private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e) {

			// Firewall errors are swallowed without a log entry, so the later stages still run.
			try {

				AddICFEntry(Service.SERVICE_NAME);
				LogInstallMessage(System.Diagnostics.EventLogEntryType.Information, "Windows Firewall に " + Service.SERVICE_NAME + " の例外を追加");

			} catch (Exception ex) {

			}

			IntPtr SC_HANDLE = IntPtr.Zero;
			IntPtr SV_HANDLE = IntPtr.Zero;
			IntPtr lpdb = IntPtr.Zero;
			bool changed = false;

			try {
				SC_HANDLE = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);

				// A zero handle means failure. Returning here still runs the finally block but
				// leaves the service unstarted.
				if (SC_HANDLE.ToInt32() <= 0) {
					LogInstallMessage(System.Diagnostics.EventLogEntryType.Error, "Failed to Open Service Control Manager");
					return;
				}

				// The lock is held across the type change. It is released in finally before the
				// manager handle that obtained it is closed.
				lpdb = LockServiceDatabase(SC_HANDLE);
				if (lpdb.ToInt32() <= 0) {
					LogInstallMessage(System.Diagnostics.EventLogEntryType.Error, "Failed to Lock Service Database for Write");
					return;
				}
				SV_HANDLE = OpenService(SC_HANDLE, Service.SERVICE_NAME, SERVICE_ALL_ACCESS);
				if (SV_HANDLE.ToInt32() <= 0) {
					LogInstallMessage(System.Diagnostics.EventLogEntryType.Error, "Failed to Open Service ");
					return;
				}

				// Only the service type changes: 0x10 | 0x100 = 0x110, an own-process service that
				// may interact with the desktop. The interactive flag is accepted only for
				// LocalSystem services, which the process installer sets.
				changed = ChangeServiceConfig(
					SV_HANDLE,
					SERVICE_WIN32_OWN_PROCESS | SERVICE_INTERACTIVE_PROCESS,
					SERVICE_NO_CHANGE,
					SERVICE_NO_CHANGE,
					IntPtr.Zero,
					IntPtr.Zero,
					IntPtr.Zero,
					IntPtr.Zero,
					IntPtr.Zero,
					IntPtr.Zero,
					IntPtr.Zero);

				if (changed == false) {
					LogInstallMessage(System.Diagnostics.EventLogEntryType.Error, "デスクトップとの対話をサービスに許可を（Y）に出来ませんでした");
					return;
				}

			} catch (Exception ex) {
				LogInstallMessage(System.Diagnostics.EventLogEntryType.Error, ex.Message);
			} finally {
				// Runs on every path, including the early returns. Each handle is reset to zero
				// once it is closed.
				if (SC_HANDLE != System.IntPtr.Zero) {
					if (lpdb != System.IntPtr.Zero) {
						UnlockServiceDatabase(lpdb);
						lpdb = System.IntPtr.Zero;
					}
					CloseServiceHandle(SC_HANDLE);
					SC_HANDLE = System.IntPtr.Zero;
				}
				if (SV_HANDLE != System.IntPtr.Zero) {
					CloseServiceHandle(SV_HANDLE);
					SV_HANDLE = System.IntPtr.Zero;
				}
			}
			ServiceController sc = null;
			try {
				// The three-argument TimeSpan constructor takes hours, minutes and seconds, so the
				// wait limit is 15000 seconds.
				TimeSpan _time_out = new TimeSpan(0, 0, 15000);
				sc = new ServiceController(Service.SERVICE_NAME);
				// A start failure, an already running service, or a timeout while waiting for
				// Running all land in the catch, which logs an error.
				sc.Start();
				sc.WaitForStatus(ServiceControllerStatus.Running, _time_out);
				LogInstallMessage(System.Diagnostics.EventLogEntryType.Information, "MELNETRA Lite Service Started");
			} catch (Exception ex) {
				LogInstallMessage(System.Diagnostics.EventLogEntryType.Error, "MELNETRA Lite Service cannot Start after install");
			} finally {
				if (sc != null) {
					sc.Close();
				}
			}
		}

		#endregion

		/// <summary>
		/// Stops the service only when it is neither stopped nor stopping, and does not wait for it
		/// to halt. Each step has its own try, so a stop failure, such as a service that cannot be
		/// found, is logged as a warning and removal is still attempted.
		/// </summary>
		private void serviceInstaller1_BeforeUninstall(object sender, InstallEventArgs e) {

			try {
				ServiceController sc = new ServiceController(Service.SERVICE_NAME, ".");
				if (!sc.Status.Equals(ServiceControllerStatus.Stopped) && !sc.Status.Equals(ServiceControllerStatus.StopPending)) {
					sc.Stop();
				}
				sc.Close();
			} catch (Exception ex) {
				LogInstallMessage(System.Diagnostics.EventLogEntryType.Warning, Service.SERVICE_NAME + ":" + ex.ToString());
			}

			try {
				// RemoveICFEntry looks up the executable through WMI, which works here because the
				// service is still registered before uninstall.
				RemoveICFEntry(Service.SERVICE_NAME);
				LogInstallMessage(System.Diagnostics.EventLogEntryType.Information, "Windows Firewall から " + Service.SERVICE_NAME + " の例外を削除");
			} catch (Exception ex) {
				LogInstallMessage(System.Diagnostics.EventLogEntryType.Warning, Service.SERVICE_NAME + ":" + ex.ToString());
			}

		}

		private void serviceProcessInstaller1_BeforeUninstall(object sender, InstallEventArgs e) {
		}

		private void serviceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e) {
		}

		/// <summary>
		/// Writes to the Application event log under one fixed source name. WriteEntry registers
		/// that source if it is missing.
		/// </summary>
		private void LogInstallMessage(System.Diagnostics.EventLogEntryType type, string message) {
			System.Diagnostics.EventLog.WriteEntry("PELTAZO Service Lite", message, type);
		}

		private static string GetServicePath(string serviceName) {
			// Backslashes and double quotes are escaped for the WQL string literal, so a name a"b
			// is sent as a\"b. A null name searches for the empty name.
			string escapedName = (serviceName ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
			using (ManagementObjectSearcher searcher =
					new ManagementObjectSearcher("SELECT PathName FROM Win32_Service WHERE Name =\"" + escapedName + "\"")) {
				foreach (ManagementObject ret in searcher.Get()) {
					string path = (string)ret["PathName"];
					// A path that starts with a quote, such as "C:\Svc\app.exe", loses its first
					// and last characters and becomes C:\Svc\app.exe. An unquoted path is returned
					// unchanged.
					int index = path.IndexOf('"');
					if (index == 0) {
						path = path.Substring(1, path.Length - 2);
					}
					// The first matching row is returned. When no service matches,
					// FileNotFoundException is thrown.
					return path;
				}
			}
			throw new System.IO.FileNotFoundException("Service not found.");
		}

		/// <summary>
		/// Adds the service executable to the authorized applications of the current firewall
		/// profile. Any failure is thrown as an Exception.
		/// </summary>
		private static void AddICFEntry(string serviceName) {
			string servicePath = GetServicePath(serviceName);

			// Retrieve the Firewall Manager class
			Type typeManager = Type.GetTypeFromProgID("HNetcfg.FwMgr");
			// Only the profile that is current at call time receives the entry.
			NetFwTypeLib.INetFwMgr manager = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(typeManager);
			if (manager != null) {
				// Retrieve the local firewall profile
				NetFwTypeLib.INetFwProfile profile = manager.LocalPolicy.CurrentProfile;
				if (profile != null) {

					// Add the application specific exception here
					try {

						// Retrieve the Authorized Application class
						Type typeApp = Type.GetTypeFromProgID("HNetcfg.FwAuthorizedApplication");
						NetFwTypeLib.INetFwAuthorizedApplication app = (NetFwTypeLib.INetFwAuthorizedApplication)Activator.CreateInstance(typeApp);

						// The entry carries the service name and image path, is enabled, and
						// accepts IPv4 and IPv6 from every remote address.
						app.Name = serviceName;
						app.ProcessImageFileName = servicePath;
						app.Enabled = true;
						app.IpVersion = NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;
						app.Scope = NetFwTypeLib.NET_FW_SCOPE_.NET_FW_SCOPE_ALL;

						profile.AuthorizedApplications.Add(app);

					} catch (Exception ex) {
						throw new Exception("Couldn't create entry in firewall" + ex.Message, ex);
					} finally {
						System.Runtime.InteropServices.Marshal.ReleaseComObject(manager);
					}
				} else {
					throw new Exception("Couldn't get firewall profile");
				}
			} else {
				throw new Exception("Couldn't get firewall manager");
			}
		}

		// Remove the application from the list of allowed applications
		private static void RemoveICFEntry(string serviceName) {

			// Removal is keyed by image file name, so the path resolved here must match the one
			// used by AddICFEntry.
			string servicePath = GetServicePath(serviceName);

			// Retrieve the Firewall Manager class
			Type typeManager = Type.GetTypeFromProgID("HNetcfg.FwMgr");
			NetFwTypeLib.INetFwMgr manager = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(typeManager);
			if (manager != null) {
				// Retrieve the local firewall profile
				NetFwTypeLib.INetFwProfile profile = manager.LocalPolicy.CurrentProfile;
				if (profile != null) {
					try {
						profile.AuthorizedApplications.Remove(servicePath);

					} catch (Exception ex) {
						throw new Exception("Couldn't remove entry from firewall" + ex.Message, ex);
					} finally {
						System.Runtime.InteropServices.Marshal.ReleaseComObject(manager);
					}
				} else {
					throw new Exception("Couldn't get firewall profile");
				}
			} else {
				throw new Exception("Couldn't get firewall manager");
			}
		}
	}
}
