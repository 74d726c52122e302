/*
 * Passes messages to the static LogUtility methods at debug, info, error and fatal level, each
 * prefixed with LogPrefix.
 */
using System;
using CYSYS.CommonComponent;

namespace DorraTia
{

    internal class Common
    {
        private LogUtility AppLog = new LogUtility();

        /// <summary>
        /// The prefix is public and mutable, so changing it affects every later message from this
        /// instance.
        /// </summary>
        public string LogPrefix = "BCD Service : ";

        public void DebugLog(string Message)
        {

            LogUtility.LogMessage(LogPrefix, Message, LogUtility.LogLevel.DEBUG);
        }

        public void InfoLog(string Message)
        {
            LogUtility.LogMessage(LogPrefix, Message, LogUtility.LogLevel.INFO);
        }

        public void ErrorLog(string Message)
        {
            LogUtility.LogMessage(LogPrefix, Message, LogUtility.LogLevel.ERROR);
        }

        public void FatalLog(string Message, Exception ex)
        {
            LogUtility.LogException(LogPrefix, Message, LogUtility.LogLevel.FATAL, ex);
        }
    }
}
