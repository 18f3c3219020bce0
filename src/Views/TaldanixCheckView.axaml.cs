/*
 * Drives a network check screen. The user picks an adapter, and the view builds config and
 * connectivity helpers for it and shows its addresses. Start runs each entry of a shared check
 * list in order, painting each result card and advancing a progress bar. The view is its own data
 * context and raises PropertyChanged for the bound state it keeps: counts, flags, elapsed time,
 * and whitelist and connection-quality percentages fed by checker events. A run ends at the first
 * failed or cancelled check or after the last one; every ending writes the log, unsubscribes the
 * progress events and stops the one-second timer.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using TALDANIX.Check.Server;
using Material.Styles.Controls;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using TALDANIX.Check.Common.Enums;
using System.Timers;
using TALDANIX.Check.Server.Loggers;
using TALDANIX.Check.Objects;
using System.Collections.Generic;
using TALDANIX.Check.Server.Helpers;
using System.Net.NetworkInformation;
using Avalonia.Data;
using TALDANIX.Check.Server.LocalNetworkChecks;
using TALDANIX.Check.Server.TALDANIXNetworkChecks;
using TALDANIX.Check.Server.TimeChecks;
using System.Diagnostics;

namespace TALDANIX.Check.Views;

public partial class TaldanixCheckView : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Raised through OnPropertyChanged by the notifying properties below, which the XAML bindings
    /// follow because the view is its own DataContext.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Built per adapter in ChangeNetworkAdapter; SetIpAdresses needs it to be set first.
    /// </summary>
    public NetworkConfigHelper NetworkConfigHelper { get; set; }
    public NetworkConnectivityChecker NetworkConnectivityChecker { get; set; }
    public TaldanixNetworkSecurityChecker TaldanixNetworkSecurityChecker { get; set; }
    public TimeSyncChecker TimeSyncChecker { get; set; }
    /// <summary>
    /// Created anew by each StartTimer call and only stopped by StopTimer.
    /// </summary>
    public System.Timers.Timer Timer { get; set; }
    /// <summary>
    /// Plain auto-property with no change notification; the end-of-run handlers copy it into text
    /// blocks directly instead of relying on a binding.
    /// </summary>
    public string Duration { get; set; }
    /// <summary>
    /// Stores the value rounded to a whole number and caps anything above 100 at 100; values below
    /// zero are rounded but not capped. Notification fires only when the incoming value differs
    /// from the stored one.
    /// </summary>
    public double Progress
    {
        get { return progress; }

        set
        {
            if (progress != value)
            {
                if (value <= 100)
                {
                    progress = Math.Round(value);
                }
                else
                {
                    progress = 100;
                }
                OnPropertyChanged(nameof(Progress));
            }
        }
    }
    /// <summary>
    /// These properties follow one pattern: the field changes and PropertyChanged is raised only
    /// when the new value differs, so setting the same value twice notifies once.
    /// </summary>
    public string Date { get => date; set { if (date != value) { date = value; OnPropertyChanged(nameof(Date)); } } }
    public string Time { get => time; set { if (time != value) { time = value; OnPropertyChanged(nameof(Time)); } } }
    public bool CheckStarted { get => checkStarted; set { if (checkStarted != value) { checkStarted = value; OnPropertyChanged(nameof(CheckStarted)); } } }
    public bool Toggle { get => toggle; set { if (toggle != value) { toggle = value; OnPropertyChanged(nameof(Toggle)); } } }
    public bool ChecksPassedFlag { get => checksPassedFlag; set { if (checksPassedFlag != value) { checksPassedFlag = value; OnPropertyChanged(nameof(ChecksPassedFlag)); } } }
    public bool ChecksFailedFlag { get => checksFailedFlag; set { if (checksFailedFlag != value) { checksFailedFlag = value; OnPropertyChanged(nameof(ChecksFailedFlag)); } } }
    public int PassedCount { get => passedCount; set { if (passedCount != value) { passedCount = value; OnPropertyChanged(nameof(PassedCount)); } } }
    public int WarningCount { get => warningCount; set { if (warningCount != value) { warningCount = value; OnPropertyChanged(nameof(WarningCount)); } } }
    public string SelectedAdapter { get => selectedAdapter; set { if (selectedAdapter != value) { selectedAdapter = value; OnPropertyChanged(nameof(SelectedAdapter)); } } }
    public string WhitelistProgress { get => whitelistProgress; set { if (whitelistProgress != value) { whitelistProgress = value; OnPropertyChanged(nameof(WhitelistProgress)); } } }
    public string ConnectionQualityProgress { get => connectionQualityProgress; set { if (connectionQualityProgress != value) { connectionQualityProgress = value; OnPropertyChanged(nameof(ConnectionQualityProgress)); } } }

    /// <summary>
    /// Replaced at the start of each run, so an earlier cancel does not leak into the next run's
    /// checks.
    /// </summary>
    private CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();
    private string date = string.Empty;
    /// <summary>
    /// Same text that RefreshControls restores, so a reset view matches a fresh one.
    /// </summary>
    private string time = "00min 00sec ago";
    private double progress;
    private DateTime startTime;
    private bool checkStarted = false;
    private bool toggle = false;
    private bool checksPassedFlag = false;
    private bool checksFailedFlag = false;
    /// <summary>
    /// Gates the Start button: when it is false, Start only writes the log and shuts the app down;
    /// when it is true, Start runs the checks.
    /// </summary>
    private bool checkNetworkAvailableOnStart = false;
    private int passedCount = 0;
    private int warningCount = 0;
    private string? selectedAdapter = null;
    private string? whitelistProgress = null;
    private string? connectionQualityProgress = null;
    /// <summary>
    /// Static, so it is shared by every instance of the view. Start and RefreshControls both walk
    /// it; each entry names a text block, border and panel, and carries the check delegate.
    /// </summary>
    private static IReadOnlyList<CheckInfo> CheckInfoList;
    public TaldanixCheckView()
    {
        InitializeComponent();
        // Lets the XAML bind straight to this control's own properties.
        DataContext = this;
        TaldanixNetworkSecurityChecker = new TaldanixNetworkSecurityChecker();
        TimeSyncChecker = new TimeSyncChecker();

        SetCountDotsColor();
        SetComboBox();

        if (IsANetworkAdapterAvailableOnStartup())
        {
            PopulateCheckInfoList();
        }
    }

    public void SetComboBox()
    {
        // The drop-down lists network interfaces by name, and ChangeNetworkAdapter maps the chosen
        // name back to an interface.
        ComboBox control = this.FindControl<ComboBox>("NetworkAdapter");

        // The template's visual children exist only after Loaded. First throws if no Border, no
        // Panel under that Border, or no MaterialUnderline is found.
        control.Loaded += (sender, e) =>
        {
            var descendants = control.GetVisualDescendants();
            var panel = (Panel)descendants.First(d => d.GetType() == typeof(Border)).GetVisualDescendants().First(c => c.GetType() == typeof(Panel));
            panel.Height = 30;
            var material = descendants.First(d => d.GetType() == typeof(MaterialUnderline));
            material.IsVisible = false;
        };

        // A deferred query, so the items are the interface names as enumerated when the ComboBox
        // reads them.
        control.ItemsSource = NetworkInterfacesHelper.GetAllNetworkConnectionsInterfaces().Select(i => i.Name);
        control.SelectedIndex = 0;
    }

    public void SetCountDotsColor()
    {
        TextBlock greenDot = this.FindControl<TextBlock>("GreenDot");
        greenDot.Foreground = new SolidColorBrush(Color.Parse("#809D41"), 1.0);

        TextBlock orangeDot = this.FindControl<TextBlock>("OrangeDot");
        orangeDot.Foreground = new SolidColorBrush(Color.Parse("#EA6311"), 1.0);
    }

    public void SetIpAdresses()
    {
        // The ?. leaves the text null when a helper returns no address instead of throwing.
        this.FindControl<TextBlock>("IpAdress").Text = NetworkConfigHelper.GetIPAddress()?.ToString();

        this.FindControl<TextBlock>("NetworkMask").Text = NetworkConfigHelper.GetNetworkMask()?.ToString();

        this.FindControl<TextBlock>("Gateway").Text = NetworkConfigHelper.GetDefaultGateway()?.ToString();

        // One DNS server per line; an empty set gives an empty string.
        this.FindControl<TextBlock>("DnsServer").Text = string.Join("\n", NetworkConfigHelper.GetDnsServers().Select(ip => ip.ToString()));
    }

    public void ChangeNetworkAdapter(object? sender, SelectionChangedEventArgs e)
    {
        var selection = this.FindControl<ComboBox>("NetworkAdapter")?.SelectedValue?.ToString();

        // Matches by display name; with no selection or no matching name, nothing below runs and
        // the previous helpers stay in place.
        var networkInterface = NetworkInterfacesHelper.GetAllNetworkConnectionsInterfaces().FirstOrDefault(i => i.Name == selection);

        if (networkInterface is not null)
        {
            NetworkConfigHelper = new NetworkConfigHelper(networkInterface.Id);
            NetworkConnectivityChecker = new NetworkConnectivityChecker(networkInterface.Id);
            // The check list holds the checker's methods, so it is rebuilt with the new checker
            // once the startup probe has found an adapter.
            if (checkNetworkAvailableOnStart)
            {
                PopulateCheckInfoList();
            }

            SelectedAdapter = selection;

            SetIpAdresses();
        }
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private async void OnStartButtonClick(object? sender, RoutedEventArgs e)
    {
        if (checkNetworkAvailableOnStart)
        {
            // Clears the previous run's cards, counters and flags before the new run marks itself
            // started.
            await RefreshControls();
            FileLogger.CreateLogFile();
            FileLogger.ClearLogMessages();

            CheckStarted = true;
            Toggle = true;
            // Leading and trailing spaces are part of the shown text; hh:mm tt is a 12-hour clock
            // with AM/PM.
            Date = DateTime.Now.ToString(" dd/MM/yyyy hh:mm tt ");
            StartTimer();

            // Yields to the UI loop so the reset and started state can apply before the checks
            // begin.
            await Task.Delay(1);

            CancellationTokenSource = new CancellationTokenSource();

            // Subscribed per run and removed by each of the three end handlers, so one run adds
            // one handler.
            WhitelistProgressSubscribe();
            ConnectionQualityProgressSubscribe();

            // Checks run one at a time in list order. Warning and Action results let the loop go
            // on; Failed or Cancelled stop it at once, and the remaining cards stay blank.
            foreach (var item in CheckInfoList)
            {
                var result = await RunCheck(this.FindControl<TextBlock>(item.Name), this.FindControl<Border>(item.BorderName), item.Check, item.PanelName);

                if (result.Status is eCheckStatus.Failed)
                {
                    await ChecksFailed(result.Message);
                    return;
                }
                else if (result.Status is eCheckStatus.Cancelled)
                {
                    await ChecksCanceled();
                    return;
                }
            }

            await ChecksPassed();
        }
        else
        {
            // Without an adapter at startup, the log is still written before the desktop app shuts
            // down.
            FileLogger.CreateLogFile();
            FileLogger.ClearLogMessages();

            await FileLogger.WriteAllTextToFile(checkNetworkAvailableOnStart);
            var desktop = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            desktop?.Shutdown();
        }
    }

    public void WhitelistProgressSubscribe()
    {
        TaldanixNetworkSecurityChecker.WhitelistRateUpdated += WhitelistProgressUpdate;
    }

    public void WhitelistProgressUnsubscribe()
    {
        TaldanixNetworkSecurityChecker.WhitelistRateUpdated -= WhitelistProgressUpdate;
    }

    public void WhitelistProgressUpdate(double rate)
    {
        // The rate is a fraction; for example 0.456 gives "(46%)". Math.Round rounds halves to
        // even, so 0.125 gives "(12%)".
        WhitelistProgress = $"({Math.Round(rate * 100)}%)";
    }

    public void ConnectionQualityProgressSubscribe()
    {
        NetworkConnectivityChecker.ConnectionQualityRateUpdated += ConnectionQualityProgressUpdate;
    }

    public void ConnectionQualityProgressUnsubscribe()
    {
        NetworkConnectivityChecker.ConnectionQualityRateUpdated -= ConnectionQualityProgressUpdate;
    }

    public void ConnectionQualityProgressUpdate(double rate)
    {
        // Same formatting as the whitelist percentage, for the connectivity checker's quality
        // rate.
        ConnectionQualityProgress = $"({Math.Round(rate * 100)}%)";
    }

    /// <summary>
    /// Leaves the result cards on screen, shows the log path and the duration reached at the last
    /// timer tick, then stops the timer.
    /// </summary>
    public async Task ChecksPassed()
    {
        await FileLogger.WriteAllTextToFile(checkNetworkAvailableOnStart);

        ConnectionQualityProgressUnsubscribe();
        WhitelistProgressUnsubscribe();
        ChecksPassedFlag = true;
        CheckStarted = false;
        await Task.Delay(1);

        this.FindControl<TextBlock>("PassedLogPath").Text = FileLogger.LogFilePath;
        this.FindControl<TextBlock>("TestDurationPassed").Text = Duration;

        StopTimer();
    }

    /// <summary>
    /// Like ChecksPassed, but also shows the failing check's message and sets the failure flag
    /// instead of the pass flag.
    /// </summary>
    public async Task ChecksFailed(string message)
    {
        await FileLogger.WriteAllTextToFile(checkNetworkAvailableOnStart);

        ConnectionQualityProgressUnsubscribe();
        WhitelistProgressUnsubscribe();
        ChecksFailedFlag = true;
        CheckStarted = false;
        await Task.Delay(1);

        this.FindControl<TextBlock>("FailedMessage").Text = message;
        this.FindControl<TextBlock>("FailedLogPath").Text = FileLogger.LogFilePath;
        this.FindControl<TextBlock>("TestDurationFailed").Text = Duration;

        StopTimer();
    }

    /// <summary>
    /// Unlike the other two endings, this clears the collected log messages after writing them and
    /// resets every card, so the view returns to its pre-run look.
    /// </summary>
    public async Task ChecksCanceled()
    {
        CheckStarted = false;
        await FileLogger.WriteAllTextToFile(checkNetworkAvailableOnStart);
        FileLogger.ClearLogMessages();
        ConnectionQualityProgressUnsubscribe();
        WhitelistProgressUnsubscribe();
        await RefreshControls();

        StopTimer();
    }

    public void StartTimer()
    {
        startTime = DateTime.Now;
        // Elapsed is raised on a thread-pool thread once per second.
        Timer = new System.Timers.Timer(1000);
        // System.Timers.Timer raises Elapsed on a thread-pool thread once per second; the bound
        // properties are set on the UI thread.
        Timer.Elapsed += (sender, e) => Dispatcher.UIThread.Post(() =>
        {
            // The mm and ss formats give the minutes and seconds components of the TimeSpan; for
            // example 75 seconds reads "01min 15sec". Hours are not shown, so 61 minutes reads
            // "01min".
            Duration = (DateTime.Now - startTime).ToString(@"mm") + "min " + (DateTime.Now - startTime).ToString(@"ss") + "sec";
            Time = Duration + " ago";
        });
        Timer.Start();
    }

    public void StopTimer()
    {
        // Needs StartTimer to have run first, since Timer is null until then.
        Timer!.Stop();
    }

    public async Task<CheckResult> RunCheck(TextBlock textControl, Border borderControl, Func<CancellationToken, Task<CheckResult>> check, string panelName)
    {
        await SetDots(textControl, borderControl);
        // Every check gets the current run's token, which OnCancelButtonClick cancels; the caller
        // stops on a Cancelled status.
        var result = await check(CancellationTokenSource.Token);
        await SetControl(textControl, borderControl, result.Status, panelName);
        // This step is 100/13. With the setter's rounding, the bar reads 8, 16, 24 up to 96 after
        // twelve checks; the thirteenth would reach 103.69, so it is capped at 100.
        Progress += 7.6923076923076925;
        await Task.Delay(10);
        return result;
    }

    public async Task SetDots(TextBlock control, Border border)
    {
        // Blanks the card and shows an indeterminate spinner while the check runs.
        control.Text = string.Empty;
        border.Background = new SolidColorBrush();

        // The border's child must be a DockPanel, or the cast throws.
        var footer = (DockPanel)border.Child;
        footer.Children.Add(
            new ContentControl
            {
                Content = new ProgressBar
                {
                    Width = 40,
                    Height = 40,
                    IsIndeterminate = true
                },
                Name = "Dots"
            }
        );
    }

    public async Task SetControl(TextBlock control, Border border, eCheckStatus status, string panelName)
    {
        // Pass, Warning, Cancelled and Action each get their own label; any other status reads as
        // Failed.
        control.Text = status is eCheckStatus.Pass ? "   Passed  " : status is eCheckStatus.Warning ? "  Warning " : status is eCheckStatus.Cancelled ? "   Canceled" : status is eCheckStatus.Action ? "    Action Needed   " : "   Failed  ";
        // Action shares the failure colour, because only Pass, Warning and Cancelled have their
        // own.
        border.Background = new SolidColorBrush(Color.Parse(status is eCheckStatus.Pass ? "#235021" : status is eCheckStatus.Warning ? "#72581C" : status is eCheckStatus.Cancelled ? "#143064" : "#69151F"));
        // Only Pass and Warning are counted; the other statuses change no counter.
        if (status is eCheckStatus.Pass)
        {
            PassedCount++;
        }
        else if (status is eCheckStatus.Warning)
        {
            WarningCount++;
        }

        var footer = (DockPanel)border.Child;
        var dotsControl = footer.Children.FirstOrDefault(c => c.Name == "Dots");

        if (dotsControl is not null)
        {
            footer.Children.Remove(dotsControl);
        }

        // Failed, Warning and Action cards get a tips link; Pass and Cancelled do not.
        if (status is eCheckStatus.Failed or eCheckStatus.Warning or eCheckStatus.Action)
        {
            AddGetTips(panelName);
        }
    }

    public void AddGetTips(string panelName)
    {
        var panelControl = this.FindControl<Panel>(panelName);

        // The tip's name is the panel name plus "Tip". CleanControls finds it through the panel's
        // Name, so the Name must equal the name passed here.
        var tipsControl = new TextBlock() { Name = panelName + "Tip", Text = "Get tips", Foreground = new SolidColorBrush(Color.Parse("#7894D3"), 1.0), FontWeight = FontWeight.Bold, Cursor = new Cursor(StandardCursorType.Hand) };
        tipsControl.PointerPressed += (sender, e) => OpenUrl("https://support.vendor.example/hc/en-us/articles/network-test-guide");
        panelControl.Children.Add(tipsControl);
    }

    public void OpenUrl(string url)
    {
        // Hands the URL to the platform's default handler: shell execute on Windows, xdg-open on
        // Linux, open on macOS. Other platforms do nothing.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        else
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Process.Start("xdg-open", url);
            }
            else
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    Process.Start("open", url);
                }
            }
        }
    }

    private void OnCancelButtonClick(object? sender, RoutedEventArgs e)
    {
        // Does not stop the loop directly; a check that sees the token has to return Cancelled for
        // the run to end.
        CancellationTokenSource.Cancel();
    }
    public async Task RefreshControls()
    {
        // Requires CheckInfoList to be populated; every listed card loses its text, colour,
        // spinner and tip link.
        foreach (var item in CheckInfoList)
        {
            CleanControls(this.FindControl<TextBlock>(item.Name), this.FindControl<Panel>(item.PanelName), this.FindControl<Border>(item.BorderName));
        }

        ConnectionQualityProgress = string.Empty;
        WhitelistProgress = string.Empty;

        PassedCount = 0;
        WarningCount = 0;
        Date = string.Empty;
        Time = "00min 00sec ago";
        Progress = 0;
        ChecksFailedFlag = false;
        ChecksPassedFlag = false;
        Toggle = false;

        // Yields to the UI loop so the reset bindings can apply before the caller goes on.
        await Task.Delay(1);
    }

    public void CleanControls(TextBlock textControl, Panel panelControl, Border borderControl)
    {
        textControl.Text = string.Empty;

        borderControl.Background = new SolidColorBrush();

        var footer = (DockPanel)borderControl.Child;
        // A card that never started has no spinner, so a missing one is skipped.
        var dotsControl = footer.Children.FirstOrDefault(c => c.Name == "Dots");
        if (dotsControl is not null)
        {
            footer.Children.Remove(dotsControl);
        }

        // Removes the first matching tip link only.
        var tipsControl = panelControl.Children.FirstOrDefault(c => c.Name == panelControl.Name + "Tip");
        if (tipsControl is not null)
        {
            panelControl.Children.Remove(tipsControl);
        }
    }

    public void OnLogPathClick(object? sender, PointerPressedEventArgs e)
    {
        // Opens the log file with the same per-platform launch used by OpenUrl.
        var url = FileLogger.LogFilePath;
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        else
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Process.Start("xdg-open", url);
            }
            else
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    Process.Start("open", url);
                }
            }
        }
    }

    private void OnToggle(object? sender, PointerPressedEventArgs e)
    {
        // Flips the bound flag; Start sets it to true and a reset sets it to false.
        Toggle = !Toggle;
    }

    private void ExitButton_Click(object? sender, RoutedEventArgs e)
    {
        // Shuts down only under the classic desktop lifetime; with any other lifetime nothing
        // happens.
        var desktop = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
        desktop?.Shutdown();
    }
}
