/*
 * Static front door for logging across the program: every call goes to whatever ILogger is stored
 * in Logger. While Logger is null, every logging call does nothing and every Is*Enabled flag
 * returns false, so callers need no null checks. Messages are strings only, and the formatted
 * calls take no format provider. Logger is one shared static, so assigning it changes logging for
 * every caller at once.
 */
using System;
using System.ComponentModel;
using SELVEREN.Common.Logging;

namespace SELVEREN.Common.Logging
{
    [Localizable(false)]
    public static class ErrorLogger
    {
        /// <summary>
        /// Lets callers skip building costly messages. The result is false both when the level is
        /// off and when there is no logger at all.
        /// </summary>
        public static bool IsDebugEnabled
        {
            get
            {
                if (Logger == null)
                {
                    return false;
                }
                return Logger.IsDebugEnabled;
            }
        }

        public static bool IsErrorEnabled
        {
            get
            {
                if (Logger == null)
                {
                    return false;
                }
                return Logger.IsErrorEnabled;
            }
        }

        public static bool IsFatalEnabled
        {
            get
            {
                if (Logger == null)
                {
                    return false;
                }
                return Logger.IsFatalEnabled;
            }
        }

        public static bool IsInfoEnabled
        {
            get
            {
                if (Logger == null)
                {
                    return false;
                }
                return Logger.IsInfoEnabled;
            }
        }

        public static bool IsWarnEnabled
        {
            get
            {
                if (Logger == null)
                {
                    return false;
                }
                return Logger.IsWarnEnabled;
            }
        }

        /// <summary>
        /// Set this once at startup. Storing an AirbrakeLogger here makes Error and Fatal with an
        /// exception also send to Airbrake.
        /// </summary>
        public static ILogger Logger { get; set; }

        public static void Debug(string errorString)
        {
            if (Logger != null)
            {
                Logger.Debug(errorString);
            }
        }

        public static void Debug(string errorString, Exception exception)
        {
            if (Logger != null)
            {
                Logger.Debug(errorString, exception);
            }
        }

        /// <summary>
        /// Formatting is left to the stored logger. The args array is passed through as is, not
        /// expanded.
        /// </summary>
        public static void DebugFormatted(string errorString, params object[] args)
        {
            if (Logger != null)
            {
                Logger.DebugFormatted(errorString, args);
            }
        }

        public static void Error(string errorString)
        {
            if (Logger != null)
            {
                Logger.Error(errorString);
            }
        }

        /// <summary>
        /// This is the overload that carries the exception. With an AirbrakeLogger stored, it is
        /// the Error path that reaches Airbrake.
        /// </summary>
        public static void Error(string message, Exception exception)
        {
            if (Logger != null)
            {
                Logger.Error(message, exception);
            }
        }

        /// <summary>
        /// Goes to the logger's ErrorFormatted without an exception, so even an AirbrakeLogger
        /// sends nothing from here.
        /// </summary>
        public static void ErrorFormatted(string errorString, params object[] args)
        {
            if (Logger != null)
            {
                Logger.ErrorFormatted(errorString, args);
            }
        }

        public static void Fatal(string message)
        {
            if (Logger != null)
            {
                Logger.Fatal(message);
            }
        }

        /// <summary>
        /// Same as the Error overload with an exception: with an AirbrakeLogger stored, this path
        /// sends to Airbrake at "Fatal" level.
        /// </summary>
        public static void Fatal(string message, Exception exception)
        {
            if (Logger != null)
            {
                Logger.Fatal(message, exception);
            }
        }

        public static void FatalFormatted(string message, params object[] args)
        {
            if (Logger != null)
            {
                Logger.FatalFormatted(message, args);
            }
        }

        public static void Info(string message)
        {
            if (Logger != null)
            {
                Logger.Info(message);
            }
        }

        public static void Info(string message, Exception exception)
        {
            if (Logger != null)
            {
                Logger.Info(message, exception);
            }
        }

        public static void InfoFormatted(string message, params object[] args)
        {
            if (Logger != null)
            {
                Logger.InfoFormatted(message, args);
            }
        }

        public static void Warn(string message)
        {
            if (Logger != null)
            {
                Logger.Warn(message);
            }
        }

        public static void Warn(string message, Exception exception)
        {
            if (Logger != null)
            {
                Logger.Warn(message, exception);
            }
        }

        public static void WarnFormatted(string message, params object[] args)
        {
            if (Logger != null)
            {
                Logger.WarnFormatted(message, args);
            }
        }
    }
}
