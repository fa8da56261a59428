/*
 * Declares a logging contract with five levels: debug, error, fatal, info and warn. Each level has
 * an enabled flag, a plain message call with an optional exception, and format-string calls with
 * or without an IFormatProvider. A separate service-provider contract resolves objects either by
 * generic type or by a Type value.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace SELVEREN.Common.Logging
{
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "LogXXX",
        Justification = "While a minor issue with this specific implementation, the consistency of the API naming makes this exclusion reasonable.")]
    [Localizable(false)]
    public interface ILogger
    {
        /// <summary>
        /// Checking a level's flag first lets a caller skip building an expensive message that
        /// would be discarded.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }

        void Debug(object message);
        void Debug(object message, Exception exception);

        /// <summary>
        /// Because messageParameters is params, a format string can be passed with no arguments,
        /// and the provider argument governs how numbers and dates are formatted.
        /// </summary>
        void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void DebugFormatted(string messageFormat, params object[] messageParameters);

        void Error(object message);
        void Error(object message, Exception exception);

        void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void ErrorFormatted(string messageFormat, params object[] messageParameters);

        void Fatal(object message);
        void Fatal(object message, Exception exception);

        void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void FatalFormatted(string messageFormat, params object[] messageParameters);

        void Info(object message);
        void Info(object message, Exception exception);

        void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void InfoFormatted(string messageFormat, params object[] messageParameters);

        void Warn(object message);
        void Warn(object message, Exception exception);

        void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void WarnFormatted(string messageFormat, params object[] messageParameters);
    }
}

namespace SELVEREN.Common
{
    public interface IAppServiceProvider
    {
        /// <summary>
        /// Both overloads resolve a service; the generic one gives a typed result, while Get(Type)
        /// returns object for callers that only know the type at runtime.
        /// </summary>
        T Get<T>();
        object Get(Type type);
    }
}
