/*
 * Writes log messages to the Windows event log, each prefixed with an optional application name
 * and a short class name that are fixed when the logger is built. One static threshold, shared by
 * every instance, decides which levels are written. Every Error, Warn, Info, Debug and Trace
 * overload first runs the matching Is...Enabled test. Only when that test passes does it format
 * its arguments through MessageFormatter and hand the text to one of two private Log overloads.
 * Source is read at every write, whereas Application must be set before a logger is built to
 * appear in its prefix.
 */
using System;
using System.Text;
using System.Diagnostics;

namespace Peltazo.Logging
{
    /// <summary>
    /// Each level has the same nine overloads: a plain message, a format with one argument, with
    /// two arguments or with an argument array, an exception alone, and an exception placed before
    /// each of the four message forms.
    /// </summary>
    public class EventLogLogger : Logger
    {
        /// <summary>
        /// 「MyApplication:TestLogger: Hello World」のprefix内容は
        ///   MyApplication       ：該当Application
        ///   TestLogger          ：コンストラクタで指定したclass名又は文字列名
        /// </summary>
        private readonly string prefix;

        // ロギングレベルを指定
        private static int GetLoggingLevel()
        {
            // Supplies the initial threshold, INFO (3). Before any SetLoggingLevel call, ERROR,
            // WARN and INFO messages are written and DEBUG and TRACE ones are dropped.
            return Level.INFO.GetLevel();
        }

        /// <summary>
        /// Changes the threshold for every EventLogLogger at once, including ones already built,
        /// since all of them read the same static field on each call. Passing Level.OFF (0)
        /// silences every level, ERROR included.
        /// </summary>
        public static void SetLoggingLevel(Level level)
        {
            loggingLevel = level.GetLevel();
        }

        /// <summary>
        /// Application name placed before the class name in the prefix; null leaves it out. Only
        /// the constructor reads it, so loggers built before it is set keep a prefix without it.
        /// </summary>
        static string application = null;
        /// <summary>
        /// Event source name passed to EventLog.WriteEntry on every write; changing it redirects
        /// the later entries of all existing loggers.
        /// </summary>
        static string source      = "imagioKM";
        /// <summary>
        /// Volatile so that a threshold written by SetLoggingLevel on one thread is read fresh by
        /// level checks running on other threads. Larger numbers let more levels through.
        /// </summary>
        private static volatile int loggingLevel = GetLoggingLevel();

        /// <summary>
        /// Write-only: with no getter, the current source cannot be read back through this class.
        /// </summary>
        public static string Source
        {
            set { source = value; }
        }

        /// <summary>
        /// Write-only like Source, and it takes effect only for loggers constructed afterwards.
        /// </summary>
        public static string Application
        {
            set { application = value; }
        }

        /// <summary>
        /// オブジェクトの文字列化
        /// </summary>
        private static string valueOf(object o)
        {
            if (o == null)
            {
                return "null";
            }
            else
            {
                return o.ToString();
            }
        }


        /**
	 * <code>EventLogLogger</code>を生成する。
	 * 
	 * @param name クラスのfully-qualified名
	 */
        public EventLogLogger(string name)
        {
            // 最後のドットまでを捨てる
            string tmpName = name;
            // Keeps only the text after the last dot: "peltazo.tools.Program" becomes "Program";
            // a name whose only dot is at index 0 keeps that dot.
            int    lastDot = tmpName.LastIndexOf('.');
            if (lastDot > 0)
            {
                tmpName = tmpName.Substring(lastDot + 1);
            }

            // プレフィックス文字列を生成する
            prefix = (application == null ? "" : application + ":") + tmpName + ": ";
        }

        /// <summary>
        /// Builds the entry as prefix, then message, then the exception's ToString text, which is
        /// appended right after the message with no separator. A null msg adds nothing, since
        /// StringBuilder.Append ignores a null string.
        /// </summary>
        private void Log(EventLogEntryType type, string msg, Exception e)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(prefix);
            buf.Append(msg);
            if (e != null)
            {
                buf.Append(e);
            }
            // Each call writes one entry under the current static source; any exception from
            // WriteEntry propagates to the caller of the public logging method.
            EventLog.WriteEntry(source, buf.ToString(), type);
        }

