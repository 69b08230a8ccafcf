/*
 * Static wrapper over one NLog logger obtained for this class. Each method forwards to the
 * matching level and returns silently if the logger is null. Fatal and Error pass a given
 * exception as NLog's first argument, so it is logged together with the message.
 */
using NLog;
using System;

namespace ConfigEditor
{
    public class AppLog
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static void Fatal(string message, Exception ex = null)
        {
            if (logger == null) { return; }
            if (ex == null) { logger.Fatal(message); }
            else { logger.Fatal(ex, message); }
        }

        public static void Error(string message, Exception ex = null)
        {
            if (logger == null) { return; }
            if (ex == null) { logger.Error(message); }
            else { logger.Error(ex, message); }
        }

        /// <summary>
        /// Uses the exception's own message as the log text, so ex must not be null.
        /// </summary>
        public static void Error(Exception ex)
        {
            Error(ex.Message, ex);
        }

        public static void Warn(string message)
        {
            if (logger == null) { return; }
            logger.Warn(message);
        }

        public static void Info(string message)
        {
            if (logger == null) { return; }
            logger.Info(message);
        }

        public static void Debug(string message)
        {
            if (logger == null) { return; }
            logger.Debug(message);
        }

        public static void Trace(string message)
        {
            if (logger == null) { return; }
            logger.Trace(message);
        }
    }
}
