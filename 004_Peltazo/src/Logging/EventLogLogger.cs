/*
 * Writes log messages to the Windows event log under one shared source, with a per-logger prefix,
 * and drops any message whose level number is above a process-wide threshold. All instances share
 * three static settings. The source is read on every write. The application tag is read only when
 * a logger is constructed. The threshold starts at INFO and changes through SetLoggingLevel. Each
 * public method checks its level first, then formats the text with MessageFormatter and hands it
 * to one of two private Log methods, which prepend the prefix and call EventLog.WriteEntry.
 */
using System;


using System.Text;

namespace Peltazo.Logging 
{
  /// <summary>
  /// Implements every member of Logger; an instance holds only its prefix, so all other state is
  /// shared across the process.
  /// </summary>
  public class EventLogLogger : Logger {
    
    /// <summary>
    /// Shared by every logger but read only in the constructor, so set it before creating loggers;
    /// loggers already built keep the prefix they were given.
    /// </summary>
    private static string application = null;
    
    /// <summary>
    /// Supplies the starting threshold, INFO, so Error, Warn and Info are enabled and Debug and
    /// Trace are not until SetLoggingLevel changes it.
    /// </summary>
    private static int GetLoggingLevel() {
      return Level.INFO.GetLevel();
    }
    
    /// <summary>
    /// Event log source name for every entry from every instance; it is read at each write, so a
    /// change through Source takes effect at once for all loggers.
    /// </summary>
    private static string source = "imagioKM";
    
    /// <summary>
    /// Changes the threshold for all instances at once, including loggers already created. A null
    /// level throws NullReferenceException. Level.OFF (0) disables everything, since the lowest
    /// check, ERROR, needs at least 1.
    /// </summary>
    public static void SetLoggingLevel(Level level) {
      loggingLevel = level.GetLevel();
    }
    
    public static string Source {
      set {
        source = value;
      }
    }
    
    public static string Application {
      set {
        application = value;
      }
    }
    
    /// <summary>
    /// Volatile so a threshold set by SetLoggingLevel on one thread is seen by checks on other
    /// threads. Its initializer runs after application and source in textual order, and it touches
    /// Level, so Level's static fields are initialized first.
    /// </summary>
    private static volatile int loggingLevel = GetLoggingLevel();
    
    private static string valueOf(object o) {
      return (o == null ? "null" : o.ToString());
    }
    
    private readonly string prefix;
    
    /// <summary>
    /// Keeps only the part after the last dot. Example: "peltazo.tools.Program" with Application
    /// "[Lmcard]" gives the prefix "[Lmcard]:Program: ". A name whose only dot is its first
    /// character is kept whole. A null name throws.
    /// </summary>
    public EventLogLogger(string name) {
      string prefix_name = name;
      // A name that ends in a dot, such as "a.", leaves an empty short name, so with no
      // Application set the prefix is just ": ".
      int index = prefix_name.LastIndexOf('.');
      if (index > 0) {
        prefix_name = prefix_name.Substring(index + 1);
      }
      // With no Application set the prefix is just the short name, for example "Program: ".
      prefix = (application == null ? "" : application + ":") + prefix_name + ": ";
    }
    
    /// <summary>
    /// Builds the prefix, message and exception text into one entry. The exception goes through
    /// StringBuilder.Append(object), which means its ToString text, directly after the message with
    /// no separator; a null msg adds nothing. Exceptions thrown by EventLog.WriteEntry are caught
    /// neither here nor in the public methods, so they reach the caller.
    /// </summary>
    private void Log(System.Diagnostics.EventLogEntryType type, string msg, Exception e) {
      StringBuilder sb = new StringBuilder();
      sb.Append(prefix);
      sb.Append(msg);
      if (e != null) {
        sb.Append(e);
      }
      System.Diagnostics.EventLog.WriteEntry(source, sb.ToString(), type);
    }
    
