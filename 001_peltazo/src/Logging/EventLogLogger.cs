/*
 * Writes log messages to the Windows event log, filtered by one level that every instance shares.
 * Each public call runs its Is…Enabled test against that static level, fills any pattern through
 * MessageFormatter, and passes the text to a private Log method. That method adds the logger's
 * prefix and calls EventLog.WriteEntry with the static source name. The application name is copied
 * into the prefix at construction, while the source and the level are read again at every call, so
 * Application must be set before loggers are made.
 */
namespace Peltazo.Logging
{
	using System;
	using System.Text;
	using System.Diagnostics;

	/// <summary>
	/// Debug and Trace entries use the Information entry type, like Info, so in the event log their
	/// type does not set them apart from Info entries.
	/// </summary>
	public class EventLogLogger : Peltazo.Logging.Logger
	{
		// My Application
		private static string application = null;

		// 이벤트 로그 소스
		private static string source = "imagioKM";

		// 로깅 레벨
		private static volatile int loggingLevel = GetLoggingLevel();

		// 로그용 프리픽스
		private readonly string prefix;
		
		/// <summary>
		/// The starting level is INFO, so Debug and Trace are off until SetLoggingLevel is called.
		/// </summary>
		private static int GetLoggingLevel()
		{
			return Level.INFO.GetLevel();
		}
		
		public static void SetLoggingLevel(Level level)
		{
			// The field is volatile, so logging calls on other threads see a new level. Level.OFF
			// (0) silences every method, since the lowest test, IsErrorEnabled, needs at least 1.
			loggingLevel = level.GetLevel();
		}
		
		public static string Source
		{
			// Takes effect at the next write, including for loggers that already exist.
			set { source = value; }
		}
		
		public static string Application
		{
			// Only loggers constructed after this runs carry the name; earlier ones keep the
			// prefix they built.
			set { application = value; }
		}
		
		private static string valueOf(object o)
		{
			if (o != null)
				return o.ToString();
			return "null";
		}
		
		public EventLogLogger(string name)
		{
			// name must not be null, because LastIndexOf is called on it directly.
			string s = name;
			int i = s.LastIndexOf('.');
			// Keeps the text after the last dot, so "Peltazo.Logging.Foo" becomes "Foo". A dot at
			// index 0 is not cut, so ".Foo" stays whole, and a name with no dot is kept as is.
			if (i > 0)
				s = s.Substring(i+1);
			// With application "App" and name "a.b.Worker" the prefix is "App:Worker: "; with no
			// application it is "Worker: ".
			prefix = (application == null ? "" : application + ":") + s + ": ";
		}
		
		/// <summary>
		/// The exception's ToString text (type, message and stack trace) follows the message
		/// directly, with no separator; a null exception adds nothing.
		/// </summary>
		private void Log(EventLogEntryType type, string msg, Exception e)
		{
			StringBuilder buf = new StringBuilder();
			buf.Append(prefix);
			buf.Append(msg);
			if (e != null)
				buf.Append(e);
			
			// 이벤트 로그
			EventLog.WriteEntry(source, buf.ToString(), type);
		}
		
		/// <summary>
		/// Builds the entry from the prefix and the exception's text only, for the overloads that
		/// pass no message.
		/// </summary>
		private void Log(EventLogEntryType type, Exception e)
		{
			StringBuilder buf = new StringBuilder();
			buf.Append(prefix);
			buf.Append(e);
			
			// 이벤트 로그
			EventLog.WriteEntry(source, buf.ToString(), type);
		}
		
		// 로깅 레벨에 대한 체크 에러
		public bool IsErrorEnabled() {
			// Level numbers run OFF 0, ERROR 1, WARN 2, INFO 3, DEBUG 4 and TRACE 5, and a
			// category is on when the current level is at least its own. At the starting INFO
			// level, ERROR, WARN and INFO pass, while DEBUG and TRACE do not.
			return loggingLevel >= Level.ERROR.GetLevel();
		}

		/// <summary>
		/// Each overload tests the level before formatting, so a disabled call builds no string.
		/// </summary>
		public void Error(string msg) {
			if (IsErrorEnabled()) {
				Log(EventLogEntryType.Error, msg, null);
			}
		}
		
