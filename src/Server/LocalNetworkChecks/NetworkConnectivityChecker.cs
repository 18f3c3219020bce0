/*
 * Runs the local network checks for one adapter, each wrapped in CheckResult.RunAsync so it is
 * logged and so cancellation or an unexpected exception becomes a result. Adapter values come
 * fresh from NetworkConfigHelper on each call, while target names, timeouts and thresholds come
 * from CheckSettings.Current. Every ping goes through PingAsync, which turns a PingException into
 * false, so an unreachable target counts as no reply. The DNS checks query the adapter's own
 * servers with DnsClient, and the packet-loss check reports progress through
 * ConnectionQualityRateUpdated.
 */
using DnsClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using TALDANIX.Check.Common.Enums;
using TALDANIX.Check.Server.Helpers;
using TALDANIX.Check.Server.Loggers;

namespace TALDANIX.Check.Server.LocalNetworkChecks
{
    /// <summary>
    /// The checks of the local network, each run on the adapter the checker was built for.
    /// </summary>
    public class NetworkConnectivityChecker
    {
        /// <summary>
        /// Raised after each packet-loss ping with the share of pings done, from 0 to 1.
        /// </summary>
        public event Action<double>? ConnectionQualityRateUpdated;

        /// <summary>
        /// Used in labels and messages; lookups go through networkConfigHelper, which is built from
        /// the same id.
        /// </summary>
        private readonly string interfaceId;
        private readonly NetworkConfigHelper networkConfigHelper;

        public NetworkConnectivityChecker(string interfaceId)
        {
            this.interfaceId = interfaceId;
            networkConfigHelper = new NetworkConfigHelper(interfaceId);
        }

        public Task<CheckResult> CheckDefaultGatewayIsSetAsync(CancellationToken token)
        {
            return CheckResult.RunAsync("Default gateway", $"adapter {interfaceId}", token, () =>
            {
                // Prefers an IPv4 gateway, and is also null when no adapter with this id is found
                // any longer.
                var gateway = networkConfigHelper.GetDefaultGateway();
                // The lambda does no waiting; Task.FromResult only fits its result to the
                // Func<Task<CheckResult>> that RunAsync takes.
                return Task.FromResult(gateway is null
                    ? new CheckResult(eCheckStatus.Failed, $"The adapter {interfaceId} has no default gateway.")
                    : new CheckResult(eCheckStatus.Pass, $"The default gateway is {gateway}."));
            });
        }

        public Task<CheckResult> CheckDnsServersAreSetAsync(CancellationToken token)
        {
            return CheckResult.RunAsync("DNS servers", $"adapter {interfaceId}", token, () =>
            {
                var servers = networkConfigHelper.GetDnsServers().ToList();
                return Task.FromResult(servers.Count == 0
                    ? new CheckResult(eCheckStatus.Failed, $"The adapter {interfaceId} has no DNS server.")
                    : new CheckResult(eCheckStatus.Pass, $"The DNS servers are {string.Join(", ", servers)}."));
            });
        }

        public Task<CheckResult> CheckDefaultGatewayPingableAsync(CancellationToken token)
        {
            return CheckResult.RunAsync("Default gateway ping", $"adapter {interfaceId}", token, async () =>
            {
                var gateway = networkConfigHelper.GetDefaultGateway();
                if (gateway is null)
                {
                    return new CheckResult(eCheckStatus.Failed, $"The adapter {interfaceId} has no default gateway to ping.");
                }
                // Only IPStatus.Success counts as a reply, so a timed-out or unreachable status
                // fails.
                return await PingAsync(gateway.ToString(), token)
                    ? new CheckResult(eCheckStatus.Pass, $"The default gateway {gateway} replied.")
                    : new CheckResult(eCheckStatus.Failed, $"The default gateway {gateway} did not reply to a ping.");
            });
        }

        public Task<CheckResult> CheckDnsServersPingableAsync(CancellationToken token)
        {
            // The server list is read when RunAsync invokes the lambda, after its cancellation
            // check; an empty list fails inside PingAnyAsync.
            return CheckResult.RunAsync("DNS servers ping", $"adapter {interfaceId}", token,
                () => PingAnyAsync("DNS server", networkConfigHelper.GetDnsServers().Select(s => s.ToString()).ToList(), token));
        }

