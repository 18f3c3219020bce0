/*
 * Lists the diagnostics the view can run, and checks whether the machine had a usable network at
 * startup. PopulateCheckInfoList builds a new list of CheckInfo records. Each record pairs a check
 * name with border and panel names and an async check method. The methods are stored as delegates,
 * so no check runs while the list is built. IsANetworkAdapterAvailableOnStartup queries the
 * machine's network interfaces and stores in checkNetworkAvailableOnStart whether any active,
 * non-loopback adapter has a gateway address, returning the same value.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using TALDANIX.Check.Objects;
using TALDANIX.Check.Server;
using TALDANIX.Check.Server.TALDANIXNetworkChecks;
using TALDANIX.Check.Server.LocalNetworkChecks;
using TALDANIX.Check.Server.TimeChecks;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;

namespace TALDANIX.Check.Views;

public partial class TaldanixCheckView : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Fills CheckInfoList with one entry per diagnostic, in the listed order. The checks come from
    /// NetworkConnectivityChecker, TaldanixNetworkSecurityChecker and TimeSyncChecker.
    /// </summary>
    private void PopulateCheckInfoList()
    {
        // A new list is assigned on each call instead of adding to the old one, so calling this
        // again replaces all fourteen entries rather than duplicating them.
        CheckInfoList = new List<CheckInfo>
        {
            new CheckInfo()
            {
                // In every entry BorderName and PanelName are the Name followed by Border or
                // Panel, for example DefaultGatewayCheck gives DefaultGatewayCheckBorder and
                // DefaultGatewayCheckPanel.
                Name = "DefaultGatewayCheck",
                BorderName = "DefaultGatewayCheckBorder",
                PanelName = "DefaultGatewayCheckPanel",
                Check = NetworkConnectivityChecker.CheckDefaultGatewayIsSetAsync
            },
            new CheckInfo()
            {
                Name = "DNSServersCheck",
                BorderName = "DNSServersCheckBorder",
                PanelName = "DNSServersCheckPanel",
                Check = NetworkConnectivityChecker.CheckDnsServersAreSetAsync
            },
            new CheckInfo()
            {
                Name = "DefaultGatewayPing",
                BorderName = "DefaultGatewayPingBorder",
                PanelName = "DefaultGatewayPingPanel",
                Check = NetworkConnectivityChecker.CheckDefaultGatewayPingableAsync
            },
            new CheckInfo()
            {
                Name = "DNSServersPing",
                BorderName = "DNSServersPingBorder",
                PanelName = "DNSServersPingPanel",
                Check = NetworkConnectivityChecker.CheckDnsServersPingableAsync
            },
            new CheckInfo()
            {
                Name = "DnsServersResponse",
                BorderName = "DnsServersResponseBorder",
                PanelName = "DnsServersResponsePanel",
                Check = NetworkConnectivityChecker.CallCheckIfPublicDnsResponsesAsync
            },
            new CheckInfo()
            {
                Name = "DnsServersResponseCore",
                BorderName = "DnsServersResponseCoreBorder",
                PanelName = "DnsServersResponseCorePanel",
                Check = NetworkConnectivityChecker.CallCheckIfTaldanixDnsResponsesAsync
            },
            new CheckInfo()
            {
                Name = "TaldanixServersPing",
                BorderName = "TaldanixServersPingBorder",
                PanelName = "TaldanixServersPingPanel",
                Check = NetworkConnectivityChecker.CheckTaldanixServersPingableAsync
            },
            new CheckInfo()
            {
                Name = "TaldanixWhitelist",
                BorderName = "TaldanixWhitelistBorder",
                PanelName = "TaldanixWhitelistPanel",
                Check = TaldanixNetworkSecurityChecker.CheckTaldanixWhitelistDomainsAsync
            },
            new CheckInfo()
            {
                Name = "ConnectionQuality",
                BorderName = "ConnectionQualityBorder",
                PanelName = "ConnectionQualityPanel",
                Check = NetworkConnectivityChecker.CheckConnectionQualityForPacketLossAsync
            },
            new CheckInfo()
            {
                Name = "TimeSync",
                BorderName = "TimeSyncBorder",
                PanelName = "TimeSyncPanel",
                Check = TimeSyncChecker.IsLocalTimeSynchronizedAsync
            },
            new CheckInfo()
            {
                Name = "StealthMode",
                BorderName = "StealthModeBorder",
                PanelName = "StealthModePanel",
                Check = NetworkConnectivityChecker.CheckStealthModeAsync
            },
            new CheckInfo()
            {
                Name = "TaldanixMitm",
                BorderName = "TaldanixMitmBorder",
                PanelName = "TaldanixMitmPanel",
                Check = TaldanixNetworkSecurityChecker.CheckTaldanixApiForMITMAsync
            },
            new CheckInfo()
            {
                Name = "TaldanixQuery",
                BorderName = "TaldanixQueryBorder",
                PanelName = "TaldanixQueryPanel",
                Check = TaldanixNetworkSecurityChecker.TaldanixRestApiCheckerAsync
            },
            new CheckInfo()
            {
                Name = "Mqtt",
                BorderName = "MqttBorder",
                PanelName = "MqttPanel",
                Check = TaldanixNetworkSecurityChecker.CheckMqttConnectionAsync
            }
        };
    }

    /// <summary>
    /// Treats the network as available only when some adapter is both up and has a gateway address,
    /// so an adapter that is up but has no gateway counts as unavailable.
    /// </summary>
    private bool IsANetworkAdapterAvailableOnStartup()
    {
        // Keeps interfaces that are up and not loopback, flattens their gateway lists and takes
        // the first non-null address; LINQ runs lazily, so enumeration stops at the first gateway
        // found. Example: a loopback adapter plus a disconnected Ethernet card yield an empty
        // sequence, FirstOrDefault returns null and the result is false; one Wi-Fi adapter that is
        // up with one gateway yields that address and the result is true.
        if (NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up).Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetIPProperties()?.GatewayAddresses).SelectMany(g => g).Select(g => g?.Address).FirstOrDefault(a => a is not null) is null)
        {
            // The result goes into the checkNetworkAvailableOnStart field as well as being
            // returned, so the field holds the outcome of the latest call.
            checkNetworkAvailableOnStart = false;
        }
        else
        {
            checkNetworkAvailableOnStart = true;
        }

        // Returns the field just assigned, so the caller and the field always agree.
        return checkNetworkAvailableOnStart;
    }
}
