/*
 * Replaces each "{}" in a format string with the next argument, from left to right. A backslash
 * before "{" or before another backslash acts as an escape.
 */
using System.Text;

namespace Peltazo.Logging
{
    class MessageFormatter
    {
        private const char BEG = '{', END = '}', ESC = '\\';

        public static string Format(string fmt, object arg)
        {
            return Format(fmt, new object[] { arg });
        }

        public static string Format(string fmt, object arg1, object arg2)
        {
            return Format(fmt, new object[] { arg1, arg2 });
        }

        /// <summary>
        /// A null fmt gives an empty string; a null or empty args array returns fmt as it is,
        /// without escape processing.
        /// </summary>
        public static string Format(string fmt, object[] args)
        {
            if (fmt == null)
            {
                return "";
            }
            else if (args == null)
            {
                return fmt;
            }

            int nArgs = args.Length;

            if (nArgs == 0)
            {
                return fmt;
            }

            int fmtLen = fmt.Length;
            int i = 0;
            StringBuilder buf = new StringBuilder(fmtLen + 50);

            // The loop ends as soon as every argument has been used, and the rest of fmt is then
            // copied verbatim. Format("{} and {}", "x") gives "x and {}", and any extra arguments
            // are ignored.
            for (int j = 0; i < fmtLen && j < nArgs; i++)
            {
                char ch0 = fmt[i];

                if (ch0 == ESC) // \\
                {
                    if (i < fmtLen - 1)
                    {
                        char ch1 = fmt[i + 1];

                        if ((ch1 == ESC) ||     // \\\\ 
                            (ch1 == BEG))       // \\{\\}
                        {
                            buf.Append(ch1);
                            i++;
                            continue;
                        }
                    }

                    buf.Append(ch0);    // \（単体）
                }
                else if (ch0 == BEG)
                {
                    if (i < fmtLen - 1)
                    {
                        char ch1 = fmt[i + 1];

                        if (ch1 == END)
                        {
                            // A null argument adds nothing, since StringBuilder.Append(object)
                            // skips null.
                            buf.Append(args[j++]);
                            i++;
                        }
                        else
                        {
                            // A "{" that is not followed by "}" stops substitution: Format("{x}
                            // {}", 1) returns "{x} {}" unchanged.
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    buf.Append(ch0);
                }
            }

            // Here i points at the first unprocessed character, whether the loop ran out of
            // arguments or hit a break.
            if (i < fmtLen)
            {
                buf.Append(fmt, i, fmtLen - i);
            }

            return buf.ToString();
        }

    }
}
