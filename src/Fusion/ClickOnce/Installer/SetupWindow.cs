/*
 * Builds and runs a borderless modal WPF setup dialog that lists ClickOnce installs of the client
 * and lets the user launch, install or repair each one. Show creates the instance, and Build
 * assembles the visual tree from the Build* helpers and opens it with ShowDialog. The window's
 * Loaded event calls Detect, which loads the installs, creates one card per install (InstallRow
 * pairs the model with its controls), checks prerequisites and starts a served-version lookup for
 * each row. A button click goes through Run, which may hand off to HandlePrereqs, then to
 * StartInstall, OnInstallDone and Finish; Finish either closes the dialog or resets the UI and
 * calls Detect again. The _busy flag blocks new actions and URL refreshes for the length of an
 * action, and background work returns to the UI thread through the window's Dispatcher before it
 * touches any control.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Fusion.ClickOnce.Installer
{
    /// <summary>
    /// Branded setup surface. Lists the Fusion installs it can find and lets the user launch, install, or repair each one.
    /// Each install's deployment URL is shown in an editable textbox and can be corrected to pull and apply an update.
    /// </summary>
    internal sealed class SetupWindow
    {
        // Shared theme colours.
        private static readonly Brush Surface    = Brush("#2F2F2F");
        private static readonly Brush TitleBg    = Brush("#262626"); // custom title bar strip
        private static readonly Brush Card       = Brush("#383838");
        private static readonly Brush Accent     = Brush("#C84600");
        private static readonly Brush AccentHov  = Brush("#E0561F");
        private static readonly Brush Body       = Brush("#E0E0E0");
        private static readonly Brush Subtle     = Brush("#A0A0A0");
        private static readonly Brush Track      = Brush("#454545");
        private static readonly Brush TrackHov   = Brush("#555555");
        private static readonly Brush Field      = Brush("#1E1E1E");
        private static readonly Brush Edge       = Brush("#555555");
        private static readonly Brush CloseHov   = Brush("#C84600"); // title-bar close hover — same orange as primary in this theme
        private static readonly Brush Ok         = Brush("#6FCF6F");

        /// <summary>
        /// NormalizeUrl appends this manifest name to any URL whose path does not already end with
        /// it, compared case-insensitively.
        /// </summary>
        private const string ManifestFile = "FusionClient.Application";

        /// <summary>
        /// Never blank after construction, because the constructor substitutes a default name; it
        /// is passed to InstallList.Load, ResolveDeploymentUrl and RemoveInstall.
        /// </summary>
        private readonly string _app;
        /// <summary>
        /// May be null; Detect uses it as the URL of the install it creates when none is found.
        /// </summary>
        private readonly string _seedUrl;
        /// <summary>
        /// Detect rebuilds this list; async lookups check membership here so they can drop results
        /// for cards that have since been replaced.
        /// </summary>
        private readonly List<InstallRow> _rows = new List<InstallRow>();

        private Window _window;
        private StackPanel _listPanel;
        private TextBlock _emptyText;
        private StackPanel _progressPanel;
        private TextBlock _progressLabel;
        private ProgressBar _bar;
        private TextBlock _pctText;
        private StackPanel _prereqRows;
        /// <summary>
        /// Stays null until Detect first runs, and Run skips the prerequisite gate while it is
        /// null.
        /// </summary>
        private List<Prereq> _prereqs;
        /// <summary>
        /// Written only by the footer checkbox callback and read by Finish to choose between
        /// closing and refreshing.
        /// </summary>
        private bool _keepOpenChecked;
        /// <summary>
        /// Set when an action starts. It is cleared only on the failure, still-missing-prerequisite
        /// and keep-open paths, so after a successful action that closes the window it stays set.
        /// </summary>
        private bool _busy;
        private ImageSource _logo;
        private ImageSource _icon;

        private SetupWindow(string app, string seedUrl)
        {
            _app = string.IsNullOrWhiteSpace(app) ? "Fusion" : app;
            _seedUrl = seedUrl;
        }

        /// <summary>
        /// Blocks until the dialog closes because Build ends in ShowDialog; the arguments are
        /// passed on in the constructor's (app, seedUrl) order.
        /// </summary>
        internal static void Show(string initialUrl, string app)
        {
            var win = new SetupWindow(app, initialUrl);
            win.Build();
        }

        private void Build()
        {
            // Either load may return null. The header then falls back to text and the title bar
            // leaves out its icon.
            _logo = LoadEmbedded("Fusion.ClickOnce.Installer.fusion-logo.png");
            _icon = LoadEmbedded("Fusion.ClickOnce.Installer.fusion.ico");

            // WindowStyle None removes the OS caption, so BuildTitleBar supplies one. The width
            // stays fixed at 580 while SizeToContent lets the height follow the content.
            _window = new Window
            {
                Title = "Fusion Setup",
                Width = 580,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Background = Surface,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.None,
                Icon = _icon
            };

            var root = new StackPanel();
            // Thin accent strip drawn above the custom title bar.
            root.Children.Add(new System.Windows.Controls.Border { Height = 4, Background = Accent });
            root.Children.Add(BuildTitleBar());

            // The order in which children are added is the vertical order on screen: header,
            // install list, prerequisites, progress, footer.
            var content = new StackPanel { Margin = new Thickness(24, 16, 24, 20) };
            content.Children.Add(BuildHeader());
            content.Children.Add(BuildList());
            content.Children.Add(BuildPrereqs());
            content.Children.Add(BuildProgress());
            content.Children.Add(BuildFooter());
            root.Children.Add(content);

            // A borderless window has no frame of its own, so a one-pixel edge is drawn around
            // everything.
            _window.Content = new System.Windows.Controls.Border
            {
                BorderBrush = Edge,
                BorderThickness = new Thickness(1),
                Child = root
            };

            // Detect is hooked to Loaded because ShowDialog does not return until the window
            // closes, so any call placed after it would run too late.
            _window.Loaded += (s, e) => Detect();
            _window.ShowDialog();
        }

        /// <summary>
        /// Custom caption — icon + title on the dark strip, with flat minimize/close buttons, so the window doesn't carry
        /// an OS caption.
        /// </summary>
        private UIElement BuildTitleBar()
        {
            // The star column takes the remaining width for the icon and title, and the auto
            // column fits the caption buttons at the right.
            var grid = new Grid { Height = 36, Background = TitleBg };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var text = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            if (_icon != null)
            {
                text.Children.Add(new System.Windows.Controls.Image
                {
                    Source = _icon,
                    Width = 16,
                    Height = 16,
                    Margin = new Thickness(0, 0, 8, 0),
                    VerticalAlignment = VerticalAlignment.Center
                });
            }
            text.Children.Add(new TextBlock
            {
                Text = "Fusion Setup",
                Foreground = Body,
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center
            });
            Grid.SetColumn(text, 0);
            grid.Children.Add(text);

            // The caption buttons are 36 high, the same as the bar, so top alignment fills the
            // strip.
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top };
            buttons.Children.Add(CaptionButton("–", TrackHov, () => { _window.WindowState = WindowState.Minimized; }));
            buttons.Children.Add(CaptionButton("✕", CloseHov, () => { CloseWindow(); }));
            Grid.SetColumn(buttons, 1);
            grid.Children.Add(buttons);

            // DragMove throws InvalidOperationException unless the left button is down, so it is
            // guarded by the pressed check and wrapped in a catch.
            grid.MouseLeftButtonDown += (s, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    try { _window.DragMove(); } catch { }
                }
            };
            return grid;
        }

        /// <summary>
        /// A transparent Border that acts as a caption button. It lights up with the given hover
        /// brush and runs onClick when the left button is released over it.
        /// </summary>
        private System.Windows.Controls.Border CaptionButton(string glyph, Brush hover, Action onClick)
        {
            var btn = new System.Windows.Controls.Border
            {
                Width = 44,
                Height = 36,
                Background = System.Windows.Media.Brushes.Transparent,
                Child = new TextBlock
                {
                    Text = glyph,
                    Foreground = Body,
                    FontSize = 12,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            // The transparent background, rather than none, keeps the whole 44 by 36 area
            // hit-testable for hover and clicks.
            btn.MouseEnter += (s, e) => btn.Background = hover;
            btn.MouseLeave += (s, e) => btn.Background = System.Windows.Media.Brushes.Transparent;
            // Marking the press handled stops it from bubbling to the title bar grid, which would
            // otherwise start a DragMove from a button press.
            btn.MouseLeftButtonDown += (s, e) => e.Handled = true;
            btn.MouseLeftButtonUp += (s, e) => onClick();
            return btn;
        }

        private UIElement BuildHeader()
        {
            // Uses the embedded logo when it loaded, and a plain text heading otherwise.
            if (_logo != null)
            {
                return new System.Windows.Controls.Image
                {
                    Source = _logo,
                    Height = 26,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0, 4, 0, 16)
                };
            }
            return new TextBlock
            {
                Text = "Fusion Setup",
                Foreground = System.Windows.Media.Brushes.White,
                FontSize = 22,
                FontWeight = FontWeights.Light,
                Margin = new Thickness(0, 0, 0, 16)
            };
        }

        /// <summary>
        /// Scroll region holding the install cards plus the empty-state line. Each install appears as its own card.
        /// </summary>
        private UIElement BuildList()
        {
            // Holds only the cards; Detect clears and refills it each time it runs.
            _listPanel = new StackPanel();

            // Collapsed here; Detect sets its text and shows it only when there are no rows.
            _emptyText = new TextBlock
            {
                Foreground = Subtle,
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Visibility = Visibility.Collapsed,
                Margin = new Thickness(2, 0, 2, 14)
            };

            var inner = new StackPanel();
            inner.Children.Add(_emptyText);
            inner.Children.Add(_listPanel);

            // MaxHeight caps the list so a window that sizes to its content does not keep growing
            // with many installs; vertical scrolling takes over beyond 330.
            var scroll = new ScrollViewer
            {
                Content = inner,
                MaxHeight = 330,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Margin = new Thickness(0, 0, 0, 4)
            };
            return scroll;
        }

        /// <summary>
        /// One card per known Fusion install: title + subtitle on the left, the deployment URL beneath them (editable), and
        /// the per-row actions — Install when it's missing, Launch and Repair once it's present.
        /// </summary>
        private UIElement BuildCard(InstallRow row)
        {
            var card = new Grid();
            card.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            card.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var info = new StackPanel { Margin = new Thickness(16, 14, 12, 14), VerticalAlignment = VerticalAlignment.Center };
            // The row's control fields are filled in here, so BuildCard must run before
            // ApplyRowState, RefreshServed or UpdateRowLabels touch the row.
            row.Title = new TextBlock
            {
                Foreground = System.Windows.Media.Brushes.White,
                FontSize = 16,
                FontWeight = FontWeights.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            info.Children.Add(row.Title);
            // Stays collapsed until ApplyRowState sees a non-null subtitle.
            row.Subtitle = new TextBlock
            {
                Foreground = Subtle,
                FontSize = 11,
                Margin = new Thickness(0, 1, 0, 0),
                TextTrimming = TextTrimming.CharacterEllipsis,
                Visibility = Visibility.Collapsed
            };
            info.Children.Add(row.Subtitle);
            // Placeholder that ApplyRowState overwrites once the installed state is known.
            row.Status = new TextBlock
            {
                Text = "Checking…",
                Foreground = Subtle,
                FontSize = 12,
                Margin = new Thickness(0, 4, 0, 2)
            };
            info.Children.Add(row.Status);

            // Filled by RefreshServed with the lookup state or result.
            row.Served = new TextBlock { Text = string.Empty, Foreground = Subtle, FontSize = 12, Margin = new Thickness(0, 0, 0, 8) };
            info.Children.Add(row.Served);

            info.Children.Add(new TextBlock { Text = "Deployment URL", Foreground = Subtle, FontSize = 11 });
            // Starts with the model URL, or empty when that is null; Run and RefreshServed always
            // read this box, not the model.
            row.UrlBox = new TextBox
            {
                Text = row.Model.Url ?? string.Empty,
                Background = Field,
                Foreground = Body,
                BorderBrush = Track,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(6, 4, 6, 4),
                Margin = new Thickness(0, 3, 0, 0),
                FontSize = 12
            };
            // Leaving the box normalises the typed URL and looks up its served version again,
            // which in turn relabels the buttons.
            row.UrlBox.LostFocus += (s, e) => RefreshServed(row);
            info.Children.Add(row.UrlBox);

            Grid.SetColumn(info, 0);
            card.Children.Add(info);

            var btnPanel = new StackPanel { Margin = new Thickness(12, 14, 16, 14), VerticalAlignment = VerticalAlignment.Center };
            // The flags map the buttons onto Run's three paths: Launch is (false, false), Repair
            // is uninstall plus install, and Install is install only. All three are always built,
            // and ApplyRowState decides which are visible.
            row.LaunchBtn = MakeButton("Launch", true, () => Run(row, uninstall: false, install: false));
            row.RepairBtn = MakeButton("Repair", false, () => Run(row, uninstall: true, install: true));
            row.InstallBtn = MakeButton("Install", true, () => Run(row, uninstall: false, install: true));
            btnPanel.Children.Add(row.LaunchBtn);
            btnPanel.Children.Add(row.RepairBtn);
            btnPanel.Children.Add(row.InstallBtn);
            Grid.SetColumn(btnPanel, 1);
            card.Children.Add(btnPanel);

            // This rounded Border is what Detect stores as row.Card and adds to the list panel.
            return new System.Windows.Controls.Border
            {
                Background = Card,
                CornerRadius = new CornerRadius(3),
                Margin = new Thickness(0, 0, 0, 10),
                Child = card
            };
        }

        private UIElement BuildPrereqs()
        {
            var panel = new StackPanel { Margin = new Thickness(2, 6, 2, 14) };
            panel.Children.Add(new TextBlock
            {
                Text = "Prerequisites",
                Foreground = Subtle,
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });
            // Left empty here; PopulatePrereqs fills it after each prerequisite check.
            _prereqRows = new StackPanel();
            panel.Children.Add(_prereqRows);
            return panel;
        }

        /// <summary>
        /// Clears the rows first, so repeated calls from Detect and HandlePrereqs redraw the list
        /// instead of appending to it; a null list leaves the section empty.
        /// </summary>
        private void PopulatePrereqs()
        {
            _prereqRows.Children.Clear();
            if (_prereqs == null) return;

            foreach (var p in _prereqs)
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
                // A fixed-width tick or cross column keeps the names aligned whatever mark is
                // shown.
                row.Children.Add(new TextBlock
                {
                    Text = p.Installed ? "✓" : "✕",
                    Foreground = p.Installed ? Ok : Accent,
                    FontSize = 13,
                    FontWeight = FontWeights.Bold,
                    Width = 18,
                    VerticalAlignment = VerticalAlignment.Center
                });
                row.Children.Add(new TextBlock
                {
                    Text = p.Name + "  —  " + p.Detail,
                    Foreground = p.Installed ? Body : Subtle,
                    FontSize = 12,
                    VerticalAlignment = VerticalAlignment.Center
                });
                _prereqRows.Children.Add(row);
            }
        }

        private UIElement BuildProgress()
        {
            // Collapsed until Run or HandlePrereqs starts an action; Finish collapses it again on
            // the keep-open path.
            _progressPanel = new StackPanel { Visibility = Visibility.Collapsed, Margin = new Thickness(2, 0, 2, 12) };
            _progressLabel = new TextBlock { Foreground = Body, FontSize = 12, Margin = new Thickness(0, 0, 0, 6) };
            // The bar starts indeterminate and switches to determinate on the first progress
            // callback; its 0 to 100 range matches the pct value reported by RunInstall.
            _bar = new ProgressBar
            {
                Height = 8,
                Minimum = 0,
                Maximum = 100,
                IsIndeterminate = true,
                Foreground = Accent,
                Background = Track,
                BorderThickness = new Thickness(0)
            };
            _pctText = new TextBlock { Foreground = Subtle, FontSize = 11, Margin = new Thickness(0, 6, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            _progressPanel.Children.Add(_progressLabel);
            _progressPanel.Children.Add(_bar);
            _progressPanel.Children.Add(_pctText);
            return _progressPanel;
        }

        private UIElement BuildFooter()
        {
            // The footer shows the executing assembly's version after the product label.
            var version = Assembly.GetExecutingAssembly().GetName().Version;

            var footer = new Grid { Margin = new Thickness(0, 4, 0, 0) };
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var versionText = new TextBlock
            {
                Text = "Lorsatix Fusion   •   Setup " + version,
                Foreground = Subtle,
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(versionText, 0);
            footer.Children.Add(versionText);

            // The checkbox starts unchecked, so by default the window closes after a successful
            // action.
            var keepBox = MakeCheckBox("Leave open after each action", isOn => _keepOpenChecked = isOn);
            Grid.SetColumn(keepBox, 1);
            footer.Children.Add(keepBox);

            return footer;
        }

        /// <summary>
        /// Hand-drawn checkbox. Its checked state lives in the captured local variable, is toggled
        /// on each left-button release and is reported through onChanged; there is no way to set an
        /// initial state or read it back.
        /// </summary>
        private UIElement MakeCheckBox(string text, Action<bool> onChanged)
        {
            bool state = false;
            var tick = new TextBlock
            {
                Text = "✓",
                Foreground = Accent,
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Visibility = Visibility.Hidden
            };
            var box = new System.Windows.Controls.Border
            {
                Width = 14,
                Height = 14,
                Background = Field,
                BorderBrush = Track,
                BorderThickness = new Thickness(1),
                VerticalAlignment = VerticalAlignment.Center,
                Child = tick
            };
            var label = new TextBlock
            {
                Text = text,
                Foreground = Subtle,
                FontSize = 11,
                Margin = new Thickness(6, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };

            // A transparent background keeps the gaps between the box and the label hit-testable;
            // a null background would let clicks there pass through.
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Cursor = Cursors.Hand,
                Background = System.Windows.Media.Brushes.Transparent,
                VerticalAlignment = VerticalAlignment.Center,
                Children = { box, label }
            };

            panel.MouseEnter += (s, e) => box.BorderBrush = TrackHov;
            // On leaving, the border shows the checked accent or returns to the idle track colour.
            panel.MouseLeave += (s, e) => box.BorderBrush = state ? Accent : Track;
            panel.MouseLeftButtonUp += (s, e) =>
            {
                state = !state;
                tick.Visibility = state ? Visibility.Visible : Visibility.Hidden;
                // After a toggle the pointer is still over the panel, so an unchecked box shows
                // the hover border rather than the idle one.
                box.BorderBrush = state ? Accent : TrackHov;
                label.Foreground = state ? Body : Subtle;
                onChanged(state);
            };
            return panel;
        }

        // --- actions -----------------------------------------------------

        /// <summary>
        /// (Re)builds the install list from the discovered installs and the seed URL, redraws the per-install cards and
        /// re-checks the prerequisites.
        /// </summary>
        private void Detect()
        {
            // With multiple installs disabled, only the single Fusion app the installer was built for is shown.
            var installs = InstallList.Load(_app, _seedUrl);

            // In single-install mode only the first loaded install is kept, or a default one is
            // created from the seed URL. A blank URL is then resolved from the ClickOnce store for
            // _app, ending as an empty string when that finds nothing. For example, no installs
            // and a null seed give a row named by the default with an empty URL until a resolved
            // one is found.
            if (!MultiInstall.Enabled)
            {
                var own = installs.Count > 0 ? installs[0] : null;
                if (own == null) own = new FusionInstall { Name = "Fusion", Url = _seedUrl ?? string.Empty };
                if (string.IsNullOrWhiteSpace(own.Url))
                    own.Url = ClickOnceStore.ResolveDeploymentUrl(_app) ?? string.Empty;
                installs = new List<FusionInstall> { own };
            }

            // Rows and cards are cleared together so they stay one to one; dropping the old rows
            // from _rows also makes any lookup still in flight for them discard its result.
            _rows.Clear();
            _listPanel.Children.Clear();
            foreach (var install in installs)
            {
                // BuildCard is called before the row is stored, because it fills in the row's
                // control references.
                var row = new InstallRow { Model = install };
                row.Card = BuildCard(row);
                _rows.Add(row);
                _listPanel.Children.Add(row.Card);
            }

            _emptyText.Text = "No Fusion installs found yet. Use Add install to point at a client.";
            // With multiple installs disabled there is always exactly one row, so the empty text
            // only appears in multi-install mode.
            _emptyText.Visibility = _rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            // CheckAll runs synchronously on the UI thread each time Detect runs.
            _prereqs = Prerequisites.CheckAll();
            PopulatePrereqs();

            foreach (var row in _rows)
            {
                // ApplyRowState runs first so the installed version is in place before labels are
                // computed. RefreshServed returns early while _busy is set, so no lookups start
                // during an action.
                ApplyRowState(row);
                RefreshServed(row);
            }
        }

        /// <summary>
        /// Sets a row's button set for its current installed/not-installed state: Launch + Repair when present,
        /// a single Install when absent.
        /// </summary>
        private void ApplyRowState(InstallRow row)
        {

            // Sets the title, subtitle and status text, shows the button set that fits the
            // installed flag, and recomputes the button labels.
            var install = row.Model;
            bool installed = install.Installed;

            // A blank title falls back to the default product name.
            row.Title.Text = string.IsNullOrWhiteSpace(install.Title) ? "Fusion" : install.Title;
            string subtitle = install.Subtitle;
            row.Subtitle.Text = subtitle ?? string.Empty;
            // Visibility depends on null, not on emptiness, so an empty subtitle keeps a blank
            // line in the card.
            row.Subtitle.Visibility = subtitle != null ? Visibility.Visible : Visibility.Collapsed;

            row.Status.Text = installed ? "Installed  •  version " + install.InstalledVersion : "Not installed";

            // Exactly one set is visible at a time: Launch and Repair together, or Install alone.
            row.LaunchBtn.Visibility = installed ? Visibility.Visible : Visibility.Collapsed;
            row.RepairBtn.Visibility = installed ? Visibility.Visible : Visibility.Collapsed;
            row.InstallBtn.Visibility = installed ? Visibility.Collapsed : Visibility.Visible;

            UpdateRowLabels(row);
        }

        /// <summary>
        /// Reads the deployment manifest from the row's URL and shows which version it serves.
        /// Runs off-thread; ignores stale results if the list has been rebuilt since.
        /// </summary>
        private void RefreshServed(InstallRow row)
        {
            // While an action runs, a focus change must not rewrite the URL box or start a lookup.
            if (_busy) return;

            // A blank URL clears the served version and resets the labels without any lookup.
            string url = NormalizeUrl(row.UrlBox.Text);
            if (string.IsNullOrWhiteSpace(url))
            {
                row.Model.ServedVersion = null;
                row.Served.Text = string.Empty;
                UpdateRowLabels(row);
                return;
            }

            // The normalised URL is written back to both the box and the model, so the user sees
            // exactly the URL that will be used.
            row.UrlBox.Text = url;
            row.Model.Url = url;
            row.Served.Text = "Checking URL…";

            // The lookup runs on the thread pool. A faulted or cancelled task counts as no version
            // and shows the could-not-read message.
            System.Threading.Tasks.Task.Run(() => ClickOnceStore.GetServedVersion(url))
                .ContinueWith(t =>
                {
                    string served = t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion ? t.Result : null;
                    // Control updates are marshalled to the UI thread, and the Contains check
                    // drops results for a row that a later Detect has replaced.
                    _window.Dispatcher.Invoke(() =>
                    {
                        if (!_rows.Contains(row)) return;
                        row.Model.ServedVersion = served;
                        row.Served.Text = served != null ? "This URL serves version " + served : "Couldn't read a version from this URL";
                        UpdateRowLabels(row);
                    });
                });
        }

        /// <summary>
        /// Relabels a row's buttons to its actual state — launch as-is, install the URL's version, and a context-sensitive
        /// repair (update to a newer version served, reinstall an older one, or repair in place when it's the same).
        /// </summary>
        private void UpdateRowLabels(InstallRow row)
        {

            // Only the Install and Repair labels depend on versions; Launch is reset to its fixed
            // text.
            var install = row.Model;
            SetButtonText(row.LaunchBtn, "Launch");
            SetButtonText(row.InstallBtn, install.ServedVersion != null ? "Install " + install.ServedVersion : "Install");

            Version installed, served;
            bool haveInstalled = Version.TryParse(install.InstalledVersion, out installed);
            bool haveServed = Version.TryParse(install.ServedVersion, out served);

            string repairLabel;
            if (haveServed && haveInstalled && served > installed) repairLabel = "Update to " + install.ServedVersion;
            else if (haveServed && haveInstalled && served < installed) repairLabel = "Reinstall " + install.ServedVersion;
            else repairLabel = "Repair";
            SetButtonText(row.RepairBtn, repairLabel);
        }

        private static void SetButtonText(System.Windows.Controls.Border btn, string text)
        {
            // Does nothing unless the button is non-null and its child is the TextBlock that
            // MakeButton creates.
            if (btn?.Child is TextBlock tb) tb.Text = text;
        }

        /// <summary>
        /// Runs one card action. Launch starts the app at the URL; Install, after a prerequisite
        /// gate, downloads and installs; Repair first removes the current install on a background
        /// thread and then installs.
        /// </summary>
        private void Run(InstallRow row, bool uninstall, bool install)
        {
            if (_busy) return;

            // A blank URL only puts a prompt into the row's status line, and nothing else changes.
            string url = NormalizeUrl(row.UrlBox.Text);
            if (string.IsNullOrWhiteSpace(url))
            {
                row.Status.Text = "Enter the deployment URL first.";
                return;
            }
            row.UrlBox.Text = url;
            row.Model.Url = url;

            // Only a plain Install is gated on prerequisites, while Repair and Launch skip it.
            // When any are missing, HandlePrereqs takes over and later calls StartInstall itself.
            if (install && !uninstall && _prereqs != null)
            {
                var missing = _prereqs.FindAll(p => !p.Installed);
                if (missing.Count > 0)
                {
                    HandlePrereqs(missing, url);
                    return;
                }
            }

            // The busy state, disabled buttons and progress panel are set before any work, so a
            // second click cannot start a parallel action.
            _busy = true;
            SetButtonsEnabled(false);
            _progressPanel.Visibility = Visibility.Visible;
            _bar.IsIndeterminate = true;
            _pctText.Text = string.Empty;

            // Launch calls ClickOnceStore.Reinstall with the URL synchronously and goes straight
            // to Finish.
            if (!uninstall && !install)
            {
                _progressLabel.Text = "Launching " + row.Title.Text + "…";
                ClickOnceStore.Reinstall(url);
                Finish();
                return;
            }

            _progressLabel.Text = uninstall ? "Removing the current install…" : "Preparing…";

            // The token is read on the UI thread before the task starts. ContinueWith runs
            // whatever the task's outcome, so StartInstall follows even if the uninstall step
            // threw.
            string token = row.Model.PublicKeyToken;
            System.Threading.Tasks.Task.Run(() =>
            {
                if (uninstall)
                {
                    ClickOnceStore.KillDeploymentService();
                    ClickOnceStore.RemoveInstall(_app, token);
                }
            }).ContinueWith(_ => _window.Dispatcher.Invoke(() => StartInstall(url)));
        }

        /// <summary>
        /// Sorts missing prerequisites into actions: those that can auto-install are installed in the background, the rest
        /// get their download pages opened. A re-check afterwards decides whether to proceed with the install.
        /// </summary>
        private void HandlePrereqs(List<Prereq> missing, string url)
        {
            // Enters the same busy state as Run, because this path replaces Run's own setup.
            _busy = true;
            SetButtonsEnabled(false);
            _progressPanel.Visibility = Visibility.Visible;
            _bar.IsIndeterminate = true;
            _pctText.Text = string.Empty;
            _progressLabel.Text = "Preparing prerequisites…";

            // The missing prerequisites are split by CanAutoInstall: manual ones get their
            // download pages opened at once on the UI thread, and auto ones are handled in the
            // background.
            var manual = missing.FindAll(p => !p.CanAutoInstall);
            var auto = missing.FindAll(p => p.CanAutoInstall);

            foreach (var p in manual)
                Prerequisites.OpenDownloadPage(p.DownloadUrl);

            // Auto-installable entries are processed one after another. Each one posts its name to
            // the label and then calls Prerequisites.InstallWebView2.
            System.Threading.Tasks.Task.Run(() =>
            {
                foreach (var p in auto)
                {
                    _window.Dispatcher.Invoke(() => _progressLabel.Text = "Installing " + p.Name + "…");
                    Prerequisites.InstallWebView2();
                }
            }).ContinueWith(t => _window.Dispatcher.Invoke(() =>
            {
                // The continuation runs on any outcome of the background task and decides from a
                // fresh check, not from what the installs reported.
                _prereqs = Prerequisites.CheckAll();
                PopulatePrereqs();

                var stillMissing = _prereqs.FindAll(p => !p.Installed);
                // If anything is still missing, the UI returns to idle with the bar empty, the
                // missing names are listed in a dialog, and the user has to click Install again;
                // any failure of the dialog itself is swallowed.
                if (stillMissing.Count > 0)
                {
                    var names = stillMissing.ConvertAll(p => p.Name);
                    _progressLabel.Text = "Waiting on prerequisites — install them, restart, then click Install again.";
                    _bar.IsIndeterminate = false;
                    _bar.Value = 0;
                    try
                    {
                        LorsaTix.RecreationManager.ClientApplication.FusionBrandedDialog.Show(
                            "Prerequisites required",
                            "Fusion needs these installed first:\n\n   •  " + string.Join("\n   •  ", names.ToArray()) +
                            "\n\nWe've opened the download page where one is needed. After installing, please restart your computer, then run Install again.");
                    }
                    catch { }
                    _busy = false;
                    SetButtonsEnabled(true);
                    return;
                }

                // Otherwise the flow goes straight into the install with _busy still set.
                _progressLabel.Text = "Prerequisites ready. Installing Fusion…";
                StartInstall(url);
            }));
        }

        /// <summary>
        /// RunInstall reports progress and completion through callbacks, and both are marshalled to
        /// the UI thread. For example, pct 40 with 10485760 of 26214400 bytes shows "40%  (10.0 /
        /// 25.0 MB)"; when total is 0 only "40%" is shown.
        /// </summary>
        private void StartInstall(string url)
        {
            _progressLabel.Text = "Downloading and installing…";
            BrandedInstall.RunInstall(url,
                (pct, done, total) => _window.Dispatcher.Invoke(() =>
                {
                    _bar.IsIndeterminate = false;
                    _bar.Value = pct;
                    double mb = 1024.0 * 1024.0;
                    _pctText.Text = total > 0
                        ? string.Format("{0}%  ({1:0.0} / {2:0.0} MB)", pct, done / mb, total / mb)
                        : pct + "%";
                }),
                err => _window.Dispatcher.Invoke(() => OnInstallDone(err, url)));
        }

        private void OnInstallDone(Exception err, string url)
        {
            // On failure the bar is reset, _busy is cleared and the buttons are re-enabled before
            // the dialog, so the user can retry straight away.
            if (err != null)
            {
                _bar.IsIndeterminate = false;
                _bar.Value = 0;
                _progressLabel.Text = "Install failed — see details, then try again.";
                _busy = false;
                SetButtonsEnabled(true);
                try
                {
                    LorsaTix.RecreationManager.ClientApplication.FusionBrandedDialog.Show(
                        "Install failed",
                        "Fusion could not be installed:\n\n" + err.Message +
                        "\n\nCheck the deployment URL and your connection, then try again.");
                }
                catch { }
                return;
            }

            // On success the bar is filled, the app is started from the same URL through
            // Reinstall, and Finish decides whether the window stays.
            _progressLabel.Text = "Launching Fusion…";
            _bar.Value = 100;
            _bar.IsIndeterminate = false;
            ClickOnceStore.Reinstall(url);
            Finish();
        }

        /// <summary>
        /// With keep-open checked, Finish resets the progress UI and runs Detect to rebuild the
        /// cards with fresh install state; otherwise it ends the dialog.
        /// </summary>
        private void Finish()
        {
            if (_keepOpenChecked)
            {
                _busy = false;
                _progressPanel.Visibility = Visibility.Collapsed;
                _bar.IsIndeterminate = false;
                _bar.Value = 0;
                _pctText.Text = string.Empty;
                SetButtonsEnabled(true);
                Detect();
                return;
            }
            CloseWindow();
        }

        /// <summary>
        /// Ends the modal dialog when it was shown via ShowDialog; falls back to Close if it was shown some other way.
        /// </summary>
        private void CloseWindow()
        {
            try { _window.DialogResult = true; }
            catch
            {
                // Not a dialog — close normally.
                try { _window.Close(); } catch { }
            }
        }

        /// <summary>
        /// The custom Border buttons have no built-in disabled look, so half opacity shows the
        /// disabled state for every row's three buttons.
        /// </summary>
        private void SetButtonsEnabled(bool enabled)
        {
            foreach (var row in _rows)
            {
                row.LaunchBtn.IsEnabled = row.RepairBtn.IsEnabled = row.InstallBtn.IsEnabled = enabled;
                row.LaunchBtn.Opacity = row.RepairBtn.Opacity = row.InstallBtn.Opacity = enabled ? 1.0 : 0.5;
            }
        }

        /// <summary>
        /// Builds a Border that acts as a button. Primary buttons use the accent brushes and
        /// secondary ones the track brushes, with hover and click handled by mouse events.
        /// </summary>
        private System.Windows.Controls.Border MakeButton(string text, bool primary, Action onClick)
        {
            // Custom border button (padding 7px 22px).
            Brush idle = primary ? Accent : Track;
            Brush hover = primary ? AccentHov : TrackHov;

            var btn = new System.Windows.Controls.Border
            {
                Background = idle,
                CornerRadius = new CornerRadius(2),
                Padding = new Thickness(22, 7, 22, 7),
                Margin = new Thickness(0, 0, 0, 8),
                MinWidth = 110,
                Cursor = Cursors.Hand,
                Child = new TextBlock
                {
                    Text = text,
                    Foreground = System.Windows.Media.Brushes.White,
                    FontSize = 13,
                    FontWeight = FontWeights.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center
                }
            };
            // Hover highlighting and clicks only act while the button is enabled; leaving always
            // restores the idle brush.
            btn.MouseEnter += (s, e) => { if (btn.IsEnabled) btn.Background = hover; };
            btn.MouseLeave += (s, e) => btn.Background = idle;
            btn.MouseLeftButtonUp += (s, e) => { if (btn.IsEnabled) onClick(); };
            return btn;
        }

        private static string NormalizeUrl(string input)
        {
            string url = (input ?? string.Empty).Trim();
            if (url.Length == 0) return url;
            // Any "://" anywhere in the text counts as a scheme, and only input without one gets
            // http prefixed.
            if (url.IndexOf("://", StringComparison.OrdinalIgnoreCase) < 0)
                url = "http://" + url;

            // Preserve any trailing ?query or #fragment by operating on just the path component.
            int queryIdx = url.IndexOfAny(new[] { '?', '#' });
            // The split is at the first '?' or '#', so only the part before it is checked for the
            // manifest name.
            string path = queryIdx >= 0 ? url.Substring(0, queryIdx) : url;
            string tail = queryIdx >= 0 ? url.Substring(queryIdx) : string.Empty;

            // A bare folder URL gets the .application file appended.
            if (!path.EndsWith(ManifestFile, StringComparison.OrdinalIgnoreCase))
                path = path.TrimEnd('/') + "/" + ManifestFile;

            return path + tail;
        }

        /// <summary>
        /// OnLoad caching reads the whole stream during EndInit, so the using block can dispose the
        /// stream afterwards. Freeze makes the image immutable so it can be shared across threads.
        /// A missing resource or a decode error returns null.
        /// </summary>
        private static ImageSource LoadEmbedded(string resourceName)
        {
            try
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                        return null;

                    var bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.StreamSource = stream;
                    bmp.EndInit();
                    bmp.Freeze();
                    return bmp;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Parses a "#RRGGBB" string through ColorConverter into a new solid brush; it is used only
        /// for the static theme fields.
        /// </summary>
        private static Brush Brush(string hex)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }

        /// <summary>
        /// An install's model together with the controls of its card.
        /// </summary>
        private sealed class InstallRow
        {
            /// <summary>
            /// Detect sets Model and Card, BuildCard sets the control fields, and the remaining
            /// methods read and update them through the row.
            /// </summary>
            public FusionInstall Model;
            public UIElement Card;
            public TextBlock Title;
            public TextBlock Subtitle;
            public TextBlock Status;
            public TextBlock Served;
            public TextBox UrlBox;
            public System.Windows.Controls.Border LaunchBtn, InstallBtn, RepairBtn;
        }
    }
}
