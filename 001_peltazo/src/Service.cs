/*
 * Hosts the program as a Windows service and also acts as its own installer. Main runs the service
 * when started without arguments, or installs or uninstalls it through ManagedInstallerClass when
 * given one. OnStart and OnStop pass all real work to ServiceManager. Failures on those paths, and
 * any exception that escapes on another thread of the domain, are written through the shared
 * static logger.
 */
using System;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using System.Configuration.Install;
using System.Management;

using Peltazo.Logging;

using peltazo.service;

namespace peltazo
{
    public class Service : ServiceBase
    {
        #region MEMBERS

        private static readonly Logger logger = LoggerFactory.getLogger(typeof(Service));

        private System.ComponentModel.IContainer components = null;

        public static string SERVICE_NAME = "MelnetraLite";

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Logs the full exception text, stack trace included; a thrown object that is not an
        /// Exception is skipped.
        /// </summary>
        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                logger.Error(ex.ToString());
            }
        }

        private static void Main(string[] args)
        {
            // Registered before anything else so that failures during install or service start are
            // logged too.
            Thread.GetDomain().UnhandledException += new UnhandledExceptionEventHandler(UnhandledException);

            // No arguments means the service control manager started the process.
            if (args.Length < 1)
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] { new Service() };
                ServiceBase.Run(ServicesToRun);
            }
            else
            {
                string exe = System.Windows.Forms.Application.ExecutablePath;
                // Only an exact, case-sensitive "/u" uninstalls; any other first argument
                // installs, and further arguments are ignored.
                if (string.Compare(args[0], "/u") == 0)
                {
                    string[] uninstall = { "/u", exe };
                    // Each action runs only when it would change something, so repeating an
                    // install or an uninstall does nothing.
                    if (Service.ServiceExists(Service.SERVICE_NAME))
                    {
                        ManagedInstallerClass.InstallHelper(uninstall);
                    }
                }
                else
                {
                    string[] install = { exe };
                    if (!Service.ServiceExists(Service.SERVICE_NAME))
                    {
                        ManagedInstallerClass.InstallHelper(install);
                    }
                }
            }            
        }

        /// <summary>
        /// Scans every installed service with a case-insensitive name match and stops at the first
        /// hit; returns false when none match.
        /// </summary>
        private static bool ServiceExists(string serviceName)
        {
            bool isExistService = false;

            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController service in services)
            {
                if (string.Compare(service.ServiceName, serviceName, true) == 0)
                {
                    isExistService = true;
                    break;
                }
            }

            return isExistService;
        }

        public Service()
        {
            InitializeComponent();
        }

        #endregion

        #region BASIC METHODS

        protected override void OnStart(string[] args)
        {
            // Set before ServiceManager starts so that its event-log entries carry this service's
            // name.
            EventLogLogger.Source = this.ServiceName;

            try
            {
                ServiceManager.Start();
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                // Rethrown so the start is reported as failed rather than leaving a running
                // service with nothing started.
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                ServiceManager.Stop();
            }
            catch (Exception ex)
            {
                // Stop errors are only logged, so the service still reaches the stopped state.
                logger.Error(ex.ToString());
            }
        }

        #endregion        

        #region APPEND METHODS

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "MELNETRA";
        }

        #endregion
    }
}