		/// <summary>
		/// MessageFormatter fills each "{}" in order and copies the rest once the arguments run
		/// out: ("id={} n={}", 7) gives "id=7 n={}".
		/// </summary>
		public void Error(string fmt, object arg) {
			if (IsErrorEnabled()) {
				Log(EventLogEntryType.Error, MessageFormatter.Format(fmt, arg), null);
			}
		}
		
		public void Error(string fmt, object arg1, object arg2) {
			if (IsErrorEnabled()) {
				Log(EventLogEntryType.Error, MessageFormatter.Format(fmt, arg1, arg2), null);
			}
		}
		
		/// <summary>
		/// A null or empty args array leaves fmt unchanged, and a null fmt logs only the prefix.
		/// </summary>
		public void Error(string fmt, params object[] args) {
			if (IsErrorEnabled()) {
				Log(EventLogEntryType.Error, MessageFormatter.Format(fmt, args), null);
			}
		}
		
		public void Error(Exception e) {
			if (IsErrorEnabled()) {
				Log(EventLogEntryType.Error, e);
			}
		}
		
		/// <summary>
		/// The message comes first in the entry, even though the exception is the first parameter.
		/// </summary>
		public void Error(Exception e, string msg) {
			if (IsErrorEnabled()) {
				Log(EventLogEntryType.Error, msg, e);
			}
		}
		
		public void Error(Exception e, string fmt, object arg) {
			if (IsErrorEnabled()) {
				Log(EventLogEntryType.Error, MessageFormatter.Format(fmt, arg), e);
			}
		}
		
		public void Error(Exception e, string fmt, object arg1, object arg2) {
			if (IsErrorEnabled()) {
				Log(EventLogEntryType.Error, MessageFormatter.Format(fmt, arg1, arg2), e);
			}
		}
		
		public void Error(Exception e, string fmt, params object[] args) {
			if (IsErrorEnabled()) {
				Log(EventLogEntryType.Error, MessageFormatter.Format(fmt, args), e);
			}
		}
		
		// warn
		public bool IsWarnEnabled() {
			// On at WARN (2) and above, so the starting INFO level includes it.
			return loggingLevel >= Level.WARN.GetLevel();
		}

		public void Warn(string msg) {
			if (IsWarnEnabled()) {
				Log(EventLogEntryType.Warning, msg, null);
			}
		}
		
		public void Warn(string fmt, object arg) {
			if (IsWarnEnabled()) {
				Log(EventLogEntryType.Warning, MessageFormatter.Format(fmt, arg), null);
			}
		}
		
		public void Warn(string fmt, object arg1, object arg2) {
			if (IsWarnEnabled()) {
				Log(EventLogEntryType.Warning, MessageFormatter.Format(fmt, arg1, arg2), null);
			}
		}
		
		/// <summary>
		/// A "{" not followed by "}" stops substitution, and the rest is copied as is; "\{" and
		/// "\\" write a literal "{" or "\".
		/// </summary>
		public void Warn(string fmt, params object[] args) {
			if (IsWarnEnabled()) {
				Log(EventLogEntryType.Warning, MessageFormatter.Format(fmt, args), null);
			}
		}
		
		public void Warn(Exception e) {
			if (IsWarnEnabled()) {
				Log(EventLogEntryType.Warning, e);
			}
		}
		
		public void Warn(Exception e, string msg) {
			if (IsWarnEnabled()) {
				Log(EventLogEntryType.Warning, msg, e);
			}
		}
		
		public void Warn(Exception e, string fmt, object arg) {
			if (IsWarnEnabled()) {
				Log(EventLogEntryType.Warning, MessageFormatter.Format(fmt, arg), e);
			}
		}
		
		public void Warn(Exception e, string fmt, object arg1, object arg2) {
			if (IsWarnEnabled()) {
				Log(EventLogEntryType.Warning, MessageFormatter.Format(fmt, arg1, arg2), e);
			}
		}
		
		public void Warn(Exception e, string fmt, params object[] args) {
			if (IsWarnEnabled()) {
				Log(EventLogEntryType.Warning, MessageFormatter.Format(fmt, args), e);
			}
		}

