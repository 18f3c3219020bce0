/*
 * Runs the Taldanix server checks and the clock check against the stub servers, then changes
 * single settings so that each check meets a warning, a failure or a cancel. Checks supplies each
 * check as a name paired with a method group bound to a checker, and the theory calls it with no
 * cancellation. The clock test runs its own one-shot HTTP answer on loopback, so the offset in its
 * Date header is known exactly.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TALDANIX.Check.Common.Enums;
using TALDANIX.Check.Server;
using TALDANIX.Check.Server.TALDANIXNetworkChecks;
using TALDANIX.Check.Server.TimeChecks;
using Xunit;

namespace TALDANIX.Check.Tests
{
    public class TaldanixChecksTests : StubLanTest
    {
        /// <summary>
        /// Yields name and delegate pairs. The four security checks share one checker instance, and
        /// each method group converts to Func&lt;CancellationToken, Task&lt;CheckResult&gt;&gt;, so
        /// all five checks run through one test body.
        /// </summary>
        public static IEnumerable<object[]> Checks()
        {
            var security = new TaldanixNetworkSecurityChecker();
            yield return new object[] { nameof(security.CheckTaldanixWhitelistDomainsAsync), security.CheckTaldanixWhitelistDomainsAsync };
            yield return new object[] { nameof(security.CheckTaldanixApiForMITMAsync), security.CheckTaldanixApiForMITMAsync };
            yield return new object[] { nameof(security.TaldanixRestApiCheckerAsync), security.TaldanixRestApiCheckerAsync };
            yield return new object[] { nameof(security.CheckMqttConnectionAsync), security.CheckMqttConnectionAsync };
            yield return new object[] { nameof(TimeSyncChecker.IsLocalTimeSynchronizedAsync), new TimeSyncChecker().IsLocalTimeSynchronizedAsync };
        }

        [Theory]
        [MemberData(nameof(Checks))]
        public async Task EachCheckPassesAgainstTheStubServers(string name, Func<CancellationToken, Task<CheckResult>> check)
        {
            var result = await check(CancellationToken.None);

            Assert.True(result.Status == eCheckStatus.Pass, $"{name}: {result.Message}");
        }

        [Fact]
        public async Task AnUnreachableWhitelistedDomainGivesWarningAndProgressReachesTheEnd()
        {
            // The stub LAN answers one of these domains and not the other. Reaching half of them
            // gives Warning with only the unreached name in the message, and the progress reports
            // 1/2 = 0.5 and then 2/2 = 1.0.
            CheckSettings.Current = CheckSettings.Current with { WhitelistDomains = new[] { "api.taldanix.example", "unserved.example" } };
            var checker = new TaldanixNetworkSecurityChecker();
            var progress = new List<double>();
            checker.WhitelistRateUpdated += progress.Add;

            var result = await checker.CheckTaldanixWhitelistDomainsAsync(CancellationToken.None);

            Assert.Equal(eCheckStatus.Warning, result.Status);
            Assert.Contains("unserved.example", result.Message);
            Assert.DoesNotContain("api.taldanix.example", result.Message);
            Assert.Equal(new[] { 0.5, 1.0 }, progress);
        }

        [Fact]
        public async Task ACertificateFromAnotherIssuerWarnsOfAManInTheMiddle()
        {
            // Expecting an issuer other than the one on the server's certificate makes the check
            // warn of a possible man-in-the-middle. The message names the issuer that was actually
            // seen.
            CheckSettings.Current = CheckSettings.Current with { ApiCertificateIssuer = "CN=Taldanix CA" };

            var result = await new TaldanixNetworkSecurityChecker().CheckTaldanixApiForMITMAsync(CancellationToken.None);

            Assert.Equal(eCheckStatus.Warning, result.Status);
            Assert.Contains("man-in-the-middle", result.Message);
            Assert.Contains("CN=Taldanix Stub CA", result.Message);
        }

        [Fact]
        public async Task ABrokerThatIsNotListeningFails()
        {
            // The test expects nothing to listen on port 1884 at the broker host, so the
            // connection fails and the message gives the host and port that were tried.
            CheckSettings.Current = CheckSettings.Current with { MqttPort = 1884 };

            var result = await new TaldanixNetworkSecurityChecker().CheckMqttConnectionAsync(CancellationToken.None);

            Assert.Equal(eCheckStatus.Failed, result.Status);
            Assert.Contains("mqtt.taldanix.example:1884", result.Message);
        }

        [Fact]
        public async Task AnErrorStatusOfTheApiFails()
        {
            // The API server does not map this path, so it answers 404, and the check must report
            // that status code.
            CheckSettings.Current = CheckSettings.Current with { ApiQueryPath = "api/v1/missing" };

            var result = await new TaldanixNetworkSecurityChecker().TaldanixRestApiCheckerAsync(CancellationToken.None);

            Assert.Equal(eCheckStatus.Failed, result.Status);
            Assert.Contains("404", result.Message);
        }

        [Fact]
        public async Task AClockOffsetPastTheToleranceFails()
        {
            // A server on loopback whose Date header is an hour behind this computer's clock.
            using var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // Accepts one connection and reads the request once without parsing it. It then sends
            // a fixed response whose Date, in RFC 1123 form ("r"), is one hour behind, and
            // Connection: close ends the exchange.
            var answer = Task.Run(async () =>
            {
                using var client = await server.AcceptTcpClientAsync();
                var stream = client.GetStream();
                await stream.ReadAsync(new byte[4096]);
                var date = DateTimeOffset.UtcNow.AddHours(-1).ToString("r");
                await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nDate: {date}\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok"));
            });
            // Port 0 lets the system choose a free port. The base URL is pointed at that port, so
            // the clock check asks this listener.
            CheckSettings.Current = CheckSettings.Current with { ApiBaseUrl = $"http://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}/" };

            var result = await new TimeSyncChecker().IsLocalTimeSynchronizedAsync(CancellationToken.None);
            // Awaiting the answer task surfaces any exception from the listener side and makes
            // sure the exchange has finished before the listener is disposed.
            await answer;

            Assert.Equal(eCheckStatus.Failed, result.Status);
            // One hour is 3600 s. The pattern also accepts 3601 because the header drops fractions
            // of a second and time passes before the check compares the two clocks.
            Assert.Matches("The clock is 360[01] s off", result.Message);
        }

        [Fact]
        public async Task CancellingWhileADomainIsTriedGivesCancelledNotUnreached()
        {
            // The address that nothing answers keeps the domain attempt waiting past the 300 ms
            // cancel. The check must therefore report Cancelled instead of counting the domain as
            // unreached.
            CheckSettings.Current = CheckSettings.Current with { WhitelistDomains = new[] { SilentAddress } };
            using var cancel = new CancellationTokenSource(300);

            var result = await new TaldanixNetworkSecurityChecker().CheckTaldanixWhitelistDomainsAsync(cancel.Token);

            Assert.Equal(eCheckStatus.Cancelled, result.Status);
        }
    }
}
