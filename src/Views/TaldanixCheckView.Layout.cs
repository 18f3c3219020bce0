using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Svg.Skia;
using Avalonia.Threading;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Input;

namespace TALDANIX.Check.Views
{
    public partial class TaldanixCheckView : UserControl, INotifyPropertyChanged
    {
        private static readonly Uri AssetsBaseUri = new Uri("avares://ObreFen.Check/");
        private static readonly IBrush PanelBrush = Brush.Parse("#FF2D2D33");
        private static readonly IBrush AccentBrush = Brush.Parse("#FF7894D3");
        private static readonly IBrush CancelBrush = Brush.Parse("#FF38393E");
        private static readonly IBrush CaptionBrush = Brush.Parse("#FF9C9CA2");
        private static readonly IBrush ValueBrush = Brush.Parse("#FF65666B");
        private static readonly Thickness RowMargin = new Thickness(15, 0, 15, 0);

        internal TextBlock PassedLogPath;
        internal TextBlock TestDurationPassed;
        internal TextBlock FailedMessage;
        internal TextBlock FailedLogPath;
        internal TextBlock TestDurationFailed;
        internal ProgressBar progressBar;
        internal TextBlock GreenDot;
        internal TextBlock OrangeDot;
        internal ComboBox NetworkAdapter;
        internal TextBlock IpAdress;
        internal TextBlock NetworkMask;
        internal TextBlock Gateway;
        internal TextBlock DnsServer;

        internal Border DefaultGatewayCheckBorder;
        internal DockPanel DefaultGatewayCheckPanel;
        internal TextBlock DefaultGatewayCheck;
        internal Border DNSServersCheckBorder;
        internal StackPanel DNSServersCheckPanel;
        internal TextBlock DNSServersCheck;
        internal Border DefaultGatewayPingBorder;
        internal StackPanel DefaultGatewayPingPanel;
        internal TextBlock DefaultGatewayPing;
        internal Border DNSServersPingBorder;
        internal StackPanel DNSServersPingPanel;
        internal TextBlock DNSServersPing;
        internal Border DnsServersResponseBorder;
        internal StackPanel DnsServersResponsePanel;
        internal TextBlock DnsServersResponse;
        internal Border DnsServersResponseCoreBorder;
        internal StackPanel DnsServersResponseCorePanel;
        internal TextBlock DnsServersResponseCore;
        internal Border TaldanixServersPingBorder;
        internal StackPanel TaldanixServersPingPanel;
        internal TextBlock TaldanixServersPing;
        internal Border TaldanixWhitelistBorder;
        internal StackPanel TaldanixWhitelistPanel;
        internal TextBlock TaldanixWhitelist;
        internal Border ConnectionQualityBorder;
        internal StackPanel ConnectionQualityPanel;
        internal TextBlock ConnectionQuality;
        internal Border TimeSyncBorder;
        internal StackPanel TimeSyncPanel;
        internal TextBlock TimeSync;
        internal Border StealthModeBorder;
        internal StackPanel StealthModePanel;
        internal TextBlock StealthMode;
        internal Border TaldanixMitmBorder;
        internal StackPanel TaldanixMitmPanel;
        internal TextBlock TaldanixMitm;
        internal Border TaldanixQueryBorder;
        internal StackPanel TaldanixQueryPanel;
        internal TextBlock TaldanixQuery;
        internal Border MqttBorder;
        internal StackPanel MqttPanel;
        internal TextBlock Mqtt;

        #region Layout

