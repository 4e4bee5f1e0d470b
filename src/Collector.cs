using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;

namespace PHLC {
    class Collector {
        /// <summary>
        /// The time tag after the first and after the last occurrence of this marker gives a page's
        /// earliest and latest post dates.
        /// </summary>
        private const string message_head = "head flc";
        private const string text_sign = "<p class=\"sign\">"; // Aláírás kezdete
        private const string text_end = "</div>\n  </div>\n\n"; // Hsz vége
        private const string text_head = "<p class=\"mgt0\">"; // Hsz kezdete
        /// <summary>
        /// ChkPage uses only its last occurrence, as the bound past which links are ignored.
        /// </summary>
        private const string forum_end = "<div id=\"navi_btm\" class=\"pnavi fnavi\"><div class=\"inr flc\">"; // Fórum vége

        // Grafikus GUI részei
        private LoadGUI loadgui = new LoadGUI();
        /// <summary>
        /// loadgui2 advances once per recorded link and loadgui once per fetched page; ShowHead
        /// draws them in columns 79 and 78 of row 0.
        /// </summary>
        private LoadGUI loadgui2 = new LoadGUI();

        // Internal változók
        private StreamWriter SW; // Kimeneti csatorna
        /// <summary>
        /// count is incremented in ChkPage for each written link and pages in Execute for each
        /// request; ShowHead shows both in the status row.
        /// </summary>
        private int count=0; // Találatok száma
        private int pages;  // Bejárt oldalak száma 

        // Opciók
        private UInt16 start_year;
        /// <summary>
        /// These fields are filled by casting ReadInteger's int to a byte, which keeps only the low
        /// 8 bits, so an entry of 257 is checked and stored as 1.
        /// </summary>
        private byte start_month;
        private byte start_day;
        private UInt16 end_year;
        private byte end_month;
        private byte end_day;

        /// <summary>
        /// Both are built from the accepted fields at the end of init and fall at midnight of their
        /// day. Execute uses them to decide about whole pages and ChkPage to filter single posts.
        /// </summary>
        private DateTime DT_start;
        private DateTime DT_end;
        /// <summary>
        /// ReadThreadUrl returns it with a scheme and no trailing slash, so page names are appended
        /// after a single '/'.
        /// </summary>
        private string thread_url;

        /// <summary>
        /// Redraws the four-row header without moving the caret. It saves the cursor and blanks
        /// rows 0 and 3, paints the gray status row 2 with the counts and the dark gray title row
        /// 1, draws the spinners and restores the cursor. It leaves the colors as white on black.
        /// </summary>
        public void ShowHead() {
            int oLeft = Console.CursorLeft;
            int oTop = Console.CursorTop;
            
            Console.ForegroundColor = ConsoleColor.White;
            Console.SetCursorPosition(0, 0);
            Console.Write("{0,80}", "");
            Console.SetCursorPosition(0, 3);
            Console.Write("{0,80}", "");

            Console.BackgroundColor = ConsoleColor.Gray;
            Console.SetCursorPosition(0, 2);
            Console.Write("{0,80}", "");
            Console.SetCursorPosition(0, 2);
            Console.ForegroundColor = ConsoleColor.Black;
            Console.Write("Bejárt oldalak: {0,6} | Találatok: {1,6}",pages,count);

            Console.ForegroundColor = ConsoleColor.White;
            Console.BackgroundColor = ConsoleColor.DarkGray;
            Console.SetCursorPosition(0, 1);
            Console.Write("{0,80}", "");
            Console.SetCursorPosition(0, 1);
            Console.Write("Almeren(GARRETEC)'s PH! Link Collector v 1.0");

            Console.SetCursorPosition(0, 3);
            Console.BackgroundColor = ConsoleColor.Black;

            // Fancy GUI :)
            StringIO.WriteInPos(loadgui.LoadChar().ToString(), 78, 0, ConsoleColor.Yellow);
            StringIO.WriteInPos(loadgui2.LoadChar().ToString(), 79, 0, ConsoleColor.Green);

            Console.SetCursorPosition(oLeft, oTop);
        }

        /// <summary>
        /// The background is set to black before Console.Clear so the cleared screen takes that
        /// color; the header is then repainted because Clear erased it.
        /// </summary>
        public void cClear() {
            Console.BackgroundColor = ConsoleColor.Black;
            Console.Clear();
            ShowHead();
        }

