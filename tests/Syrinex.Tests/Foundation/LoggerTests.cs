using System;
using System.IO;
using System.Linq;
using syrinex.logger;
using Xunit;

namespace Syrinex.Tests.Foundation
{
    [CollectionDefinition(nameof(LoggerCollection), DisableParallelization = true)]
    public class LoggerCollection { }

    [Collection(nameof(LoggerCollection))]
    public class LoggerTests
    {
        [Fact]
        public void Each_start_writes_a_new_file_named_by_its_time_and_errors_also_go_to_the_error_file()
        {
            _ = TestEnvironment.Platform;
            var logs = TestEnvironment.NewTempDirectory("logs");
            var before = DateTime.Now.AddSeconds(-1);

            Logger.Initialize(Logger.LogLevel.Info, logs);
            var prefix = Logger.GetLogPrefix();
            Logger.debug(prefix, "debug-line");
            Logger.Info3(prefix, "info-line");
            Logger.error(prefix, "error-line");

            var file = Logger.GetCurrentLogFile();
            var stamp = DateTime.ParseExact(file.Substring(4, 15), "yyyyMMdd-HHmmss", null);
            Assert.InRange(stamp, before, DateTime.Now.AddSeconds(1));
            var lines = File.ReadAllLines(Path.Combine(logs, file));
            Assert.StartsWith("LFC ", lines[0]);
            Assert.DoesNotContain(lines, l => l.Contains("debug-line"));
            Assert.Contains(lines, l => l.Contains("info-line"));
            Assert.Contains(lines, l => l.EndsWith(prefix + "error-line"));
            var errors = File.ReadAllLines(Path.Combine(logs, "error.txt"));
            Assert.Equal(new[] { "error-line" }, errors.Skip(1).Select(l => l.Substring(l.IndexOf(prefix) + prefix.Length)));

            Logger.Initialize(Logger.LogLevel.Debug, TestEnvironment.NewTempDirectory("logs"));
        }

        [Fact]
        public void DescribeException_names_each_inner_cause()
        {
            var single = new InvalidOperationException("outer", new ArgumentException("inner"));
            Assert.Equal("InvalidOperationException: outer (Inner cause: ArgumentException: inner), ", Logger.DescribeException(single));

            var many = new AggregateException("all", new Exception("a"), new TimeoutException("b"));
            var text = Logger.DescribeException(many);
            Assert.StartsWith("AggregateException: all (a) (b) (Having 3 inner exceptions: [0]/ Exception: a / ", text);
            Assert.EndsWith(" / [2]/ TimeoutException: b / )", text);
        }
    }
}
