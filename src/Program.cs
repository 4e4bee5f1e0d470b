/*
 * Runs the collector in order: clears the console and draws the header, reads the thread URL and
 * date range, walks the thread writing the report, then waits for a key.
 */
using System;

namespace PHLC {
    class Program {
        static void Main(string[] args) {
            
            // Alapbeállítások és programos objektumok létrehozása
            Collector COL = new Collector();
            COL.cClear();

            // Beállítási lépés
            COL.init();

            // Keresés
            COL.Execute();
            
            // Befejezés
            StringIO.WriteColoredMessage(" # Bezáráshoz nyomj le egy gombot!", ConsoleColor.DarkGray);
            Console.ReadKey();
        }
    }
}