        public void init() {
            Date DATE = new Date();
           
            // Adatok bekérése...
            
            Console.SetCursorPosition(0,4);
            Console.WriteLine("Add meg a PH! téma URL címét (pl. prohardver.hu/tema/temacime):");
            thread_url = StringIO.ReadThreadUrl();
                        
            // Each date is asked for again as a whole until CheckDate accepts all three parts.
            bool again = false;

            do {
                Console.WriteLine("Add meg a kezdési évet:");
                start_year = (UInt16)StringIO.ReadInteger();
                Console.WriteLine("Add meg a kezdési hónapot:");
                start_month = (byte)StringIO.ReadInteger();
                Console.WriteLine("Add meg a kezdési napot:");
                start_day = (byte)StringIO.ReadInteger();

                if (DATE.CheckDate(start_year, start_month, start_day)) {
                    again = true;
                } else {
                    StringIO.WriteColoredMessage("A megadott dátum hibás! Kérlek ellenőrizd és add meg újra!", ConsoleColor.Red);
                }
            } while (!again);

            bool again2 = false;

            do {
                Console.WriteLine("Add meg az utolsó évet:");
                end_year = (UInt16)StringIO.ReadInteger();
                Console.WriteLine("Add meg az utolsó hónapot:");
                end_month = (byte)StringIO.ReadInteger();
                Console.WriteLine("Add meg az utolsó napot:");
                end_day = (byte)StringIO.ReadInteger();

                if (DATE.CheckDate(end_year, end_month, end_day)) {
                    again2 = true;
                } else {
                    StringIO.WriteColoredMessage("A megadott dátum hibás! Kérlek ellenőrizd és add meg újra!", ConsoleColor.Red);
                }
            } while (!again2);

            DT_start = new DateTime(start_year, start_month, start_day);
            // Example report name: a thread ending in /tema/abc with range 2012-5-7 to 2012-6-1
            // gives results_abc_20120507-20120601.txt in the working directory.
            DT_end = new DateTime(end_year, end_month, end_day);
            // Month and day are padded to two digits, so each date range gets a file name of its own.
            SW = new StreamWriter("results_" + thread_url.Substring(thread_url.LastIndexOf('/') + 1) + "_" + start_year + start_month.ToString("00") + start_day.ToString("00") + "-" + end_year + end_month.ToString("00") + end_day.ToString("00") + ".txt");
        }

        /// <summary>
        /// Reads the response as UTF-8 into one string. Any exception from the request, the
        /// response or the read is caught and reported as the sentinel ~error~, which Execute
        /// compares against.
        /// </summary>
        public string GetSite(String strURL) {
            try {
                WebRequest wrGETURL = WebRequest.Create(strURL);

                WebResponse resp = wrGETURL.GetResponse();
                System.IO.Stream strSiteStream = resp.GetResponseStream();
                System.Text.Encoding objCharSet = System.Text.Encoding.GetEncoding("utf-8");
                StreamReader objStreamReader = new System.IO.StreamReader(strSiteStream, objCharSet);

                String strPage = objStreamReader.ReadToEnd();
                strPage = strPage.Replace("src=\"/dl/upc/", "http://prohardver.hu/dl/upc/");

                return strPage;
            } catch {
                return "~error~";
            }
        }

        /// <summary>
        /// Writes the report header, then walks the pages. The do-while ends on a fetch error, on a
        /// page whose first post is after DT_end, or after a page containing arr-next-gray.gif. On
        /// each of these exits the footer is written and the file is closed.
        /// </summary>
        public void Execute() {
            // Bejárása a témáknak
            string response, tmpTime;

            int i = 0;

            cClear();
            Console.SetCursorPosition(0, 4);
            Console.WriteLine(" # Bejárás megkezdése.");
            Console.WriteLine(" # Feldolgozás alatt: -.");

            SW.WriteLine(":: Média és linkek gyűjtésének eredménye | PH! Link Collector v1.0");
            SW.WriteLine("<-- Paraméterek");
            SW.WriteLine("\tTéma: {0}", thread_url);
            SW.WriteLine("\tKezdési dátum: {0}-{1}-{2}", start_year, start_month, start_day);
            SW.WriteLine("\tUtolsó dátum: {0}-{1}-{2}", end_year, end_month, end_day);
            SW.WriteLine("Paraméterek -->");

            SW.WriteLine("<-- Eredmények");
            SW.WriteLine("{0,20} | {1,10} | {2,14} | {3}", "Felhasználónév", "HSZ. szám", "Dátum", "URL");
            
            int post, nftime, nstime;
            DateTime firstmsg, lastmsg;

            do {
                // Column 22 of row 5 is just past the " # Feldolgozás alatt: " label printed
                // above, so the current page name replaces the '-' placeholder.
                StringIO.WriteInPos("hsz_" + (i + 1) + "-" + (i + 200) + ".html\t", 22, 5);
                pages++;
                loadgui.Next();
                ShowHead();

                // Each page name covers 200 posts: i = 0 requests hsz_1-200.html and i = 200
                // requests hsz_201-400.html.
                response = GetSite(thread_url + "/hsz_" + (i + 1) + "-" + (i + 200) + ".html");

                if (response == "~error~") {
                    StringIO.WriteColoredMessage("A megadott téma nem elérhető vagy nem létezik!", ConsoleColor.Red);
                    break;
                }

                // i is advanced before the date checks so that a page skipped by continue still
                // moves the walk on to the next block.
                i += 200;

                // Első és utolsó hsz ellenőrzése dátum szerint
                post = response.IndexOf(message_head);
                // 17 is the length of the time tag, so nstime points at the first character of the
                // first post's timestamp.
                nstime = response.IndexOf("<li class=\"time\">", post)+17;
                post = response.LastIndexOf(message_head);

                nftime = response.IndexOf("<li class=\"time\">", post) + 17;
                   
                
                // The first 10 characters are read as the year at 0-3, the month at 5-6 and the
                // day at 8-9, with the separators ignored; 2012-05-17 gives 2012, 5, 17.
                tmpTime = response.Substring(nstime, 10);
                firstmsg = new DateTime(int.Parse(tmpTime.Substring(0, 4)), int.Parse(tmpTime.Substring(5, 2)), int.Parse(tmpTime.Substring(8, 2)));
                
                tmpTime = response.Substring(nftime, 10);
                lastmsg = new DateTime(int.Parse(tmpTime.Substring(0, 4)), int.Parse(tmpTime.Substring(5, 2)), int.Parse(tmpTime.Substring(8, 2)));


                // The whole page is older than the range, so nothing is recorded; continue goes to
                // the loop test and the next block is fetched.
                if (DateTime.Compare(lastmsg, DT_start) < 0) {
                    continue;
                }

                // The first post is already after the range. Later pages are treated as newer
                // still, so the walk ends here.
                if (DateTime.Compare(firstmsg, DT_end) > 0) {
                    break;
                }

                ChkPage(response);
            } while (!response.Contains("arr-next-gray.gif"));

            SW.WriteLine("Eredmények -->");
            SW.Close();
            
            // Puts the '-' placeholder back in the progress field once the walk is over.
            StringIO.WriteInPos("-\t\t\t\t\t", 22, 5);
            StringIO.WriteColoredMessage(" # A bejárás véget ért.", ConsoleColor.Green);
        }

