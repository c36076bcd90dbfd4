/*
 * Declares a logging contract with five levels, Error, Warn, Info, Debug and Trace. Each level has
 * an enabled check and nine write overloads: a plain message; a format with one argument, two
 * arguments or an argument array; an exception alone; and those same four message forms preceded
 * by an exception. A caller can ask the enabled check first so it skips building arguments when a
 * level is off.
 */
namespace Peltazo.Logging
{
    /// <summary>
    /// All five regions repeat the same overload shape, so a caller can change level by changing
    /// only the method name.
    /// </summary>
    public interface Logger
    {
        #region Error

        /// <summary>
        /// Lets the caller avoid formatting and boxing costs for Error output when it returns
        /// false.
        /// </summary>
        bool IsErrorEnabled();

        void Error(string msg);

        void Error(string fmt, object arg);

        /// <summary>
        /// With the one- and two-argument forms, common calls need no array at the call site.
        /// </summary>
        void Error(string fmt, object arg1, object arg2);

        /// <summary>
        /// This is a plain array, not params, so a caller with three or more values must build the
        /// object array itself.
        /// </summary>
        void Error(System.String fmt, object[] args);

        /// <summary>
        /// In every level the exception comes first, before any message or format.
        /// </summary>
        void Error(System.Exception e);

        void Error(System.Exception e, string msg);

        void Error(System.Exception e, string fmt, object arg);

        void Error(System.Exception e, string fmt, object arg1, object arg2);

        void Error(System.Exception e, string fmt, System.Object[] args);

        #endregion

        #region Warn

        bool IsWarnEnabled();
 
        void Warn(string msg);

        void Warn(string fmt, object arg);

        void Warn(string fmt, object arg1, object arg2);

        void Warn(System.String fmt, object[] args);

        void Warn(System.Exception e);

        void Warn(System.Exception e, string msg);

        void Warn(System.Exception e, string fmt, object arg);

        void Warn(System.Exception e, string fmt, object arg1, object arg2);

        void Warn(System.Exception e, string fmt, System.Object[] args);

        #endregion

        #region Info

        bool IsInfoEnabled();

        void Info(string msg);

        void Info(string fmt, object arg);

        void Info(string fmt, object arg1, object arg2);

        void Info(System.String fmt, System.Object[] args);

        void Info(System.Exception e);

        void Info(System.Exception e, string msg);

        void Info(System.Exception e, string fmt, object arg);

        void Info(System.Exception e, string fmt, object arg1, object arg2);

        void Info(System.Exception e, string fmt, System.Object[] args);

        #endregion

        #region Debug

        bool IsDebugEnabled();

        void Debug(string msg);

        void Debug(string fmt, object arg);

        void Debug(string fmt, object arg1, object arg2);

        void Debug(System.String fmt, object[] args);

        void Debug(System.Exception e);

        void Debug(System.Exception e, string msg);

        void Debug(System.Exception e, string fmt, object arg);

        void Debug(System.Exception e, string fmt, object arg1, object arg2);

        void Debug(System.Exception e, string fmt, object[] args);

        #endregion

        #region Trace

        bool IsTraceEnabled();

        void Trace(string msg);

        void Trace(string fmt, object arg);

        void Trace(string fmt, object arg1, object arg2);

        void Trace(System.String fmt, System.Object[] args);

        void Trace(System.Exception e);
 
        void Trace(System.Exception e, string msg);

        void Trace(System.Exception e, string fmt, object arg);

        void Trace(System.Exception e, string fmt, object arg1, object arg2);

        void Trace(System.Exception e, string fmt, object[] args);

        #endregion
    }
}
