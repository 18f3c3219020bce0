/*
 * Drives the main window's check view on Avalonia's headless platform. Each test opens the window
 * with its view model and reads named TextBlocks. Buttons are clicked by their caption through a
 * raised Click event, and the test polls until the run reaches a result page. The cases cover the
 * adapter list and its details, a run where every row passes, a run that stops at a failed check,
 * a cancel during a run, and a run on the adapter without a gateway. Polling awaits Task.Delay
 * between tests of the condition instead of blocking.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TALDANIX.Check.Server;
using TALDANIX.Check.Server.Loggers;
using TALDANIX.Check.ViewModels;
using TALDANIX.Check.Views;
using Xunit;

namespace TALDANIX.Check.Tests
{
    public class TaldanixCheckViewTests : StubLanTest
    {
        /// <summary>
        /// Names of the fourteen result TextBlocks, one for each check. A passing run must set
        /// every one of them to Passed, and a cancel must clear every one.
        /// </summary>
        private static readonly string[] Rows =
        {
            "DefaultGatewayCheck", "DNSServersCheck", "DefaultGatewayPing", "DNSServersPing", "DnsServersResponse",
            "DnsServersResponseCore", "TaldanixServersPing", "TaldanixWhitelist", "ConnectionQuality", "TimeSync",
            "StealthMode", "TaldanixMitm", "TaldanixQuery", "Mqtt"
        };

        [AvaloniaFact]
        public void TheViewListsTheAdaptersAndShowsTheChosenOnesDetails()
        {
            var view = OpenView();
            var adapters = view.FindControl<ComboBox>("NetworkAdapter")!;

            // The combo box must list both adapters in this order, with the first one selected and
            // its addresses shown. Choosing the second adapter updates the details and leaves
            // Gateway empty, because that adapter has none.
            Assert.Equal(new[] { Adapter, AdapterWithoutGateway }, adapters.ItemsSource!.Cast<string>());
            Assert.Equal("198.18.0.2", Text(view, "IpAdress"));
            Assert.Equal("255.255.255.0", Text(view, "NetworkMask"));
            Assert.Equal("198.18.0.1", Text(view, "Gateway"));
            Assert.Equal("198.18.0.1", Text(view, "DnsServer"));

            adapters.SelectedItem = AdapterWithoutGateway;

            Assert.Equal("198.18.1.2", Text(view, "IpAdress"));
            Assert.Equal(string.Empty, Text(view, "Gateway"));
        }

        [AvaloniaFact]
        public async Task StartWithEveryCheckPassingEndsOnThePassedPage()
        {
            var view = OpenView();

            await Run(view, "Start");

            Assert.True(view.ChecksPassedFlag);
            // A full pass leaves the progress at 100 and the count at all fourteen rows.
            Assert.Equal(100, view.Progress);
            Assert.Equal(14, view.PassedCount);
            Assert.All(Rows, row => Assert.Equal("Passed", Text(view, row)));
            // On a pass the MQTT row's border takes exactly this colour. The cast requires the
            // background to be a solid brush.
            Assert.Equal(Color.Parse("#235021"), ((ISolidColorBrush)view.FindControl<Border>("MqttBorder")!.Background!).Color);
            Assert.Equal(FileLogger.LogFilePath, Text(view, "PassedLogPath"));
            // Every check writes a line of the form "name: Passed." to the file log, and the
            // passed page shows that log's path.
            var log = File.ReadAllText(FileLogger.LogFilePath);
            Assert.All(new[] { "Default gateway", "DNS servers", "Default gateway ping", "DNS servers ping", "Public DNS response",
                "Taldanix DNS response", "Taldanix servers ping", "Whitelisted domains", "Connection quality", "Date and time",
                "Stealth mode", "Taldanix API MITM", "Taldanix API query", "MQTT connection" },
                check => Assert.Contains($"{check}: Passed.", log));
        }

        [AvaloniaFact]
        public async Task StartWhereACheckFailsEndsOnTheFailedPage()
        {
            // The API query is pointed at a path the server does not map, so it answers 404 and
            // the run stops on the failed page at the TaldanixQuery row. That row gains its tip
            // panel, and the Mqtt row after it stays empty, so the run does not go on past a
            // failed check.
            CheckSettings.Current = CheckSettings.Current with { ApiQueryPath = "api/v1/missing" };
            var view = OpenView();

            await Run(view, "Start");

            Assert.True(view.ChecksFailedFlag);
            Assert.Contains("404", Text(view, "FailedMessage"));
            Assert.Equal("Failed", Text(view, "TaldanixQuery"));
            Assert.NotNull(view.FindControl<Panel>("TaldanixQueryPanel")!.Children.FirstOrDefault(c => c.Name == "TaldanixQueryPanelTip"));
            Assert.Equal(string.Empty, Text(view, "Mqtt"));
        }

        [AvaloniaFact]
        public async Task CancelTestDuringARunCancelsTheRowThenResetsTheRows()
        {
            // A whitelisted address that nothing answers keeps the run busy on the whitelist row,
            // long enough to click Cancel Test while that check is working.
            CheckSettings.Current = CheckSettings.Current with { WhitelistDomains = new[] { SilentAddress } };
            var view = OpenView();
            var whitelist = view.FindControl<TextBlock>("TaldanixWhitelist")!;
            var shown = new System.Collections.Generic.List<string>();
            // Records every text the whitelist row shows. The Canceled text is replaced when the
            // rows are reset, so reading the row afterwards would miss it.
            whitelist.PropertyChanged += (sender, e) => { if (e.Property == TextBlock.TextProperty) shown.Add((whitelist.Text ?? string.Empty).Trim()); };

            // The bound Time text is changed by the run's one-second timer: on the UI thread only.
            var timeChanges = new System.Collections.Generic.List<bool>();
            ((INotifyPropertyChanged)view).PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(view.Time)) timeChanges.Add(Dispatcher.UIThread.CheckAccess()); };

            Click(view, "Start");
            // Waits until the ping row just before the whitelist row has a result and the timer
            // has ticked at least once. The cancel then lands during the whitelist check, and
            // there is at least one Time change to test.
            await WaitUntil(() => Text(view, "TaldanixServersPing") != string.Empty && timeChanges.Count > 0);
            Click(view, "Cancel Test");
            // Cancel must end the run, set the count to zero, clear every row and the progress,
            // and not show the failed page.
            await WaitUntil(() => !view.CheckStarted && view.PassedCount == 0);

            Assert.Contains("Canceled", shown);
            Assert.All(timeChanges, Assert.True);
            Assert.All(Rows, row => Assert.Equal(string.Empty, Text(view, row)));
            Assert.Equal(0, view.Progress);
            Assert.False(view.ChecksFailedFlag);
        }

        [AvaloniaFact]
        public async Task StartAfterChoosingTheOtherAdapterChecksThatAdapter()
        {
            var view = OpenView();
            // Choosing the adapter without a gateway before Start makes the run use that adapter.
            // The first row then fails with a message naming the adapter, and the next row never
            // gets a result.
            view.FindControl<ComboBox>("NetworkAdapter")!.SelectedItem = AdapterWithoutGateway;

            await Run(view, "Start");

            Assert.True(view.ChecksFailedFlag);
            Assert.Contains(AdapterWithoutGateway, Text(view, "FailedMessage"));
            Assert.Equal("Failed", Text(view, "DefaultGatewayCheck"));
            Assert.NotNull(view.FindControl<Panel>("DefaultGatewayCheckPanel")!.Children.FirstOrDefault(c => c.Name == "DefaultGatewayCheckPanelTip"));
            Assert.Equal(string.Empty, Text(view, "DNSServersCheck"));
        }

        /// <summary>
        /// The window as App opens it, and the view it holds.
        /// </summary>
        private static TaldanixCheckView OpenView()
        {
            var window = new MainWindow { DataContext = new MainWindowViewModel() };
            window.Show();
            // The cast works only if the window's content is the check view itself; any other
            // content throws InvalidCastException.
            return (TaldanixCheckView)window.Content!;
        }

        private static string Text(TaldanixCheckView view, string name)
        {
            // A name with no matching TextBlock throws NullReferenceException when Text is read.
            // Null text counts as empty, and surrounding whitespace is trimmed so bound values
            // compare exactly.
            return (view.FindControl<TextBlock>(name)!.Text ?? string.Empty).Trim();
        }

        private static void Click(TaldanixCheckView view, string content)
        {
            // Only effectively visible buttons are matched, so a hidden button with the same
            // caption is passed over. First throws if no button matches.
            view.GetLogicalDescendants().OfType<Button>().First(b => b.IsEffectivelyVisible && (string?)b.Content == content)
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private static async Task Run(TaldanixCheckView view, string content)
        {
            Click(view, content);
            // The result page shows the log's path last.
            await WaitUntil(() => Text(view, "PassedLogPath") != string.Empty || Text(view, "FailedLogPath") != string.Empty);
        }

        private static async Task WaitUntil(Func<bool> done)
        {
            // Tests the condition every 20 ms and fails once the counted waits reach 60000 ms,
            // which is 3000 delays. Only the delays are counted, not the time done() takes, so the
            // real wait can run somewhat longer.
            for (int waited = 0; !done(); waited += 20)
            {
                Assert.True(waited < 60000, "The view did not get there in time.");
                await Task.Delay(20);
            }
        }
    }
}
