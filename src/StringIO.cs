/*
 * Console helpers used by the other classes: positioned and colored output, substring counting,
 * and readers for integers and thread URLs. Both readers ask again after bad input and end the
 * process with exit code 1 when standard input runs out.
 */
using System;
using System.Text.RegularExpressions;

namespace PHLC {
    class StringIO {
        /// <summary>
        /// Saves the caret and foreground color, writes at (posX, posY) and restores both; the
        /// background color is left as it is.
        /// </summary>
        public static void WriteInPos(string str, int posX, int posY, ConsoleColor Color = ConsoleColor.Gray) {
            int oLeft = Console.CursorLeft;
            int oTop = Console.CursorTop;
            ConsoleColor oColor = Console.ForegroundColor;
            
            Console.ForegroundColor = Color;
            Console.SetCursorPosition(posX, posY);
            Console.Write(str);
            Console.ForegroundColor = oColor;

            Console.SetCursorPosition(oLeft, oTop);
        }

        /// <summary>
        /// Counts matches that do not overlap. Starting at -patLen makes the first search begin at
        /// 0, and each later search resumes just past the last match, so "aa" occurs twice in
        /// "aaaa".
        /// </summary>
        public static int CountContains(string str, string contains) {
            int patLen = contains.Length;
            int count = 0;
            int start = -patLen;

            while ((start = str.IndexOf(contains, start + patLen)) != -1) {
                count++;
            }
            
            return count;
        }

        public static void WriteColoredMessage(string str, ConsoleColor Color) {
            ConsoleColor oColor = Console.ForegroundColor;

            Console.ForegroundColor = Color;
            Console.WriteLine(str);

            Console.ForegroundColor = oColor;
        }

        public static int ReadInteger() {
            bool error = false;

            // error is never set, so the loop repeats until a line parses as an int, or the
            // program exits at the end of the input; the final return is never reached.
            while (!error) {
                try {
                    string line = Console.ReadLine();
                    if (line == null) Environment.Exit(1); // Elfogyott a bemenet
                    // int.Parse throws on non-numeric or out-of-range text; the catch prints the
                    // message and the loop reads another line.
                    return int.Parse(line);
                } catch (Exception) {
                    WriteColoredMessage("Megadott adat hibás! Ellenőrizd és próbáld meg újra!", ConsoleColor.Red);
                }
            }

            return 0;
        }

        public static string ReadThreadUrl() {
            bool again = false;
            string url;

            do {
                url = Console.ReadLine();
                if (url == null) Environment.Exit(1); // Elfogyott a bemenet
                url = url.ToLower();

                // The pattern is unanchored and the input is lowercased first, so a matching
                // fragment anywhere in the line is accepted.
                if (Regex.IsMatch(url, @"(http://)?(www.)?prohardver.hu/tema/\S+/?")) {
                    // Ha perjeltel végződik, akkor leszedjük ezt.
                    int length = url.Length;
                    if (url.Substring(length - 1, 1) == "/") url = url.Substring(0, url.Length-1);

                    if (!Regex.IsMatch(url, "^https?://")) url = "http://" + url;

                    again = true;
                } else {
                    WriteColoredMessage("A megadott URL hibás. Kérlek ellenőrizd és add meg újra!", ConsoleColor.Red);
                }
            } while (!again);

            return url;
        }
        

    }
}
