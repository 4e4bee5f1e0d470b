using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Forum;
using Xunit;

namespace PHLC.Tests {
    /// <summary>
    /// Drives Collector as Program.Main does, against the forum stand-in on a free local port.
    /// </summary>
    public class CollectorTests : IDisposable {
        private const string failed = "A megadott téma nem elérhető vagy nem létezik!";
        private readonly string folder = Directory.CreateTempSubdirectory("phlc").FullName;
        private readonly string oDir = Directory.GetCurrentDirectory();
        private readonly IWebProxy oProxy = WebRequest.DefaultWebProxy;
        private readonly ForumServer server;

        public CollectorTests() {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            server = new ForumServer(port, folder);
            // Serve blocks in GetContext, so it runs on its own background thread; Stop closes the
            // listener, which ends that loop.
            new Thread(server.Serve) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://localhost:" + port);
            // Collect reads the results file by relative name, so the file lands here and is
            // deleted with the folder.
            Directory.SetCurrentDirectory(folder);
        }

        public void Dispose() {
            server.Stop();
            WebRequest.DefaultWebProxy = oProxy;
            Directory.SetCurrentDirectory(oDir);
            Directory.Delete(folder, true);
        }

        // 450 posts, 200 a page: page 1 in January, page 2 in February, page 3 in March 2024.
        // On each page the 10th post holds two links and the 20th an uploaded image; every post
        // has a link in its signature.
        private void WriteThread(string thread) {
            // With 200 posts a page, the 450 posts fill three pages: 1-200, 201-400 and 401-450.
            // Post 210 gets the two links and post 220 the image.
            File.WriteAllLines(Path.Combine(folder, thread + ".txt"), Enumerable.Range(1, 450).Select(nr =>
                Date(nr) + " 12:00\t" + User(nr) + "\t"
                + ((nr % 200 == 10) ? "<a href=\"http://example.com/" + nr + "\">link</a> és http://example.com/" + nr + "/b is"
                : (nr % 200 == 20) ? "kép: <img src=\"/dl/upc/2024/" + nr + ".jpg\" alt=\"\">" : "szöveg " + nr)
                + "\t<a href=\"http://alairas.example/" + nr + "\">aláírás</a>"));
        }

        private static string Date(int nr) {
            // The month is the page number, and the day steps once every 10 posts. Post 215 gives
            // month 2 and day (214 % 200) / 10 + 1 = 2. The "0" prefix only fits single-digit
            // months.
            return "2024-0" + ((nr - 1) / 200 + 1) + "-" + ((nr - 1) % 200 / 10 + 1).ToString("00");
        }

        private static string User(int nr) {
            // The user names cycle through seven values; post 10 gives tag3.
            return "tag" + nr % 7;
        }

        private static string[] Rows(int page) {
            int nr = 200 * (page - 1) + 10;
            // Expects the two link rows of post 200(page-1)+10, then the image of the post 10
            // later, as an absolute address on the forum host. No signature link is expected.
            return new[] { Row(nr, "http://example.com/" + nr), Row(nr, "http://example.com/" + nr + "/b"), Row(nr + 10, "http://prohardver.hu/dl/upc/2024/" + (nr + 10) + ".jpg") };
        }

        private static string Row(int nr, string url) {
            return string.Format("{0,20} | {1,10} | {2,14} | {3}", User(nr), nr, Date(nr), url);
        }

        /// <summary>
        /// Answers the prompts of init, walks the thread and returns the console output; the
        /// results file is read into text.
        /// </summary>
        private string Collect(string thread, string dates, string resultsFile, out string text) {
            Collector COL = new Collector();
            // The date argument is split into separate lines, so "y m d y m d" answers the six
            // date prompts after the thread address.
            string output = TestConsole.Run("prohardver.hu/tema/" + thread + "\n" + dates.Replace(' ', '\n') + "\n", () => {
                COL.cClear();
                COL.init();
                COL.Execute();
            });
            text = File.ReadAllText(resultsFile);
            return output;
        }

        private static string[] ResultRows(string text) {
            string[] lines = text.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            // The rows start two lines after the opening marker and stop before the closing
            // marker.
            int first = Array.IndexOf(lines, "<-- Eredmények") + 2;
            return lines.Skip(first).Take(Array.IndexOf(lines, "Eredmények -->") - first).ToArray();
        }

        [Fact]
        public void CollectsThePostLinksOfThePagesInTheRange() {
            WriteThread("harom");
            string output = Collect("harom", "2024 2 1 2024 2 29", "results_harom_20240201-20240229.txt", out string text);

            Assert.Contains("\tTéma: http://prohardver.hu/tema/harom\n\tKezdési dátum: 2024-2-1\n\tUtolsó dátum: 2024-2-29\n", text.Replace("\r", ""));
            Assert.Equal(Rows(2), ResultRows(text));
            Assert.Contains("Bejárt oldalak:      3 | Találatok:      3", output);
            Assert.DoesNotContain("Bejárt oldalak:      4", output);
        }

        [Fact]
        public void StopsAtTheLastPage() {
            WriteThread("harom");
            string output = Collect("harom", "2024 3 1 2024 12 31", "results_harom_20240301-20241231.txt", out string text);

            Assert.Equal(Rows(3), ResultRows(text));
            Assert.DoesNotContain(failed, output);
        }

        [Fact]
        public void LeavesOutThePostsOfAPageOutsideTheDates() {
            WriteThread("harom");
            // Days 2 to 5 of month 1 hold posts 11 to 50, so post 10 (day 1) and its two link rows
            // drop out, while post 20 stays.
            Collect("harom", "2024 1 2 2024 1 5", "results_harom_20240102-20240105.txt", out string text);

            Assert.Equal(Rows(1).Skip(2), ResultRows(text));
        }

        [Fact]
        public void ChkPageEndsWhereNoFurtherLinkFollows() {
            // This test has no assertion; it passes as long as ChkPage returns without an
            // exception on a page with no links.
            new Collector().ChkPage("<p class=\"mgt0\">Nincs link.</p>\n</div>\n  </div>\n\n<div id=\"navi_btm\" class=\"pnavi fnavi\"><div class=\"inr flc\"><a href=\"/tema/minta/hsz_1-200.html\">1-200</a></div></div>");
        }

        [Fact]
        public void ReportsAThreadThatIsNotThere() {
            string output = Collect("nincs", "2024 1 1 2024 1 31", "results_nincs_20240101-20240131.txt", out string text);

            Assert.Contains(failed, output);
            Assert.Empty(ResultRows(text));
            Assert.EndsWith("Eredmények -->" + Environment.NewLine, text);
        }
    }
}
