/*
 * Holds the game's integer options and reads and writes them as Key=Value lines. Each key is
 * matched by reflection to a public instance field, so a new field becomes a setting without
 * changes to Load or Save.
 */
using System.IO;
using System.Reflection;
using System.Text;

namespace LanroFen
{
    // Configurações do jogo, em linhas Chave=Valor. Os valores iniciais são os
    // mesmos que o "Inicializar" da SettingsWindow mostra.
    public sealed class GameSettings
    {
        /// <summary>
        /// Parallel to ResToCfg: display entry i is stored as ResToCfg[i]. For example, "1366x768"
        /// at index 4 is saved as 5, which is the default below.
        /// </summary>
        public static readonly string[] ResDisplay = { "800x600", "1024x768", "1280x720", "1280x1024", "1366x768", "1920x1080" };
        public static readonly int[] ResToCfg = { 1, 2, 3, 4, 5, 6 };

        public int Resolution = ResToCfg[4];
        public int Texture = 0;
        public int Demo = 0;
        public int Cursor = 2;
        public int Effect = 2;
        public int Bright = 47;
        public int SoundVol = 1;
        public int MusicVol = 0;
        public int Mode = 1;
        public int KeyType = 0;
        public int Rotate = 0;

        public static int DisplayIndexForCfg(int cfg)
        {
            // Returns -1 for a value that is not in ResToCfg, such as 999.
            return System.Array.IndexOf(ResToCfg, cfg);
        }

        public static GameSettings Load(string path)
        {
            var s = new GameSettings();
            if (!File.Exists(path)) return s;
            foreach (string line in File.ReadAllLines(path))
            {
                // Lines with no '=', or with '=' as the first character, are skipped. Keys match
                // field names case-sensitively. Unknown keys and non-integer values are ignored,
                // so the default stays. A repeated key keeps its last value.
                int eq = line.IndexOf('='), v;
                var f = eq > 0 ? typeof(GameSettings).GetField(line.Substring(0, eq).Trim(), BindingFlags.Public | BindingFlags.Instance) : null;
                if (f != null && int.TryParse(line.Substring(eq + 1).Trim(), out v)) f.SetValue(s, v);
            }
            return s;
        }

        public void Save(string path)
        {
            var sb = new StringBuilder();
            // BindingFlags.Instance leaves out the static arrays, so only the option fields are
            // written.
            foreach (var f in typeof(GameSettings).GetFields(BindingFlags.Public | BindingFlags.Instance))
                sb.AppendLine(f.Name + "=" + f.GetValue(this));
            File.WriteAllText(path, sb.ToString());
        }
    }
}
