/*
 * Static front to Peltazo.Logging. Every overload formats a text and ends in the private Log,
 * which picks Error, Info or Warn on the named source's logger. Any failure inside the logging
 * library is swallowed there, so it does not reach the caller.
 */
using System;
using System.Diagnostics;

using peltazo.service.tables;


namespace peltazo.service.common 
{
	/// <summary>
	/// Logger の概要の説明
	/// </summary>
	public sealed class Logger
	{
		private static object log = null;
		public static object LOGGER{set{ log = value;}}

		public static void Log(string source, string p)
		{
			Log(source, p, EventLogEntryType.Information);
		}

		public static void Log(string source, string p , bool event_log)
		{
			bool debug_log = false;
			// This overload writes only when event_log is true and the DEBUG_LOG setting is on; if
			// the setting cannot be read, it counts as off.
			try     { debug_log = ConfigurationTable.INSTANCE.DEBUG_LOG; } catch { } finally
			{ if(event_log){if(debug_log){Log(source,p,EventLogEntryType.Information);}} 
			}
		}

		public static void Log(string source, Exception ex , bool event_log)
		{
			// The exception and error-code overloads are written as errors, with message and stack
			// trace, only when event_log is true.
			string p = ex.Message+"\r\n"+ex.StackTrace;
			if(event_log){		Log(source,p,EventLogEntryType.Error);}
		}
		public static void Log(string source, int error_code , string s,bool event_log)
		{
			string p = error_code.ToString() + ":" + s;
			if(event_log){		Log(source,p,EventLogEntryType.Error);}
		}
		public static void Log(string source, int error_code , Exception ex,bool event_log)
		{
			string p = error_code.ToString() + ":" + ex.Message+"\r\n"+ex.StackTrace;
			if(event_log){		Log(source,p,EventLogEntryType.Error);}
		}

		private static void Log(string source, string msg, EventLogEntryType type)
		{
			try
			{
				switch(type)
				{
					case EventLogEntryType.Error:
						Peltazo.Logging.LoggerFactory.getLogger(source).Error(msg);
						break;
					case EventLogEntryType.Information:
						Peltazo.Logging.LoggerFactory.getLogger(source).Info(msg);
						break;
					default:
						Peltazo.Logging.LoggerFactory.getLogger(source).Warn(msg);
						break;
				}
			}
			catch{}
		}
	}
}
