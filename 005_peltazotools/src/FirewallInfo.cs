/*
 * Runs system netsh.exe firewall queries, writes their output into FirewallInfo.txt through
 * ProgramOutputSaver, and returns a LogSaveResult.
 */
using System;
using System.IO;

namespace peltazo.tools
{
	public class FirewallInfo
	{
		const int PROCESS_WAIT_MSEC = 15000;
		
		public LogSaveResult SaveFirewallInfo(string folder)
		{
			// folder is joined by plain concatenation, so it must already end with a separator.
			string fileName = folder + "FirewallInfo.txt";
			
			try {
				using (StreamWriter sw = File.CreateText(fileName)) {
					ProgramOutputSaver saver = new ProgramOutputSaver(sw);
					string path = System.Environment.SystemDirectory + @"\netsh.exe";
					
					// Major version 6 and later get the advfirewall queries; earlier versions get
					// the older state and config queries.
					if (System.Environment.OSVersion.Version.Major >= 6) {
						saver.Start(path, @"firewall show state enable", PROCESS_WAIT_MSEC);
						saver.Start(path, @"advfirewall show currentprofile", PROCESS_WAIT_MSEC);
						saver.Start(path, @"advfirewall firewall show rule name=melnetra verbose", PROCESS_WAIT_MSEC);
						saver.Start(path, @"advfirewall firewall show rule name=jcasterauto verbose", PROCESS_WAIT_MSEC);
					} else {
						saver.Start(path, @"firewall show state", PROCESS_WAIT_MSEC);
						saver.Start(path, @"firewall show config", PROCESS_WAIT_MSEC);
					}
					
					sw.Close();
				}
				
				return new LogSaveResult("ファイアウォール設定取得");
			} catch (Exception ex) {
				return new LogSaveResult("ファイアウォール設定取得", false, ex);
			}
		}
	}
}
