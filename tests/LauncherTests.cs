/*
 * Runs the update, news and settings code end to end against the stub HTTP server on a loopback
 * port, inside a fresh temporary folder. xUnit creates a new instance for each test. The
 * constructor builds data/client as the server side and base as the install side, and Dispose
 * stops the server and deletes everything. Callbacks arrive on other threads, so Wait blocks the
 * test thread on an event until the callback fires.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LanroFen.Stubs;
using Xunit;

namespace LanroFen.Tests
{
    // Testes contra o servidor substituto de stubs/, numa porta livre de 127.0.0.1.
    public sealed class LauncherTests : IDisposable
    {
        /// <summary>
        /// The GUID in the folder name keeps parallel or leftover runs from sharing a folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "lanrofen-" + Guid.NewGuid().ToString("N"));
        private readonly string _data, _base;
        private HttpListener _server;

        public LauncherTests()
        {
            _data = Path.Combine(_dir, "data");
            _base = Path.Combine(_dir, "base");
            // The space in "sub dir" exercises URL escaping of path segments.
            Directory.CreateDirectory(Path.Combine(_data, "client", "sub dir"));
            Directory.CreateDirectory(_base);
        }

        public void Dispose()
        {
            if (_server != null) _server.Close();
            Directory.Delete(_dir, true);
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port. The port is released at once, then either
            // reused by the server or left unbound to act as an unreachable server.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Sobe o servidor (ou não) e grava o launcher.json da pasta base apontando para ele.
        private LauncherConfig Config(bool serve)
        {
            int port = FreePort();
            if (serve) _server = LauncherServer.Start(_data, port);
            string url = "http://127.0.0.1:" + port + "/";
            // Only the keys that the update and news code read are written; postUrl, gameExe and
            // settingsFile load as null.
            File.WriteAllText(Path.Combine(_base, "launcher.json"),
                "{\"serverUrl\":\"" + url + "\",\"manifest\":\"manifest.json\",\"filesUrl\":\"" + url + "files\"," +
                "\"newsUrl\":\"" + url + "posts.json\",\"retryDelayMs\":100}");
            return LauncherConfig.Load(_base);
        }

        private static T Wait<T>(Action<Action<T>> start)
        {
            T result = default(T);
            var done = new ManualResetEvent(false);
            // The callback stores the result before setting the event, so the value is visible
            // once WaitOne returns. The 20-second limit fails the test instead of letting it hang.
            start(delegate(T r) { result = r; done.Set(); });
            Assert.True(done.WaitOne(20000), "sem resposta");
            return result;
        }

        private Tuple<bool, string> RunUpdate(UpdateManager um)
        {
            return Wait<Tuple<bool, string>>(delegate(Action<Tuple<bool, string>> set)
            {
                // Subscribed before VerifyAndCollect so that a fast finish cannot be missed.
                um.Finished += delegate(bool ok, string msg) { set(Tuple.Create(ok, msg)); };
                um.VerifyAndCollect();
            });
        }

        [Fact]
        public void UpdateDownloadsMissingAndChangedFilesAndKeepsCurrentOnes()
        {
            // The trailing newline checks that "7", not "7\n", is read back after the update.
            File.WriteAllText(Path.Combine(_data, "version.txt"), "7\n");
            File.WriteAllText(Path.Combine(_data, "client", "sub dir", "novo #1.txt"), "arquivo novo");
            File.WriteAllText(Path.Combine(_data, "client", "mudado.txt"), "conteudo do servidor");
            File.WriteAllText(Path.Combine(_data, "client", "igual.txt"), "igual");
            // Both versions of mudado.txt are 20 bytes long, so only the SHA-256 comparison can
            // tell them apart.
            File.WriteAllText(Path.Combine(_base, "mudado.txt"), "conteudo antigo!!!!!");
            string same = Path.Combine(_base, "igual.txt");
            File.WriteAllText(same, "igual");
            var old = new DateTime(2020, 1, 1);
            // The old timestamp must still be there afterwards, which shows that the matching file
            // was not rewritten.
            File.SetLastWriteTime(same, old);

            var r = RunUpdate(new UpdateManager(_base, Config(true)));

            Assert.True(r.Item1, r.Item2);
            Assert.Equal("arquivo novo", File.ReadAllText(Path.Combine(_base, "sub dir", "novo #1.txt")));
            Assert.Equal("conteudo do servidor", File.ReadAllText(Path.Combine(_base, "mudado.txt")));
            Assert.Equal(old, File.GetLastWriteTime(same));
            Assert.Equal("7", UpdateManager.ReadLocalVersion(_base));
        }

        [Fact]
        public void UpdateGivesUpOnFileMissingOnServer()
        {
            File.WriteAllText(Path.Combine(_data, "version.txt"), "7");
            string gone = Path.Combine(_data, "client", "some.txt");
            File.WriteAllText(gone, "listado no manifesto");
            var um = new UpdateManager(_base, Config(true));
            // Deleting the file on the first progress event, after the manifest listing it was
            // served, makes its download return 404. On later events File.Delete does nothing,
            // because the file is already gone.
            um.Progress += delegate(UpdateProgress p) { File.Delete(gone); };

            var r = RunUpdate(um);

            Assert.False(r.Item1);
            Assert.Contains("some.txt", r.Item2);
            // A failed update must leave the local version at "0".
            Assert.Equal("0", UpdateManager.ReadLocalVersion(_base));
        }

        [Fact]
        public void UpdateFromUnreachableServerFinishesWithMessage()
        {
            // With no server bound to the port, the connection is refused, and the update must
            // still finish with a message.
            var r = RunUpdate(new UpdateManager(_base, Config(false)));

            Assert.False(r.Item1);
            Assert.False(string.IsNullOrEmpty(r.Item2));
            Assert.Equal("0", UpdateManager.ReadLocalVersion(_base));
        }

        [Fact]
        public void GetPostsReadsTheNews()
        {
            File.WriteAllText(Path.Combine(_data, "posts.json"),
                "[{\"title\":\"Manutenção\",\"slug\":\"manutencao\",\"thumbnail\":\"\",\"created\":\"2026-12-01T10:00:00\",\"category\":1,\"categoryName\":\"Avisos\"}," +
                "{\"title\":\"Evento\",\"slug\":\"evento\",\"thumbnail\":\"http://127.0.0.1/e.png\",\"created\":\"2026-12-10T18:30:00\",\"category\":2,\"categoryName\":\"Eventos\"}]");
            var cfg = Config(true);

            var r = Wait<Tuple<List<PostItem>, string>>(delegate(Action<Tuple<List<PostItem>, string>> set)
            {
                ApiClient.GetPosts(cfg.NewsUrl, delegate(List<PostItem> p, string err) { set(Tuple.Create(p, err)); });
            });
            Assert.Null(r.Item2);
            var posts = r.Item1;

            Assert.Equal(2, posts.Count);
            Assert.Equal("Manutenção", posts[0].Title);
            Assert.Equal("manutencao", posts[0].Slug);
            // An empty thumbnail stays an empty string, which Card treats as no image.
            Assert.Equal("", posts[0].Thumbnail);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), posts[0].Created);
            Assert.Equal(2, posts[1].Category);
            Assert.Equal("Eventos", posts[1].CategoryName);
            Assert.Equal("http://127.0.0.1/e.png", posts[1].Thumbnail);
        }

        [Fact]
        public void GameSettingsDefaultsSaveAndLoad()
        {
            string path = Path.Combine(_base, "config.ini");
            var s = GameSettings.Load(path);
            // A missing file yields the field defaults.
            Assert.Equal(new[] { GameSettings.ResToCfg[4], 0, 0, 2, 2, 47, 1, 0, 1, 0, 0 },
                new[] { s.Resolution, s.Texture, s.Demo, s.Cursor, s.Effect, s.Bright, s.SoundVol, s.MusicVol, s.Mode, s.KeyType, s.Rotate });

            s.Resolution = GameSettings.ResToCfg[1];
            s.Bright = 80;
            s.Mode = 0;
            s.Rotate = 1;
            s.Save(path);
            var back = GameSettings.Load(path);
            // Cursor is never changed, so this also checks that untouched fields survive the round
            // trip.
            Assert.Equal(new[] { GameSettings.ResToCfg[1], 80, 0, 1, 2 }, new[] { back.Resolution, back.Bright, back.Mode, back.Rotate, back.Cursor });
            // ResToCfg[1] is 2, which is found at display index 1; 999 is not in the table.
            Assert.Equal(1, GameSettings.DisplayIndexForCfg(back.Resolution));
            Assert.Equal(-1, GameSettings.DisplayIndexForCfg(999));
        }
    }
}
