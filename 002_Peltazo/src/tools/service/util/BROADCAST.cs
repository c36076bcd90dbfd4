/*
 * Holds the settings ServiceManager loads: interval in seconds, port and encoding name.
 */
using System;
using Peltazo.Logging;
using peltazo.tools.service.net;

namespace peltazo.tools.service.util
{
    public struct BROADCAST
    {
        public int interval;
        public int port;
        public String encode;
    }

}
