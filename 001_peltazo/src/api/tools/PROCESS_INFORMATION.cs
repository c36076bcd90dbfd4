using System;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;
using System.Management;
using peltazo.api.win32;
using peltazo.api.exceptions;
using System.Net.Sockets;

namespace peltazo.api.tools
{
    /// <summary>
    /// PROCESS_INFORMATION data structure [struct] to hold the processes' information 
    /// i.e. process name, id -- is member of PELTAZOTools class
    /// </summary>
    public struct PROCESS_INFORMATION
    {
        public string process_name; /*Name of the process*/
        public UInt32 process_id; /*Id of the process*/
        /// <summary>
        /// Identifies which logon session owns the process.
        /// </summary>
        public UInt32 session_id; /*Session Id of the user under which this process is running */
        public string user; /*user under which this process is running */
        public string domain; /*domain of the user*/
    }
}
