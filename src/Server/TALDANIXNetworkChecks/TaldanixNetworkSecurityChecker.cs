/*
 * Runs the checks of the route to the configured API and MQTT broker, each through
 * CheckResult.RunAsync and each reading CheckSettings.Current once before it starts. Each network
 * step is bounded by TimeoutMilliseconds, through either a linked token source or the client's own
 * timeout. A timeout the caller did not request reaches RunAsync as an OperationCanceledException
 * and reads as no answer in time. In the whitelist loop, failures for one domain are collected so
 * the other domains are still tried; in the other checks an exception ends the check as Failed.
 */
using MQTTnet;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using TALDANIX.Check.Common.Enums;
using TALDANIX.Check.Server.Loggers;

namespace TALDANIX.Check.Server.TALDANIXNetworkChecks
{
    /// <summary>
    /// The checks of the way to the Taldanix servers: the whitelisted domains, the API's
    /// certificate, a query of the API and the MQTT broker.
    /// </summary>
    public class TaldanixNetworkSecurityChecker
    {
        /// <summary>
        /// Raised after each whitelisted domain with the share of domains done, from 0 to 1.
        /// </summary>
        public event Action<double>? WhitelistRateUpdated;

        /// <summary>
        /// Resolves each whitelisted domain and opens a TCP connection to it on the settings' port.
        /// </summary>
        public Task<CheckResult> CheckTaldanixWhitelistDomainsAsync(CancellationToken token)
        {
            var settings = CheckSettings.Current;
            return CheckResult.RunAsync("Whitelisted domains", $"port {settings.WhitelistPort}", token, async () =>
            {
                var unreached = new List<string>();
                for (int i = 0; i < settings.WhitelistDomains.Length; i++)
                {
                    var domain = settings.WhitelistDomains[i];
                    // A new linked source per domain gives each connection its own timeout window
                    // while still following the caller's token.
                    using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
                    timeout.CancelAfter(settings.TimeoutMilliseconds);
                    try
                    {
                        using var client = new TcpClient();
                        await client.ConnectAsync(domain, settings.WhitelistPort, timeout.Token);
                        FileLogger.Log($"Whitelisted domains: {domain}:{settings.WhitelistPort} reached at {client.Client.RemoteEndPoint}");
                    }
                    catch (Exception ex) when (!token.IsCancellationRequested && ex is SocketException or OperationCanceledException)
                    {
                        // The filter lets a caller's cancellation escape to RunAsync as Cancelled,
                        // while a per-domain timeout or socket error only marks this domain as
                        // unreached; other exception types end the whole check.
                        FileLogger.Log($"Whitelisted domains: {domain}:{settings.WhitelistPort} not reached: {(ex is SocketException ? ex.Message : "no answer in time")}");
                        unreached.Add(domain);
                    }
                    // Raised for reached and unreached domains alike; with 4 domains it reports
                    // 0.25, 0.5, 0.75 and 1.
                    WhitelistRateUpdated?.Invoke((i + 1) / (double)settings.WhitelistDomains.Length);
                }

                // With no domains configured, the loop is skipped, no progress is raised and the
                // check passes.
                if (unreached.Count == 0)
                {
                    return new CheckResult(eCheckStatus.Pass, $"Every whitelisted domain was reached on port {settings.WhitelistPort}.");
                }
                // Warning while at least one domain answered, Failed when none did.
                var status = unreached.Count < settings.WhitelistDomains.Length ? eCheckStatus.Warning : eCheckStatus.Failed;
                return new CheckResult(status, $"These whitelisted domains could not be reached on port {settings.WhitelistPort}: {string.Join(", ", unreached)}.");
            });
        }

