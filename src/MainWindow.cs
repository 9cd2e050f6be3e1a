/*
 * Builds the borderless main launcher window. The constructor creates every control, then on
 * Loaded starts the client update and the news download. Both handlers pass their work to the UI
 * thread through Dispatcher.BeginInvoke before touching any control. The Start button stays
 * disabled until the update finishes successfully, and starting the game closes the launcher.
 * Downloaded posts are kept in _posts so the category buttons can filter them again without a new
 * download.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LanroFen
{
    // Janela principal: atualização do cliente, notícias, configurações e início do jogo.
    public sealed class MainWindow : Window
    {
        private readonly string _baseDir;
        private readonly LauncherConfig _cfg;
        /// <summary>
        /// Holds every post from the successful news load; ShowPosts filters this list.
        /// </summary>
        private readonly List<PostItem> _posts = new List<PostItem>();

        private TextBlock _lblVersion, _lblStatus, _lblFile, _lblBytes;
        private ProgressBar _bar;
        private Button _btnStart;
        private StackPanel _nav;
        private WrapPanel _news;

        public MainWindow(string baseDir, LauncherConfig config)
        {
            _baseDir = baseDir;
            _cfg = config;

            Title = "LanroFen";
            Width = 900; Height = 560;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.CanMinimize;
            WindowStyle = WindowStyle.None;
            Background = Theme.WindowBg;
            Foreground = Theme.TextPrimary;
            FontFamily = Theme.BodyFont;
            FontSize = 12;

            Build();
            // Both downloads start once the window has loaded, not during construction.
            Loaded += delegate { StartUpdate(); LoadNews(); };
        }

        private Button Btn(string text, Brush bg, Brush fg)
        {
            return new Button { Content = text, Padding = new Thickness(14, 6, 14, 6),
                                Margin = new Thickness(4, 0, 0, 0), Background = bg, Foreground = fg,
                                BorderThickness = new Thickness(0) };
        }

        /// <summary>
        /// Docking order matters. The header (top) and the bottom strip are added before the news
        /// panel, because the root's last child fills the remaining space. Within each bar,
        /// right-docked items are placed from the right edge in the order they are added, so X sits
        /// right of _ and Iniciar sits right of Configurações.
        /// </summary>
        private void Build()
        {
            var root = new DockPanel { LastChildFill = true };

            var title = new DockPanel { Margin = new Thickness(12, 0, 4, 0) };
            var close = Btn("X", Brushes.Transparent, Theme.TextSecondary);
            close.Click += delegate { this.Close(); };
            var min = Btn("_", Brushes.Transparent, Theme.TextSecondary);
            min.Click += delegate { WindowState = WindowState.Minimized; };
            DockPanel.SetDock(close, Dock.Right);
            DockPanel.SetDock(min, Dock.Right);
            title.Children.Add(close);
            title.Children.Add(min);
            title.Children.Add(new TextBlock { Text = "LanroFen", FontFamily = Theme.TitleFont, FontSize = 16,
                                               Foreground = Theme.Gold, VerticalAlignment = VerticalAlignment.Center });
            // Shows the locally stored version until a successful update replaces it with the
            // server's version.
            _lblVersion = new TextBlock { Text = "Versão " + UpdateManager.ReadLocalVersion(_baseDir), Foreground = Theme.TextMuted,
                                          Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            title.Children.Add(_lblVersion);
            var header = new Border { Background = Theme.GlassHeader, Height = 36, Child = title };
            // WindowStyle.None removes the system title bar, so this header provides dragging.
            // DragMove throws if the button is no longer down, which is why the catch is empty.
            header.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e)
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    try { DragMove(); } catch { }
                }
            };
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);

            // Faixa inferior: progresso da atualização, configurações e iniciar.
            var bottom = new DockPanel { Margin = new Thickness(12) };
            // Starts grey and disabled. Only the successful Finished handler enables it, so the
            // game cannot be started over an incomplete update.
            _btnStart = Btn("Iniciar", Theme.BtnDisabled, Theme.BtnStartText);
            _btnStart.FontFamily = Theme.TitleFont;
            _btnStart.FontSize = 16;
            _btnStart.Width = 150;
            _btnStart.IsEnabled = false;
            _btnStart.Click += delegate { StartGame(); };
            var settings = Btn("Configurações", Theme.CardBgHover, Theme.TextPrimary);
            settings.Click += delegate
            {
                // Opens the settings window as a modal dialog, blocking the main window until it
                // closes. The settings file is the configured name inside the base folder.
                var w = new SettingsWindow(Path.Combine(_baseDir, _cfg.SettingsFile)) { Owner = this };
                w.ShowDialog();
            };
            DockPanel.SetDock(_btnStart, Dock.Right);
            DockPanel.SetDock(settings, Dock.Right);
            bottom.Children.Add(_btnStart);
            bottom.Children.Add(settings);

            var progress = new StackPanel { Margin = new Thickness(0, 0, 12, 0) };
            _lblStatus = new TextBlock { Text = "Conectando...", Foreground = Theme.TextPrimary };
            _lblFile = new TextBlock { Foreground = Theme.TextSecondary, FontSize = 11 };
            _bar = new ProgressBar { Height = 8, Margin = new Thickness(0, 4, 0, 2), Foreground = Theme.Gold, Background = Theme.CardBg };
            _lblBytes = new TextBlock { Foreground = Theme.TextMuted, FontSize = 11 };
            progress.Children.Add(_lblStatus);
            progress.Children.Add(_lblFile);
            progress.Children.Add(_bar);
            progress.Children.Add(_lblBytes);
            bottom.Children.Add(progress);
            var strip = new Border { Background = Theme.GlassHeader, Child = bottom };
            DockPanel.SetDock(strip, Dock.Bottom);
            root.Children.Add(strip);

            // Notícias: navegação por categoria e cards.
            var center = new DockPanel();
            _nav = new StackPanel { Orientation = Orientation.Horizontal };
            var nav = new Border { Background = Theme.GlassNav, Padding = new Thickness(6), Child = _nav };
            DockPanel.SetDock(nav, Dock.Top);
            center.Children.Add(nav);
            _news = new WrapPanel { Margin = new Thickness(6) };
            center.Children.Add(new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = _news });
            root.Children.Add(new Border { Background = Theme.GlassPanel, Margin = new Thickness(12), Child = center });

            this.Content = root;
        }

        private void StartUpdate()
        {
            var um = new UpdateManager(_baseDir, _cfg);
            // Progress is mapped to the bar as Maximum=Total and Value=Done. Any phase other than
            // "download" is shown as verification, and the byte line is blanked when the total is
            // not positive.
            um.Progress += delegate(UpdateProgress p)
            {
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    _lblStatus.Text = p.Phase == "download" ? "Baixando arquivos..." : "Verificando arquivos...";
                    _lblFile.Text = p.CurrentFile + " (" + p.Done + "/" + p.Total + ")";
                    _bar.Maximum = p.Total;
                    _bar.Value = p.Done;
                    _lblBytes.Text = p.BytesTotal > 0 ? (p.BytesDone / 1024) + " / " + (p.BytesTotal / 1024) + " KB" : "";
                }));
            };
            um.Finished += delegate(bool ok, string msg)
            {
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    _lblStatus.Text = msg;
                    _lblStatus.Foreground = ok ? Theme.Green : Theme.Red;
                    _lblFile.Text = "";
                    _lblBytes.Text = "";
                    // On failure the message stays in red and Start stays disabled.
                    if (!ok) return;
                    _bar.Value = _bar.Maximum;
                    _lblVersion.Text = "Versão " + um.ServerVersion;
                    // Fills the button with a gradient between the two theme colours at 90
                    // degrees, that is, top to bottom.
                    _btnStart.Background = new LinearGradientBrush(Theme.BtnStartTop.Color, Theme.BtnStartBot.Color, 90);
                    _btnStart.IsEnabled = true;
                }));
            };
            // The events are subscribed before this call so that an early Finished is not missed.
            um.VerifyAndCollect();
        }

        private void StartGame()
        {
            try
            {
                // The game runs with the base folder as its working directory. The launcher closes
                // only if Process.Start did not throw.
                Process.Start(new ProcessStartInfo(Path.Combine(_baseDir, _cfg.GameExe)) { WorkingDirectory = _baseDir });
                this.Close();
            }
            catch (Exception ex)
            {
                // The window stays open and shows the reason, for example when GameExe does not
                // exist.
                _lblStatus.Text = "Erro ao iniciar o jogo: " + ex.Message;
                _lblStatus.Foreground = Theme.Red;
            }
        }

        private void LoadNews()
        {
            ApiClient.GetPosts(_cfg.NewsUrl, delegate(List<PostItem> posts, string err)
            {
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    // A failed load only shows the message, and no category buttons are created.
                    if (err != null)
                    {
                        _news.Children.Add(new TextBlock { Text = "Não foi possível carregar as notícias: " + err,
                                                           Foreground = Theme.Red, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(6) });
                        return;
                    }
                    _posts.AddRange(posts);
                    // Creates one button per distinct category, in order of first appearance,
                    // labelled with the name from that first post. For example, categories 1, 2, 1
                    // give Todas, then 1, then 2. The value -1 is reserved for all.
                    var seen = new List<int>();
                    _nav.Children.Add(NavButton("Todas", -1));
                    foreach (var p in posts)
                    {
                        if (seen.Contains(p.Category)) continue;
                        seen.Add(p.Category);
                        _nav.Children.Add(NavButton(p.CategoryName, p.Category));
                    }
                    // Starts with every post shown.
                    ShowPosts(-1);
                }));
            });
        }

        private Button NavButton(string text, int category)
        {
            var b = Btn(text, Brushes.Transparent, Theme.TextSecondary);
            // Each closure captures the category of its own button.
            b.Click += delegate { ShowPosts(category); };
            return b;
        }

        // Mostra os cards da categoria escolhida (-1: todas).
        private void ShowPosts(int category)
        {
            // Rebuilds the panel from _posts on every call; any negative category shows all posts.
            _news.Children.Clear();
            foreach (var p in _posts)
                if (category < 0 || p.Category == category) _news.Children.Add(Card(p));
        }

        private Border Card(PostItem p)
        {
            var panel = new StackPanel();
            // A post with no thumbnail gets a card with only its title and label.
            if (!string.IsNullOrEmpty(p.Thumbnail))
                panel.Children.Add(new Image { Source = new BitmapImage(new Uri(p.Thumbnail)), Height = 110, Stretch = Stretch.UniformToFill });
            panel.Children.Add(new TextBlock { Text = p.Title, FontFamily = Theme.TitleFont, FontSize = 14, Foreground = Theme.TextPrimary,
                                               TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8, 6, 8, 2) });
            panel.Children.Add(new TextBlock { Text = p.CategoryName + " · " + p.DateLabel, Foreground = Theme.Gold,
                                               FontSize = 11, Margin = new Thickness(8, 0, 8, 8) });
            var card = new Border { Width = 200, Margin = new Thickness(6), Background = Theme.GlassCard,
                                    CornerRadius = new CornerRadius(6), Cursor = Cursors.Hand, Child = panel };
            // The slug is appended directly, so PostUrl must end with any separator that should
            // come before it. Process.Start hands the URL to the system's default handler.
            card.MouseLeftButtonUp += delegate { Process.Start(_cfg.PostUrl + p.Slug); };
            return card;
        }
    }
}
