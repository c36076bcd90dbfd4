/*
 * Fills each "{}" in a format string with the next argument, in order; for example, "a={} b={}"
 * with 1 and 2 gives "a=1 b=2".
 */
using System;
using System.Text;

namespace Peltazo.Logging {
	
    internal class MessageFormatter {
	    private const char BEG = '{';
	    private const char END = '}';
	    private const char ESC = '\\';
        public static String Format(String fmt, Object arg) 
        {
            return Format(fmt, new Object[]{ arg });
        }
        
        public static String Format(String fmt, Object arg1, Object arg2) 
        {
            return Format(fmt, new Object[]{ arg1, arg2 });
        }
        
          /// <summary>
          /// A null fmt gives an empty string; null or empty args return fmt unchanged, backslashes
          /// included, because escapes are handled only inside the loop.
          /// </summary>
          public static String Format(String fmt, Object[] args) 
          {
            if (fmt == null) 
            {
                return "";
            }
            
            if (args == null) 
            {
                return fmt;
            }
            
            int argNo = args.Length;
            if (argNo == 0) 
            {
                return fmt;
            }

            int len = fmt.Length;
            int pos = 0;
            StringBuilder sb = new StringBuilder(len + 50);

            // Stops once the arguments run out and copies the rest below as it stands, so extra
            // "{}" stay literal and later escapes are not processed.
            for ( int i=0; pos < len && i < argNo; pos++ ) 
            {
                char ch = fmt[pos];

                // A backslash before "{" or before another backslash emits just the second
                // character, so "\{}" gives a literal "{}"; before anything else, or at the end,
                // the backslash is kept.
                if ( ch == ESC ) 
                {
                    if ( pos < len - 1 ) 
                    {
                        char nc = fmt[pos + 1];
                        
                        if ( nc == BEG || nc == ESC ) 
                        {
                            sb.Append( nc );
                            pos++;
                            continue;
                        }
                    }

                    sb.Append( ch );
                    continue;
                }  

                if ( ch == BEG ) 
                {
                    if ( pos < len - 1 && fmt[pos + 1] == END ) 
                    {
                        sb.Append( args[i++] );
                        pos++;
                        continue;
                    } 

                    // A "{" not followed by "}" ends substitution without advancing pos, so the
                    // text from that "{" on is copied verbatim; "{0} {}" with one argument comes
                    // back unchanged.
                    break;
                }

                sb.Append( ch );

            }

            if ( pos < len ) 
            {
                sb.Append( fmt, pos, len - pos );
            }

            return sb.ToString();
        }
    }
}
