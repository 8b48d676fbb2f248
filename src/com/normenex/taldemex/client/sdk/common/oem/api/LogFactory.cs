using System;
using System.Text;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// This factory in the api namespace constructs LogOEM from the oem namespace directly, so both
    /// must be compiled together.
    /// </summary>
    public class LogFactory
    {

        /**
         * Obtain a logger instance for the given type
         * @param type, the type to create the Log for
         * @return, the Log for the specified type
         */
        public static LogFactory.Log getLog(Type type)
        {
            // Each call returns a new Log, and nothing is cached per type.
            return new com.normenex.taldemex.client.sdk.oem.LogOEM(type);
        }

        /**
 * Logging class
 * 
 * It is very common for every class in every software project 
 * to initiate a logging object using a static method.  Although they
 * call it a StaticLog, it can contain both the static method and an instance
 * method that returns the actual Log object.  The desireable contents of this class
 * are the log4j methods or their equivalent.  
 */
        public abstract class Log
        {

            /// <summary>
            /// Callers test these flags before building messages. traceBuffer skips its whole dump
            /// when TraceEnabled is false.
            /// </summary>
            public abstract bool TraceEnabled
            {
                get;
            }

            public abstract bool DebugEnabled
            {
                get;
            }


            public abstract bool InfoEnabled
            {
                get;
            }

            public abstract bool WarnEnabled
            {
                get;
            }

            public abstract bool ErrorEnabled
            {
                get;
            }
            public abstract bool FatalEnabled
            {
                get;
            }

            public abstract String CurrentSession { set; }

            public abstract void unsetCurrentSession();

            public abstract void trace(Object message);

            public abstract void trace(Object message, System.Exception t);

            /**
            * Logs a message with <code>Log.DEBUG</code> priority.
            *
            * @param message the message string to be logged
            */
            public abstract void debug(Object message);

            /**
            * Logs a message with <code>Log.DEBUG</code> priority and includes a
            * Throwable object in the log event.
            *
            * @param message the message string to be logged
            */
            public abstract void debug(Object message, System.Exception t);

            /**
            * Logs a message with <code>Log.INFO</code> priority.
            *
            * @param message the message string to be logged.
            */
            public abstract void info(Object message);

            /**
            * Log a message with <code>Log.INFO</code> priority and includes a
            * Throwable object in the log event.
            *
            * @param message the message string to be logged.
            * @param t       the exception to log, including its stack trace.
            */
            public abstract void info(Object message, System.Exception t);

            /**
            * Logs a message with <code>Log.WARN</code> priority.
            *
            * @param message the message string to be logged.
            */
            public abstract void warn(Object message);

            /**
            * Logs a message with <code>Log.WARN</code> priority and includes a
            * Throwable object in the log event.
            *
            * @param message the message string to be logged.
            * @param t       the exception to log, including its stack trace.
            */
            public abstract void warn(Object message, System.Exception t);

            /**
            * Logs a message with <code>Log.ERROR</code> priority.
            *
            * @param message the message string to be logged.
            */
            public abstract void error(Object message);

            /**
            * Logs a message with <code>Log.ERROR</code> priority and includes a
            * Throwable object in the log event.
            *
            * @param message the message string to be logged.
            * @param t       the exception to log, including its stack trace.
            */
            public abstract void error(Object message, System.Exception t);

            /**
            * Logs a message with <code>Log.FATAL</code> priority.
            *
            * @param message the message string to be logged.
            */
            public abstract void fatal(Object message);

            /**
            * Logs a message with <code>Log.FATAL</code> priority and includes a
            * Throwable object in the log event.
            *
            * @param message the message string to be logged.
            * @param t       the exception to log, including its stack trace.
            */
            public abstract void fatal(Object message, System.Exception t);

            /// <summary>
            /// Writes a header line, then one trace call per dump line. A null buf throws
            /// NullReferenceException inside bufferStr, but only when tracing is on.
            /// </summary>
            public virtual void traceBuffer(byte[] buf)
            {

                if (TraceEnabled)
                {
                    trace("Buffer dump:");
                    String[] line = bufferStr(buf);
                    for (int i = 0; i < line.Length; i++)
                        trace(line[i]);
                }

            }
            /// <summary>
            /// Eight bytes per line, rounded up: 20 bytes give 20 / 8 = 2 with remainder 4, so 3
            /// lines, the last holding 4 bytes. An empty buffer yields an empty array.
            /// </summary>
            public static String[] bufferStr(byte[] buffer)
            {
                int numLines = buffer.Length / 8;
                if (buffer.Length % 8 != 0)
                    numLines++;

                String[] lines = new String[numLines];
                String asciiStr;
                try
                {
                    // The character column indexes this string by byte position. That lines up
                    // because ISO-8859-1 maps every byte to exactly one char.
                    asciiStr = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(buffer, 0, buffer.Length);
                }
                catch (System.IO.IOException)
                {
                    try
                    {
                        asciiStr = System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                    }
                    catch (System.IO.IOException)
                    {
                        asciiStr = Encoding.GetEncoding("ASCII").GetString(buffer, 0, buffer.Length);
                    }
                }
                int bufferIndex = 0;
                for (int j = 0; j < numLines; j++)
                {


                    // Hex pairs sit at columns k * 3 and k * 3 + 1, characters at 26 + k * 2. For
                    // k = 7 that is 21, 22 and 40, so 41 chars is the minimum width for 8 bytes.
                    char[] chars = new char[41];
                    for (int k = 0; k < chars.Length; k++)
                        chars[k] = ' ';

                    // bufferIndex carries over between lines. The loop also stops at the buffer
                    // end, which leaves the rest of the last line as spaces.
                    for (int k = 0; bufferIndex < buffer.Length && k < 8; bufferIndex++, k++)
                    {
                        String hexStr = getHex(buffer[bufferIndex]);
                        chars[k * 3] = hexStr[0];
                        chars[k * 3 + 1] = hexStr[1];

                        chars[26 + k * 2] = asciiStr[bufferIndex];
                    }
                    lines[j] = new String(chars);
                }
                return lines;
            }

            /**
             * Utility function to format a Uuid in a more human-readable format.
             *
             * @param uuid A Uuid, can be null.
             * @return String A string version of a uuid, can be "" if null.
             */
            public static String FormatUuid(Byte[] uuid)
            {
                // Null gives an empty string. Fewer than 16 bytes throws IndexOutOfRangeException,
                // and bytes past the sixteenth are ignored.
                if (uuid == null)
                    return "";

                StringBuilder buffer = new StringBuilder();
                for (int i = 0; i < 16; i++)
                {
                    buffer.Append(getHex(uuid[i]));
                    // Dashes after bytes 3, 5, 7 and 9 give groups of 8-4-4-4-12 hex digits, 36
                    // characters in all.
                    switch (i)
                    {
                        case 3:
                        case 5:
                        case 7:
                        case 9:
                            buffer.Append("-");
                            break;
                        default:
                            break;
                    }
                }
                // getHex emits uppercase, so the whole result is lowercased here.
                return buffer.ToString().ToLower();
            }

            /// <summary>
            /// Always two uppercase characters, high nibble first: 0x3C gives "3C".
            /// </summary>
            private static String getHex(Byte b)
            {

                byte b1 = (Byte)(b & 0xf0);
                b1 >>= 0x4;
                b1 &= 0xf;
                byte b2 = (Byte)(b & 0xf);
                return pseudo[b1] + pseudo[b2];
            }
            protected Log()
            {

            }



            /// <summary>
            /// Indexed by a nibble, 0 to 15, so it needs all sixteen entries in this order.
            /// </summary>
            private static readonly String[] pseudo = new String[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };



        }
    }
}