        public Task<CheckResult> CallCheckIfPublicDnsResponsesAsync(CancellationToken token)
        {
            // Both DNS response checks share CheckIfDnsResponsesAsync and differ only in the name
            // list and check name.
            return CheckIfDnsResponsesAsync("Public DNS response", CheckSettings.Current.PublicDnsNames, token);
        }

        public Task<CheckResult> CallCheckIfTaldanixDnsResponsesAsync(CancellationToken token)
        {
            return CheckIfDnsResponsesAsync("Taldanix DNS response", CheckSettings.Current.TaldanixDnsNames, token);
        }

        public Task<CheckResult> CheckTaldanixServersPingableAsync(CancellationToken token)
        {
            return CheckResult.RunAsync("Taldanix servers ping", "the Taldanix servers", token,
                () => PingAnyAsync("Taldanix server", CheckSettings.Current.TaldanixServers, token));
        }

        public Task<CheckResult> CheckConnectionQualityForPacketLossAsync(CancellationToken token)
        {
            // Settings and target are fixed before RunAsync, so the label, every ping and the
            // counts use the same values even if Current is replaced meanwhile.
            var settings = CheckSettings.Current;
            var target = settings.TaldanixServers.FirstOrDefault() ?? string.Empty;
            return CheckResult.RunAsync("Connection quality", target, token, async () =>
            {
                int lost = 0;
                // Pings run one after another, so the check can take up to PacketLossPingCount
                // timeouts. With a count of 0 no ping is sent, lost stays 0 and the status is
                // Pass.
                for (int i = 0; i < settings.PacketLossPingCount; i++)
                {
                    if (!await PingAsync(target, token))
                    {
                        lost++;
                    }
                    // Raised after every ping, replied or lost; with 20 pings the values are 0.05,
                    // 0.10 and so on up to 1.0.
                    ConnectionQualityRateUpdated?.Invoke((i + 1) / (double)settings.PacketLossPingCount);
                }

                double share = lost / (double)settings.PacketLossPingCount;
                var message = $"{lost} of {settings.PacketLossPingCount} pings to {target} were lost ({share:P0}).";
                // With the defaults 20 and 0.1: 0 lost passes, 2 lost (0.10) warns because the
                // bound is inclusive, and 3 lost (0.15) fails.
                var status = lost == 0 ? eCheckStatus.Pass : share <= settings.PacketLossWarningShare ? eCheckStatus.Warning : eCheckStatus.Failed;
                return new CheckResult(status, message);
            });
        }

        /// <summary>
        /// Stealth mode: this computer ignores ICMP echo requests. Linux keeps the setting per network
        /// namespace in net.ipv4.icmp_echo_ignore_all, macOS in its application firewall.
        /// </summary>
        public Task<CheckResult> CheckStealthModeAsync(CancellationToken token)
        {
            return CheckResult.RunAsync("Stealth mode", "this computer", token, async () =>
            {
                string setting;
                bool enabled;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    // Any value other than 0 counts as enabled; Trim drops the file's trailing
                    // newline.
                    setting = (await File.ReadAllTextAsync("/proc/sys/net/ipv4/icmp_echo_ignore_all", token)).Trim();
                    enabled = setting != "0";
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    // Standard output is redirected so its text can be read below; the exit code
                    // is not consulted.
                    using var process = Process.Start(new ProcessStartInfo("/usr/libexec/ApplicationFirewall/socketfilterfw", "--getstealthmode") { RedirectStandardOutput = true })!;
                    setting = (await process.StandardOutput.ReadToEndAsync(token)).Trim();
                    // True when the text contains enabled, or a space followed by on, in any case;
                    // any other text reads as disabled.
                    enabled = setting.Contains("enabled", StringComparison.OrdinalIgnoreCase) || setting.Contains(" on", StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    return new CheckResult(eCheckStatus.Pass, "This system does not expose a stealth mode setting.");
                }

                FileLogger.Log($"Stealth mode: the setting reads '{setting}'");
                // An enabled setting yields Action rather than Failed.
                return enabled
                    ? new CheckResult(eCheckStatus.Action, "Stealth mode is enabled: this computer ignores ping requests. Disable it so the Taldanix servers can reach it.")
                    : new CheckResult(eCheckStatus.Pass, "Stealth mode is disabled.");
            });
        }

