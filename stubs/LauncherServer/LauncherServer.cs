// Substituto (stand-in) do servidor web do launcher, para testes e uso local.
// Serve, calculados a cada pedido a partir da pasta de dados:
//   /manifest.json  versão (version.txt) e arquivos de client/ com tamanho e SHA-256
//   /files/<caminho> cada arquivo de client/ (404 se ausente ou fora da pasta)
//   /posts.json     as notícias (posts.json)
// Uso: LauncherServer.exe <pastaDeDados> <porta>  (escuta em 127.0.0.1)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace LanroFen.Stubs
{
    public static class LauncherServer
    {
        public static void Main(string[] args)
        {
            Start(args[0], int.Parse(args[1]));
            Console.WriteLine("Servindo " + args[0] + " em http://127.0.0.1:" + args[1] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string dataDir, int port)
        {
            string root = Path.GetFullPath(dataDir);
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            var t = new Thread(delegate()
            {
                while (http.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = http.GetContext(); } catch { return; }
                    try { Serve(root, ctx); } catch { ctx.Response.StatusCode = 500; }
                    try { ctx.Response.Close(); } catch { }
                }
            });
            t.IsBackground = true;
            t.Start();
            return http;
        }

        private static void Serve(string root, HttpListenerContext ctx)
        {
            string path = Uri.UnescapeDataString(ctx.Request.RawUrl.Split('?')[0]);
            string client = Path.Combine(root, "client");
            byte[] body = null;
            if (path == "/manifest.json") body = Encoding.UTF8.GetBytes(Manifest(root, client));
            else if (path == "/posts.json") body = File.ReadAllBytes(Path.Combine(root, "posts.json"));
            else if (path.StartsWith("/files/"))
            {
                string full = Path.GetFullPath(Path.Combine(client, path.Substring(7)));
                if (full.StartsWith(client + Path.DirectorySeparatorChar) && File.Exists(full)) body = File.ReadAllBytes(full);
            }
            if (body == null)
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }

        private static string Manifest(string root, string client)
        {
            var files = new List<string>();
            foreach (string f in Directory.GetFiles(client, "*", SearchOption.AllDirectories))
            {
                string rel = f.Substring(client.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                string sha;
                using (var h = SHA256.Create())
                using (var fs = File.OpenRead(f))
                {
                    sha = BitConverter.ToString(h.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
                }
                files.Add("{\"path\":\"" + Escape(rel) + "\",\"sha256\":\"" + sha + "\",\"size\":" + new FileInfo(f).Length + "}");
            }
            string version = File.ReadAllText(Path.Combine(root, "version.txt")).Trim();
            return "{\"version\":\"" + Escape(version) + "\",\"files\":[" + string.Join(",", files) + "]}";
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
