/*
 * Defines a leveled logging contract with five levels: Error, Warn, Info, Debug and Trace. Each
 * level has an enabled check and nine write overloads. The overloads take an optional leading
 * exception, then either a plain message or a format string with one argument, two arguments or an
 * argument array.
 */
using System;

namespace Peltazo.Logging
{
	/// <summary>
	/// ロガーインターフェース
	/// </summary>
	public interface Logger
	{
        /// <summary>
        /// ERRORログが出力可能か判定します。
        /// </summary>
        /// <returns>true==出力可, false==出力不可</returns>
		bool IsErrorEnabled();
        /// <summary>
        /// The same nine overloads repeat for every level, so adding a form means adding it to all
        /// five levels and to each implementation.
        /// </summary>
        void Error(string msg);
        void Error(string fmt, object arg);
        void Error(string fmt, object arg1, object arg2);
        /// <summary>
        /// ServiceManager uses this array form with a format holding several "{}" placeholders,
        /// which are filled in array order.
        /// </summary>
        void Error(string fmt, object[] args);
        /// <summary>
        /// Catch blocks in this document log caught exceptions through this form with no message.
        /// </summary>
        void Error(Exception e);
        void Error(Exception e, string msg);
        void Error(Exception e, string fmt, object arg);
        void Error(Exception e, string fmt, object arg1, object arg2);
        void Error(Exception e, string fmt, object[] args);

        bool IsWarnEnabled();
        void Warn(string msg);
        /// <summary>
        /// A call such as Warn("...{}", e) with the exception second binds here under C# overload
        /// resolution, so the exception is passed as a format argument, not through the
        /// exception-first overloads.
        /// </summary>
        void Warn(string fmt, object arg);
        void Warn(string fmt, object arg1, object arg2);
        void Warn(string fmt, object[] args);
        void Warn(Exception e);
        void Warn(Exception e, string msg);
        void Warn(Exception e, string fmt, object arg);
        void Warn(Exception e, string fmt, object arg1, object arg2);
        void Warn(Exception e, string fmt, object[] args);

		bool IsInfoEnabled();
        void Info(string msg);
        void Info(string fmt, object arg);
        void Info(string fmt, object arg1, object arg2);
        void Info(string fmt, object[] args);
        void Info(Exception e);
        void Info(Exception e, string msg);
        void Info(Exception e, string fmt, object arg);
        void Info(Exception e, string fmt, object arg1, object arg2);
        void Info(Exception e, string fmt, object[] args);

		bool IsDebugEnabled();
        void Debug(string msg);
        void Debug(string fmt, object arg);
        void Debug(string fmt, object arg1, object arg2);
        void Debug(string fmt, object[] args);
        void Debug(Exception e);
        void Debug(Exception e, string msg);
        void Debug(Exception e, string fmt, object arg);
        void Debug(Exception e, string fmt, object arg1, object arg2);
        void Debug(Exception e, string fmt, object[] args);

		bool IsTraceEnabled();
        void Trace(string msg);
        void Trace(string fmt, object arg);
        void Trace(string fmt, object arg1, object arg2);
        void Trace(string fmt, object[] args);
        void Trace(Exception e);
        void Trace(Exception e, string msg);
        void Trace(Exception e, string fmt, object arg);
        void Trace(Exception e, string fmt, object arg1, object arg2);
        void Trace(Exception e, string fmt, object[] args);
	}
}
