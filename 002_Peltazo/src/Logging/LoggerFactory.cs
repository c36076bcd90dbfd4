/*
 * Creates a new EventLogLogger on each call, named after a type's full name or after a given
 * string.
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

        public static Logger getLogger(string name)
        {
            return new EventLogLogger(name);
        }
	}
}
