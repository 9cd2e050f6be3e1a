/*
 * Downloads JSON documents from the launcher's web server and turns them into a Manifest or a list
 * of PostItem. GetManifest and GetPosts each give Fetch a reader that maps the parsed JsonValue
 * tree to a result. Fetch runs the download, the parse and the reader on a thread-pool thread. It
 * then calls done exactly once, with either the result or an error message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;

namespace LanroFen
{
    // Acesso ao servidor web do launcher. As respostas chegam numa thread de
    // trabalho: quem chama passa para a thread da interface.
    public static class ApiClient
    {
        public static void GetManifest(string url, Action<Manifest, string> done)
        {
            // If "files" is absent, indexing gives null and reading Arr throws. Fetch catches that
            // exception and passes it to done as the error message.
            Fetch(url, delegate(JsonValue j)
            {
                var m = new Manifest { Version = j.Text("version") };
                foreach (var f in j["files"].Arr)
                    m.Files.Add(new ManifestEntry { Path = f.Text("path"), Sha256 = f.Text("sha256"), Size = (long)f.Number("size") });
                return m;
            }, done);
        }

        public static void GetPosts(string url, Action<List<PostItem>, string> done)
        {
            Fetch(url, delegate(JsonValue j)
            {
                var posts = new List<PostItem>();
                // The response root must be an array. Any other shape leaves Arr null, and the
                // update ends as an error through Fetch.
                foreach (var p in j.Arr)
                {
                    posts.Add(new PostItem
                    {
                        Title = p.Text("title"),
                        Slug = p.Text("slug"),
                        Thumbnail = p.Text("thumbnail"),
                        Created = DateTime.Parse(p.Text("created"), CultureInfo.InvariantCulture),
                        Category = (int)p.Number("category"),
                        CategoryName = p.Text("categoryName")
                    });
                }
                return posts;
            }, done);
        }

        // Baixa o JSON em UTF-8 e o converte; qualquer falha vira mensagem.
        private static void Fetch<T>(string url, Func<JsonValue, T> read, Action<T, string> done) where T : class
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                T result;
                try
                {
                    using (var wc = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        // DownloadString decodes the body with the Encoding property, so UTF-8
                        // text such as accented titles arrives intact.
                        result = read(Json.Parse(wc.DownloadString(url)));
                    }
                }
                catch (Exception ex)
                {
                    done(null, ex.Message);
                    return;
                }
                // done is called outside the try, so an exception thrown by the callback itself
                // never triggers a second, error call.
                done(result, null);
            });
        }
    }
}
