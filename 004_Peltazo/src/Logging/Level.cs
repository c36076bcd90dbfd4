/*
 * Defines the six logging levels as fixed instances, each with a name and a number where a larger
 * number means more detail, and parses level names from text.
 */
using System;

using System.Text;

namespace Peltazo.Logging {
    public class Level {
        public static readonly Level TRACE = new Level("TRACE", 5);
        public static readonly Level DEBUG = new Level("DEBUG", 4);
        public static readonly Level INFO = new Level("INFO", 3);
        public static readonly Level WARN = new Level("WARN", 2);
        public static readonly Level ERROR = new Level("ERROR", 1);
        public static readonly Level OFF = new Level("OFF", 0);
        
        /// <summary>
        /// Must stay below ERROR: static fields initialize in textual order, so if it were declared
        /// above ERROR it would be null.
        /// </summary>
        private static readonly Level FALLBACK_LEVEL = ERROR;
        
        private readonly string name;
        
        private readonly int level;
        
        /// <summary>
        /// Private by default, so these six static instances are the only Levels.
        /// </summary>
        Level(string name, int level) {
            this.name = name;
            this.level = level;
        }
        
        public int GetLevel() {
            return level;
        }
        
        public string GetString() {
            return name;
        }
        
        
        /// <summary>
        /// Matches without regard to case after trimming, so " debug " gives DEBUG; null, empty or
        /// unknown text gives ERROR.
        /// </summary>
        public static Level ParseLevel(string str) {
            if (str == null) {
                return FALLBACK_LEVEL;
            }
            
            str = str.Trim().ToUpperInvariant();
            if (TRACE.GetString().Equals(str)){
                return TRACE;
            }
            if (DEBUG.GetString().Equals(str)){
                return DEBUG;
            }
            if (INFO.GetString().Equals(str)){
                return INFO;
            }
            if (WARN.GetString().Equals(str)){
                return WARN;
            }
            if (ERROR.GetString().Equals(str)){
                return ERROR;
            }
            if (OFF.GetString().Equals(str)){
                return OFF;
            }
            return FALLBACK_LEVEL;

        }
    }
}