        /// <summary>
        /// A TLS handshake with the API's host: a certificate from another issuer than the expected
        /// one means that something between this computer and the API may be intercepting.
        /// </summary>
        public Task<CheckResult> CheckTaldanixApiForMITMAsync(CancellationToken token)
        {
            var settings = CheckSettings.Current;
            // Port is the URL's explicit port, or its scheme's default, such as 443 for https.
            var api = new Uri(settings.ApiBaseUrl);
            return CheckResult.RunAsync("Taldanix API MITM", $"{api.Host}:{api.Port}", token, async () =>
            {
                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
                // One timeout covers both the connect and the TLS handshake together.
                timeout.CancelAfter(settings.TimeoutMilliseconds);
                using var client = new TcpClient();
                await client.ConnectAsync(api.Host, api.Port, timeout.Token);

                string? issuer = null;
                // The callback records the issuer and accepts the certificate whatever the chain
                // errors, so the handshake completes and the issuer can be compared below; the
                // errors go only to the log.
                using var ssl = new SslStream(client.GetStream(), false, (sender, certificate, chain, errors) =>
                {
                    issuer = certificate?.Issuer;
                    FileLogger.Log($"Taldanix API MITM: certificate '{certificate?.Subject}' issued by '{issuer}', chain: {errors}");
                    return true;
                });
                // TargetHost sends the API host name for SNI, so the server can present the
                // certificate for that name.
                await ssl.AuthenticateAsClientAsync(new SslClientAuthenticationOptions { TargetHost = api.Host }, timeout.Token);

                // An exact, case-sensitive comparison of the full issuer name; any difference,
                // even in spacing, gives Warning rather than Failed.
                return issuer == settings.ApiCertificateIssuer
                    ? new CheckResult(eCheckStatus.Pass, $"The certificate of {api.Host} is issued by '{issuer}', as expected.")
                    : new CheckResult(eCheckStatus.Warning, $"A man-in-the-middle may be intercepting the connection to {api.Host}: its certificate is issued by '{issuer}', not by '{settings.ApiCertificateIssuer}'.");
            });
        }

        /// <summary>
        /// A GET of the settings' path on the Taldanix REST API.
        /// </summary>
        public Task<CheckResult> TaldanixRestApiCheckerAsync(CancellationToken token)
        {
            var settings = CheckSettings.Current;
            var url = settings.ApiQueryUri;
            return CheckResult.RunAsync("Taldanix API query", url.ToString(), token, async () =>
            {
                // HttpClient.Timeout bounds the whole request, and its expiry reaches RunAsync as
                // a cancellation the caller did not ask for.
                using var http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(settings.TimeoutMilliseconds) };
                using var response = await http.GetAsync(url, token);
                // The body is read only to measure its length; an empty body fails even with a
                // success status.
                var body = await response.Content.ReadAsStringAsync(token);
                FileLogger.Log($"Taldanix API query: {(int)response.StatusCode} {response.ReasonPhrase}, {body.Length} characters");

                // So a 200 with content passes, a 204 with no content fails, and a 404 fails
                // whatever its body.
                return response.IsSuccessStatusCode && body.Length > 0
                    ? new CheckResult(eCheckStatus.Pass, $"{url} answered {(int)response.StatusCode} {response.ReasonPhrase}.")
                    : new CheckResult(eCheckStatus.Failed, $"The Taldanix API query failed: {url} answered {(int)response.StatusCode} {response.ReasonPhrase}{(body.Length == 0 ? " with no body" : string.Empty)}.");
            });
        }

        /// <summary>
        /// Connects to the settings' MQTT broker, then disconnects.
        /// </summary>
        public Task<CheckResult> CheckMqttConnectionAsync(CancellationToken token)
        {
            var settings = CheckSettings.Current;
            return CheckResult.RunAsync("MQTT connection", $"{settings.MqttHost}:{settings.MqttPort}", token, async () =>
            {
                // The client is disposed when the lambda ends, whether or not the connection
                // worked.
                using var client = new MqttClientFactory().CreateMqttClient();
                var options = new MqttClientOptionsBuilder()
                    .WithTcpServer(settings.MqttHost, settings.MqttPort)
                    .WithTimeout(TimeSpan.FromMilliseconds(settings.TimeoutMilliseconds))
                    .Build();
                // The result code is tested below; exceptions raised while connecting end the
                // check through RunAsync.
                var result = await client.ConnectAsync(options, token);
                FileLogger.Log($"MQTT connection: {result.ResultCode}");
                if (result.ResultCode != MqttClientConnectResultCode.Success)
                {
                    return new CheckResult(eCheckStatus.Failed, $"The MQTT broker {settings.MqttHost}:{settings.MqttPort} refused the connection: {result.ResultCode}.");
                }

                // Disconnects only after a successful connect, before reporting Pass.
                await client.DisconnectAsync(new MqttClientDisconnectOptions(), token);
                return new CheckResult(eCheckStatus.Pass, $"Connected to the MQTT broker {settings.MqttHost}:{settings.MqttPort}.");
            });
        }
    }
}
