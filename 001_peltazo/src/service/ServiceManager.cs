/*
 * Starts and stops the service and builds its ids. Start sets the install root to the folder above
 * the executable's own and parses the configuration and link tables from its conf folder. It then
 * starts the Sequencer and opens one listener on all local addresses at the configured port and
 * backlog. Stop clears the link table, stops the Sequencer and stops every stored listener. The
 * directory getters build on the root that Start sets.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Windows.Forms;

using peltazo.service.tables;
using peltazo.service.common;
using peltazo.service.link;

namespace peltazo.service
{		
	public sealed class ServiceManager
	{
		private static int _seed = -1;
		private static DateTime dt = DateTime.Now.Date;


		public static string CreateTransactionID(string _key)
		{
			int hash = _key.GetHashCode();

			// Both branches give "-" and 15 digits: hash 42 gives "-000000000000042", and -42,
			// formatted with its own sign, gives the same text.
			return DateTime.Now.ToString("yyyyMMddHHmmsss") + 
				( (hash >= 0) ? "-" + hash.ToString("000000000000000") : hash.ToString("000000000000000") );
		}

		public static string CreateJobID()
		{
			// The counter goes back to -1 when the date changes, so the first id of each day ends
			// in "0000".
			if(!dt.Equals(DateTime.Now.Date)) {
				dt = DateTime.Now.Date;
				_seed = -1;
			}

			_seed++;
			return DateTime.Now.ToString("yyyyMMddHHmmsss") + _seed.ToString("0000");
		}

		public static void Start()
		{
			peltazo_root = ServiceManager.GetPELTAZORootDirectory();

			ConfigurationTable.INSTANCE.Parse();
			LinkTable.INSTANCE.Parse();
			
			Sequencer.INSTANCE.Start();
			ServiceManager.StartUp( ConfigurationTable.INSTANCE.CONF_BASE );
		}

		public static void Stop()
		{
			LinkTable.INSTANCE.Clear();
			Sequencer.INSTANCE.Stop();
			ServiceManager.Shutdown();
		}
		
		public static string GetBinDirectory()
		{
			return peltazo_root + "\\" + "bin";
		}
		
		public static string GetConfigurationDirectory()
		{
			return peltazo_root + "\\" + "conf";
		}
					
// private sections
//
// Start.................
		
		
		private static string peltazo_root = null;
		private static Hashtable htable = null;

		private static string GetPELTAZORootDirectory()
		{
			string old_curDir = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory( Path.GetDirectoryName( Application.ExecutablePath ) + "\\..\\" );
			string target = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory( old_curDir );
			return target ;
		}
			
		private static void StartUp(CONFIGURATION_BASE conf)
		{
			htable = new Hashtable();

			net.Listener l = new net.Listener();			
			l.Start( IPAddress.Any.ToString(), conf.port, conf.backlog);
			htable.Add( l, l);
		}

		private static void Shutdown()
		{
			if(htable != null) {

				IDictionaryEnumerator id = htable.GetEnumerator();
				while(id.MoveNext()) {
					net.Listener l = (net.Listener)id.Value;
					l.Stop();
				}
				
				htable.Clear();
				htable = null;
			}
		}
	}
}
