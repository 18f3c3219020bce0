/*
 * Runs each local-network check of NetworkConnectivityChecker against the adapters of the stub
 * LAN. First every check must pass on the adapter that has a gateway. Then changed settings, the
 * adapter without a gateway or a cancelled token bring out the Failed, Warning, Action and
 * Cancelled results. A test that needs another result replaces CheckSettings.Current with a
 * with-expression copy, and the base class puts the earlier settings back when the test ends.
 * Progress events are collected into lists, so the exact order of the reported rates can be
 * compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TALDANIX.Check.Common.Enums;
using TALDANIX.Check.Server;
using TALDANIX.Check.Server.LocalNetworkChecks;
using Xunit;

namespace TALDANIX.Check.Tests
{
    public class LocalNetworkChecksTests : StubLanTest
    {
        /// <summary>
        /// Each case names one public check method, and the method is looked up by that name, so
        /// one test body covers all nine checks. If a method is renamed, GetMethod returns null and
        /// the test throws.
        /// </summary>
        [Theory]
        [InlineData(nameof(NetworkConnectivityChecker.CheckDefaultGatewayIsSetAsync))]
        [InlineData(nameof(NetworkConnectivityChecker.CheckDnsServersAreSetAsync))]
        [InlineData(nameof(NetworkConnectivityChecker.CheckDefaultGatewayPingableAsync))]
        [InlineData(nameof(NetworkConnectivityChecker.CheckDnsServersPingableAsync))]
        [InlineData(nameof(NetworkConnectivityChecker.CallCheckIfPublicDnsResponsesAsync))]
        [InlineData(nameof(NetworkConnectivityChecker.CallCheckIfTaldanixDnsResponsesAsync))]
        [InlineData(nameof(NetworkConnectivityChecker.CheckTaldanixServersPingableAsync))]
        [InlineData(nameof(NetworkConnectivityChecker.CheckConnectionQualityForPacketLossAsync))]
        [InlineData(nameof(NetworkConnectivityChecker.CheckStealthModeAsync))]
        public async Task EachCheckPassesOnTheStubAdapter(string check)
        {
            var checker = new NetworkConnectivityChecker(Adapter);
            // Binds the named method to this checker as a delegate that takes a token. Every
            // listed method must have exactly this signature, or CreateDelegate throws
            // ArgumentException.
            var run = checker.GetType().GetMethod(check)!.CreateDelegate<Func<CancellationToken, Task<CheckResult>>>(checker);

            var result = await run(CancellationToken.None);

            // The check's own message is used as the assertion text, so a failing case shows why
            // it did not pass.
            Assert.True(result.Status == eCheckStatus.Pass, result.Message);
        }

        [Fact]
        public async Task AnAdapterWithoutGatewayFailsItsGatewayChecks()
        {
            // The second adapter has no default gateway, so both the is-set check and the ping
            // check must fail, and the is-set message must name the adapter.
            var checker = new NetworkConnectivityChecker(AdapterWithoutGateway);

            var isSet = await checker.CheckDefaultGatewayIsSetAsync(CancellationToken.None);
            var ping = await checker.CheckDefaultGatewayPingableAsync(CancellationToken.None);

            Assert.Equal(eCheckStatus.Failed, isSet.Status);
            Assert.Contains(AdapterWithoutGateway, isSet.Message);
            Assert.Equal(eCheckStatus.Failed, ping.Status);
        }

        [Fact]
        public async Task DnsNamesTheStubDoesNotServeGiveWarningThenFailed()
        {
            // The stub LAN serves only the first of these two names. One answer out of two gives
            // Warning, and the message lists only the name that went unanswered.
            CheckSettings.Current = CheckSettings.Current with { PublicDnsNames = new[] { "www.search.example", "unserved.example" } };
            var checker = new NetworkConnectivityChecker(Adapter);

            var some = await checker.CallCheckIfPublicDnsResponsesAsync(CancellationToken.None);
            // With a list in which no name is served, the result is Failed instead of Warning:
            // some answers give a warning, no answers give a failure.
            CheckSettings.Current = CheckSettings.Current with { TaldanixDnsNames = new[] { "unserved.example" } };
            var none = await checker.CallCheckIfTaldanixDnsResponsesAsync(CancellationToken.None);

            Assert.Equal(eCheckStatus.Warning, some.Status);
            Assert.Contains("unserved.example", some.Message);
            Assert.DoesNotContain("www.search.example", some.Message);
            Assert.Equal(eCheckStatus.Failed, none.Status);
        }

        [Fact]
        public async Task PacketLossFromASilentTargetFailsAndReportsProgressToTheEnd()
        {
            // Sends two pings to an address that nothing answers. Both are lost, so the message
            // reads 2 of 2 and the rate steps 1/2 = 0.5 and then 2/2 = 1.0. The 300 ms timeout
            // keeps each lost ping short.
            CheckSettings.Current = CheckSettings.Current with { TaldanixServers = new[] { SilentAddress }, PacketLossPingCount = 2, TimeoutMilliseconds = 300 };
            var checker = new NetworkConnectivityChecker(Adapter);
            var progress = new List<double>();
            checker.ConnectionQualityRateUpdated += progress.Add;

            var result = await checker.CheckConnectionQualityForPacketLossAsync(CancellationToken.None);

            Assert.Equal(eCheckStatus.Failed, result.Status);
            Assert.Contains("2 of 2", result.Message);
            Assert.Equal(new[] { 0.5, 1.0 }, progress);
        }

        [Fact]
        public async Task StealthModeSwitchedOnAsksForAction()
        {
            // Writing 1 to this kernel setting makes the host ignore echo requests, and the
            // stealth check reports that as Action. The finally block writes 0 back so that later
            // tests that ping this host still get replies.
            const string setting = "/proc/sys/net/ipv4/icmp_echo_ignore_all";
            File.WriteAllText(setting, "1");
            try
            {
                var result = await new NetworkConnectivityChecker(Adapter).CheckStealthModeAsync(CancellationToken.None);

                Assert.Equal(eCheckStatus.Action, result.Status);
            }
            finally
            {
                File.WriteAllText(setting, "0");
            }
        }

        [Fact]
        public async Task ACancelledTokenGivesCancelledBeforeOrWhileTheCheckWorks()
        {
            CheckSettings.Current = CheckSettings.Current with { TaldanixServers = new[] { SilentAddress }, PacketLossPingCount = 20 };
            var checker = new NetworkConnectivityChecker(Adapter);

            // A token that is already cancelled must give Cancelled before the check does any
            // work.
            var before = await checker.CheckDefaultGatewayPingableAsync(new CancellationToken(true));
            // The test depends on twenty unanswered pings taking longer than 300 ms. The token
            // therefore fires while the packet-loss check is still running, and the result must be
            // Cancelled, not Failed.
            using var whileWorking = new CancellationTokenSource(300);
            var during = await checker.CheckConnectionQualityForPacketLossAsync(whileWorking.Token);

            Assert.Equal(eCheckStatus.Cancelled, before.Status);
            Assert.Equal(eCheckStatus.Cancelled, during.Status);
        }
    }
}
