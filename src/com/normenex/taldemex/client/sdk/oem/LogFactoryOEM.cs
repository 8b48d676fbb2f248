/*
 * Hands out LogOEM loggers. Its static getLog hides the base LogFactory.getLog, which also creates
 * LogOEM, so calls through either type give the same kind of logger.
 */
using System;
using com.normenex.taldemex.client.sdk.common.oem.api;
namespace com.normenex.taldemex.client.sdk.oem
{
    public class LogFactoryOEM : LogFactory
    {

        /***********************************************************************
         * See LogFactory
         ************************************************************************
         */
        public static  new Log getLog(Type type)
        {
            return new LogOEM(type);
        }

    }
}
