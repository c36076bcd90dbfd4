/*
 * Entry point of the Windows service process: it sets the event log source, logs any unhandled
 * exception and runs the service through ServiceBase.Run.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using Peltazo.Logging;


namespace peltazo.tools
{
    static class Program
    {
        static readonly Logger logger;
        
        /// <summary>
        /// Runs before Main, so the source is in place before any entry is written.
        /// </summary>
        static Program()
        {
            EventLogLogger.Source   = "JCasterAuto";    //あここはServiceMainとあわせる
            logger                  = LoggerFactory.getLogger(typeof(Program));
        }

        static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be an object that is not an Exception; such objects are not
            // logged.
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                logger.Error(exception);
            }
        }

        static void Main()
        {
            Thread.GetDomain().UnhandledException += 
                new UnhandledExceptionEventHandler(UnhandledException);

            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] { new JCaster() };
            // Blocks while the service runs.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
