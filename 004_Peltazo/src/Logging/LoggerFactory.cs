/*
 * Returns a new EventLogLogger on every call, named by the string or by the type's ToString text.
 */
using System;

namespace Peltazo.Logging 
{
    public class LoggerFactory
    {
        public static Logger getLogger(Type clazz) 
        {
            return new EventLogLogger(clazz.ToString());
        }

        public static Logger getLogger(String name) 
        {
            return new EventLogLogger(name);
        }
    }
}
