/*
 * Holds the shared colours and fonts: Hex parses hex strings into colours, Brush wraps them in
 * frozen brushes, and the results sit in static fields that windows reference directly. The static
 * fields are initialized in declaration order when the class is first used.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace LanroFen
{
    // Paleta inspirada no launcher Zaltelix: fundo escuro + dourado para destaque.
    public static class Theme
    {
        /// <summary>
        /// Accepts RRGGBB or AARRGGBB with an optional leading # and surrounding spaces; null or
        /// empty gives Transparent. Non-hex digits make Convert.ToUInt32 throw FormatException.
        /// </summary>
        public static Color Hex(string h)
        {
            if (string.IsNullOrEmpty(h)) return Colors.Transparent;
            h = h.Trim();
            if (h[0] == '#') h = h.Substring(1);
            // Six digits get an opaque FF alpha, so "#E7C15A" becomes FFE7C15A.
            if (h.Length == 6) h = "FF" + h;
            uint v = Convert.ToUInt32(h, 16);
            // Bytes are taken high to low as A, R, G, B: FFE7C15A gives A 255, R 231, G 193, B 90.
            return Color.FromArgb((byte)((v >> 24) & 0xFF), (byte)((v >> 16) & 0xFF), (byte)((v >> 8) & 0xFF), (byte)(v & 0xFF));
        }

        public static SolidColorBrush Brush(string h)
        {
            var b = new SolidColorBrush(Hex(h));
            // A frozen brush is read-only and usable from any thread, which suits brushes shared
            // through static fields.
            b.Freeze();
            return b;
        }

        public static readonly SolidColorBrush WindowBg = Brush("#1B1B1F");
        public static readonly SolidColorBrush PanelBg = Brush("#232327");
        public static readonly SolidColorBrush HeaderBg = Brush("#141417");
        public static readonly SolidColorBrush CardBg = Brush("#2C2C31");
        public static readonly SolidColorBrush CardBgHover = Brush("#37373E");
        public static readonly SolidColorBrush Gold = Brush("#E7C15A");
        public static readonly SolidColorBrush GoldDim = Brush("#B8933E");
        public static readonly SolidColorBrush TextPrimary = Brush("#F2F2F2");
        public static readonly SolidColorBrush TextSecondary = Brush("#B5B5BD");
        public static readonly SolidColorBrush TextMuted = Brush("#7A7A85");
        public static readonly SolidColorBrush Divider = Brush("#3A3A42");
        public static readonly SolidColorBrush Green = Brush("#37B24D");
        public static readonly SolidColorBrush Red = Brush("#E23B3B");
        public static readonly SolidColorBrush Orange = Brush("#F08C00");
        public static readonly SolidColorBrush BtnStartTop = Brush("#4A4A52");
        public static readonly SolidColorBrush BtnStartBot = Brush("#33333A");
        public static readonly SolidColorBrush BtnStartText = Brush("#0E0E10");
        public static readonly SolidColorBrush BtnDisabled = Brush("#2A2A2E");

        // Superficies translucidas (efeito vidro): RGBA com baixa opacidade para o
        // fundo do mundo aparecer por tras, sem sumir o texto.
        public static readonly SolidColorBrush GlassPanel = new SolidColorBrush(Color.FromArgb(102, 14, 14, 18));   // ~40%: painel principal
        public static readonly SolidColorBrush GlassHeader = new SolidColorBrush(Color.FromArgb(153, 14, 14, 18)); // ~60%: titulo/faixas
        /// <summary>
        /// White at low alpha lightens whatever is behind instead of darkening it.
        /// </summary>
        public static readonly SolidColorBrush GlassCard = new SolidColorBrush(Color.FromArgb(51, 255, 255, 255));  // ~20%: cards de destaque
        public static readonly SolidColorBrush GlassCardHi = new SolidColorBrush(Color.FromArgb(77, 255, 255, 255)); // ~30%: notice dentro de destaque
        public static readonly SolidColorBrush GlassNav = new SolidColorBrush(Color.FromArgb(102, 0, 0, 0));       // ~40%: nav de categorias

        /// <summary>
        /// A comma-separated list: WPF falls back to Arial where Segoe UI is not available.
        /// </summary>
        public static readonly FontFamily TitleFont = new FontFamily("Segoe UI Semibold, Arial");
        public static readonly FontFamily BodyFont = new FontFamily("Segoe UI, Arial");
    }
}
