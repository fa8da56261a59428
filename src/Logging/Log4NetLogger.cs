/*
 * Adapts a log4net ILog to the program's ILogger interface. The three constructors pick the
 * log4net logger by a given name, by a type, or by the app domain's friendly name. Each call
 * forwards to the same-level log4net method, with the *Formatted calls mapped to log4net's *Format
 * methods. Level flags come from the log4net configuration, not from this class.
 */
using System;
using log4net;

namespace SELVEREN.Common.Logging
{
    public class Log4NetLogger : ILogger
    {
        private readonly ILog _logger;

        /// <summary>
        /// A null name is rejected here, before log4net is asked for a logger.
        /// </summary>
        public Log4NetLogger(string loggerName)
        {
            if (loggerName == null)
            {
                throw new ArgumentNullException("loggerName");
            }
            _logger = LogManager.GetLogger(loggerName);
        }

        /// <summary>
        /// Uses log4net's type-based lookup for the logger, after rejecting a null type.
        /// </summary>
        public Log4NetLogger(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            _logger = LogManager.GetLogger(type);
        }

        public Log4NetLogger()
        {
            // Replace removes every ".exe" in the friendly name, not only a trailing one. Example:
            // "Setup.exe" gives the logger name "Setup".
            _logger = LogManager.GetLogger(AppDomain.CurrentDomain.FriendlyName.Replace(".exe", string.Empty));
        }

        #region ILogger Members

        /// <summary>
        /// Read from log4net each time, so configuration changes take effect without rebuilding
        /// this wrapper.
        /// </summary>
        public bool IsDebugEnabled
        {
            get
            {
                return _logger.IsDebugEnabled;
            }
        }

        public bool IsErrorEnabled
        {
            get
            {
                return _logger.IsErrorEnabled;
            }
        }

        public bool IsFatalEnabled
        {
            get
            {
                return _logger.IsFatalEnabled;
            }
        }

        public bool IsInfoEnabled
        {
            get
            {
                return _logger.IsInfoEnabled;
            }
        }

        public bool IsWarnEnabled
        {
            get
            {
                return _logger.IsWarnEnabled;
            }
        }

        public void Debug(object message)
        {
            _logger.Debug(message);
        }

        public void Debug(object message, Exception exception)
        {
            _logger.Debug(message, exception);
        }

        /// <summary>
        /// The provider controls culture-specific formatting, such as number and date formats, in
        /// the formatted message.
        /// </summary>
        public void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.DebugFormat(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// log4net formats with its own default provider in this overload.
        /// </summary>
        public void DebugFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.DebugFormat(messageFormat, messageParameters);
        }

        public void Error(object message)
        {
            _logger.Error(message);
        }

        /// <summary>
        /// The exception goes to log4net as a separate argument, so appenders can render its stack
        /// trace.
        /// </summary>
        public void Error(object message, Exception exception)
        {
            _logger.Error(message, exception);
        }

        public void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.ErrorFormat(formatProvider, messageFormat, messageParameters);
        }

        public void ErrorFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.ErrorFormat(messageFormat, messageParameters);
        }

        public void Fatal(object message)
        {
            _logger.Fatal(message);
        }

        public void Fatal(object message, Exception exception)
        {
            _logger.Fatal(message, exception);
        }

        public void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.FatalFormat(formatProvider, messageFormat, messageParameters);
        }

        public void FatalFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.FatalFormat(messageFormat, messageParameters);
        }

        public void Info(object message)
        {
            _logger.Info(message);
        }

        public void Info(object message, Exception exception)
        {
            _logger.Info(message, exception);
        }

        public void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.InfoFormat(formatProvider, messageFormat, messageParameters);
        }

        public void InfoFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.InfoFormat(messageFormat, messageParameters);
        }

        public void Warn(object message)
        {
            _logger.Warn(message);
        }

        public void Warn(object message, Exception exception)
        {
            _logger.Warn(message, exception);
        }

        public void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.WarnFormat(formatProvider, messageFormat, messageParameters);
        }

        public void WarnFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.WarnFormat(messageFormat, messageParameters);
        }

        #endregion
    }
}
