// Stand-in for the prohardver.hu forum server, which can't be reached from here: it serves a
// thread's pages of 200 posts from a text file, in the markup that PHLC's Collector reads.
// Requests come in proxy form (http_proxy), so the listener takes any host.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Forum {
    public class ForumServer {
        private const int pageSize = 200;
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder; // <thread>.txt: egy sor egy hsz, TAB-bal: dátum, felhasználó, szöveg, aláírás

        static void Main(string[] args) {
            ForumServer server = new ForumServer(int.Parse(args[0]), args[1]);
            Console.WriteLine("Fórum stand-in: http://localhost:{0}/ ({1}), leállítás: Ctrl+C", args[0], Path.GetFullPath(args[1]));
            server.Serve();
        }

        public ForumServer(int port, string folder) {
            this.folder = folder;
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
        }

        /// <summary>
        /// Answers requests one by one until Stop.
        /// </summary>
        public void Serve() {
            while (true) {
                HttpListenerContext context;
                try {
                    context = listener.GetContext();
                } catch (Exception) {
                    return; // Leállítva
                }

                string page = Page(context.Request.Url.AbsolutePath);
                context.Response.StatusCode = (page == null) ? 404 : 200;
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.Close(Encoding.UTF8.GetBytes(page ?? "404"), true);
            }
        }

        public void Stop() {
            listener.Close();
        }

        /// <summary>
        /// The page /tema/&lt;thread&gt;/hsz_&lt;a&gt;-&lt;b&gt;.html with posts a to b, or null where the
        /// thread has no file or no post a.
        /// </summary>
        public string Page(string path) {
            Match m = Regex.Match(path, @"^/tema/([^/]+)/hsz_(\d{1,9})-(\d{1,9})\.html$");
            if (!m.Success) return null;

            string thread = m.Groups[1].Value;
            string file = Path.Combine(folder, thread + ".txt");
            if (!File.Exists(file)) return null;

            string[] posts = File.ReadAllLines(file);
            int first = int.Parse(m.Groups[2].Value);
            int last = Math.Min(int.Parse(m.Groups[3].Value), posts.Length);
            if (first < 1 || first > last) return null;

            StringBuilder sb = new StringBuilder();
            sb.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + thread + "</title></head><body>\n");

            for (int nr = first; nr <= last; nr++) {
                // Dátum, felhasználó, szöveg, aláírás (ez utóbbi hiányozhat)
                string[] field = posts[nr - 1].Split('\t');
                sb.Append("<div class=\"msg\">\n  <div class=\"msg-head head flc\">\n");
                sb.AppendFormat("    <p>(<a name=\"msg{0}\">#{0}</a>) <a href=\"/tag/{1}.html\">{1}</a></p>\n", nr, field[1]);
                sb.AppendFormat("    <ul><li class=\"time\">{0}</li></ul>\n  </div>\n  <div class=\"msg-body\">\n", field[0]);
                sb.AppendFormat("    <p class=\"mgt0\">{0}</p>\n", field[2]);
                if (field.Length > 3) sb.AppendFormat("    <p class=\"sign\">{0}</p>\n", field[3]);
                sb.Append("</div>\n  </div>\n\n"); // Hsz vége, ahogy a Collector keresi
            }

            // Lapozó: minden oldal teljes címmel, az utolsón szürke "következő" nyíllal
            sb.Append("<div id=\"navi_btm\" class=\"pnavi fnavi\"><div class=\"inr flc\">\n");
            for (int a = 1; a <= posts.Length; a += pageSize) {
                sb.AppendFormat("<a href=\"http://prohardver.hu/tema/{0}/hsz_{1}-{2}.html\">{1}-{2}</a>\n", thread, a, a + pageSize - 1);
            }
            sb.Append("<img src=\"/img/arr-next" + ((last < posts.Length) ? "" : "-gray") + ".gif\" alt=\"\">");
            sb.Append("\n</div></div>\n</body></html>\n");

            return sb.ToString();
        }
    }
}
