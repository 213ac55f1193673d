using System;
using syrinex.platform;
using Syrinex.Host;
using Xunit;

namespace Syrinex.Tests.Foundation
{
    public class PlatformSupportTests
    {
        [Fact]
        public void Initialize_takes_one_implementation_per_process()
        {
            var first = TestEnvironment.Platform;

            Assert.Throws<NullReferenceException>(() => PlatformSupport.Initialize(null));
            var second = new HostPlatform(TestEnvironment.NewTempDirectory("second"));
            Assert.Throws<InvalidOperationException>(() => PlatformSupport.Initialize(second));

            Assert.Equal(first.GetLocalAppDataFolder(), PlatformSupport.LocalAppDataFolder);
            Assert.Equal(PlatformKind.WPF, PlatformSupport.CurrentPlatformKind);
        }
    }
}
