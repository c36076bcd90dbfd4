/*
 * Define the service's in-memory configuration and session records: a LINK entry keyed in
 * LINK_TABLE, browsing and listener settings nested in CONFIGURATION_BASE, and per-session
 * credentials with a table of network drives.
 */
using System.Collections;

namespace peltazo.service.tables
{
    public struct LINK
    {
        //in xml file
        public string args;
        public bool interaction;
        public bool indesktop;
        public string invoke;
        public bool monitor;
        public string name;
        public string path;
        public bool terminate;
        public string type;
    }

    public struct LINK_TABLE
    {
        public string key;
        public LINK link;
    }

    public struct BROWSING
    {
        public int snmp_port;
        public int snmp_trap;
        public int interval;
        public int broadcast_port;
        public string encoding;
    }

    public struct CONFIGURATION_BASE
    {
        public bool debug;
        public int backlog;
        public int port;
        public int session_expire;
        public int dtp_backlog;
        public int dtp_port;
        public bool local_host;
        public bool ipv6;
        public BROWSING browsing;
    }

    public struct SESSION
    {
        public string user_id;
        public string password;
        public string domain;
        public string remote_ip;
        /// <summary>
        /// Hashtable is a reference type, so copies of a SESSION value share one drive table.
        /// </summary>
        public Hashtable networkDrives;
    }
}