        /// <summary>
        /// Asks the adapter's own DNS servers, directly, for each name's address: every name answered
        /// passes, some give a warning naming the rest, none fails.
        /// </summary>
        private Task<CheckResult> CheckIfDnsResponsesAsync(string checkName, IReadOnlyList<string> names, CancellationToken token)
        {
            // Read before RunAsync so the target label can list the servers; the same list is
            // checked for emptiness inside.
            var servers = networkConfigHelper.GetDnsServers().ToList();
            return CheckResult.RunAsync(checkName, $"DNS servers {string.Join(", ", servers)}", token, async () =>
            {
                if (servers.Count == 0)
                {
                    return new CheckResult(eCheckStatus.Failed, $"The adapter {interfaceId} has no DNS server to ask.");
                }

                // Queries go only to the adapter's servers, not the system resolver. Caching is
                // off so each run asks afresh, with one retry and the settings' timeout per try.
                var client = new LookupClient(new LookupClientOptions(servers.Select(s => new NameServer(s)).ToArray())
                {
                    UseCache = false,
                    Timeout = TimeSpan.FromMilliseconds(CheckSettings.Current.TimeoutMilliseconds),
                    Retries = 1
                });
                var unanswered = new List<string>();
                foreach (var name in names)
                {
                    string answer;
                    try
                    {
                        // Only A records are asked for, so a name that has only AAAA records
                        // counts as unanswered.
                        var response = await client.QueryAsync(name, QueryType.A, QueryClass.IN, token);
                        // Used only for the log line: the error text, or the joined addresses,
                        // which is empty when no A record came back.
                        answer = response.HasError ? response.ErrorMessage : string.Join(", ", response.Answers.ARecords().Select(a => a.Address));
                        if (response.HasError || !response.Answers.ARecords().Any())
                        {
                            unanswered.Add(name);
                        }
                    }
                    catch (DnsResponseException ex)
                    {
                        // A DnsResponseException marks only this name unanswered and the loop goes
                        // on; other exceptions end the check through RunAsync.
                        answer = ex.Message;
                        unanswered.Add(name);
                    }
                    FileLogger.Log($"{checkName}: {name} -> {answer}");
                }

                if (unanswered.Count == 0)
                {
                    return new CheckResult(eCheckStatus.Pass, $"The DNS servers answered {string.Join(", ", names)}.");
                }
                // With three names, one unanswered warns and three unanswered fail. An empty name
                // list passes.
                var status = unanswered.Count < names.Count ? eCheckStatus.Warning : eCheckStatus.Failed;
                return new CheckResult(status, $"The DNS servers {string.Join(", ", servers)} gave no address for {string.Join(", ", unanswered)}.");
            });
        }

        /// <summary>
        /// Pings each target in turn: a reply from any one passes.
        /// </summary>
        private static async Task<CheckResult> PingAnyAsync(string kind, IReadOnlyList<string> targets, CancellationToken token)
        {
            if (targets.Count == 0)
            {
                return new CheckResult(eCheckStatus.Failed, $"No {kind} is set to ping.");
            }

            var replied = new List<string>();
            // Every target is pinged even after one replies, so the message lists all that
            // replied; with three servers and one timing out, the other two are named and the
            // check passes.
            foreach (var target in targets)
            {
                if (await PingAsync(target, token))
                {
                    replied.Add(target);
                }
            }
            return replied.Count > 0
                ? new CheckResult(eCheckStatus.Pass, $"{string.Join(", ", replied)} replied.")
                : new CheckResult(eCheckStatus.Failed, $"No {kind} replied to a ping: {string.Join(", ", targets)}.");
        }

        /// <summary>
        /// One ping to an address or host name; true when it replied.
        /// </summary>
        private static async Task<bool> PingAsync(string target, CancellationToken token)
        {
            using var ping = new Ping();
            try
            {
                // No buffer or options are passed, so library defaults apply. Cancellation is not
                // caught here and reaches RunAsync.
                var reply = await ping.SendPingAsync(target, TimeSpan.FromMilliseconds(CheckSettings.Current.TimeoutMilliseconds), null, null, token);
                // Also logged for non-Success statuses such as a timeout, which return normally
                // rather than throwing.
                FileLogger.Log($"Ping {target}: {reply.Status} from {reply.Address} in {reply.RoundtripTime} ms");
                return reply.Status == IPStatus.Success;
            }
            catch (PingException ex)
            {
                // Prefers the inner exception's message when there is one.
                FileLogger.Log($"Ping {target}: {ex.InnerException?.Message ?? ex.Message}");
                return false;
            }
        }
    }
}
