/*
 * Starts the administration tool as a single instance, guarded by a named mutex, and relaunches
 * itself elevated when UAC applies. The documents folder comes from the first argument, or from
 * the current user's Documents folder when there is none. It is exposed as MyDocumentFolder for
 * the log collection. Unhandled exceptions are logged through the domain handler.
 */
using System;
using Peltazo.Logging;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace peltazo.tools
{
	internal static class Program
	{
		private static string myDocumentFolder;
		private static readonly Logger logger;

		static Program()
		{
			EventLogLogger.Application = "[MTool]";
			logger = LoggerFactory.getLogger(typeof(Program));
		}

		private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception ex = e.ExceptionObject as Exception;
			if (ex != null) {
				logger.Error(ex);
			}
		}

		[STAThread]
		static void Main(string[] args)
		{
			Thread.GetDomain().UnhandledException += UnhandledException;

			try {
				using (Mutex mutex = new Mutex(false, "syberenKM管理ツール")) {
					if (mutex.WaitOne(0, false)) {
						try {
							/** UACが有効なら管理者昇格して再実行する **/
							if (Environment.OSVersion.Version.Major >= 6 && !IsAdmin() && args.Length == 0) {
								// The relaunch passes the Documents path as an argument, so the
								// elevated copy skips this branch. The mutex is released first so
								// that copy can acquire it.
								try { mutex.ReleaseMutex(); } catch {}
								RestartApplication(@"""" + Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"""");
								return;
							}
							if (args.Length > 0) {
								myDocumentFolder = args[0];

							} else {
								myDocumentFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
							}
							Application.EnableVisualStyles();
							Application.SetCompatibleTextRenderingDefault(false);
							Application.Run(new FormMTool());
						}
						finally {
							try { mutex.ReleaseMutex(); } catch {}
						}
					} else {
						// すでに起動していると分かった場合の処理
						logger.Info("既に起動されています");
						MessageBox.Show("既に起動されています",
							"管理ツール", MessageBoxButtons.OK, MessageBoxIcon.Stop);
					}
				}
			}
			catch (Exception e) {
				// Any exception that reaches here, including one from the form, is logged as a
				// warning and shown with the already-running message.
				logger.Warn(e);
				MessageBox.Show("既に起動されています",
					"管理ツール", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		public static string MyDocumentFolder
		{
			get { return myDocumentFolder; }
		}

		private static bool IsAdmin()
		{
			WindowsIdentity id = WindowsIdentity.GetCurrent();
			WindowsPrincipal p = new WindowsPrincipal(id);
			return p.IsInRole(@"BUILTIN\Administrators");
		}


		private static void RestartApplication(String arg)
		{
			ProcessStartInfo info = new ProcessStartInfo();
			info.UseShellExecute = true;
			info.WorkingDirectory = Environment.CurrentDirectory;
			info.FileName = Application.ExecutablePath;
			info.Verb = "runas";
			info.Arguments = arg;

			try {
				// A failed start, such as a declined elevation prompt, is ignored, and the
				// application exits either way.
				Process.Start(info);
			}
			catch (Exception) {
			}
			finally {
				Application.Exit();
			}
		}
	}
}
