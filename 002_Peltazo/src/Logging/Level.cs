/*
 * Defines the six fixed logging levels, numbered from OFF (0) to TRACE (5), and parses a level
 * name into one of them, falling back to ERROR.
 */
using System;
namespace Peltazo.Logging
{
    public class Level
    {
        /// <summary>
        /// Higher numbers are more detailed: EventLogLogger lets a message through when its
        /// threshold is at least the number of the message's level.
        /// </summary>
        public static readonly Level TRACE = new Level("TRACE", 5);
        public static readonly Level DEBUG = new Level("DEBUG", 4);
        public static readonly Level INFO = new Level("INFO", 3);
        public static readonly Level WARN = new Level("WARN", 2);
        public static readonly Level ERROR = new Level("ERROR", 1);
        public static readonly Level OFF = new Level("OFF", 0);

        private static readonly Level FALLBACK_LEVEL = ERROR;
        private readonly string name;
        private readonly int level;

        /// <summary>
        /// Private, so these six static instances are the only Level objects and can be compared by
        /// reference.
        /// </summary>
        private Level(string name, int level)
        {
            this.name = name; 
            this.level = level;
        }

        public int GetLevel()
        {
            return level;
        }

        public string GetString()
        {
            return name;
        }

        /// <summary>
        /// Null and unrecognised names both give ERROR; "verbose", for example, parses to ERROR,
        /// not OFF or TRACE.
        /// </summary>
        public static Level ParseLevel(string str)
        {
            if (str == null)
            {
                return FALLBACK_LEVEL;
            }

            // Matching ignores case and surrounding whitespace: " warn " parses to WARN, in any
            // culture.
            str = str.Trim().ToUpperInvariant();

            // Names are stored in uppercase, which is why the input is upper-cased before these
            // exact comparisons.
            if (TRACE.GetString().Equals(str))
            {
                return TRACE;
            }

            if (DEBUG.GetString().Equals(str))
            {
                return DEBUG;
            }

            if (INFO.GetString().Equals(str))
            {
                return INFO;
            }

            if (WARN.GetString().Equals(str))
            {
                return WARN;
            }

            if (ERROR.GetString().Equals(str))
            {
                return ERROR;
            }

            if (OFF.GetString().Equals(str))
            {
                return OFF;
            }

            return FALLBACK_LEVEL;
        }
    }
}
