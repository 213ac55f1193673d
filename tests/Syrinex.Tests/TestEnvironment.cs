using System;
using System.IO;
using syrinex.logger;
using syrinex.platform;
using Syrinex.Host;

namespace Syrinex.Tests
{
    /// <summary>
    /// The process-wide start the program makes once (PlatformSupport.Initialize, Logger.Initialize), done here with the
    /// host's platform stand-in over a fresh temporary data directory.
    /// </summary>
    internal static class TestEnvironment
    {
        private static readonly object Gate = new object();
        private static HostPlatform platform;

        public static HostPlatform Platform
        {
            get
            {
                lock (Gate)
                {
                    if (platform == null)
                    {
                        var dataDirectory = NewTempDirectory("data");
                        platform = new HostPlatform(dataDirectory);
                        PlatformSupport.Initialize(platform);
                        Logger.Initialize(Logger.LogLevel.Debug, Path.Combine(dataDirectory, "logs"));
                    }
                    return platform;
                }
            }
        }

        public static string NewTempDirectory(string purpose)
        {
            var path = Path.Combine(Path.GetTempPath(), "syrinex-tests", purpose + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