        /// <summary>
        /// Builds the whole view in code. On the left is the main pane, whose parts show or hide by
        /// the bound flags CheckStarted, ChecksPassedFlag and ChecksFailedFlag. On the right is the
        /// results sidebar, shown when Toggle is true. The Dock.Bottom children come after the
        /// Dock.Top ones, so the button bars sit at the foot of the 710 high pane.
        /// </summary>
        private void InitializeComponent()
        {
            Styles.Add(new Style(x => x.OfType<ComboBox>().Class("CustomStyle"))
            {
                Setters =
                {
                    new Setter(TemplatedControl.BackgroundProperty, Brush.Parse("#FF383A3D")),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(3)),
                    new Setter(Layoutable.MarginProperty, new Thickness(15, 0, 0, 0)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0))
                }
            });
            Styles.Add(new Style(x => x.OfType<ComboBox>().Class("CustomStyle").Descendant().OfType<ComboBoxItem>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0, 10, 10, 10))
                }
            });
            Styles.Add(new Style(x => x.OfType<ComboBox>().Class("CustomStyle").Descendant().OfType<TextBlock>())
            {
                Setters =
                {
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                    new Setter(TextBlock.PaddingProperty, new Thickness(10, 0, 0, 0))
                }
            });
            Styles.Add(CreateDotStyle("dot1", TimeSpan.Zero));
            Styles.Add(CreateDotStyle("dot2", TimeSpan.FromSeconds(0.25)));
            Styles.Add(CreateDotStyle("dot3", TimeSpan.FromSeconds(0.5)));

            // Sidebar toggle
            TextBlock sidebarToggle = new TextBlock
            {
                [DockPanel.DockProperty] = Dock.Top,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(110, 15, 15, 0),
                Foreground = Brushes.White,
                Background = PanelBrush,
                Cursor = new Cursor(StandardCursorType.Hand),
                Inlines = new InlineCollection
                {
                    new Image
                    {
                        [!Visual.IsVisibleProperty] = new Binding("!Toggle"),
                        Source = LoadSvg("/Assets/Images/openSidebarIcon.svg")
                    },
                    " ",
                    new Image
                    {
                        [!Visual.IsVisibleProperty] = new Binding("Toggle"),
                        Source = LoadSvg("/Assets/Images/closeSidebarIcon.svg")
                    }
                }
            };
            sidebarToggle.PointerPressed += OnToggle;

            // Header
            DockPanel header = new DockPanel
            {
                [DockPanel.DockProperty] = Dock.Top,
                Children =
                {
                    new Avalonia.Svg.Skia.Svg(AssetsBaseUri)
                    {
                        Margin = new Thickness(15, 0, 0, 0),
                        Height = 40,
                        Path = "/Assets/Images/ObreFen-logo.svg"
                    },
                    new TextBlock
                    {
                        Margin = new Thickness(15),
                        FontSize = 25,
                        Foreground = Brushes.White,
                        Text = "ObreFen Check"
                    }
                }
            };

            StackPanel description = new StackPanel
            {
                [DockPanel.DockProperty] = Dock.Top,
                [!Visual.IsVisibleProperty] = new Binding("!ChecksPassedFlag"),
                Children =
                {
                    new StackPanel
                    {
                        [!Visual.IsVisibleProperty] = new Binding("!ChecksFailedFlag"),
                        Children =
                        {
                            new Border
                            {
                                [!Visual.IsVisibleProperty] = new Binding("!CheckStarted"),
                                Margin = new Thickness(15, 10, 15, 25),
                                Child = CreateMessage(Assets.Resources.Description, 13)
                            }
                        }
                    }
                }
            };

            // Results
            PassedLogPath = CreateLogPath("PassedLogPath");
            TestDurationPassed = CreateMessage(null, 12, "TestDurationPassed");
            StackPanel passedPanel = CreateResultPanel("ChecksPassedFlag", Assets.Resources.PassedTitle, 15,
                CreateMessage(Assets.Resources.PassedMessage, 12), PassedLogPath, TestDurationPassed);

            FailedMessage = CreateMessage(null, 12, "FailedMessage");
            FailedLogPath = CreateLogPath("FailedLogPath");
            TestDurationFailed = CreateMessage(null, 12, "TestDurationFailed");
            StackPanel failedPanel = CreateResultPanel("ChecksFailedFlag", Assets.Resources.FailedTitle, 18,
                FailedMessage, FailedLogPath, TestDurationFailed);

            Border checkStartedBorder = new Border
            {
                [DockPanel.DockProperty] = Dock.Top,
                [!Visual.IsVisibleProperty] = new Binding("CheckStarted"),
                Margin = new Thickness(15, 10, 0, 25),
                Child = new TextBlock
                {
                    Text = Assets.Resources.CheckStarted,
                    FontSize = 12,
                    Foreground = Brushes.White
                }
            };

            // Progress
            progressBar = new ProgressBar
            {
                Foreground = AccentBrush,
                HorizontalAlignment = HorizontalAlignment.Left,
                Classes = { "Circular", "progress", "bar", "style" },
                Name = "progressBar",
                [!RangeBase.ValueProperty] = new Binding("Progress"),
                Minimum = 0,
                Maximum = 100,
                Height = 100,
                Width = 100
            };
            GreenDot = CreateDot("GreenDot");
            OrangeDot = CreateDot("OrangeDot");

            StackPanel progressPanel = new StackPanel
            {
                [DockPanel.DockProperty] = Dock.Top,
                [!Visual.IsVisibleProperty] = new Binding("CheckStarted"),
                Margin = new Thickness(15, 10, 0, 25),
                Orientation = Orientation.Horizontal,
                Children =
                {
                    progressBar,
                    new Border
                    {
                        Margin = new Thickness(15, 35, 0, 0),
                        Child = new TextBlock
                        {
                            FontSize = 20,
                            Foreground = Brushes.White,
                            [!TextBlock.TextProperty] = new Binding("Progress")
                        }
                    },
                    new Border
                    {
                        Margin = new Thickness(0, 35, 0, 0),
                        Child = new TextBlock
                        {
                            FontSize = 20,
                            Foreground = Brushes.White,
                            Text = "%"
                        }
                    },
                    new StackPanel
                    {
                        Margin = new Thickness(15, 30, 0, 0),
                        Children =
                        {
                            CreateCountLine(GreenDot, "PassedCount", Assets.Resources.Passed),
                            CreateCountLine(OrangeDot, "WarningCount", Assets.Resources.Warning)
                        }
                    }
                }
            };

            // Network adapter selection
            TextBlock adapterTitle = new TextBlock
            {
                [DockPanel.DockProperty] = Dock.Top,
                Text = Assets.Resources.NetworkAdapter,
                FontSize = 16,
                Foreground = Brushes.White,
                [!Visual.IsVisibleProperty] = new Binding("!CheckStarted"),
                Margin = new Thickness(15, 0, 0, 15),
                HorizontalAlignment = HorizontalAlignment.Left
            };

            NetworkAdapter = new ComboBox
            {
                [DockPanel.DockProperty] = Dock.Top,
                Classes = { "CustomStyle" },
                HorizontalAlignment = HorizontalAlignment.Left,
                [!Visual.IsVisibleProperty] = new Binding("!CheckStarted"),
                Name = "NetworkAdapter",
                Width = 170
            };
            NetworkAdapter.SelectionChanged += ChangeNetworkAdapter;

            StackPanel selectedAdapterPanel = new StackPanel
            {
                [DockPanel.DockProperty] = Dock.Top,
                [!Visual.IsVisibleProperty] = new Binding("CheckStarted"),
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(15, 10, 0, 15),
                Children =
                {
                    new TextBlock
                    {
                        Text = Assets.Resources.NetworkAdapter,
                        Width = 135,
                        FontSize = 12,
                        Foreground = Brushes.White
                    },
                    new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("SelectedAdapter"),
                        FontSize = 12,
                        Foreground = AccentBrush
                    }
                }
            };

            // Interface details
            Border interfaceDetails = new Border
            {
                [DockPanel.DockProperty] = Dock.Top,
                Margin = new Thickness(15, 20, 0, 10),
                Child = new TextBlock
                {
                    Text = Assets.Resources.InterfaceDetails,
                    FontSize = 12,
                    Foreground = Brushes.White
                }
            };

            IpAdress = CreateDetailValue("IpAdress");
            NetworkMask = CreateDetailValue("NetworkMask");
            Gateway = CreateDetailValue("Gateway");
            DnsServer = CreateDetailValue("DnsServer");

            StackPanel startDatePanel = new StackPanel
            {
                [DockPanel.DockProperty] = Dock.Top,
                [!Visual.IsVisibleProperty] = new Binding("CheckStarted"),
                Margin = new Thickness(15, 25, 0, 0),
                Orientation = Orientation.Horizontal,
                Children =
                {
                    new TextBlock { Text = Assets.Resources.StartDate, FontSize = 12, Foreground = ValueBrush },
                    new TextBlock { FontSize = 12, Foreground = ValueBrush, [!TextBlock.TextProperty] = new Binding("Date") },
                    new TextBlock { FontSize = 12, Foreground = ValueBrush, Text = "(" },
                    new TextBlock { FontSize = 12, Foreground = ValueBrush, [!TextBlock.TextProperty] = new Binding("Time") },
                    new TextBlock { FontSize = 12, Foreground = ValueBrush, Text = ")" }
                }
            };

            // Buttons
            StackPanel startButtons = new StackPanel
            {
                [DockPanel.DockProperty] = Dock.Bottom,
                VerticalAlignment = VerticalAlignment.Bottom,
                [!Visual.IsVisibleProperty] = new Binding("!ChecksPassedFlag"),
                Children =
                {
                    new StackPanel
                    {
                        [!Visual.IsVisibleProperty] = new Binding("!ChecksFailedFlag"),
                        Children =
                        {
                            CreateStartCancelBar("Start", "!CheckStarted")
                        }
                    }
                }
            };

            DockPanel passedButtons = CreateStartCancelBar("Re-Start Test", "ChecksPassedFlag");
            DockPanel.SetDock(passedButtons, Dock.Bottom);

            DockPanel failedButtons = CreateStartCancelBar("Start", "ChecksFailedFlag");
            DockPanel.SetDock(failedButtons, Dock.Bottom);

            DockPanel cancelTestButtons = new DockPanel
            {
                [DockPanel.DockProperty] = Dock.Bottom,
                VerticalAlignment = VerticalAlignment.Bottom,
                [!Visual.IsVisibleProperty] = new Binding("CheckStarted"),
                Margin = new Thickness(15, 0, 15, 15),
                Children =
                {
                    CreateButton("Cancel Test", CancelBrush, OnCancelButtonClick)
                }
            };

            DockPanel mainPane = new DockPanel
            {
                Height = 710,
                Width = 400,
                Background = PanelBrush,
                Children =
                {
                    sidebarToggle,
                    header,
                    description,
                    passedPanel,
                    failedPanel,
                    checkStartedBorder,
                    progressPanel,
                    adapterTitle,
                    NetworkAdapter,
                    selectedAdapterPanel,
                    interfaceDetails,
                    CreateDetailRow("IP Address", IpAdress),
                    CreateDetailRow("Network Mask", NetworkMask),
                    CreateDetailRow("Gateway", Gateway),
                    CreateDetailRow("DNS Server", DnsServer),
                    startDatePanel,
                    startButtons,
                    passedButtons,
                    failedButtons,
                    cancelTestButtons
                }
            };

            // Check results sidebar
            DefaultGatewayCheckPanel = new DockPanel();
            DefaultGatewayCheckBorder = CreateCheckRow("DefaultGatewayCheck", DefaultGatewayCheckPanel, new Thickness(15, 30, 15, 0),
                out DefaultGatewayCheck, CreateLabel(Assets.Resources.Gateway));

            DNSServersCheckPanel = CreateRowPanel();
            DNSServersCheckBorder = CreateCheckRow("DNSServersCheck", DNSServersCheckPanel, RowMargin,
                out DNSServersCheck, CreateLabel(Assets.Resources.Dns));

            DefaultGatewayPingPanel = CreateRowPanel();
            DefaultGatewayPingBorder = CreateCheckRow("DefaultGatewayPing", DefaultGatewayPingPanel, RowMargin,
                out DefaultGatewayPing, CreateLabel(Assets.Resources.GatewayPing));

            DNSServersPingPanel = CreateRowPanel();
            DNSServersPingBorder = CreateCheckRow("DNSServersPing", DNSServersPingPanel, RowMargin,
                out DNSServersPing, CreateLabel(Assets.Resources.DnsPing));

            DnsServersResponsePanel = CreateRowPanel();
            DnsServersResponseBorder = CreateCheckRow("DnsServersResponse", DnsServersResponsePanel, RowMargin,
                out DnsServersResponse, CreateLabel(Assets.Resources.DnsResponse));

            DnsServersResponseCorePanel = CreateRowPanel();
            DnsServersResponseCoreBorder = CreateCheckRow("DnsServersResponseCore", DnsServersResponseCorePanel, RowMargin,
                out DnsServersResponseCore, CreateLabel(Assets.Resources.DnsResponseCore));

            TaldanixServersPingPanel = CreateRowPanel();
            TaldanixServersPingBorder = CreateCheckRow("TaldanixServersPing", TaldanixServersPingPanel, RowMargin,
                out TaldanixServersPing, CreateLabel(Assets.Resources.TaldanixPing));

            TaldanixWhitelistPanel = CreateRowPanel();
            TaldanixWhitelistBorder = CreateCheckRow("TaldanixWhitelist", TaldanixWhitelistPanel, RowMargin,
                out TaldanixWhitelist, CreateLabel(Assets.Resources.Whitelist), CreateBoundLabel("WhitelistProgress"));

            ConnectionQualityPanel = CreateRowPanel();
            ConnectionQualityBorder = CreateCheckRow("ConnectionQuality", ConnectionQualityPanel, RowMargin,
                out ConnectionQuality, CreateLabel(Assets.Resources.Connection), CreateBoundLabel("ConnectionQualityProgress"));

            TimeSyncPanel = CreateRowPanel();
            TimeSyncBorder = CreateCheckRow("TimeSync", TimeSyncPanel, RowMargin,
                out TimeSync, CreateLabel(Assets.Resources.DateTime));

            StealthModePanel = CreateRowPanel();
            StealthModeBorder = CreateCheckRow("StealthMode", StealthModePanel, RowMargin,
                out StealthMode, CreateLabel(Assets.Resources.Stealth));

            TaldanixMitmPanel = CreateRowPanel();
            TaldanixMitmBorder = CreateCheckRow("TaldanixMitm", TaldanixMitmPanel, RowMargin,
                out TaldanixMitm, CreateLabel(Assets.Resources.TaldanixMitm));

            TaldanixQueryPanel = CreateRowPanel();
            TaldanixQueryBorder = CreateCheckRow("TaldanixQuery", TaldanixQueryPanel, RowMargin,
                out TaldanixQuery, CreateLabel(Assets.Resources.TaldanixQuery));

            MqttPanel = CreateRowPanel();
            MqttBorder = CreateCheckRow("Mqtt", MqttPanel, new Thickness(15, 0, 15, 15),
                out Mqtt, CreateLabel(Assets.Resources.Mqtt));

            StackPanel checksPane = new StackPanel
            {
                [!Visual.IsVisibleProperty] = new Binding("Toggle"),
                MinWidth = 400,
                Background = Brush.Parse("#FF323339"),
                Children =
                {
                    DefaultGatewayCheckBorder,
                    DNSServersCheckBorder,
                    DefaultGatewayPingBorder,
                    DNSServersPingBorder,
                    DnsServersResponseBorder,
                    DnsServersResponseCoreBorder,
                    TaldanixServersPingBorder,
                    TaldanixWhitelistBorder,
                    ConnectionQualityBorder,
                    TimeSyncBorder,
                    StealthModeBorder,
                    TaldanixMitmBorder,
                    TaldanixQueryBorder,
                    MqttBorder
                }
            };

            Content = new DockPanel
            {
                Children =
                {
                    mainPane,
                    checksPane
                }
            };

            // Avalonia registers no name of a control made in code: register each named control in
            // the view's own name scope, so that FindControl finds it.
            NameScope nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            foreach (Control named in this.GetLogicalDescendants().OfType<Control>().Where(c => c.Name is not null))
            {
                nameScope.Register(named.Name!, named);
            }
        }

        /// <summary>
        /// Builds one bouncing dot animation. The three dots differ only in start delay (0, 0.25
        /// and 0.5 s) so they rise one after another.
        /// </summary>
        private static Style CreateDotStyle(string className, TimeSpan delay)
        {
            return new Style(x => x.OfType<Ellipse>().Class(className))
            {
                Animations =
                {
                    new Animation
                    {
                        // Half a second each way with AlternateReverse, so one full up and down
                        // cycle takes one second and repeats forever.
                        Duration = TimeSpan.FromSeconds(0.5),
                        Delay = delay,
                        IterationCount = IterationCount.Infinite,
                        PlaybackDirection = PlaybackDirection.AlternateReverse,
                        Children =
                        {
                            new KeyFrame
                            {
                                // At cue 0 the dot rests; at cue 1 the bottom margin of 10 lifts
                                // it and it turns orange.
                                Cue = new Cue(0d),
                                Setters =
                                {
                                    new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 3, 0))
                                }
                            },
                            new KeyFrame
                            {
                                Cue = new Cue(1d),
                                Setters =
                                {
                                    new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 3, 10)),
                                    new Setter(Shape.FillProperty, Brushes.Orange)
                                }
                            }
                        }
                    }
                }
            };
        }

        private static IImage LoadSvg(string path)
        {
            return new SvgImage { Source = SvgSource.Load(path, AssetsBaseUri) };
        }

        private static TextBlock CreateMessage(string? text, double fontSize, string? name = null)
        {
            return new TextBlock
            {
                Name = name,
                Text = text,
                TextWrapping = TextWrapping.Wrap,
                FontSize = fontSize,
                Foreground = Brushes.White
            };
        }

        /// <summary>
        /// Log path labels copy their text on click through OnLogPathClick; Name lets other code
        /// find them.
        /// </summary>
        private TextBlock CreateLogPath(string name)
        {
            TextBlock logPath = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12,
                Foreground = AccentBrush,
                Name = name,
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            logPath.PointerPressed += OnLogPathClick;
            return logPath;
        }

        /// <summary>
        /// One result page (passed or failed). It is visible only while the bound flag is true, and
        /// holds the title, the message, the log path and the test duration.
        /// </summary>
        private static StackPanel CreateResultPanel(string flagPath, string title, double titleSize, TextBlock message, TextBlock logPath, TextBlock duration)
        {
            return new StackPanel
            {
                [DockPanel.DockProperty] = Dock.Top,
                [!Visual.IsVisibleProperty] = new Binding(flagPath),
                Children =
                {
                    new Border { Margin = new Thickness(15, 10, 15, 10), Child = CreateMessage(title, titleSize) },
                    new Border { Margin = new Thickness(15, 10, 15, 10), Child = message },
                    new StackPanel
                    {
                        Children =
                        {
                            new Border { Margin = new Thickness(15, 10, 15, 0), Child = CreateMessage(Assets.Resources.LogMessage, 12) },
                            new Border { Margin = new Thickness(15, 0, 15, 10), Child = logPath }
                        }
                    },
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Children =
                        {
                            new Border { Margin = new Thickness(15, 10, 5, 25), Child = CreateMessage(Assets.Resources.Duration, 12) },
                            new Border { Margin = new Thickness(0, 10, 0, 25), Child = duration }
                        }
                    }
                }
            };
        }

        private static TextBlock CreateDot(string name)
        {
            return new TextBlock
            {
                Margin = new Thickness(0, 0, 4, 0),
                Name = name,
                FontSize = 20,
                FontWeight = FontWeight.ExtraBold,
                Text = "•"
            };
        }

        /// <summary>
        /// Coloured dot, bound count and caption on one line, such as the passed and warning
        /// totals.
        /// </summary>
        private static TextBlock CreateCountLine(TextBlock dot, string countPath, string caption)
        {
            return new TextBlock
            {
                Inlines = new InlineCollection
                {
                    dot,
                    " ",
                    new TextBlock
                    {
                        VerticalAlignment = VerticalAlignment.Center,
                        [!TextBlock.TextProperty] = new Binding(countPath)
                    },
                    " ",
                    new TextBlock
                    {
                        VerticalAlignment = VerticalAlignment.Center,
                        Foreground = Brushes.White,
                        Text = caption
                    }
                }
            };
        }

        private static TextBlock CreateDetailValue(string name)
        {
            return new TextBlock
            {
                FontSize = 12,
                Foreground = ValueBrush,
                Name = name
            };
        }

        private static StackPanel CreateDetailRow(string caption, TextBlock value)
        {
            return new StackPanel
            {
                [DockPanel.DockProperty] = Dock.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(15, 10, 0, 0),
                Children =
                {
                    new TextBlock
                    {
                        Width = 100,
                        FontSize = 12,
                        Foreground = CaptionBrush,
                        Text = caption
                    },
                    value
                }
            };
        }

        private static Button CreateButton(string content, IBrush background, EventHandler<RoutedEventArgs> click)
        {
            Button button = new Button
            {
                Foreground = Brushes.White,
                Background = background,
                Content = content
            };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Start and Cancel side by side at 175 each. The same bar is reused for the idle, passed
        /// and failed states, each visible by its own binding path.
        /// </summary>
        private DockPanel CreateStartCancelBar(string startText, string visibilityPath)
        {
            Button startButton = CreateButton(startText, AccentBrush, OnStartButtonClick);
            startButton.Width = 175;

            // Cancel from these bars closes the program, unlike the in-run Cancel Test button,
            // which cancels the run.
            Button cancelButton = CreateButton("Cancel", CancelBrush, ExitButton_Click);
            cancelButton.HorizontalAlignment = HorizontalAlignment.Right;
            cancelButton.Width = 175;

            return new DockPanel
            {
                Margin = new Thickness(15, 0, 15, 15),
                [!Visual.IsVisibleProperty] = new Binding(visibilityPath),
                Children =
                {
                    startButton,
                    cancelButton
                }
            };
        }

        private static StackPanel CreateRowPanel()
        {
            return new StackPanel { Orientation = Orientation.Horizontal };
        }

        private static TextBlock CreateLabel(string text)
        {
            return new TextBlock
            {
                Text = text,
                Foreground = Brushes.White
            };
        }

        private static TextBlock CreateBoundLabel(string path)
        {
            return new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding(path),
                Foreground = Brushes.White
            };
        }

        /// <summary>
        /// Builds one sidebar row: the labels on the left in the given panel, and the bold
        /// right-aligned value TextBlock that the checks fill in. Names are set as name,
        /// name+"Panel" and name+"Border" so each part can be found by name.
        /// </summary>
        private static Border CreateCheckRow(string name, Panel panel, Thickness margin, out TextBlock value, params TextBlock[] labels)
        {
            panel.Name = name + "Panel";
            foreach (TextBlock label in labels)
            {
                panel.Children.Add(new Border
                {
                    Margin = new Thickness(0, 0, 3, 0),
                    Child = label
                });
            }

            value = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Name = name,
                FontWeight = FontWeight.Bold
            };

            return new Border
            {
                Padding = new Thickness(15),
                Name = name + "Border",
                Margin = margin,
                Child = new DockPanel
                {
                    Children =
                    {
                        panel,
                        value
                    }
                }
            };
        }

        #endregion

