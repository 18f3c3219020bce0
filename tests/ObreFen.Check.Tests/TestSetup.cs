using Avalonia;
using Avalonia.Headless;
using System;
using TALDANIX.Check;
using TALDANIX.Check.Server;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TALDANIX.Check.Tests.TestAppBuilder))]
// The tests change the shared settings and the static log, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TALDANIX.Check.Tests
{
    /// <summary>
    /// The program's own App on Avalonia's headless platform.
    /// </summary>
    public class TestAppBuilder
    {
        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    /// <summary>
    /// The tests run inside the stub LAN (stubs/lan): these are its adapters. Each test may change
    /// CheckSettings.Current; the stub settings come back after it.
    /// </summary>
    public abstract class StubLanTest : IDisposable
    {
        protected const string Adapter = "pc0";
        protected const string AdapterWithoutGateway = "pc1";
        // An address on the PC's link that no host of the stub LAN holds: pings to it get no reply.
        protected const string SilentAddress = "198.18.0.9";

        private readonly CheckSettings stubSettings = CheckSettings.Current;

        public void Dispose()
        {
            CheckSettings.Current = stubSettings;
        }
    }
}