        public void ChkPage(string response) {
            int limit = response.LastIndexOf(forum_end);

            int nuText = response.IndexOf(text_head);
            int linkEnd = nuText;
            int nuLink;
            int jump = 0;

            while (true) {
                if (nuText == -1) return; // Nincs több HSZ ezen az oldalon
                // Link keresése
                nuText = response.IndexOf("http://", nuText + 1);
                if (nuText == -1) return; // Nincs több link ezen az oldalon
                int nuTmpHead = response.LastIndexOf(text_head, nuText);
                int nuEndPost = response.LastIndexOf(text_end, nuText);
                int nuSign = response.LastIndexOf(text_sign, nuText);

                int spaceLink1, spaceLink2;

                // Spatiumot keresünk    
                spaceLink1 = response.IndexOf(' ', nuText);
                spaceLink2 = response.IndexOf('"', nuText);

                linkEnd = (spaceLink1 < spaceLink2) ? spaceLink1 : spaceLink2;
                jump = linkEnd - nuText;

                // Itt ellenőrizzük a linkek helyzetét
                if (nuText > limit) {
                    break;
                }

                // The link is inside a post body when the nearest preceding text_head comes after
                // the nearest preceding post end and no signature starts after that head.
                // Otherwise the scan moves on by one character.
                if ((nuTmpHead > nuEndPost) && (nuSign < nuTmpHead)) {
                    // Link ra találtunk
                    string url = response.Substring(nuText, jump);

                    // 16 is the length of the anchor prefix, so the post number is the text from
                    // there to the next double quote.
                    nuLink = response.LastIndexOf("<p>(<a name=\"msg", nuText) + 16; // Hsz szám
                    int nuLink2 = response.IndexOf('"', nuLink);
                    string nr = response.Substring(nuLink, nuLink2 - nuLink);

                    // This is the same time tag Execute reads. The text up to the next space is
                    // parsed by DateTime.Parse using the current culture.
                    nuLink = response.LastIndexOf("<li class=\"time\">", nuText) + 17;
                    nuLink2 = response.IndexOf(' ', nuLink);                    
                    string reltime = response.Substring(nuLink, nuLink2 - nuLink);

                    // Csak a megadott időszak hsz-einek linkjei kellenek
                    DateTime posttime = DateTime.Parse(reltime);
                    if (posttime < DT_start || posttime > DT_end) {
                        nuText += jump;
                        continue;
                    }

                    nuLink = response.LastIndexOf(") <a href=\"/tag/", nuText) + 16; // Tag 16 karakterel rövidebb URL
                    // The poster's tag runs from after the /tag/ prefix to the next .html and
                    // fills the first report column.
                    nuLink2 = response.IndexOf(".html", nuLink);
                    string tag = response.Substring(nuLink,nuLink2-nuLink);

                    // Each recorded link increments the hit counter, advances the second spinner
                    // and redraws the header before the report line is written.
                    count++;
                    loadgui2.Next();
                    ShowHead();

                    SW.WriteLine("{0,20} | {1,10} | {2,14} | {3}", tag, nr, reltime, url);
                    nuText += jump; // Törtrész tálalás elkerülése
                } else {
                    nuText++;
                }
            }
        }

    }
}