#if OLDER_START_FLOW
        // The older start flow, replaced by the handlers in TaldanixCheckView.axaml.cs.
        private async void OnStartButtonClick(object? sender, RoutedEventArgs args)
        {
            // Ignores clicks while a run is in progress, so two CheckAsync runs never overlap.
            if (CheckStarted) { return; }
            // Concatenating with "" turns a missing selection into an empty string, so the null
            // and empty cases are both refused by the next line.
            string network = NetworkAdapter.SelectedItem + "";
            if (String.IsNullOrEmpty(network)) { return; }
            CheckStarted = true;
            NotifyPropertyChanged(nameof(CheckStarted));
            // The short delay lets the binding on CheckStarted swap the layout before the checks
            // start.
            await Task.Delay(100);
            await CheckAsync();
        }

        private void ExitButton_Click(object? sender, RoutedEventArgs args)
        {
            ShowFail("Cancelled");
            NotifyPropertyChanged(nameof(CheckStarted));
            NotifyPropertyChanged(nameof(ChecksFailedFlag));
            NotifyPropertyChanged(nameof(InitialFlag));
        }

        #region Clipboard

        private void OnLogPathClick(object? sender, PointerPressedEventArgs args)
        {
            // The path is copied only when the passed label still shows the log path and the
            // checks report done, so a click on an earlier or stale label copies nothing.
            if (PassedLogPath != null && (PassedLogPath.Text + "").Equals(StatusCheck.ConstLogPath) && StatusCheck.ChecksDone())

            {
                Helpers.CopyToClipboard(PassedLogPath.Text + "");
            }
            if (FailedLogPath != null && (FailedLogPath.Text + "").Equals(StatusCheck.ConstLogPath) && StatusCheck.ChecksFailed())
            {
                Helpers.CopyToClipboard(FailedLogPath.Text + "");
            }
        }

        private void OnCancelButtonClick(object? sender, RoutedEventArgs args)
        {
            ShowFail("Cancelled");
        }

        #endregion

        #region Check Methods

        private async Task CheckAsync()
        {
            // Results of an earlier run are cleared first so a restart never mixes old and new
            // rows.
            ClearChecks();
            await Task.Delay(100);
            // The first argument is the stage code shown with each progress step; the number is
            // the percent bound to the circular bar, rising from 2 to 98 across stages.
            UpdateProgress("NA", "Preparing...", 2);

            //Network Adapter Page
            {
                bool Done = false;

                Threading.VisibilityNetworkAdapter(Show.Show);
                SelectedAdapter.Text = NetworkAdapter.SelectedItem + "";

                UpdateProgress("NA", "Check Network Adapter...", 4);
                bool networkAdapterCheckResult = await CheckNetworkAdapterAsync(NetworkAdapter.SelectedItem + "");

                bool networkAdapterResult=(networkAdapterCheckResult);

                if (networkAdapterResult)
                {
                    Done = true;
                }

                // Each stage page follows the same pattern: run its checks, and only when Done is
                // set move the bar on and light the passed dots; otherwise return, leaving the run
                // at the failing stage.
                if (Done)
                {
                    UpdateProgress("NA", "Network Adapter Done...", 8);
                    ShowPassedDots();
                }
                else { return; }
            }

            //Gateway, DNS Page
            await Task.Delay(200);
            {
                bool Done = false;

                Threading.VisibilityNetworkConfiguration(Show.Show);

                UpdateProgress("NC", "Check Default Gateway...", 10);
                bool defaultGatewayCheckResult = await CheckDefaultGatewayAsync();

                UpdateProgress("NC", "Check DNS Servers...", 12);
                bool dnsServersCheckResult = await CheckDnsServersAsync();

                bool networkConfigurationCheckResult = (defaultGatewayCheckResult && dnsServersCheckResult);

                if (networkConfigurationCheckResult)
                {
                    Done = true;
                }

                if (Done)
                {
                    UpdateProgress("NC", "Default Gateway and DNS Servers Done...", 16);
                    ShowPassedDots();
                }
                else { return; }
            }

            //Ping, Response Page
            await Task.Delay(200);
            {
                bool Done = false;

                Threading.VisibilityNetworkConnection(Show.Show);

                UpdateProgress("NR", "Check Default Gateway Ping...", 18);
                // A ping exception is appended to both gateway rows instead of failing the run;
                // the stage result comes from IsDefaultGatewayPingValid afterwards.
                try { await CheckPingAsync(DefaultGateway.Text + ""); }
                catch (Exception ex)
                {
                    DefaultGatewayPing.Text += ex.Message;
                    DefaultGatewayCheck.Text += ex.Message;
                }
                bool defaultGatewayPingResult = IsDefaultGatewayPingValid();

                UpdateProgress("NR", "Check DNS Servers Pings...", 20);
                // Each DNS server is pinged in turn and the label keeps the last outcome;
                // PingResult slots 0 and 1 belong to the two DNS servers, and slots 2 and 3 to the
                // two Taldanix servers further down.
                try { await CheckPingAsync(Servers[0] + ""); DnsResponse.Text = PingResult[0] ? Servers[0] + "" : "Ping Unsuccessful"; }
                catch (Exception ex) { DnsResponse.Text = ex.Message; }
                // The second server is pinged only if IsDnsServersPingSuccessful still reports
                // false after the first.
                try { if (!IsDnsServersPingSuccessful()) { await CheckPingAsync(Servers[1] + ""); DnsResponse.Text = PingResult[1] ? Servers[1] + "" : "Ping Unsuccessful"; } }
                catch (Exception ex) { DnsResponse.Text = ex.Message; }
                // "NA" is the unset marker; it is replaced here so the user sees that no DNS
                // server is configured.
                if (DnsResponse.Text.Equals("NA")) { DnsResponse.Text = "DNS Server Not Set"; }
                bool dnsServersPingResult = IsDnsServersPingSuccessful();

                // The server IPs are resolved before the response checks, which depend on them;
                // the returned value is not used in the stage result.
                bool ipsResult = GetServerIps();
                UpdateProgress("NR", "Check DNS Responses...", 30);
                bool dnsServersResponseCheckResult = await CheckServerResponsesAsync();

                UpdateProgress("NR", "Check DNS Responses Cores...", 40);
                bool dnsServersResponseCoreResult = CheckServerCoreResponses();

                bool networkConnectionCheckResult = (defaultGatewayPingResult && dnsServersPingResult && dnsServersResponseCheckResult && dnsServersResponseCoreResult);

                if (networkConnectionCheckResult)
                {
                    Done = true;
                }
                if (Done)
                {
                    UpdateProgress("NR", "DNS Ping & Responses Done...", 45);
                    ShowPassedDots(Import.Show);
                }
                else { return; }
            }

            //Taldanix Ping Page
            await Task.Delay(200);
            {
                bool Done = false;

                Threading.VisibilityNetworkConnectionTaldanix(Show.Show);

                UpdateProgress("NI", "Check Taldanix Servers Pings...", 50);
                // Returning here stops the run before any Taldanix ping when IsTaldanixServerNA is
                // true; the second server is tried only if IsTaldanixServersPingSuccessful is
                // still false after the first.
                try { if (IsTaldanixServerNA()) { return; } await CheckPingAsync(TaldanixServer[0] + ""); TaldanixServersPing.Text = PingResult[2] ? TaldanixServer[0] + "" : "Ping Unsuccessful"; }
                catch (Exception ex) { TaldanixServersPing.Text = ex.Message; }
                try { if (!IsTaldanixServersPingSuccessful()) { await CheckPingAsync(TaldanixServer[1] + ""); TaldanixServersPing.Text = PingResult[3] ? TaldanixServer[1] + "" : "Ping Unsuccessful"; } }
                catch (Exception ex) { TaldanixServersPing.Text = ex.Message; }
                bool taldanixServersPingResult = IsTaldanixServersPingSuccessful();

                bool networkConnectionTaldanixCheckResult = taldanixServersPingResult;
                if (networkConnectionTaldanixCheckResult)
                {
                    Done = true;
                }

                if (Done)
                {
                    UpdateProgress("NI", "Taldanix Servers Ping Done...", 53);
                    ShowPassedDots(Import.Show);
                }
                else { return; }
            }

            await Task.Delay(200);

            //UMTS Ping Page
            {
                bool Done = false;

                Threading.VisibilityUmtsServers(Show.Show);

                UpdateProgress("UT", "Check UMTS Servers Pings...", 56);
                bool umtsServerResult = false;
                if (await CheckTaldanixUmtsPingAsync())
                {
                    // The stage passes when the UMTS ping completes and IsUmtsServersPingSuccessful
                    // is true. The stage sets no failure return, so the run goes on to the Mitm
                    // stage either way.
                    if (IsUmtsServersPingSuccessful()) { umtsServerResult = true; }
                }

                if (umtsServerResult)
                {
                    Done = true;
                }

                if (Done)
                {
                    UpdateProgress("UT", "UMTS Servers Ping Done...", 57);
                    ShowPassedDots(Import.Show);
                }
            }

            //Taldanix Mitm Page
            await Task.Delay(200);
            {
                bool Done = false;

                Threading.VisibilityTaldanixMitm(Show.Show);

                bool checkTaldanixMitm = false;
                UpdateProgress("NI", "Check Taldanix Servers Mitm...", 59);
                // checkTaldanixMitm keeps the result of the last server actually tested; an
                // exception leaves it at its previous value while the label shows the message
                // instead.
                try { if (IsTaldanixServerNA()) { return; } checkTaldanixMitm = await CheckMitmAsync(TaldanixServer[0] + ""); TaldanixMitm.Text = checkTaldanixMitm ? "Not Detected" : "MITM Warning Detected"; }
                catch (Exception ex) { TaldanixMitm.Text = ex.Message; }
                // As in the ping stage, the second server is tested only if
                // IsTaldanixServersPingSuccessful is false.
                try { if (!IsTaldanixServersPingSuccessful()) { checkTaldanixMitm = await CheckMitmAsync(TaldanixServer[1] + ""); TaldanixMitm.Text = checkTaldanixMitm ? "Not Detected" : "MITM Warning Detected"; } }
                catch (Exception ex) { TaldanixMitm.Text = ex.Message; }

                if (checkTaldanixMitm)
                {
                    Done = true;
                }

                if (Done)
                {
                    UpdateProgress("NI", "Taldanix Servers Mitm Done...", 60);
                    ShowPassedDots(Import.Show);
                }
                else { return; }
            }

            //Taldanix Query & TimeSync Page
            {
                bool Done = false;
                await Task.Delay(200);

                Threading.VisibilityTaldanixQuery(Show.Show);

                UpdateProgress("NI", "Check Taldanix Servers Query...", 63);
                bool taldanixQueryCheckResult = false;
                try { if (IsTaldanixServerNA()) { return; } taldanixQueryCheckResult = await CheckTaldanixQueryAsync(TaldanixServer[0] + ""); TaldanixQuery.Text = taldanixQueryCheckResult ? "Successful" : "Failed"; }
                catch (Exception ex) { TaldanixQuery.Text = ex.Message; }
                try { if (!IsTaldanixServersPingSuccessful()) { taldanixQueryCheckResult = await CheckTaldanixQueryAsync(TaldanixServer[1] + ""); TaldanixQuery.Text = taldanixQueryCheckResult ? "Successful" : "Failed"; } }
                catch (Exception ex) { TaldanixQuery.Text = ex.Message; }

                if (taldanixQueryCheckResult)
                {
                    Done = true;
                }

                if (Done)
                {
                    await Task.Delay(200);
                    Done = false;

                    Threading.VisibilityTimeSync(Show.Show);

                    UpdateProgress("NI", "Check Date & Time...", 65);
                    if (IpLocationInformation != null)
                    {
                        // Datetime is split on the first space into a date part and a time part,
                        // e.g. "2024-01-05 13:42:10" gives "2024-01-05" and "13:42:10"; a value
                        // without a space makes index 1 throw.
                        Date.Text = IpLocationInformation.Datetime.Split(' ')[0];
                        Time.Text = $"({IpLocationInformation.Datetime.Split(' ')[1]} {IpLocationInformation.Timezone})";
                        bool checkTimeSync = CheckTimeSync();
                        if (checkTimeSync) { TimeSync.Text = "Successful"; UpdateProgress("NI", "Date & Time Check Done...", 68); Done = true; }
                        else { TimeSync.Text = "Failed"; }
                    }
                    else
                    {
                        // Without IP location data the time sync cannot be compared, Done stays
                        // false and the run stops after the two second pause that keeps the
                        // message visible.
                        TimeSync.Text = Assets.Resources.NoInternet;
                        Logger.WriteLine("No Intenet!");
                        await Task.Delay(2000);
                    }

                    if (Done)
                    {
                        Done = false;
                        // With no StealthMode row the stealth check is skipped and the stage
                        // counts as passed.
                        if (StealthMode != null)
                        {
                            {
                                Threading.VisibilitySteathMode(Show.Show);

                                UpdateProgress("OT", "Check Stealth Mode...", 70);
                                // .Result blocks the calling thread until CheckStealthMode
                                // completes, unlike the awaited checks around it.
                                bool stealthMode = CheckStealthMode().Result;
                                if (stealthMode) { StealthMode.Text = "Enabled"; }
                                else { StealthMode.Text = "Disabled"; }

                                // The stealth stage never fails the run: Enabled and Disabled both
                                // count as done.
                                if (true)
                                {
                                    Done = true;
                                }
                            }
                        }
                        else { Done = true; }

                        if (Done)
                        {
                            UpdateProgress("NI", "Date, Time & Stealth Mode Done...", 71);
                            ShowPassedDots(Import.Show);
                        }
                        else { return; }
                    }
                    else { return; }

                    // The empty status text with 72 percent closes the query and time sync stage
                    // before the quality page starts.
                    UpdateProgress("OT", "", 72);
                }
                else { return; }
            }

            //Internet Speed & Quality Page
            await Task.Delay(200);
            {
                bool Done = false;

                Threading.VisibilityOtherTests(Show.Show);

                UpdateProgress("OT", "Check Connection Quaity...", 80);
                bool connectionQualityCheckResult = await CheckConnectionQualityAsync();

                UpdateProgress("OT", "Check Mqtt Connection ...", 90);
                // The MQTT result is only shown, not required: the stage passes on connection
                // quality alone.
                bool mqttCheckResult = await CheckMqttAsync();

                if (connectionQualityCheckResult)
                {
                    Done = true;
                }

                if (Done)
                {
                    UpdateProgress("OT", "Others Test Done...", 98);
                    ShowPassedDots(Import.Show);
                }
                else { return; }
            }

            //Results Page
            {
                bool Done = false;

                Threading.VisibilityResults(Show.Show);
                Done = true;

                if (Done)
                {
                    await Task.Delay(1000);
                    // An empty message means the location lookup succeeded; otherwise the pass
                    // page carries the no-internet note.
                    ShowPassed(IpLocationInformation != null ? "" : Assets.Resources.NoInternet);
                }
                else { return; }
            }
        }

        #endregion
#endif
    }
}
