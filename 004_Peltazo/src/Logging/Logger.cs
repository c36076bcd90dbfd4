/*
 * Declares the logging contract. Each of five levels has a check method and nine write overloads:
 * a plain message, a format with one argument, two arguments or an array, a bare exception, and
 * those first four forms with an exception in front.
 */
using System;

namespace Peltazo.Logging {
	public interface Logger {
		/// <summary>
		/// Callers can test this before building costly arguments, since the write methods skip
		/// only the formatting, not the evaluation of their arguments.
		/// </summary>
		bool IsErrorEnabled();
		void Error(String msg);
		/// <summary>
		/// In EventLogLogger, fmt uses "{}" placeholders filled by MessageFormatter, so
		/// string.Format style "{0}" is not filled.
		/// </summary>
		void Error(String fmt, Object arg);
		void Error(String fmt, Object arg1, Object arg2);
		void Error(String fmt, Object[] args);
		/// <summary>
		/// The forms that take only an exception write no message of their own, just the exception
		/// text after the prefix in EventLogLogger.
		/// </summary>
		void Error(Exception e);
		void Error(Exception e, String msg);
		void Error(Exception e, String fmt, Object arg);
		void Error(Exception e, String fmt, Object arg1, Object arg2);
		void Error(Exception e, String fmt, Object[] args);
		
		bool IsWarnEnabled();
		void Warn(String msg);
		void Warn(String fmt, Object arg);
		void Warn(String fmt, Object arg1, Object arg2);
		void Warn(String fmt, Object[] args);
		void Warn(Exception e);
		void Warn(Exception e, String msg);
		void Warn(Exception e, String fmt, Object arg);
		void Warn(Exception e, String fmt, Object arg1, Object arg2);
		void Warn(Exception e, String fmt, Object[] args);
		
		bool IsInfoEnabled();
		void Info(String msg);
		void Info(String fmt, Object arg);
		void Info(String fmt, Object arg1, Object arg2);
		void Info(String fmt, Object[] args);
		void Info(Exception e);
		void Info(Exception e, String msg);
		void Info(Exception e, String fmt, Object arg);
		void Info(Exception e, String fmt, Object arg1, Object arg2);
		void Info(Exception e, String fmt, Object[] args);
		
		bool IsDebugEnabled();
		void Debug(String msg);
		void Debug(String fmt, Object arg);
		void Debug(String fmt, Object arg1, Object arg2);
		void Debug(String fmt, Object[] args);
		void Debug(Exception e);
		void Debug(Exception e, String msg);
		void Debug(Exception e, String fmt, Object arg);
		void Debug(Exception e, String fmt, Object arg1, Object arg2);
		void Debug(Exception e, String fmt, Object[] args);
		
		bool IsTraceEnabled();
		void Trace(String msg);
		void Trace(String fmt, Object arg);
		void Trace(String fmt, Object arg1, Object arg2);
		void Trace(String fmt, Object[] args);
		void Trace(Exception e);
		void Trace(Exception e, String msg);
		void Trace(Exception e, String fmt, Object arg);
		void Trace(Exception e, String fmt, Object arg1, Object arg2);
		void Trace(Exception e, String fmt, Object[] args);
	}
}
