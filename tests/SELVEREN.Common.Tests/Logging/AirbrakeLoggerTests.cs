/*
 * Drives AirbrakeLogger, which forwards each call to an inner RecordingLogger and posts Airbrake
 * notices over HTTP. The first test posts to a LocalHttpListener and checks that all twenty calls
 * reach the inner logger in order, while only the Error and Fatal calls carrying an exception
 * produce notices. The second points Airbrake at a port with no listener and checks that logging
 * still reaches the inner logger without throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using SELVEREN.Common.Logging;
using SELVEREN.Common.Tests.Licensing;
using SELVEREN.Common.Web;
using Xunit;

namespace SELVEREN.Common.Tests.Logging
{
    public class AirbrakeLoggerTests
    {
        [Fact]
        public void EveryLevelReachesTheInnerLoggerAndErrorsPostANoticeToAirbrake()
        {
            using var endpoint = new LocalHttpListener("{}");
            var airbrake = new Airbrake(new Uri(endpoint.Url + "notices"), new HttpServer());
            // The extra pair is added to each notice's params beside Level, which the loop below
            // checks as App = Tests.
            var logger = new AirbrakeLogger(airbrake, RecordingLogger.Create(out var calls), new KeyValuePair<string, string>("App", "Tests"));
            Exception exception;
            // Throwing and catching gives the exception a stack trace, so its backtrace can
            // contain this test method's name.
            try { throw new InvalidOperationException("boom"); }
            catch (Exception e) { exception = e; }
            var culture = CultureInfo.InvariantCulture;

            logger.Debug("m"); logger.Debug("m", exception); logger.DebugFormatted("{0}", 1); logger.DebugFormatted(culture, "{0}", 1);
            logger.Info("m"); logger.Info("m", exception); logger.InfoFormatted("{0}", 1); logger.InfoFormatted(culture, "{0}", 1);
            logger.Warn("m"); logger.Warn("m", exception); logger.WarnFormatted("{0}", 1); logger.WarnFormatted(culture, "{0}", 1);
            logger.Error("m"); logger.Error("m", exception); logger.ErrorFormatted("{0}", 1); logger.ErrorFormatted(culture, "{0}", 1);
            logger.Fatal("m"); logger.Fatal("m", exception); logger.FatalFormatted("{0}", 1); logger.FatalFormatted(culture, "{0}", 1);

            // Calls are recorded as method name and argument count, e.g. DebugFormatted(culture,
            // "{0}", 1) becomes DebugFormatted/3; four overloads times five levels gives twenty
            // entries.
            var expected = new[] { "Debug", "Info", "Warn", "Error", "Fatal" }
                .SelectMany(level => new[] { level + "/1", level + "/2", level + "Formatted/2", level + "Formatted/3" });
            Assert.Equal(expected, calls);
            var notices = endpoint.Bodies.Select(JObject.Parse).ToList();
            Assert.Equal(new[] { "Error", "Fatal" }, notices.Select(n => (string)n["params"]["Level"]));
            foreach (var notice in notices)
            {
                Assert.Equal("Tests", (string)notice["params"]["App"]);
                Assert.Equal("System.InvalidOperationException", (string)notice["errors"][0]["type"]);
                Assert.Equal("boom", (string)notice["errors"][0]["message"]);
                Assert.Contains(nameof(EveryLevelReachesTheInnerLoggerAndErrorsPostANoticeToAirbrake), (string)notice["errors"][0]["backtrace"]);
            }
        }

        [Fact]
        public void ErrorsStillReachTheInnerLoggerWhenAirbrakeCannotBeReached()
        {
            // Nothing listens on the free port, so the notice post fails; the calls must still be
            // recorded and must not throw.
            var airbrake = new Airbrake(new Uri($"http://127.0.0.1:{LocalHttpListener.FreePort()}/notices"), new HttpServer());
            var logger = new AirbrakeLogger(airbrake, RecordingLogger.Create(out var calls));

            logger.Error("m", new InvalidOperationException("boom"));
            logger.Fatal("m", new InvalidOperationException("boom"));

            Assert.Equal(new[] { "Error/2", "Fatal/2" }, calls);
        }
    }
}
