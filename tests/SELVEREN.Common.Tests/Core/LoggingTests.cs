/*
 * Routes log4net output into one MemoryAppender and checks that Log4NetLogger writes each level
 * with its formatted message. It also checks that the static ErrorLogger forwards to whatever
 * logger is set and drops messages when none is.
 */
using System;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using SELVEREN.Common.Logging;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class LoggingTests
    {
        private static readonly MemoryAppender Appender = new MemoryAppender();

        static LoggingTests()
        {
            // Runs once in the static constructor, on the repository used by Log4NetLogger's
            // assembly, so every test shares this appender.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Log4NetLogger).Assembly), Appender);
        }

        /// <summary>
        /// Filtering by logger name keeps each test's assertions to its own messages in the shared
        /// appender.
        /// </summary>
        private static string[] Logged(string loggerName) =>
            Appender.GetEvents().Where(e => e.LoggerName == loggerName).Select(e => e.Level.Name + " " + e.RenderedMessage).ToArray();

        [Fact]
        public void Log4NetLoggerWritesEachLevelThroughLog4Net()
        {
            var logger = new Log4NetLogger("LoggingTests.Levels");

            Assert.True(logger.IsDebugEnabled);
            logger.Debug("d");
            logger.InfoFormatted("i{0}", 1);
            logger.Warn("w", new TimeoutException());
            // The invariant culture makes 1.5 render with a dot whatever the machine's culture.
            logger.ErrorFormatted(System.Globalization.CultureInfo.InvariantCulture, "e{0}", 1.5);
            logger.Fatal("f");

            Assert.Equal(new[] { "DEBUG d", "INFO i1", "WARN w", "ERROR e1.5", "FATAL f" }, Logged("LoggingTests.Levels"));
        }

        [Fact]
        public void ErrorLoggerForwardsToItsLoggerAndIsSilentWithoutOne()
        {
            try
            {
                ErrorLogger.Logger = null;
                ErrorLogger.Error("unheard");
                Assert.False(ErrorLogger.IsErrorEnabled);

                ErrorLogger.Logger = new Log4NetLogger("LoggingTests.ErrorLogger");
                ErrorLogger.Error("heard");
                ErrorLogger.WarnFormatted("w{0}", 2);
                Assert.True(ErrorLogger.IsErrorEnabled);
            }
            finally
            {
                // ErrorLogger.Logger is static, so it is reset even on failure to keep other tests
                // from logging through it.
                ErrorLogger.Logger = null;
            }

            Assert.Equal(new[] { "ERROR heard", "WARN w2" }, Logged("LoggingTests.ErrorLogger"));
        }
    }
}
