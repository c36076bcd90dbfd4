/*
 * Provides the result type and the job helpers that LogSaver calls. LogSaveResult carries a job
 * name, a success flag, and either a message or an exception. MfpLogUtil copies the newest
 * matching files from the documents folder. Netstat and ServiceState write command output to text
 * files through ProgramOutputSaver. That class runs a process, streams both of its output channels
 * into one writer and rethrows the first error after the process ends. Each public job method
 * catches its exceptions and returns them as a failed LogSaveResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace peltazo.tools
{

	public class LogSaveResult
	{
		private string job;
		private bool status;
		private string errorMessage;
		private Exception exception;

		public LogSaveResult(string job, bool status, string errorMessage)
		{
			this.job = job;
			this.status = status;
			this.errorMessage = errorMessage;
		}

		public LogSaveResult(string job, bool status, Exception ex)
		{
			this.job = job;
			this.status = status;
			this.exception = ex;
		}

		public LogSaveResult(string job)
			: this(job, true, String.Empty)
		{
		}


		public string JobName
		{
			get { return this.job; }
		}

		public bool Status
		{
			get { return this.status; }
		}

		/// <summary>
		/// Prefers the exception's Message, so results built with an exception report it here. The
		/// one-argument constructor gives an empty message.
		/// </summary>
		public string ErrorMessage
		{
			get {
				if (exception == null) {
					return this.errorMessage;
				} else {
					return exception.Message;
				}
			}
		}

		public Exception Exception
		{
			get { return this.exception; }
		}
	}

	public class MfpLogUtil
	{
		private const int MAX_FILES = 5;
		private string mydocFolder;

		public MfpLogUtil(string mydocFolder) {
			this.mydocFolder = mydocFolder;
		}

		public LogSaveResult SaveSetting(string folderName)
		{
			// Setting files are matched by name: systemsetting.txt and systemsetting-12.txt pass,
			// while systemsetting-0.txt does not, because the number must start with 1 to 9.
			return Save(folderName, "MFPSetting", "*.txt", "^systemsetting(?:-([1-9][0-9]?))?\\.txt", "MFP設定保存");
		}

		public LogSaveResult SaveLog(string folderName)
		{
			return Save(folderName, "MFPLog", "*.log", @"^([0-9]{8}-[0-9]{6})\.log$", "MFPログ保存");
		}

		/// <summary>
		/// Lists files by glob in the documents folder and keeps those whose name matches the
		/// regex. It sorts them newest first by LastWriteTimeUtc and copies up to MAX_FILES into
		/// the subfolder, overwriting files of the same name. With seven matches, the five most
		/// recent are copied. With none, a failed result with a message is returned, and the
		/// subfolder has been created anyway.
		/// </summary>
		private LogSaveResult Save(string folderName, string subFolder, string glob, string regex, string jobName)
		{
			try {
				DirectoryInfo saveFolderInfo = new DirectoryInfo(folderName);
				DirectoryInfo destInfo = saveFolderInfo.CreateSubdirectory(subFolder);

				DirectoryInfo sourceInfo = new DirectoryInfo(mydocFolder);
				FileInfo[] fileInfos = sourceInfo.GetFiles(glob);

				Regex reg = new Regex(regex);
				List<FileInfo> list = new List<FileInfo>();
				foreach (FileInfo fileInfo in fileInfos) {
					Match m = reg.Match(fileInfo.Name);
					if (m.Success) {
						list.Add(fileInfo);
					}
				}
				if (list.Count == 0) {
					return new LogSaveResult(jobName, false, "ファイルが見つかりませんでした。");
				}

				list.Sort(delegate(FileInfo f1, FileInfo f2) {
					return -DateTime.Compare(f1.LastWriteTimeUtc, f2.LastWriteTimeUtc);
				});

				int num = Math.Min(list.Count, MAX_FILES);
				for (int i = 0; i < num; ++i) {
					FileInfo fileInfo = list[i];
					fileInfo.CopyTo(destInfo.FullName + "\\" + fileInfo.Name, true);
				}

				return new LogSaveResult(jobName);
			}
			catch (Exception e) {
				return new LogSaveResult(jobName, false, e);
			}
		}
	}

	public class Netstat
	{
		private const int WAIT_TIME_MSEC = 15000;

		public LogSaveResult GetNetworkStatus(string folderName)
		{
			string title = "ネットワーク状態取得";
			// folderName must end with a separator, as LogSaver's save path does, because the file
			// name is appended directly.
			string filePath = folderName + @"NetStat.txt";

			try {
				using (StreamWriter writer = new FileInfo(filePath).CreateText())
				{
					ProgramOutputSaver saver = new ProgramOutputSaver(writer);
					saver.Start(Environment.SystemDirectory + @"\netstat.exe", "/ano", WAIT_TIME_MSEC);
					writer.Close();
				}
				return new LogSaveResult(title);
			}
			catch (Exception e) {
				return new LogSaveResult(title, false, e);
			}
		}

	}

	public class ProgramOutputSaver
	{
		/// <summary>
		/// Keeps only the first exception and ignores later ones. It is shared by the output
		/// callbacks and Start, hence the lock.
		/// </summary>
		System.Exception _exception = null;
		private System.Exception Exception
		{
			get {
				lock (this) {
					return this._exception;
				}
			}
			set {
				lock (this) {
					if (_exception == null) {
						this._exception = value;
					}
				}
			}
		}
		
		StreamWriter writer;
		public ProgramOutputSaver(StreamWriter writer)
		{
			this.writer = writer;
		}

		/// <summary>
		/// Handles both standard output and standard error, which can arrive on different threads,
		/// so writes are serialized on the writer. Once an error is stored, further lines are
		/// dropped.
		/// </summary>
		private void DataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
		{
			if (this.Exception != null) return;
			try {
				lock (writer) {
					writer.WriteLine(e.Data);
				}
			} catch (Exception ex) {
				this.Exception = ex;
			}
		}

		public void Start(string cmd, string arg, int waitMsec)
		{
			System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
			info.CreateNoWindow = true;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.FileName = cmd;
			info.Arguments = arg;
			using (System.Diagnostics.Process p = new System.Diagnostics.Process()) {
				p.StartInfo = info;
				p.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(DataReceived);
				p.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(DataReceived);
				p.Start();
				p.BeginErrorReadLine();
				p.BeginOutputReadLine();
				// On timeout the error is stored first, then the process is killed and awaited.
				// Failures of either step are swallowed, so the timeout is what Start throws.
				if (!p.WaitForExit(waitMsec)) {
					this.Exception = new TimeoutException("プログラムが時間内に終了しませんでした。");
					try {
						p.Kill();
					} catch {
					}
					try {
						p.WaitForExit();
					} catch {
					}
				} else {
					// The parameterless wait also waits for the redirected streams to finish, so
					// every output line is written before the process is disposed.
					p.WaitForExit();	// to raise DataReceived event
				}
			}
			// The stored exception is never cleared, so any later Start on the same instance would
			// throw it again.
			if (this.Exception != null) throw this.Exception;
		}
	}

	public class ServiceState
	{
		private const int WAIT_TIME_MSEC = 5000;

		public LogSaveResult GetServiceState(string folderName)
		{
			string title = "サービス状態取得";
			string filePath = folderName + @"ServiceStat.txt";

			try {
				using (StreamWriter writer = new FileInfo(filePath).CreateText())
				{
					ProgramOutputSaver p = new ProgramOutputSaver(writer);
					string cmd = Environment.SystemDirectory + @"\sc.exe";
					// Both queries write into the same file in turn, each with its own 5-second
					// limit. If the first throws, the second does not run and the whole job is
					// reported as failed.
					p.Start(cmd, "queryex MELNETRA", WAIT_TIME_MSEC);
					p.Start(cmd, "queryex JCasterAuto", WAIT_TIME_MSEC);
					writer.Close();
				}
				return new LogSaveResult(title);
			}
			catch (Exception e) {
				return new LogSaveResult(title, false, e);
			}
		}
	}
}
