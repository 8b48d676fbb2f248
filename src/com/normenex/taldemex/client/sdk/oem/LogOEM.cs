/*
 * Logger whose output methods all discard their messages; only the level flags carry behaviour.
 * Trace, debug and info report disabled, while warn, error and fatal report enabled.
 */
using System;
using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.oem
{
    public class LogOEM : LogFactory.Log
    {

        private String className;

        public LogOEM(Type type)
        {

            // Keeps only the simple type name, without the namespace. A null type throws here.
            className = type.Name;

        }

        public override bool TraceEnabled
        {
            // Because this is false, the inherited traceBuffer skips its hex dump entirely.
            get { return false; }
        }

        public override bool DebugEnabled
        {
            get { return false; }
        }

        public override bool InfoEnabled
        {
            get { return false; }
        }

        public override bool WarnEnabled
        {
            // Callers that check these flags before formatting will still build warn, error and
            // fatal messages, which the methods below then drop.
            get { return true; }
        }

        public override bool ErrorEnabled
        {
            get { return true; }
        }

        public override bool FatalEnabled
        {
            get { return true; }
        }

        public override string CurrentSession
        {
            // The session value is accepted and ignored, and unsetCurrentSession likewise does
            // nothing.
            set
            {

            }
        }

        public override void unsetCurrentSession()
        {
        }

        public override void trace(Object message)
        {

        }

        public override void trace(Object message, Exception t)
        {

        }

        public override void debug(Object message)
        {

        }

        public override void debug(Object message, Exception t)
        {

        }

        public override void info(Object message)
        {

        }

        public override void info(Object message, Exception t)
        {

        }

        public override void warn(Object message)
        {

        }
        public override void warn(Object message, Exception t)
        {

        }

        public override void error(Object message)
        {

        }

        public override void error(Object message, Exception t)
        {

        }

        public override void fatal(Object message)
        {

        }

        public override void fatal(Object message, Exception t)
        {

        }
    }
}
