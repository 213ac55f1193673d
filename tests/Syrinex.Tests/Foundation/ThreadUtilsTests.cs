using System;
using syrinex.util.common;
using Xunit;

namespace Syrinex.Tests.Foundation
{
    [Collection("Shell")] // the application error handler is process-wide, and the app's start sets it too
    public class ThreadUtilsTests
    {
        private sealed class RecordingHandler : IApplicationErrorHandler
        {
            public string Message, RequestId, Date;
            public void OnApplicationError(string message, string requestId, string date)
            {
                Message = message;
                RequestId = requestId;
                Date = date;
            }
        }

        [Fact]
        public void A_background_flow_runs_under_its_own_name()
        {
            _ = TestEnvironment.Platform;
            ThreadUtils.CurrentFlowName.Value = "caller";
            string seen = null, seenArgument = null;

            ThreadUtils.StartBackgroundThread("worker", (string a) => { seen = ThreadUtils.CurrentFlowName.Value; seenArgument = a; }, "arg").Join();

            Assert.Equal("worker", seen);
            Assert.Equal("arg", seenArgument);
            Assert.Equal("caller", ThreadUtils.CurrentFlowName.Value);
        }

        [Fact]
        public void A_failing_flow_is_reported_to_the_application_error_handler()
        {
            _ = TestEnvironment.Platform;
            var handler = new RecordingHandler();
            ThreadUtils.SetApplicationErrorHandler(handler);
            try
            {
                ThreadUtils.StartBackgroundThread("failing", () => throw new InvalidOperationException("boom")).Join();
            }
            finally
            {
                ThreadUtils.SetApplicationErrorHandler(null);
            }

            Assert.Contains("InvalidOperationException: boom", handler.Message);
            Assert.Null(handler.RequestId);
            Assert.Null(handler.Date);
        }
    }
}