		// info
		public bool IsInfoEnabled() {
			// Since INFO is the starting level, Info calls are written until the level is set to
			// WARN, ERROR or OFF.
			return loggingLevel >= Level.INFO.GetLevel();
		}

		public void Info(string msg) {
			if (IsInfoEnabled()) {
				Log(EventLogEntryType.Information, msg, null);
			}
		}
		
		public void Info(string fmt, object arg) {
			if (IsInfoEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, arg), null);
			}
		}
		
		public void Info(string fmt, object arg1, object arg2) {
			if (IsInfoEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, arg1, arg2), null);
			}
		}
		
		public void Info(string fmt, params object[] args) {
			if (IsInfoEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, args), null);
			}
		}
		
		public void Info(Exception e) {
			if (IsInfoEnabled()) {
				Log(EventLogEntryType.Information, e);
			}
		}
		
		public void Info(Exception e, string msg) {
			if (IsInfoEnabled()) {
				Log(EventLogEntryType.Information, msg, e);
			}
		}
		
		public void Info(Exception e, string fmt, object arg) {
			if (IsInfoEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, arg), e);
			}
		}
		
		public void Info(Exception e, string fmt, object arg1, object arg2) {
			if (IsInfoEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, arg1, arg2), e);
			}
		}
		
		public void Info(Exception e, string fmt, params object[] args) {
			if (IsInfoEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, args), e);
			}
		}

		// debug
		public bool IsDebugEnabled() {
			// Off at the start; SetLoggingLevel(Level.DEBUG) or Level.TRACE turns it on.
			return loggingLevel >= Level.DEBUG.GetLevel();
		}

		public void Debug(string msg) {
			if (IsDebugEnabled()) {
				Log(EventLogEntryType.Information, msg, null);
			}
		}
		
		public void Debug(string fmt, object arg) {
			if (IsDebugEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, arg), null);
			}
		}
		
		public void Debug(string fmt, object arg1, object arg2) {
			if (IsDebugEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, arg1, arg2), null);
			}
		}
		
		public void Debug(string fmt, params object[] args) {
			if (IsDebugEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, args), null);
			}
		}
		
		public void Debug(Exception e) {
			if (IsDebugEnabled()) {
				Log(EventLogEntryType.Information, e);
			}
		}
		
		public void Debug(Exception e, string msg) {
			if (IsDebugEnabled()) {
				Log(EventLogEntryType.Information, msg, e);
			}
		}
		
		public void Debug(Exception e, string fmt, object arg) {
			if (IsDebugEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, arg), e);
			}
		}
		
		public void Debug(Exception e, string fmt, object arg1, object arg2) {
			if (IsDebugEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, arg1, arg2), e);
			}
		}
		
		public void Debug(Exception e, string fmt, params object[] args) {
			if (IsDebugEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, args), e);
			}
		}

		// trace
		public bool IsTraceEnabled() {
			// Only Level.TRACE (5) passes this test.
			return loggingLevel >= Level.TRACE.GetLevel();
		}

		public void Trace(string msg) {
			if (IsTraceEnabled()) {
				Log(EventLogEntryType.Information, msg, null);
			}
		}
		
		public void Trace(string fmt, object arg) {
			if (IsTraceEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, arg), null);
			}
		}
		
		public void Trace(string fmt, object arg1, object arg2) {
			if (IsTraceEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, arg1, arg2), null);
			}
		}
		
		public void Trace(string fmt, params object[] args) {
			if (IsTraceEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt , args), null);
			}
		}
		
		public void Trace(Exception e) {
			if (IsTraceEnabled()) {
				Log(EventLogEntryType.Information, e);
			}
		}
		
		public void Trace(Exception e, string msg) {
			if (IsTraceEnabled()) {
				Log(EventLogEntryType.Information, msg, e);
			}
		}
		
		public void Trace(Exception e, string fmt, object arg) {
			if (IsTraceEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, arg), e);
			}
		}
		
		public void Trace(Exception e, string fmt, object arg1, object arg2) {
			if (IsTraceEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, arg1, arg2), e);
			}
		}
		
		public void Trace(Exception e, string fmt, params object[] args) {
			if (IsTraceEnabled()) {
				Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, args), e);
			}
		}
	}
}
