/*
 * Creates a new EventLogLogger on every call, from a type's full name or from a given name.
 */
namespace Peltazo.Logging
{
	using System;
	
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
