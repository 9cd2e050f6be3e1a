/*
 * Brings the local client in line with a server manifest. VerifyAndCollect fetches it and queues
 * each file whose local copy is missing or differs in size or SHA-256. The queue is then
 * downloaded one file at a time, each completion handler calling StartNextDownload again, so
 * _index and _retries carry the state between callbacks. Finished reports success or the first
 * unrecoverable error; on success the server version is written to version.txt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

namespace LanroFen
{
    /// <summary>
    /// During download one instance is reused for all chunk events of a file, so handlers that keep
    /// it see it change.
    /// </summary>
    public sealed class UpdateProgress
    {
        public int Total;
        public int Done;
        public long BytesDone;
        public long BytesTotal;
        public string CurrentFile;
        public string Phase; // "verify" | "download"
    }

    public sealed class UpdateManager
    {
        private readonly string _baseDir;
        private readonly LauncherConfig _cfg;
        private readonly List<ManifestEntry> _pending = new List<ManifestEntry>();
        /// <summary>
        /// Position in _pending of the file being downloaded; advances only after a success or a
        /// skipped entry.
        /// </summary>
        private int _index;
        /// <summary>
        /// Consecutive failures of the current file; reset to 0 after each success.
        /// </summary>
        private int _retries;
        private const int MaxRetries = 3;
        private string _serverVersion = "";

        public event Action<UpdateProgress> Progress;
        public event Action<bool, string> Finished; // (ok, mensagem)

        public string ServerVersion { get { return _serverVersion; } }

        public static string LocalVersionFile(string baseDir)
        {
            return Path.Combine(baseDir, "version.txt");
        }

        /// <summary>
        /// A missing or unreadable file reads as "0".
        /// </summary>
        public static string ReadLocalVersion(string baseDir)
        {
            try
            {
                string p = LocalVersionFile(baseDir);
                if (File.Exists(p)) return File.ReadAllText(p).Trim();
            }
            catch { }
            return "0";
        }

        public UpdateManager(string baseDir, LauncherConfig cfg)
        {
            _baseDir = baseDir;
            _cfg = cfg;
        }

        public void VerifyAndCollect()
        {
            ApiClient.GetManifest(_cfg.ManifestFullUrl(), delegate(Manifest m, string err)
            {
                if (err != null) { RaiseFinish(false, err); return; }

                _serverVersion = m.Version ?? "";
                _pending.Clear();
                // Done counts entries checked so far, so the third of ten files reports Done 3,
                // Total 10.
                int total = m.Files.Count, done = 0;
                foreach (var e in m.Files)
                {
                    done++;
                    if (NeedsUpdate(e)) _pending.Add(e);
                    if (Progress != null) Progress(new UpdateProgress { Total = total, Done = done, Phase = "verify", CurrentFile = e.Path });
                }
                _index = 0;
                // Even with nothing to download, the server version is written.
                if (_pending.Count == 0) { FinalizeVersion(); RaiseFinish(true, "Cliente atualizado."); }
                else StartNextDownload();
            });
        }

        // Resolve o caminho local de uma entrada do manifesto; retorna null se ele
        // ficar fora da pasta base.
        private string LocalPath(string relPath)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(_baseDir) ? "." : _baseDir);
            // The trailing separator stops a sibling such as "baseX" from passing the prefix test
            // against "base".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;
            // Both slash kinds are normalized and GetFullPath resolves "..", so a path like "../x"
            // ends outside root and yields null.
            string full = Path.GetFullPath(Path.Combine(root,
                relPath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar)));
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full : null;
        }

        private bool NeedsUpdate(ManifestEntry e)
        {
            string local = LocalPath(e.Path);
            // Entries outside the base folder are never queued.
            if (local == null) return false;
            if (!File.Exists(local)) return true;
            // Any I/O error while checking counts as needing an update.
            try
            {
                var fi = new FileInfo(local);
                // The cheap size test runs first and only when the manifest gives a size; the hash
                // is then compared case-insensitively against Sha256File's lowercase hex.
                if (e.Size > 0 && fi.Length != e.Size) return true;
                if (!string.IsNullOrEmpty(e.Sha256))
                {
                    string h = Sha256File(local);
                    if (!string.Equals(h, e.Sha256, StringComparison.OrdinalIgnoreCase)) return true;
                }
                return false;
            }
            catch { return true; }
        }

        private void StartNextDownload()
        {
            if (_index >= _pending.Count)
            {
                FinalizeVersion();
                RaiseFinish(true, "Atualizacao concluida.");
                return;
            }

            var entry = _pending[_index];
            string url = _cfg.FileUrl(entry.Path);
            string dest = LocalPath(entry.Path);
            // Queued entries already passed LocalPath in NeedsUpdate, so this skip is a guard.
            if (dest == null)
            {
                _index++;
                StartNextDownload();
                return;
            }
            string dir = Path.GetDirectoryName(dest);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);

            var wc = new WebClient();
            // Done is the number of files finished before this one; BytesTotal is the manifest
            // size, 0 when it gave none.
            var pr = new UpdateProgress
            {
                Total = _pending.Count, Done = _index, Phase = "download",
                CurrentFile = entry.Path, BytesTotal = entry.Size
            };
            wc.DownloadProgressChanged += delegate(object s, DownloadProgressChangedEventArgs a)
            {
                pr.BytesDone = a.BytesReceived;
                if (Progress != null) Progress(pr);
            };
            wc.DownloadFileCompleted += delegate(object s, System.ComponentModel.AsyncCompletedEventArgs a)
            {
                if (a.Error != null)
                {
                    // One attempt plus three retries: the fourth consecutive failure makes
                    // _retries 4, above MaxRetries, and ends the run.
                    if (++_retries > MaxRetries)
                    {
                        RaiseFinish(false, "Falha ao baixar " + entry.Path + ": " + a.Error.Message);
                        return;
                    }
                    // Sleep blocks whichever thread raised the completion event.
                    Thread.Sleep(_cfg.RetryDelayMs);
                    // tenta de novo o arquivo atual, até MaxRetries vezes
                    StartNextDownload();
                    return;
                }
                // Reset so each file gets the full retry budget.
                _retries = 0;
                _index++;
                StartNextDownload();
            };
            try
            {
                // Returns at once; only errors thrown before the download starts, such as a
                // malformed URL, land in the catch and are not retried.
                wc.DownloadFileAsync(new Uri(url), dest);
            }
            catch (Exception ex)
            {
                RaiseFinish(false, "Falha ao baixar " + entry.Path + ": " + ex.Message);
            }
        }

        private void FinalizeVersion()
        {
            // Write errors are ignored, so ReadLocalVersion would still return the old value.
            try { if (!string.IsNullOrEmpty(_serverVersion)) File.WriteAllText(LocalVersionFile(_baseDir), _serverVersion); } catch { }
        }

        private void RaiseFinish(bool ok, string msg) { if (Finished != null) Finished(ok, msg); }

        public static string Sha256File(string path)
        {
            using (var sha = SHA256.Create())
            using (var fs = File.OpenRead(path))
            {
                byte[] h = sha.ComputeHash(fs);
                var sb = new System.Text.StringBuilder(h.Length * 2);
                // Two lowercase hex digits per byte give 64 characters for the 32-byte hash; byte
                // 0x0A appends "0a".
                foreach (byte b in h) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
