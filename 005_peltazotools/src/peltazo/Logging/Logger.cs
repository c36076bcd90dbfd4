using System;

namespace Peltazo.Logging
{
    /// <summary>
    /// Logger
    /// </summary>
    public interface Logger
    {                
        /// <summary>Error</summary>
        bool IsErrorEnabled();
        
        /// <summary>Error</summary>
        void Error(String msg);

        /// <summary>Error</summary>
        void Error(String fmt, Object arg);

        /// <summary>Error</summary>
        void Error(String fmt, Object arg1, Object arg2);

        /// <summary>Error</summary>
        void Error(String fmt, Object[] args);
        
        /// <summary>Error</summary>
        void Error(Exception e);

        /// <summary>Error</summary>
        void Error(Exception e, String msg);

        /// <summary>Error</summary>
        void Error(Exception e, String fmt, Object arg);

        /// <summary>Error</summary>
        void Error(Exception e, String fmt, Object arg1, Object arg2);

        /// <summary>Error</summary>
        void Error(Exception e, String fmt, Object[] args);
        

        /// <summary>Warn</summary>
        bool IsWarnEnabled();
        
        /// <summary>Warn</summary>
        void Warn(String msg);

        /// <summary>Warn</summary>
        void Warn(String fmt, Object arg);
        
        /// <summary>Warn</summary>
        void Warn(String fmt, Object arg1, Object arg2);
        
        /// <summary>Warn</summary>
        void Warn(String fmt, Object[] args);
        
        /// <summary>Warn</summary>
        void Warn(Exception e);

        /// <summary>Warn</summary>
        void Warn(Exception e, String msg);

        /// <summary>Warn</summary>
        void Warn(Exception e, String fmt, Object arg);

        /// <summary>Warn</summary>
        void Warn(Exception e, String fmt, Object arg1, Object arg2);

        /// <summary>Warn</summary>
        void Warn(Exception e, String fmt, Object[] args);


        /// <summary>Info</summary>
        bool IsInfoEnabled();
        
        /// <summary>Info</summary>
        void Info(String msg);

        /// <summary>Info</summary>
        void Info(String fmt, Object arg);

        /// <summary>Info</summary>
        void Info(String fmt, Object arg1, Object arg2);

        /// <summary>Info</summary>
        void Info(String fmt, Object[] args);

        /// <summary>Info</summary>
        void Info(Exception e);

        /// <summary>Info</summary>
        void Info(Exception e, String msg);

        /// <summary>Info</summary>
        void Info(Exception e, String fmt, Object arg);

        /// <summary>Info</summary>
        void Info(Exception e, String fmt, Object arg1, Object arg2);

        /// <summary>Info</summary>
        void Info(Exception e, String fmt, Object[] args);


        /// <summary>Debug</summary>
        bool IsDebugEnabled();
        
        /// <summary>Debug</summary>
        void Debug(String msg);

        /// <summary>Debug</summary>
        void Debug(String fmt, Object arg);

        /// <summary>Debug</summary>
        void Debug(String fmt, Object arg1, Object arg2);

        /// <summary>Debug</summary>
        void Debug(String fmt, Object[] args);

        /// <summary>Debug</summary>
        void Debug(Exception e);

        /// <summary>Debug</summary>
        void Debug(Exception e, String msg);

        /// <summary>Debug</summary>
        void Debug(Exception e, String fmt, Object arg);

        /// <summary>Debug</summary>
        void Debug(Exception e, String fmt, Object arg1, Object arg2);

        /// <summary>Debug</summary>
        void Debug(Exception e, String fmt, Object[] args);


        /// <summary>Trace</summary>
        bool IsTraceEnabled();
        
        /// <summary>Trace</summary>
        void Trace(String msg);

        /// <summary>Trace</summary>
        void Trace(String fmt, Object arg);

        /// <summary>Trace</summary>
        void Trace(String fmt, Object arg1, Object arg2);

		/// <summary>Trace</summary>
		void Trace(String fmt, Object[] args);		

        /// <summary>Trace</summary>
		void Trace(Exception e);

        /// <summary>Trace</summary>
		void Trace(Exception e, String msg);

        /// <summary>Trace</summary>
		void Trace(Exception e, String fmt, Object arg);

        /// <summary>Trace</summary>
		void Trace(Exception e, String fmt, Object arg1, Object arg2);

        /// <summary>Trace</summary>
		void Trace(Exception e, String fmt, Object[] args);
    }
}
