/*
 * Gathers diagnostic data about the local Windows machine and writes it into a log folder the user
 * picks. Path checks and dialogs let the caller choose a rooted folder. CreateSaveFolders then
 * builds the target folder with PELTAZOConf and EventLog subfolders, and CopyEventLog checks that
 * the EventLog folder exists before using it. OS version text comes from GetVersionEx and, on
 * major version 6, from GetProductInfo; network and .NET details come from running ipconfig and
 * reading HKLM registry keys. The writers open the target file in append mode, so each adds its
 * own bracketed section after any written before.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Xml.XPath;
using Peltazo.Logging;

namespace peltazo.tools
{
	/// <summary>
	/// SystemInfo の概要の説明です。
	/// </summary>
	internal class SystemInfo
	{
		/// <summary>
		/// ロガー
		/// </summary>
		private static readonly Logger logger = LoggerFactory.getLogger(typeof(SystemInfo));
		
		/// <summary>
		/// OSVERSIONINFOEX構造体のサイズ
		/// http://msdn.microsoft.com/ja-jp/library/ms724833.aspx
		/// 参照
		/// </summary>
		/// 

		#region API Const

		/// <summary>
		/// OSVERSIONINFOEX構造体のサイズ
		/// </summary>
		public const short OSVERSIONINFOEX_SIZE = 156;

		/// <summary>
		/// OSVERSIONINFO構造体のサイズ
		/// </summary>
		public const short OSVERSIONINFO_SIZE = 148;

		#region GetVersionEx 関数

		#region dwPlatformId
		/// <summary>
		/// これはWin32sがインストールされたWindows 3.1以前のバージョンです。
		/// </summary>
		public const byte VER_PLATFORM_WIN32s = 0;
		/// <summary>
		/// Windows エクスプローラ4.0以降でインストールされているWindows 95, Windows 98, Windows Me
		/// </summary>
		public const byte VER_PLATFORM_WIN32_WINDOWS = 1;
		/// <summary>
		/// Windows NT または Windows 2000
		/// </summary>
		public const byte VER_PLATFORM_WIN32_NT = 2;
		#endregion dwPlatformId

		#region wSuiteMask

		/// <summary>
		/// Windows XP Home Edition
		/// </summary>
		public const short VER_SUITE_PERSONAL = 0x00000200;

		#region Windows 2000 Server

		/// <summary>
		/// Windows 2000 Datacenter Server
		/// </summary>
		public const short VER_SUITE_DATACENTER = 0x00000080;
		/// <summary>
		/// Windows 2000 Advanced Server
		/// </summary>
		public const short VER_SUITE_ENTERPRISE = 0x00000002;
		/// <summary>
		/// Windows Server 2003, Web Edition
		/// </summary>
		public const short VER_SUITE_BLADE = 0x00000400;

		#endregion Windows 2000 Server

		#endregion wSuiteMask

		#endregion GetVersionEx 関数

		#region GetProductInfo 関数

		#region Goruped by Getverision.dwMajorVersion.dwMinorVersion
		
		
		#region dwOSMajorVersion = 6, dwOSMinorversion = 0
		/// <summary>
		/// 未定義のエディション
		/// </summary>
		public const uint PRODUCT_UNDEFINED =  0x00000000;
		#endregion dwOSMajorVersion = 6, dwOSMinorversion = 0
		
		#region dwOSMajorVersion = 6, dwOSMinorversion = 1

		/// <summary>
		/// 7 Ultimate Edition
		/// </summary>
		public const uint PRODUCT_ULTIMATE = 0x00000001;

		/// <summary>
		/// 7 Home Basic Edition
		/// </summary>
		public const uint PRODUCT_HOME_BASIC = 0x00000002;

		/// <summary>
		/// 7 Home Premium Edition
		/// </summary>
		public const uint PRODUCT_HOME_PREMIUM = 0x00000003;

		/// <summary>
		/// 7 Enterprise Edition
		/// </summary>
		public const uint PRODUCT_ENTERPRISE = 0x00000004;

		/// <summary>
		/// 7 Business Edition
		/// </summary>
		public const uint PRODUCT_BUSINESS = 0x00000006;

		/// <summary>
		/// 7 Starter Edition
		/// </summary>
		public const uint PRODUCT_STARTER = 0x0000000B;

		/// <summary>
		/// 7 Professional Edition
		/// </summary>
		public const uint PRODUCT_PROFESSIONAL = 0x00000030;

		#endregion dwOSMajorVersion = 6, dwOSMinorversion = 1

		#endregion Goruped by Getverision.dwMajorVersion.dwMinorVersion
		#endregion GetProductInfo 関数

		#endregion API Const

		#region API Struct

		/// <summary>
		/// OSVERSIONINFOEX構造体
		/// </summary>
		public struct OSVERSIONINFOEX
		{
			/// <summary>
			/// Fields stay in the native declaration order so the default sequential layout matches
			/// what GetVersionExA fills; the caller has to set dwOSVersionInfoSize before the call,
			/// as OsInfo does.
			/// </summary>
			public int dwOSVersionInfoSize;
			public int dwMajorVersion;
			public int dwMinorVersion;
			public int dwBuildNumber;
			public int dwPlatformId;
			/// <summary>
			/// Held as a fixed inline buffer of 128 characters that the marshaller turns into a
			/// string, so the struct keeps a fixed size across the call.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string szCSDVersion;
			public short wServicePackMajor;
			public short wServicePackMinor;
			/// <summary>
			/// Bit flags; OsInfo tests single bits with (mask &amp; flag) == flag, so several
			/// suites can be set at once.
			/// </summary>
			public short wSuiteMask;
			public byte wProductType;
			public byte wReserved;
		}

		#endregion API Struct

		#region API

		#region イベントログ API
		/// <summary>
		/// 指定のイベントログのハンドルを開く
		/// </summary>
		/// <param name="lpUNCServerName">servername</param>
		/// <param name="lpSourceName">eventname</param>
		/// <returns></returns>
		[DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		private static extern IntPtr OpenEventLog(String lpUNCServerName, String lpSourceName);

		/// <summary>
		/// イベントログのレコードのバックアップ コピーを指定のファイルに書き込む
		/// </summary>
		/// <param name="hEventLog">OpenEventLog()の戻り値</param>
		/// <param name="lpBackupFileName">destinationpath</param>
		/// <returns></returns>
		[DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		static private extern int BackupEventLog(IntPtr hEventLog, String lpBackupFileName);

		/// <summary>
		/// 指定のイベントログのハンドルを閉じる
		/// </summary>
		/// <param name="hEventLog"></param>
		/// <returns></returns>
		[DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		static private extern int CloseEventLog(IntPtr hEventLog);
		#endregion
		#region GetVersionEx 関数
		/// <summary>
		/// 実行中のWindowsシステムのメジャーバージョンやマイナーバージョン、
		/// ビルド番号、プラットフォームに関する情報を取得する
		/// </summary>
		/// <param name="o">OSVERSIONINFOEX構造体へのポインタ</param>
		/// <returns>
		/// 成功：0以外
		/// 失敗：0
		/// </returns>
		[DllImport("kernel32.dll", EntryPoint = "GetVersionExA")]
		public static extern int GetVersionEx(ref OSVERSIONINFOEX o);


		/// <summary>
		/// オペレーティング システム (OS) のエディション情報を取得する。
		/// </summary>
		/// <param name="dwOSMajorVersion">オペレーティング システムの詳細バージョン番号。</param>
		/// <param name="dwOSMinorVersion">オペレーティング システムの詳細マイナーバージョン番号。</param>
		/// <param name="dwSpMajorVersion">オペレーティング システムのサービスパック詳細バージョン番号。</param>
		/// <param name="dwSpMinorVersion">オペレーティング システムのサービスパック詳細マイナーバージョン番号。</param>
		/// <param name="pdwReturnedProductType">オペレーティング システムのエデイション情報</param>
		/// <returns></returns>
		[DllImport("Kernel32.dll")]
		public static extern bool GetProductInfo
		(
			int dwOSMajorVersion,
			int dwOSMinorVersion,
			int dwSpMajorVersion,
			int dwSpMinorVersion,
			out uint pdwReturnedProductType
		);
		#endregion GetVersionEx 関数

		#endregion API

		/// <summary>
		/// フォルダチェック
		/// </summary>
		/// <param name="absolutePath"></param>
		/// <returns>true: exist absolutePath, false:not found absolutePath</returns>
		public static bool CheckFolder(string absolutePath)
		{
			// Any exception from the path checks is logged and reported as false, so callers only
			// ever see true or false.
			try
			{
				// Relative paths are refused even when they exist under the current directory,
				// e.g. "logs" gives false.
				if (!Path.IsPathRooted(absolutePath))
				{
					return false;
				}
				else
				{
					// A rooted path naming an existing file rather than a folder also yields false
					// here, unlike CheckPath.
					if (!Directory.Exists(absolutePath))
					{
						return false;
					}
				}
			}
			catch (Exception e)
			{
				logger.Error(e);
				return false;
			}
			return true;
		}

		/// <summary>
		/// パスチェック
		/// </summary>
		/// <param name="absolutePath"></param>
		/// <returns>true: exist path, false:not found path</returns>
		public static bool CheckPath(string absolutePath)
		{
			// Unlike CheckFolder there is no try block, so an exception from these checks reaches
			// the caller.
			if (!Path.IsPathRooted(absolutePath))
			{
				return false;
			}
			else
			{
				// Accepts either an existing folder or an existing file; the path is rejected only
				// when both lookups fail.
				if (!Directory.Exists(absolutePath)
					&& !File.Exists(absolutePath))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// ログフォルダを作る
		/// </summary>
		/// <param name="savePath">ログ保存パス</param>
		/// <param name="newFolderName">ログフォルダ</param>
		public static bool CreateSaveFolders(string savePath, string newFolderName)
		{

			// ログフォルダー名
			string EVENTLOG_OUTPUT_PATH = "EventLog" + @"\";
			// Both subfolder names end in a backslash so they can be appended straight after
			// absolutePath.
			string JAFCONF_OUTPUT_PATH = "PELTAZOConf" + @"\";
			//CreateFolder
			string absolutePath = @"\" + newFolderName + @"\";
			string message;
			try
			{
				// With savePath C:\logs and newFolderName run1 this creates C:\logs\run1\;
				// CreateDirectory also makes missing parents and leaves an existing folder as it
				// is.
				Directory.CreateDirectory(savePath + absolutePath);
			}
			catch (Exception e)
			{
				// Each step reports its failure in a message box and returns false at once, so
				// later subfolders are not attempted after an earlier one fails.
				message = "\"" + newFolderName + "\" フォルダの作成に失敗しました。" + Environment.NewLine;
				logger.Error(e);
				MessageBox.Show(message + e.Message, "管理ツール",
								   MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			try
			{
				// The conf subfolder is created before EventLog; CopyEventLog later looks for the
				// EventLog folder under the same destination.
				Directory.CreateDirectory(savePath + absolutePath + JAFCONF_OUTPUT_PATH);
			}
			catch (Exception e)
			{
				message = "\"" + "PELTAZOConf" + "\" フォルダの作成に失敗しました。" + Environment.NewLine;
				logger.Error(e);
				MessageBox.Show(message + e.Message, "管理ツール",
								   MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			try
			{
				Directory.CreateDirectory(savePath + absolutePath + EVENTLOG_OUTPUT_PATH);
			}
			catch (Exception e)
			{
				message = "\"" + "EventLog" + "\" フォルダの作成に失敗しました。" + Environment.NewLine;
				logger.Error(e);
				MessageBox.Show(message + e.Message, "管理ツール",
								   MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Opens a file picker, seeded from path when CheckPath accepts it, and returns the chosen
		/// full file name, or an empty string if the user cancels.
		/// </summary>
		public static string GetFilePathBrowserDialog(string path)
		{
			OpenFileDialog fileDialog = new OpenFileDialog();
			if (CheckPath(path))
			{
				// The file name is prefilled only for an existing file; a folder is itself the
				// starting directory.
				if (File.Exists(path))
				{
					fileDialog.FileName = Path.GetFileName(path);
				}
				// For a file the dialog starts in its parent folder, e.g. C:\logs\a.txt starts in
				// C:\logs.
				fileDialog.InitialDirectory = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
			}
			// Any result other than OK, including closing the dialog, is treated as no selection.
			if (fileDialog.ShowDialog() != DialogResult.OK)
			{
				return string.Empty;
			}
			else
			{
				return fileDialog.FileName;
			}
		}
		   

		/// <summary>
		/// ユーザーがログ保存のパスを選択できるようにするダイアログを返すメソッド<br/>
		/// </summary>
		/// <returns>選択されたパス</returns>
		public static string GetPathBrowserDialog(string selectPath)
		{
			// Lets the user pick a folder, starting from selectPath when it exists, and returns
			// the chosen path or an empty string on cancel.
			FolderBrowserDialog folderDialog = new FolderBrowserDialog();
			folderDialog.Description = "ログ保存パスを選択してください。";
			folderDialog.ShowNewFolderButton = true;
			if (!CheckPath(selectPath))
			{
				// Without a valid path the dialog starts at the desktop folder.
				folderDialog.SelectedPath =
					Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			}
			else
			{
				folderDialog.SelectedPath = selectPath;
			}
			// Rooting the tree at the desktop lets the start folder chosen above be shown within
			// it.
			folderDialog.RootFolder = Environment.SpecialFolder.Desktop;

			if (folderDialog.ShowDialog() != DialogResult.OK)
			{
				return string.Empty;
			}
			else
			{
				return folderDialog.SelectedPath;
			}
		}

		/// <summary>
		/// Opens the named event log on the local machine (null server name), writes a backup of
		/// its records to fileName, and closes the handle in every case; a failed open or backup is
		/// raised as a Win32Exception carrying the last Win32 error code.
		/// </summary>
		private static void SaveEventLog(string jobName, string eventName, string fileName)
		{

			// イベントログのハンドルを取得する
			IntPtr logHandle = SystemInfo.OpenEventLog(null, eventName);
			if (logHandle == IntPtr.Zero)
			{
				// GetLastWin32Error gives a value here because the imports set SetLastError, and
				// it has to be read straight after the failing call.
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}

			try
			{
				// イベントログのレコードをファイルにバックアップする
				int ret = SystemInfo.BackupEventLog(logHandle, fileName);
				if (ret == 0)
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
			}
			finally
			{
				// Runs even when the backup throws, so the handle opened above is released on both
				// paths.
				SystemInfo.CloseEventLog(logHandle);
			}
		}

		/// <summary>
		/// Joins messages with a comma separator: "" plus "a" gives "a", then "a" plus "b" gives
		/// "a, b".
		/// </summary>
		private static string AddErrMsg(string errMsg, string addMsg)
		{
			if (errMsg.Length >= 1)
			{
				errMsg += ", ";
			}
			errMsg += addMsg;
			return errMsg;
		}

		const string ERRMSG_NOT_FOLDER = "指定されたフォルダが見つかりませんでした。";

		/// <summary>
		/// 指定したイベントログを保存先のEventLogフォルダに保存します。
		/// </summary>
		/// <param name="eventType">イベントログ名</param>
		/// <param name="destPath">保存先パス</param>
		public static LogSaveResult CopyEventLog(string eventType, string destPath)
		{
			// destPath is concatenated directly, so it must end with a backslash: destPath
			// C:\logs\run1\ and eventType Application give C:\logs\run1\EventLog\Application.evt.
			string eventOutputPath = destPath + "EventLog" + @"\";
			string jobName = eventType + "ログ保存";
			
			// When the EventLog folder is missing, a failed result with the fixed not-found
			// message is returned without touching the event log.
			if (!SystemInfo.CheckPath(eventOutputPath))
			{
				return new LogSaveResult(jobName, false, ERRMSG_NOT_FOLDER);
			}

			try
			{
				// イベントログ保存
				SaveEventLog(jobName, eventType, eventOutputPath + eventType + ".evt");
				return new LogSaveResult(jobName);
			}
			catch (Exception e)
			{
				// Errors from opening or backing up the log are returned inside the result instead
				// of being thrown.
				return new LogSaveResult(jobName, false, e);
			}
		}

		/// <summary>
		/// 指定したファイルをコピーします。
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="destPath"></param>
		public static void CopyPeltazoConf(string fileName, string destPath)
		{
			// 製品のconfがあるフォルダを取得する
			string appPath = Path.GetDirectoryName
									   (System.Reflection.Assembly.GetExecutingAssembly().Location);
			// 決まったディレクトリへのパスを取得する。
			string productConfPath = appPath + @"\..\conf\";
			// The source is the conf folder beside the folder holding the running assembly, e.g.
			// an assembly in C:\App\bin reads from C:\App\bin\..\conf\; File.Copy without the
			// overwrite flag throws if the destination file exists, and this method lets every
			// exception reach the caller.
			File.Copy(productConfPath + fileName, destPath + fileName);
		}

		/// <summary>
		/// OSのバージョンなどオペレーティング システム情報を取得する。
		/// </summary>
		/// <returns>OSのバージョンなどオペレーティングシステムの情報</returns>
		public static string OsInfo()
		{
			// Builds one line from the edition text, the service pack text, and then the platform
			// label with major.minor.build in brackets.
			OSVERSIONINFOEX vi = new OSVERSIONINFOEX();
			// The size field tells the API which structure version is being passed; the extended
			// size is tried first.
			vi.dwOSVersionInfoSize = OSVERSIONINFOEX_SIZE;
			int ret = GetVersionEx(ref vi);
			if (ret == 0)
			{
				// If the extended call fails, the call is repeated with the size of the basic
				// structure.
				vi.dwOSVersionInfoSize = OSVERSIONINFO_SIZE;
				GetVersionEx(ref vi);
			}

			// Stays Unknown Windows for any platform, major or minor version not matched below.
			string osVer = "Unknown Windows";
			uint dwReturnedProductType;
			switch (vi.dwPlatformId)
			{
				case VER_PLATFORM_WIN32_NT:
					#region Windows 2000 - Windows Server 2003
					if (vi.dwMajorVersion == 5)
					{
						switch (vi.dwMinorVersion)
						{
							case 0:
								osVer = "Windows 2000";
								// Datacenter is tested before Enterprise, so a mask with both bits
								// reports Datacenter Server; with neither bit set it is plain
								// Server.
								if ((vi.wSuiteMask & VER_SUITE_DATACENTER) == VER_SUITE_DATACENTER)
								{
									osVer += " Datacenter Server";
								}
								else if ((vi.wSuiteMask & VER_SUITE_ENTERPRISE) ==
									VER_SUITE_ENTERPRISE)
								{
									osVer += " Advanced Server";
								}
								else
								{
									osVer += " Server";
								}
								break;
							case 1:
								osVer = "Windows XP";
								// With the personal bit set, e.g. major 5 and minor 1, the text
								// becomes Windows XP Home Edition; otherwise it becomes Windows XP
								// Professional.
								if ((vi.wSuiteMask & VER_SUITE_PERSONAL) == VER_SUITE_PERSONAL)
								{
									osVer += " Home Edition";
								}
								else
								{
									osVer += " Professional";
								}
								break;
							case 2:
								// REF: http://msdn.microsoft.com/ja-jp/library/ms724833.aspx
								osVer = "Windows Server 2003";
								if ((vi.wSuiteMask & VER_SUITE_DATACENTER) == VER_SUITE_DATACENTER)
								{
									osVer += " Datacenter Edition";
								}
								else if ((vi.wSuiteMask & VER_SUITE_ENTERPRISE) ==
									VER_SUITE_ENTERPRISE)
								{
									osVer += " Enterprise Edition";
								}
								else if ((vi.wSuiteMask & VER_SUITE_BLADE) == VER_SUITE_BLADE)
								{
									// Reached only after the Datacenter and Enterprise tests fail,
									// so the blade bit alone gives Web Edition.
									osVer += " Web Edition";
								}
								else
								{
									osVer += " Standard Edition";
								}
								break;
							default:
								break;
						}
					}
					#endregion Windows 2000 - Windows Server 2003
					#region Windows Vista 以降
					else if (vi.dwMajorVersion == 6)
					{
						switch (vi.dwMinorVersion)
						{
							case 0:
								osVer = "Windows Vista";
								break;
							case 1:
								osVer = "Windows 7";
								break;
							// For other minor versions of 6, osVer stays Unknown Windows, yet the
							// edition from GetProductInfo is still appended below.
							default:
								break;
						}
						#region GetProductInfo
						// Service pack numbers are widened from short to int; the edition is
						// appended only when the call reports success.
						if (GetProductInfo(vi.dwMajorVersion, vi.dwMinorVersion,
												vi.wServicePackMajor, vi.wServicePackMinor,
												out dwReturnedProductType))
						{
							#region switch
							switch (dwReturnedProductType)
							{
								#region dwMinorVersion == 1 [windows 7所有バージョン名]

								case PRODUCT_ULTIMATE:
									osVer += " Ultimate Edition";
									break;
								case PRODUCT_HOME_BASIC:
									osVer += " Home Basic Edition";
									break;
								case PRODUCT_HOME_PREMIUM:
									osVer += " Home Premium Edition";
									break;
								case PRODUCT_ENTERPRISE:
									osVer += " Enterprise Edition";
									break;
								case PRODUCT_BUSINESS:
									osVer += " Business Edition";
									break;
								case PRODUCT_STARTER:
									osVer += " Starter Edition";
									break;
								case PRODUCT_PROFESSIONAL:
									osVer += " Professional Edition";
									break;
								#endregion dwMinorVersion == 1 [windows 7所有バージョン名]
								// Unlisted values, including PRODUCT_UNDEFINED, are shown in hex
								// padded to eight digits, e.g. 0 gives Unknown(0x00000000)
								// Edition.
								default: osVer += " Unknown(0x" + dwReturnedProductType.ToString("X8") + ") Edition";
									break;
							}
							#endregion switch
						}
						#endregion GetProductInfo
					}
					#endregion Windows Vista 以降
					break;
				default:
					break;
			}
			// The platform label is worked out apart from osVer, so a platform 1 system gives
			// Unknown Windows together with the Win32Windows label.
			string platform = "Unknown Windows";
			if (vi.dwPlatformId == VER_PLATFORM_WIN32_WINDOWS)
			{
				platform = "Win32Windows";
			}
			else if (vi.dwPlatformId == VER_PLATFORM_WIN32_NT)
			{
				platform = "Win32NT";
			}
			// For instance major 6, minor 1, build 7601, a Professional edition and service pack
			// text Service Pack 1 give Windows 7 Professional Edition Service Pack 1 (Win32NT
			// 6.1.7601).
			string result =
				osVer + " " + vi.szCSDVersion + " (" + platform + " " +
							vi.dwMajorVersion + "." + vi.dwMinorVersion + "." +
							vi.dwBuildNumber + ")";
			return result;
		}

		/// <summary>
		/// OSのバージョンなどオペレーティング システム情報をファイルに保存する。
		/// </summary>
		/// <param name="path">保存先パス</param>
		/// <param name="filename">保存先ファイル名</param>
		public static void GetOsInfo(string path, string filename)
		{
			// The OS text is built before the file is opened, so an exception inside OsInfo leaves
			// the file untouched.
			string osVer = OsInfo();
			// Append mode adds this section after whatever earlier writers put in the same file,
			// and creates the file if it is missing.
			using (StreamWriter sw = new StreamWriter(path + filename, true, System.Text.Encoding.UTF8))
			{
				sw.WriteLine("[OS Version]");
				sw.WriteLine(osVer);
				// The empty line separates this section from the next one appended.
				sw.WriteLine("");
			}
		}

		/// <summary>
		/// ipconfigの情報を取得して指定したファイルに書く
		/// </summary>
		public static void CopyIpconfig(string path, string filename)
		{

			string str_ipconfig;

			str_ipconfig = Ipconfig();
			using (StreamWriter sw = new StreamWriter(path + filename, true, System.Text.Encoding.UTF8))
			{
				// Write, not WriteLine, is used, so the command output follows the header directly
				// with no line break added here.
				sw.Write("[ipconfig]");
				sw.WriteLine(str_ipconfig);
			}
		}

		/// <summary>
		/// IPConfigコマンドをプロセスに起動し良しなにするメソッド
		/// </summary>
		/// <returns>結果文字列</returns>
		public static string Ipconfig()
		{
			//コマンドファイルの取得

			string ipconfig_path = Environment.GetFolderPath(Environment.SpecialFolder.System)

									 + @"\ipconfig.exe";

			// /all asks ipconfig for its full listing.
			string arguments = "/all";

			//プロセスの起動コマンドの設定

			ProcessStartInfo info = new ProcessStartInfo();
			info.FileName = ipconfig_path;
			info.Arguments = arguments;

			//プロセスをウインドウ表示しない
			info.CreateNoWindow = true;

			//シェルを使用しない
			info.UseShellExecute = false;

			//プロセスのの標準出力を取得する場合
			info.RedirectStandardOutput = true;

			//プロセスの起動
			Process p = Process.Start(info);

			//プロセスの標準出力を取得
			string res = p.StandardOutput.ReadToEnd();
			// Standard output is read to the end before waiting, so the child cannot stall on a
			// full output pipe while this thread waits for it to exit.
			p.WaitForExit();
			// Close frees the process resources once the process has exited.
			p.Close();
			//ipconfig出力の改行コードはで\r\rとなるため、Writeで通常改行に効かないので置換
			res = res.Replace("\r\r\n", Environment.NewLine);

			//str_ipconfigへ結果格納
			return res;

		}

		/// <summary>
		/// ローカルコンピュータ上にある特定のレジストリキーの情報を取得するメソッド
		/// </summary>
		/// <param name="path">パス</param>
		/// <param name="key">キー</param>
		/// <returns></returns>
		public static string GetRegistryHKLM(string path, string key)
		{
			// The key is opened read-only and closed once read; a missing key yields an empty
			// string rather than null.
			Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@path);

			if (regkey != null)
			{
				// A missing value comes back as null, which Convert.ToString turns into an empty
				// string; numeric values become their decimal text.
				string value = Convert.ToString(regkey.GetValue(key));
				regkey.Close();
				return value;
			}
			return string.Empty;
		}

		/// <summary>
		/// .Net Frameworkのイストールチェックを行い描き込むメソッド
		/// </summary>
		/// <param name="path"></param>
		/// <param name="filename"></param>
		public static void GetNETFrameworkVersion(string path, string filename)
		{
			// Each version adds one line of the form .NET Framework 2.0 (Install=1,SP=2), read
			// from its own registry key.
			string regInstallPath;
			string regSpPath;
			string instKey;
			string spKey;
			string result;

			// The file is opened in append mode, and all four version lines are written inside
			// this one using block.
			using (StreamWriter sw = new StreamWriter(@path + filename, true, System.Text.Encoding.UTF8))
			{
				sw.WriteLine("[.NET Framework Version]");
				//1.0, 1.1
				instKey = "Install";
				spKey = "SP";
			    //version1.1
				regInstallPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v1.1.4322";
				regSpPath = regInstallPath;
				result = ".NET Framework 1.1 " + GetNETFrameworkInfo(regInstallPath, regSpPath, instKey, spKey);
				sw.WriteLine(result);
				//2.0
				instKey = "Install";
				spKey = "SP";
				regInstallPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v2.0.50727";
				regSpPath = regInstallPath;
				result = ".NET Framework 2.0 " + GetNETFrameworkInfo(regInstallPath, regSpPath, instKey, spKey);
				sw.WriteLine(result);
				//3.0
				instKey = "InstallSuccess";
				spKey = "SP";
				regInstallPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.0\Setup";
				regSpPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.0\";
				result = ".NET Framework 3.0 " + GetNETFrameworkInfo(regInstallPath, regSpPath, instKey, spKey);
				sw.WriteLine(result);
				//3.5
				instKey = "Install";
				spKey = "SP";
				regInstallPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5";
				regSpPath = regInstallPath;
				result = ".NET Framework 3.5 " + GetNETFrameworkInfo(regInstallPath, regSpPath, instKey, spKey);
				sw.WriteLine(result);

				sw.WriteLine("");
			}
		}

		/// <summary>
		/// Reads the install and SP values and formats them as (Install=x,SP=y), passing each
		/// through GetNumber so missing entries show as 0.
		/// </summary>
		private static string GetNETFrameworkInfo(string regInstallPath, string regSpPath, string instKey, string spKey)
		{
			string installed;
			string temp;//registryから取得した文字列を一時保存
			temp = GetRegistryHKLM(regInstallPath, instKey);
			installed = "(Install=" + GetNumber(temp);
			temp = GetRegistryHKLM(regSpPath, spKey);
			installed += ",SP=" + GetNumber(temp) + ")";
			return installed;
		}

		private static string GetNumber(string value)
		{
			// A missing key or value reaches here as an empty string and is treated as 0.
			if (value == string.Empty)
			{
				value = "0";//Registry上にフォルダがない場合、同義の空文字を0にする。
			}
			string number;
			// Only the first character is tested: "3" is kept, "abc" becomes "0", and "2x" is
			// returned unchanged.
			if (char.IsNumber(value, 0))
			{
				number = value;
			}
			else
			{
				number = "0";
			}
			return number;
		}
	}
}