        /// <summary>
        /// Exception-only form: the entry is the prefix followed directly by the exception's
        /// ToString text.
        /// </summary>
        private void Log(EventLogEntryType type, Exception e)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(prefix);
            buf.Append(e);
            EventLog.WriteEntry(source, buf.ToString(), type);
        }

        /// <summary>
        /// ERROR passes whenever the threshold is 1 or more, that is, at every level except OFF.
        /// </summary>
        public bool IsErrorEnabled()
        {
            return (loggingLevel >= Level.ERROR.GetLevel()); // === 変更可能箇所
        }

        /**
         * プライオリティ<code>ERROR</code>でメッセージを出力する。
         * 
         * @param msg メッセージ
         */
        public void Error(string msg)
        {
            // The level test comes first, so a disabled call returns without building any text.
            if (IsErrorEnabled())
            {
                Log(EventLogEntryType.Error, msg, null);
            }
        }

        /**
         * プライオリティ<code>ERROR</code>で、引数を含むメッセージを出力する。
         * 
         * @param fmt   メッセージ
         * @param arg   引数
         */
        public void Error(string fmt, object arg)
        {
            if (IsErrorEnabled())
            {
                // Formatting happens only after the check passes. With the default INFO threshold,
                // an Error call formats its text while a Debug call never reaches
                // MessageFormatter.
                Log(EventLogEntryType.Error, MessageFormatter.Format(fmt, arg), null);
            }
        }

        /**
         * プライオリティ<code>ERROR</code>で、引数を含むメッセージを出力する。
         * 
         * @param fmt   メッセージ
         * @param arg1  第一引数
         * @param arg2  第二引数
         */
        public void Error(string fmt, object arg1, object arg2)
        {
            if(IsErrorEnabled())
            {
                Log(EventLogEntryType.Error, MessageFormatter.Format(fmt, arg1, arg2), null);
            }
        }

        /**
         * プライオリティ<code>ERROR</code>で、引数を含むメッセージを出力する。
         * 
         * @param fmt   メッセージ
         * @param args  引数(可変長オブジェクト配列)
         */
        public void Error(string fmt, object[] args)
        {
            if (IsErrorEnabled())
            {
                // A null or empty args array writes fmt unchanged, backslashes included, because
                // MessageFormatter returns it untouched.
                Log(EventLogEntryType.Error, MessageFormatter.Format(fmt, args), null);
            }
        }

        /**
         * プライオリティ<code>ERROR</code>で、例外を出力する。
         * 
         * @param e     例外
         */
        public void Error(Exception e)
        {
            if (IsErrorEnabled())
            {
                Log(EventLogEntryType.Error, e);
            }
        }

        /**
         * プライオリティ<code>ERROR</code>で、メッセージと例外を出力する。
         * 
         * @param msg   メッセージ
         * @param e     例外 
         */
        public void Error(Exception e, string msg)
        {
            if(IsErrorEnabled())
            {
                // The exception comes first in the parameter list, but its text is written after
                // the message.
                Log(EventLogEntryType.Error, msg, e);
            }
        }
        
        /**
         * プライオリティ<code>ERROR</code>で、引数を含むメッセージと
         * 例外を出力する。
         * 
         * @param fmt   メッセージ
         * @param arg   引数
         * @param e     例外
         */
        public void  Error(Exception e, string fmt, object arg)
        {
            if (IsErrorEnabled())
            {
                Log(EventLogEntryType.Error,
                    MessageFormatter.Format(fmt, arg),
                    e);
            }
        }

        /**
         * プライオリティ<code>ERROR</code>で、引数を含むメッセージと
         * 例外を出力する。
         * 
         * @param fmt   メッセージ
         * @param arg1  第一引数
         * @param arg2  第二引数
         * @param e     例外
         */
        public void  Error(Exception e, string fmt, object arg1, object arg2)
        {
            if (IsErrorEnabled())
            {
                Log(EventLogEntryType.Error,
                    MessageFormatter.Format(fmt, arg1, arg2),
                    e);
            }
        }

        /**
         * プライオリティ<code>ERROR</code>で、引数を含むメッセージと
         * 例外を出力する。
         * 
         * @param fmt   メッセージ
         * @param args  引数(可変長オブジェクト配列)
         * @param e     例外
         */
        public void Error(Exception e, string fmt, object[] args)
        {
            if (IsErrorEnabled())
            {
                Log(EventLogEntryType.Error,
                    MessageFormatter.Format(fmt, args),
                    e);
            }
        }

        /// <summary>
        /// WARN passes at threshold 2 or higher: WARN, INFO, DEBUG and TRACE.
        /// </summary>
        public bool IsWarnEnabled()
        {
            return loggingLevel >= Level.WARN.GetLevel();
        }

        public void Warn(string msg)
        {
            if (IsWarnEnabled())
            {
                // Warn entries use the Warning entry type. Only Error, Warn and Info map to
                // distinct event log entry types.
                Log(EventLogEntryType.Warning, msg, null);
            }
        }

        public void Warn(string fmt, object arg)
        {
            if (IsWarnEnabled())
            {
                Log(EventLogEntryType.Warning, MessageFormatter.Format(fmt, arg), null);
            }
        }

        public void Warn(string fmt, object arg1, object arg2)
        {
            if (IsWarnEnabled())
            {
                Log(EventLogEntryType.Warning,
                    MessageFormatter.Format(fmt, arg1, arg2),
                    null);
            }
        }

        public void Warn(string fmt, object[] args)
        {
            if (IsWarnEnabled())
            {
                Log(EventLogEntryType.Warning,
                    MessageFormatter.Format(fmt, args),
                    null);
            }
        }

        public void Warn(Exception e)
        {
            if (IsWarnEnabled())
            {
                Log(EventLogEntryType.Warning, e);
            }
        }

        public void Warn(Exception e, string msg)
        {
            if (IsWarnEnabled())
            {
                Log(EventLogEntryType.Warning, msg, e);
            }
        }

        public void Warn(Exception e, string fmt, object arg)
        {
            if (IsWarnEnabled())
            {
                Log(EventLogEntryType.Warning,
                    MessageFormatter.Format(fmt, arg),
                    e);
            }
        }

        public void Warn(Exception e, string fmt, object arg1, object arg2)
        {
            if (IsWarnEnabled())
            {
                Log(EventLogEntryType.Warning,
                    MessageFormatter.Format(fmt, arg1, arg2),
                    e);
            }
        }

        public void Warn(Exception e, string fmt, object[] args)
        {
            if (IsWarnEnabled())
            {
                Log(EventLogEntryType.Warning,
                    MessageFormatter.Format(fmt, args),
                    e);
            }
        }

        /// <summary>
        /// INFO passes at threshold 3 or higher; with the default threshold of 3 it is the most
        /// detailed level written.
        /// </summary>
        public bool IsInfoEnabled()
        {
            return loggingLevel >= Level.INFO.GetLevel();
        }

        public void Info(string msg)
        {
            if (IsInfoEnabled())
            {
                Log(EventLogEntryType.Information, msg, null);
            }
        }

        public void Info(string fmt, object arg)
        {
            if (IsInfoEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, arg),
                    null);
            }
        }

        public void Info(string fmt, object arg1, object arg2)
        {
            if (IsInfoEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, arg1, arg2),
                    null);
            }
        }

        public void Info(string fmt, object[] args)
        {
            if (IsInfoEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, args),
                    null);
            }
        }

        public void Info(Exception e)
        {
            if (IsInfoEnabled())
            {
                Log(EventLogEntryType.Information, e);
            }
        }

        public void Info(Exception e, string msg)
        {
            if (IsInfoEnabled())
            {
                Log(EventLogEntryType.Information, msg, e);
            }
        }

        public void Info(Exception e, string fmt, object arg)
        {
            if (IsInfoEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, arg),
                    e);
            }
        }

        public void Info(Exception e, string fmt, object arg1, object arg2)
        {
            if (IsInfoEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, arg1, arg2),
                    e);
            }
        }

        public void Info(Exception e, string fmt, object[] args)
        {
            if (IsInfoEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, args),
                    e);
            }
        }

        /// <summary>
        /// DEBUG needs threshold 4 or higher, so it is off by default; SetLoggingLevel with
        /// Level.DEBUG or Level.TRACE enables it.
        /// </summary>
        public bool IsDebugEnabled()
        {
            return loggingLevel >= Level.DEBUG.GetLevel();
        }

        public void Debug(string msg)
        {
            if (IsDebugEnabled())
            {
                // Debug entries use the Information type, so in the event log they differ from
                // Info entries only by their text.
                Log(EventLogEntryType.Information, msg, null);
            }
        }

        public void Debug(string fmt, object arg)
        {
            if (IsDebugEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, arg),
                    null);
            }
        }

        public void Debug(string fmt, object arg1, object arg2)
        {
            if (IsDebugEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, arg1, arg2),
                    null);
            }
        }

        public void Debug(string fmt, object[] args)
        {
            if (IsDebugEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, args),
                    null);
            }
        }

        public void Debug(Exception e)
        {
            if (IsDebugEnabled())
            {
                Log(EventLogEntryType.Information, e);
            }
        }

        public void Debug(Exception e, string msg)
        {
            if (IsDebugEnabled())
            {
                Log(EventLogEntryType.Information, msg, e);
            }
        }

        public void Debug(Exception e, string fmt, object arg)
        {
            if (IsDebugEnabled())
            {
                Log(EventLogEntryType.Information, MessageFormatter.Format(fmt, arg), e);
            }
        }

        public void Debug(Exception e, string fmt, object arg1, object arg2)
        {
            if (IsDebugEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, arg1, arg2),
                    e);
            }
        }

        public void Debug(Exception e, string fmt, object[] args)
        {
            if (IsDebugEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, args),
                    e);
            }
        }

        /// <summary>
        /// TRACE needs the highest threshold, 5, which only Level.TRACE sets.
        /// </summary>
        public bool IsTraceEnabled()
        {
            return loggingLevel >= Level.TRACE.GetLevel();
        }

        public void Trace(string msg)
        {
            if (IsTraceEnabled())
            {
                // Trace also uses the Information entry type, like Debug and Info.
                Log(EventLogEntryType.Information, msg, null);
            }
        }

        public void Trace(string fmt, object arg)
        {
            if (IsTraceEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, arg),
                    null);
            }
        }

        public void Trace(string fmt, object arg1, object arg2)
        {
            if (IsTraceEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, arg1, arg2),
                    null);
            }
        }

        public void Trace(string fmt, object[] args)
        {
            if (IsTraceEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, args),
                    null);
            }
        }

        public void Trace(Exception e)
        {
            if (IsTraceEnabled())
            {
                Log(EventLogEntryType.Information, e);
            }
        }

        public void Trace(Exception e, string msg)
        {
            if (IsTraceEnabled())
            {
                Log(EventLogEntryType.Information, msg, e);
            }
        }

        public void Trace(Exception e, string fmt, object arg)
        {
            if (IsTraceEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, arg),
                    e);
            }
        }

        public void Trace(Exception e, string fmt, object arg1, object arg2)
        {
            if (IsTraceEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, arg1, arg2),
                    e);
            }
        }

        public void Trace(Exception e, string fmt, object[] args)
        {
            if (IsTraceEnabled())
            {
                Log(EventLogEntryType.Information,
                    MessageFormatter.Format(fmt, args),
                    e);
            }
        }
    }
}
