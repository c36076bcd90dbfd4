/*
 * Loads the configuration file, which may rewrite it with defaults, and copies the announce
 * interval, port and encoding into a new BROADCAST value.
 */
namespace peltazo.tools.service.util
{
    public sealed class Parser
    {
        private static string xml_name = 
            System.Windows.Forms.Application.ExecutablePath + @"\..\..\conf\PELTAZO.xml";

        public static BROADCAST Parse()
        {
            BROADCAST broad = new BROADCAST();

            PELTAZOConfig peltazo = new PELTAZOConfig();
            peltazo.Load();

            broad.interval = peltazo.AnnounceInterval;
            broad.port = peltazo.AnnouncePort;
            broad.encode = peltazo.AnnounceEncode;
            return broad;
        }
    
    }
}
