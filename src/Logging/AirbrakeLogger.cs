/*
 * Wraps another ILogger and forwards every call to it unchanged. Error and Fatal calls that carry
 * an exception are also sent to the Airbrake object, tagged with the constructor's variables plus
 * a "Level" pair. The two tagged lists are built once, on first use, and then reused for every
 * later send at that level. The inner logger always writes before the send, so a failing send
 * still leaves a local log entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELVEREN.Common.Logging
{
    public class AirbrakeLogger : ILogger
    {
        private readonly Airbrake _airbrake;
        /// <summary>
        /// Snapshot of the caller's variables. Both per-level lists start from it.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _airbrakeVariables;
        private readonly ILogger _logger;
        /// <summary>
        /// Built on the first Error call that has an exception, then reused. The same holds for
        /// _fatalVariables with Fatal.
        /// </summary>
        private List<KeyValuePair<string, string>> _errorVariables;
        private List<KeyValuePair<string, string>> _fatalVariables;

        public AirbrakeLogger(Airbrake airbrake, ILogger logger, params KeyValuePair<string, string>[] airbrakeVariables)
        {
            if (airbrake == null)
            {
                throw new ArgumentNullException("airbrake");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            _airbrake = airbrake;
            _logger = logger;
            // An explicit null array gives an empty list. ToList copies the array, so later
            // changes to the caller's array are not seen here.
            _airbrakeVariables = airbrakeVariables == null
                                     ? new List<KeyValuePair<string, string>>()
                                     : airbrakeVariables.ToList();
        }

        #region ILogger Members

        /// <summary>
        /// All level flags come from the inner logger. They do not gate the Airbrake sends below:
        /// Error and Fatal with an exception send even when the inner logger has that level off.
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

        public void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.DebugFormatted(formatProvider, messageFormat, messageParameters);
        }

        public void DebugFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.DebugFormatted(messageFormat, messageParameters);
        }

        /// <summary>
        /// Without an exception nothing goes to Airbrake; only the inner logger sees the message.
        /// </summary>
        public void Error(object message)
        {
            _logger.Error(message);
        }

        public void Error(object message, Exception exception)
        {
            _logger.Error(message, exception);
            // Two threads can both find the field null and each build a list. Both lists have the
            // same content, so whichever assignment lands last is the one used.
            if (_errorVariables == null)
            {
                // Filled before it is shared, so no other thread sends it half-filled.
                var variables = new List<KeyValuePair<string, string>>();
                variables.AddRange(_airbrakeVariables);
                variables.Add(new KeyValuePair<string, string>("Level", "Error"));
                _errorVariables = variables;
            }
            // Example: built with ("App","X"), this sends [("App","X"),("Level","Error")].
            _airbrake.Send(exception, _errorVariables);
        }

        /// <summary>
        /// Formatted variants never reach Airbrake, even at Error or Fatal level.
        /// </summary>
        public void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.ErrorFormatted(formatProvider, messageFormat, messageParameters);
        }

        public void ErrorFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.ErrorFormatted(messageFormat, messageParameters);
        }

        public void Fatal(object message)
        {
            _logger.Fatal(message);
        }

        public void Fatal(object message, Exception exception)
        {
            _logger.Fatal(message, exception);
            if (_fatalVariables == null)
            {
                // Filled before it is shared, so no other thread sends it half-filled.
                var variables = new List<KeyValuePair<string, string>>();
                variables.AddRange(_airbrakeVariables);
                variables.Add(new KeyValuePair<string, string>("Level", "Fatal"));
                _fatalVariables = variables;
            }
            // Same pattern as Error, with "Level" set to "Fatal" and its own cached list.
            _airbrake.Send(exception, _fatalVariables);
        }

        public void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.FatalFormatted(formatProvider, messageFormat, messageParameters);
        }

        public void FatalFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.FatalFormatted(messageFormat, messageParameters);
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
            _logger.InfoFormatted(formatProvider, messageFormat, messageParameters);
        }

        public void InfoFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.InfoFormatted(messageFormat, messageParameters);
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
            _logger.WarnFormatted(formatProvider, messageFormat, messageParameters);
        }

        public void WarnFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.WarnFormatted(messageFormat, messageParameters);
        }

        #endregion
    }
}