    /// <summary>
    /// Used by the overloads that take only an exception; the entry is the prefix followed by the
    /// exception's ToString text, or the prefix alone when e is null.
    /// </summary>
    private void Log(System.Diagnostics.EventLogEntryType type, Exception e) {
      StringBuilder sb = new StringBuilder();
      sb.Append(prefix);
      sb.Append(e);
      System.Diagnostics.EventLog.WriteEntry(source, sb.ToString(), type);
    }
    
#region ERROR    
    /// <summary>
    /// Each Is*Enabled check compares the shared threshold with the level's number and passes when
    /// the threshold is at least that number. With the default INFO (3), ERROR (1) passes and DEBUG
    /// (4) fails.
    /// </summary>
    public bool IsErrorEnabled() {
      return loggingLevel >= Level.ERROR.GetLevel();
    }
    
    /// <summary>
    /// Like every logging method here, it checks the level before any formatting, so a disabled
    /// call skips MessageFormatter, though the caller has already evaluated its arguments.
    /// </summary>
    public void Error(string msg) {
      if (IsErrorEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Error, msg, null);
      }
    }
    
    /// <summary>
    /// MessageFormatter wraps the single argument in a one-element array, and it fills the first
    /// "{}" in fmt.
    /// </summary>
    public void Error(string fmt, object arg) {
      if (IsErrorEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Error, MessageFormatter.Format(fmt, arg), null);
      }
    }
    
    public void Error(string fmt, object arg1, object arg2) {
      if (IsErrorEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Error, MessageFormatter.Format(fmt, arg1, arg2), null);
      }
    }
    
    /// <summary>
    /// Arguments fill the "{}" placeholders from left to right; extra arguments are ignored and
    /// unmatched placeholders stay in the text.
    /// </summary>
    public void Error(string fmt, object[] args) {
      if (IsErrorEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Error, MessageFormatter.Format(fmt, args), null);
      }
    }
    
    public void Error(Exception e) {
      if (IsErrorEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Error, e);
      }
    }
    
    public void Error(Exception e, string msg) {
      if (IsErrorEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Error, msg, e);
      }
    }
    
    public void Error(Exception e, string fmt, object arg) {
      if (IsErrorEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Error, MessageFormatter.Format(fmt, arg), e);
      }
    }
    
    public void Error(Exception e, string fmt, object arg1, object arg2) {
      if (IsErrorEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Error, MessageFormatter.Format(fmt, arg1, arg2), e);
      }
    }
    
    public void Error(Exception e, string fmt, object[] args) {
      if (IsErrorEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Error, MessageFormatter.Format(fmt, args), e);
      }
    }
#endregion
#region WARN 
    
    /// <summary>
    /// Warn writes Warning entries and is enabled at WARN (2) and any higher threshold, so it is
    /// off only when the threshold is OFF or ERROR.
    /// </summary>
    public bool IsWarnEnabled() {
      return loggingLevel >= Level.WARN.GetLevel();
    }
    
    public void Warn(string msg) {
      if (IsWarnEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Warning, msg, null);
      }
    }
    
    public void Warn(string fmt, object arg) {
      if (IsWarnEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Warning, MessageFormatter.Format(fmt, arg), null);
      }
    }
    
    public void Warn(string fmt, object arg1, object arg2) {
      if (IsWarnEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Warning, MessageFormatter.Format(fmt, arg1, arg2), null);
      }
    }
    
    public void Warn(string fmt, object[] args) {
      if (IsWarnEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Warning, MessageFormatter.Format(fmt, args), null);
      }
    }
    
    public void Warn(Exception e) {
      if (IsWarnEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Warning, e);
      }
    }
    
    public void Warn(Exception e, string msg) {
      if (IsWarnEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Warning, msg, e);
      }
    }
    
    public void Warn(Exception e, string fmt, object arg) {
      if (IsWarnEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Warning, MessageFormatter.Format(fmt, arg), e);
      }
    }
    
    public void Warn(Exception e, string fmt, object arg1, object arg2) {
      if (IsWarnEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Warning, MessageFormatter.Format(fmt, arg1, arg2), e);
      }
    }
    
    public void Warn(Exception e, string fmt, object[] args) {
      if (IsWarnEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Warning, MessageFormatter.Format(fmt, args), e);
      }
    }
