/*
 * Collects diagnostics into one new folder under a chosen path: event logs, system information,
 * two configuration files, MFP setting and log files, firewall, netstat and service output. Each
 * job's LogSaveResult is added in order to the results field. After the jobs, Save(List) appends
 * one line per result to Result.txt in that folder, and ShowResultDialog reports the failures in a
 * message box. The private helpers read the folder from savePath, so Save(string, string) must set
 * it before they run.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Peltazo.Logging;

namespace peltazo.tools
{
	/// <summary>
	/// あるフォルダに自動でログを保存するクラス
	/// </summary>
	public class LogSaver
	{
		/// <summary>
		/// Filled by Save(string, string) and never cleared, so a second call on the same instance
		/// also reports the earlier jobs.
		/// </summary>
		private List<LogSaveResult> results;
		private string savePath;

		/// <summary>
		/// Passed to the three SystemInfo calls for OS version, framework versions and ipconfig, so
		/// all three get the same file name.
		/// </summary>
		private string SYSTEMINFO_FILENAME = "SystemInfo.txt";

		public LogSaver()
		{
			this.results = new List<LogSaveResult>();
		}

		/// <summary>
		/// 指定のフォルダにログを保存する
		/// </summary>
		public void Save(string path, string newFolderName)
		{
			// Ends with a backslash because the jobs append file and folder names directly; for
			// example, C:\Logs and Run1 give C:\Logs\Run1\.
			this.savePath = path + @"\" + newFolderName + @"\";
			
			// 3種のイベントログを取得
			this.results.Add(SystemInfo.CopyEventLog("Application", this.savePath));
			this.results.Add(SystemInfo.CopyEventLog("System", this.savePath));
			this.results.Add(SystemInfo.CopyEventLog("Security", this.savePath));
			
			LogSaveResult result;

			// os versionを取得
			result = SaveOsVersion();
			this.results.Add(result);

			// .NET Framework versionを取得
			result = this.SaveFrameworkVersions();
			this.results.Add(result);

			// ipconfigを取得
			result = SaveIpconfig();
			this.results.Add(result);
						
			// 各種jafファイルをコピー
			this.results.Add(SaveMELNETRAConf("PELTAZO.xml", savePath));
			this.results.Add(SaveMELNETRAConf("LinkApp.xml", savePath));

			// MFP設定ファイル、ログファイルをコピー
			MfpLogUtil mfpLogUtil = new MfpLogUtil(Program.MyDocumentFolder);
			this.results.Add(mfpLogUtil.SaveSetting(savePath));		// MFP設定ファイル
			this.results.Add(mfpLogUtil.SaveLog(savePath));		// MFPログ

			// ファイアウォール情報取得
			FirewallInfo firewallInfo = new FirewallInfo();
			this.results.Add(firewallInfo.SaveFirewallInfo(savePath));

			// ネットワーク状態取得
			Netstat netstat = new Netstat();
			this.results.Add(netstat.GetNetworkStatus(savePath));

			// サービス状態取得
			ServiceState serviceState = new ServiceState();
			this.results.Add(serviceState.GetServiceState(savePath));

			// Runs after every job so that Result.txt lists each of them. Its own result is added
			// afterwards, so it appears only in the dialog, not in the file.
			result = this.Save(this.results);
			this.results.Add(result);
			
			// 結果ダイアログ表示
			this.ShowResultDialog(this.results, newFolderName);
		}



		/// <summary>
		/// Opens Result.txt in append mode with UTF-8, so an existing file in the folder keeps its
		/// lines. A failure writes the exception's text when there is one and ErrorMessage
		/// otherwise. An IOException while writing is logged and returned as a failed result.
		/// </summary>
		private LogSaveResult Save(List<LogSaveResult> results)
		{
			string filename = "Result.txt";

			
			using (StreamWriter writer = new StreamWriter(this.savePath + filename, true, Encoding.UTF8)) {
				try {
					foreach (LogSaveResult result in results) {
						if (!result.Status) {
							Exception exc = result.Exception;
							if (exc == null) {
								writer.WriteLine(result.JobName + ", NG, " + result.ErrorMessage);
							} else {
								writer.WriteLine(result.JobName + ", NG, " + exc);
							}
						} else {
							writer.WriteLine(result.JobName + ", OK");
						}
					}
				} catch (IOException e) {
					logger.Error(e);
					return new LogSaveResult("ログ一括取得", false, e);
				}
				return new LogSaveResult("ログ一括取得");
			}
		}

		/// <summary>
		/// Lists each failed job by name and ErrorMessage, which is the exception message when an
		/// exception was stored. Any failure switches the box to the Stop icon.
		/// </summary>
		private void ShowResultDialog(List<LogSaveResult> results, string newFolderName)
		{
			StringBuilder errBuilder = new StringBuilder();
			foreach (LogSaveResult result in results) {
				if (!result.Status) {
					errBuilder.Append(result.JobName + ": " + result.ErrorMessage + Environment.NewLine);
				}
			}

			String message = "フォルダー \"" + newFolderName + "\" に保存しました。" + Environment.NewLine + Environment.NewLine;

			if (errBuilder.Length >= 1) {
				message += "以下のエラーが発生しました。" + Environment.NewLine + errBuilder.ToString();
				System.Windows.Forms.MessageBox.Show(message, "管理ツール", System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Stop);
			} else {
				System.Windows.Forms.MessageBox.Show(message, "管理ツール", System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.None);
			}
		}

		/// <summary>
		/// OS Versionの取得
		/// </summary>
		private LogSaveResult SaveOsVersion()
		{
			try {
				SystemInfo.GetOsInfo(this.savePath, this.SYSTEMINFO_FILENAME);
			}
			catch (Exception e) {
				return new LogSaveResult("OSバージョン取得", false, e);
			}
			return new LogSaveResult("OSバージョン取得");
		}

		/// <summary>
		/// .NET Framework Versionの取得
		/// </summary>
		private LogSaveResult SaveFrameworkVersions()
		{
			try {
				SystemInfo.GetNETFrameworkVersion(this.savePath, this.SYSTEMINFO_FILENAME);
			}
			catch (Exception e) {
				return new LogSaveResult(".NET Frameworkバージョン取得", false, e);
			}
			return new LogSaveResult(".NET Frameworkバージョン取得");
		}

		/// <summary>
		/// ipconfigの取得
		/// </summary>
		private LogSaveResult SaveIpconfig()
		{
			try {
				SystemInfo.CopyIpconfig(this.savePath, this.SYSTEMINFO_FILENAME);}
			catch (Exception e) {
				return new LogSaveResult("ipconfig取得", false, e);
			}
			return new LogSaveResult("ipconfig取得");
		}

		/// <summary>
		/// PELTAZO config fileの取得
		/// </summary>
		private LogSaveResult SaveMELNETRAConf(string fileName, string savePath) {
			string title = "設定ファイル(" + fileName + ")取得";
			// Both configuration files go into a PELTAZOConf subfolder of the save folder.
			string savePathPeltazoConf = savePath + @"PELTAZOConf\";

			try {
				SystemInfo.CopyPeltazoConf(fileName, savePathPeltazoConf);
				return new LogSaveResult(title);
			}
			catch (Exception e) {
				return new LogSaveResult(title, false, e);
			}
		}



		private static readonly Logger logger = LoggerFactory.getLogger(typeof(LogSaver));
	}
}
