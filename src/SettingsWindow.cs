/*
 * Builds a borderless settings dialog entirely in code. The constructor loads GameSettings from
 * the given path and then calls Build, which turns each stored number into a combo index or slider
 * value. Save maps the controls back to numbers, writes the file and closes; Reset only refills
 * the controls, so nothing is written until Save. Several mappings collapse or invert values, so a
 * round trip can change what is stored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace LanroFen
{
    // Janela de configurações do cliente: gráfico, som e interface.
    // Os valores são gravados pelo GameSettings no arquivo de configuração.
    public sealed class SettingsWindow : Window
    {
        /// <summary>
        /// Kept so Save writes back to the same file the settings were loaded from.
        /// </summary>
        private readonly string _configPath;
        /// <summary>
        /// Loaded once in the constructor; Save overwrites the fields shown here from the controls
        /// before writing.
        /// </summary>
        private GameSettings _settings;

        /// <summary>
        /// Kept as fields because Save and Reset read and set these controls after Build has
        /// created them.
        /// </summary>
        private ComboBox _cbRes, _cbTexture, _cbDemo, _cbCursor, _cbEffect;
        private ComboBox _cbMode, _cbKey, _cbRotate;
        private Slider _slBright, _slSound, _slMusic;
        private TextBlock _lblBright, _lblSound, _lblMusic;

        public SettingsWindow(string configPath)
        {
            _configPath = configPath;
            _settings = GameSettings.Load(configPath);

            Title = "Configurações";
            Width = 680; Height = 480;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            // With no system title bar, the header's drag handler in Build is the only way to move
            // the window.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = false;
            Background = Theme.PanelBg;
            Foreground = Theme.TextPrimary;
            FontFamily = Theme.BodyFont;
            FontSize = 12;

            // Build reads _settings, so it must run after the load above.
            Build();
        }

        private TextBlock Label(string text)
        {
            return new TextBlock { Text = text, Foreground = Theme.TextSecondary,
                                   Margin = new Thickness(0, 8, 0, 3), FontSize = 11 };
        }

        private Border GroupBox(string header, UIElement content)
        {
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock
            {
                Text = header, Foreground = Theme.Gold, FontWeight = FontWeights.Bold,
                FontSize = 13, Margin = new Thickness(0, 0, 0, 4)
            });
            panel.Children.Add(content);
            return new Border
            {
                Background = Theme.CardBg, BorderBrush = Theme.Divider,
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6),
                Margin = new Thickness(6), Child = panel
            };
        }

        /// <summary>
        /// Adds the items in order and selects sel, falling back to the first item when sel is out
        /// of range; for example sel = 5 with two items selects index 0.
        /// </summary>
        private ComboBox MakeCombo(string[] items, int sel)
        {
            var cb = new ComboBox { Width = 150, Margin = new Thickness(0, 0, 0, 2) };
            foreach (var it in items) cb.Items.Add(it);
            cb.SelectedIndex = (sel < 0 || sel >= items.Length) ? 0 : sel;
            return cb;
        }

        /// <summary>
        /// The handler is attached after construction, so the initial value raises no event and the
        /// caller must give the readout its starting text.
        /// </summary>
        private Slider MakeSlider(double min, double max, double val, TextBlock readout)
        {
            // Value is set after Minimum and Maximum, so WPF coerces an out-of-range stored value
            // into min..max; IsMoveToPointEnabled makes a click on the track jump straight to that
            // point.
            var sl = new Slider { Minimum = min, Maximum = max, Value = val, Width = 150,
                                  Margin = new Thickness(0, 2, 0, 0), IsMoveToPointEnabled = true };
            sl.ValueChanged += delegate(object s, RoutedPropertyChangedEventArgs<double> e)
            {
                // The cast truncates, so 47.9 shows as "47", matching what Save stores.
                if (readout != null) readout.Text = ((int)e.NewValue).ToString();
            };
            return sl;
        }

        private void Build()
        {
            // With LastChildFill the last child added, the ScrollViewer, takes the remaining
            // space, so the header and buttons must be docked and added before it.
            var root = new DockPanel { Margin = new Thickness(8), LastChildFill = true };

            var header = new Border
            {
                Background = Theme.HeaderBg, Height = 30,
                Child = new TextBlock
                {
                    Text = "Configurações", Foreground = Theme.Gold,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(10, 0, 0, 0), FontWeight = FontWeights.Bold
                }
            };
            header.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e)
            {
                // DragMove throws if the left button is not down, hence the state check and the
                // swallowed exception.
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    try { DragMove(); } catch { }
                }
            };
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);

            var btns = new StackPanel { Orientation = Orientation.Horizontal,
                                        HorizontalAlignment = HorizontalAlignment.Right,
                                        Margin = new Thickness(8) };
            var save = Btn("Salvar", Theme.Gold, Theme.BtnStartText);
            save.Click += delegate { Save(); };
            var reset = Btn("Inicializar", Theme.CardBgHover, Theme.TextPrimary);
            reset.Click += delegate { Reset(); };
            var cancel = Btn("Cancelar", Theme.CardBgHover, Theme.TextPrimary);
            // Cancel closes without saving and leaves DialogResult unset.
            cancel.Click += delegate { this.Close(); };
            btns.Children.Add(save);
            btns.Children.Add(reset);
            btns.Children.Add(cancel);
            DockPanel.SetDock(btns, Dock.Bottom);
            root.Children.Add(btns);

            var grid = new UniformGrid { Rows = 1, Columns = 3, Margin = new Thickness(2) };

            var graphics = new StackPanel();
            graphics.Children.Add(Label("Resolução"));
            // The combo lists ResDisplay, and Save reads ResToCfg at the chosen index, so the two
            // arrays are treated as parallel.
            _cbRes = MakeCombo(GameSettings.ResDisplay, GameSettings.DisplayIndexForCfg(_settings.Resolution));
            graphics.Children.Add(_cbRes);

            graphics.Children.Add(Label("Textura"));
            // Only a stored 0 selects Comprimida; any other value shows Não comprimida and saves
            // as 1.
            _cbTexture = MakeCombo(new[] { "Comprimida", "Não comprimida" }, _settings.Texture == 0 ? 0 : 1);
            graphics.Children.Add(_cbTexture);

            graphics.Children.Add(Label("Demo"));
            // Only a stored 1 shows On; Save writes 0 or 1.
            _cbDemo = MakeCombo(new[] { "Off", "On" }, _settings.Demo == 1 ? 1 : 0);
            graphics.Children.Add(_cbDemo);

            graphics.Children.Add(Label("Cursor"));
            // Inverted mapping: stored 1 selects Imagem (index 0), anything else selects Sistema;
            // Save writes 1 or 2, so a stored 0 comes back as 2.
            _cbCursor = MakeCombo(new[] { "Imagem", "Sistema" }, _settings.Cursor == 1 ? 0 : 1);
            graphics.Children.Add(_cbCursor);

            graphics.Children.Add(Label("Efeito"));
            // Values below 2 show Mín and 2 or more show Máx; Save writes 0 or 2, so a stored 1
            // becomes 0.
            _cbEffect = MakeCombo(new[] { "Mín", "Máx" }, _settings.Effect < 2 ? 0 : 1);
            graphics.Children.Add(_cbEffect);

            graphics.Children.Add(Label("Brilho"));
            // Starts with the raw stored value, since the slider's handler fires only on later
            // changes.
            _lblBright = new TextBlock { Text = _settings.Bright.ToString(), Foreground = Theme.TextPrimary };
            _slBright = MakeSlider(0, 100, _settings.Bright, _lblBright);
            graphics.Children.Add(_slBright);
            graphics.Children.Add(_lblBright);
            grid.Children.Add(GroupBox("Gráfico", graphics));

            var sound = new StackPanel();
            sound.Children.Add(Label("Volume - Sons"));
            _lblSound = new TextBlock { Text = _settings.SoundVol.ToString(), Foreground = Theme.TextPrimary };
            _slSound = MakeSlider(0, 100, _settings.SoundVol, _lblSound);
            sound.Children.Add(_slSound);
            sound.Children.Add(_lblSound);

            sound.Children.Add(Label("Volume - Música"));
            _lblMusic = new TextBlock { Text = _settings.MusicVol.ToString(), Foreground = Theme.TextPrimary };
            _slMusic = MakeSlider(0, 100, _settings.MusicVol, _lblMusic);
            sound.Children.Add(_slMusic);
            sound.Children.Add(_lblMusic);
            grid.Children.Add(GroupBox("Som", sound));

            var ui = new StackPanel();
            ui.Children.Add(Label("Modo"));
            // Inverted: any nonzero mode shows Janela and 0 shows Tela cheia; Save writes 1 for
            // Janela and 0 for Tela cheia.
            _cbMode = MakeCombo(new[] { "Janela", "Tela cheia" }, _settings.Mode != 0 ? 0 : 1);
            ui.Children.Add(_cbMode);

            ui.Children.Add(Label("Tipo de Tecla"));
            // KeyType and Rotate below work like Demo: only a stored 1 selects the second item.
            _cbKey = MakeCombo(new[] { "Ação", "Chat" }, _settings.KeyType == 1 ? 1 : 0);
            ui.Children.Add(_cbKey);

            ui.Children.Add(Label("Rotação da Câmera"));
            _cbRotate = MakeCombo(new[] { "Normal", "Invertida" }, _settings.Rotate == 1 ? 1 : 0);
            ui.Children.Add(_cbRotate);
            grid.Children.Add(GroupBox("Interface", ui));

            root.Children.Add(new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Content = grid
            });

            this.Content = root;
        }

        private Button Btn(string text, Brush bg, Brush fg)
        {
            return new Button { Content = text, Padding = new Thickness(16, 6, 16, 6),
                                Margin = new Thickness(4, 0, 0, 0), Background = bg, Foreground = fg,
                                BorderThickness = new Thickness(0), FontSize = 12 };
        }

        /// <summary>
        /// For example -1 with range 0..4 gives 0, and 9 gives 4.
        /// </summary>
        private static int Clamp(int v, int min, int max)
        {
            return v < min ? min : (v > max ? max : v);
        }

        private void Save()
        {
            // Clamp turns SelectedIndex -1 (nothing selected) into the first entry and keeps the
            // index inside ResToCfg even if it is shorter than the list.
            _settings.Resolution = GameSettings.ResToCfg[Clamp(_cbRes.SelectedIndex, 0, GameSettings.ResToCfg.Length - 1)];
            _settings.Texture = _cbTexture.SelectedIndex == 0 ? 0 : 1;
            _settings.Demo = _cbDemo.SelectedIndex == 1 ? 1 : 0;
            _settings.Cursor = _cbCursor.SelectedIndex == 0 ? 1 : 2;
            _settings.Effect = _cbEffect.SelectedIndex == 1 ? 2 : 0;
            _settings.Bright = (int)_slBright.Value;
            _settings.SoundVol = (int)_slSound.Value;
            _settings.MusicVol = (int)_slMusic.Value;
            _settings.Mode = _cbMode.SelectedIndex == 1 ? 0 : 1;
            _settings.KeyType = _cbKey.SelectedIndex == 1 ? 1 : 0;
            _settings.Rotate = _cbRotate.SelectedIndex == 1 ? 1 : 0;
            // DialogResult becomes true only after the write returns without throwing; any failure
            // is ignored and the window still closes with the result unset.
            try
            {
                _settings.Save(_configPath);
                DialogResult = true;
            }
            catch { }
            this.Close();
        }

        /// <summary>
        /// Puts default values into the controls only; they reach the file only if Save is clicked
        /// afterwards. Through Save's mappings these defaults store Cursor 2, Effect 2 and Mode 1.
        /// </summary>
        private void Reset()
        {
            _cbRes.SelectedIndex = 4;
            _cbTexture.SelectedIndex = 0;
            _cbDemo.SelectedIndex = 0;
            _cbCursor.SelectedIndex = 1;
            _cbEffect.SelectedIndex = 1;
            _slBright.Value = 47;
            // Labels are also set directly, since a slider already at the target value raises no
            // ValueChanged.
            _lblBright.Text = "47";
            _slSound.Value = 1;
            _lblSound.Text = "1";
            _slMusic.Value = 0;
            _lblMusic.Text = "0";
            _cbMode.SelectedIndex = 0;
            _cbKey.SelectedIndex = 0;
            _cbRotate.SelectedIndex = 0;
        }
    }
}