#endregion
#region INFO 
    
    /// <summary>
    /// True at the default INFO threshold and above; false after SetLoggingLevel is given WARN,
    /// ERROR or OFF.
    /// </summary>
    public bool IsInfoEnabled() {
      return loggingLevel >= Level.INFO.GetLevel();
    }
    
    public void Info(string msg) {
      if (IsInfoEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, msg, null);
      }
    }
    
    public void Info(string fmt, object arg) {
      if (IsInfoEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, arg), null);
      }
    }
    
    public void Info(string fmt, object arg1, object arg2) {
      if (IsInfoEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, arg1, arg2), null);
      }
    }
    
    public void Info(string fmt, object[] args) {
      if (IsInfoEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, args), null);
      }
    }
    
    public void Info(Exception e) {
      if (IsInfoEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, e);
      }
    }
    
    public void Info(Exception e, string msg) {
      if (IsInfoEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, msg, e);
      }
    }
    
    public void Info(Exception e, string fmt, object arg) {
      if (IsInfoEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, arg), e);
      }
    }
    
    public void Info(Exception e, string fmt, object arg1, object arg2) {
      if (IsInfoEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, arg1, arg2), e);
      }
    }
    
    public void Info(Exception e, string fmt, object[] args) {
      if (IsInfoEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, args), e);
      }
    }
#endregion
#region DEBUG 
    
    /// <summary>
    /// Off by default and needs DEBUG or TRACE. Debug entries go to the event log with the
    /// Information type, so there they differ from Info entries only in their text.
    /// </summary>
    public bool IsDebugEnabled() {
      return loggingLevel >= Level.DEBUG.GetLevel();
    }
    
    public void Debug(string msg) {
      if (IsDebugEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, msg, null);
      }
    }
    
    public void Debug(string fmt, object arg) {
      if (IsDebugEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, arg), null);
      }
    }
    
    public void Debug(string fmt, object arg1, object arg2) {
      if (IsDebugEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, arg1, arg2), null);
      }
    }
    
    public void Debug(string fmt, object[] args) {
      if (IsDebugEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, args), null);
      }
    }
    
    public void Debug(Exception e) {
      if (IsDebugEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, e);
      }
    }
    
    public void Debug(Exception e, string msg) {
      if (IsDebugEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, msg, e);
      }
    }
    
    public void Debug(Exception e, string fmt, object arg) {
      if (IsDebugEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, arg), e);
      }
    }
    
    public void Debug(Exception e, string fmt, object arg1, object arg2) {
      if (IsDebugEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, arg1, arg2), e);
      }
    }
    
    public void Debug(Exception e, string fmt, object[] args) {
      if (IsDebugEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, args), e);
      }
    }
#endregion
#region TRACE 
    
    /// <summary>
    /// True only when the threshold is TRACE (5), the highest level; Trace entries are also written
    /// with the Information type.
    /// </summary>
    public bool IsTraceEnabled() {
      return loggingLevel >= Level.TRACE.GetLevel();
    }
    
    public void Trace(string msg) {
      if (IsTraceEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, msg, null);
      }
    }
    
    public void Trace(string fmt, object arg) {
      if (IsTraceEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, arg), null);
      }
    }
    
    public void Trace(string fmt, object arg1, object arg2) {
      if (IsTraceEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, arg1, arg2), null);
      }
    }
    
    public void Trace(string fmt, object[] args) {
      if (IsTraceEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, args), null);
      }
    }

    public void Trace(Exception e) {
      if (IsTraceEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, e);
      }
    }
    
    public void Trace(Exception e, string msg) {
      if (IsTraceEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, msg, e);
      }
    }
    
    public void Trace(Exception e, string fmt, object arg) {
      if (IsTraceEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, arg), e);
      }
    }
    
    public void Trace(Exception e, string fmt, object arg1, object arg2) {
      if (IsTraceEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, arg1, arg2), e);
      }
    }
    
    public void Trace(Exception e, string fmt, object[] args) {
      if (IsTraceEnabled()) {
        Log(System.Diagnostics.EventLogEntryType.Information, MessageFormatter.Format(fmt, args), e);
      }
    }
#endregion
  
  }


}
