/*
 * Supplies each checker's targets and limits. Each check reads Current when it starts, so
 * assigning a new record to Current affects only checks started afterwards. Load fills the record
 * from JSON, and keys the file lacks keep the initial values below.
 */
using System;
using System.IO;
using System.Text.Json;

namespace TALDANIX.Check.Server
{
    /// <summary>
    /// The checks' addresses and limits, read from appsettings.json beside the program, or from the
    /// file that the OBREFEN_CHECK_SETTINGS environment variable names.
    /// </summary>
    public record CheckSettings
    {
        public const string FileVariable = "OBREFEN_CHECK_SETTINGS";

        /// <summary>
        /// Filled by Load the first time the type is used.
        /// </summary>
        public static CheckSettings Current { get; set; } = Load();

        public string[] TaldanixServers { get; init; } = Array.Empty<string>();
        public string[] PublicDnsNames { get; init; } = Array.Empty<string>();
        public string[] TaldanixDnsNames { get; init; } = Array.Empty<string>();
        public string[] WhitelistDomains { get; init; } = Array.Empty<string>();
        public int WhitelistPort { get; init; } = 443;
        public int TimeoutMilliseconds { get; init; } = 3000;
        public string ApiBaseUrl { get; init; } = string.Empty;
        /// <summary>
        /// ApiQueryUri resolves this against ApiBaseUrl as a relative reference. With a base path
        /// of /api/, the path q becomes /api/q, but a base path of /api without the final slash
        /// gives /q.
        /// </summary>
        public string ApiQueryPath { get; init; } = string.Empty;
        public string ApiCertificateIssuer { get; init; } = string.Empty;
        public string MqttHost { get; init; } = string.Empty;
        public int MqttPort { get; init; } = 1883;
        public int PacketLossPingCount { get; init; } = 20;
        public double PacketLossWarningShare { get; init; } = 0.1;
        public double ClockToleranceSeconds { get; init; } = 120;

        /// <summary>
        /// The address the query check calls: ApiQueryPath under ApiBaseUrl.
        /// </summary>
        public Uri ApiQueryUri => new Uri(new Uri(ApiBaseUrl), ApiQueryPath);

        public static CheckSettings Load()
        {
            var path = Environment.GetEnvironmentVariable(FileVariable);
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
            }
            // Default serializer options match property names case-sensitively. A file holding
            // just the JSON null yields the default values.
            return JsonSerializer.Deserialize<CheckSettings>(File.ReadAllText(path)) ?? new CheckSettings();
        }
    }
}
