/*
 * Reads the launcher settings from launcher.json in the base folder and builds the manifest URL
 * and the per-file download URLs from them.
 */
using System;
using System.IO;
using System.Text;

namespace LanroFen
{
    // Configuração do launcher, lida de launcher.json na pasta base.
    public sealed class LauncherConfig
    {
        public string ServerUrl;
        public string ManifestName;
        public string FilesUrl;
        public string NewsUrl;
        public string PostUrl;
        public string GameExe;
        public string SettingsFile;
        public int RetryDelayMs;

        public static LauncherConfig Load(string baseDir)
        {
            // Missing keys become null strings, and a missing retryDelayMs becomes zero.
            var j = Json.Parse(File.ReadAllText(Path.Combine(baseDir, "launcher.json"), Encoding.UTF8));
            return new LauncherConfig
            {
                ServerUrl = j.Text("serverUrl"),
                ManifestName = j.Text("manifest"),
                FilesUrl = j.Text("filesUrl"),
                NewsUrl = j.Text("newsUrl"),
                PostUrl = j.Text("postUrl"),
                GameExe = j.Text("gameExe"),
                SettingsFile = j.Text("settingsFile"),
                RetryDelayMs = (int)j.Number("retryDelayMs")
            };
        }

        public string ManifestFullUrl()
        {
            // Trailing slashes are trimmed so exactly one slash joins the two parts, whether or
            // not serverUrl ends with one.
            return ServerUrl.TrimEnd('/') + "/" + ManifestName;
        }

        // Endereço de um arquivo do manifesto: cada segmento do caminho escapado.
        public string FileUrl(string relPath)
        {
            // Backslashes become '/' before escaping, so no separator is escaped. For example, sub
            // dir\novo #1.txt yields sub%20dir/novo%20%231.txt.
            string[] parts = relPath.Replace('\\', '/').Split('/');
            for (int i = 0; i < parts.Length; i++) parts[i] = Uri.EscapeDataString(parts[i]);
            return FilesUrl.TrimEnd('/') + "/" + string.Join("/", parts);
        }
    }
}
