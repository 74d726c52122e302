using System;
using log4net;

namespace CYSYS.CommonComponent
{
    /// <summary>
    /// Common logging component: writes prefixed messages through log4net, so the configuration
    /// of the program that uses it decides where the lines go.
    /// </summary>
    public class LogUtility
    {
        public enum LogLevel { DEBUG, INFO, ERROR, FATAL }

        private static readonly ILog Log = LogManager.GetLogger(typeof(LogUtility));

        public static void LogMessage(string prefix, string message, LogLevel level)
        {
            LogException(prefix, message, level, null);
        }

        public static void LogException(string prefix, string message, LogLevel level, Exception ex)
        {
            string text = prefix + message;
            switch (level)
            {
                case LogLevel.DEBUG: Log.Debug(text, ex); break;
                case LogLevel.INFO: Log.Info(text, ex); break;
                case LogLevel.ERROR: Log.Error(text, ex); break;
                default: Log.Fatal(text, ex); break;
            }
        }
    }
}
