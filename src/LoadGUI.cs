/*
 * Cycles a four-character spinner: Next advances the index modulo the array length, and LoadChar
 * returns the current character.
 */
namespace PHLC {
    class LoadGUI {
        private char[] loadChars = { '-', '\\', '|', '/' };
        private int cur_char = 0;

        public char LoadChar() {
            return loadChars[cur_char];
        }

        public void Next() {
            cur_char++;
            cur_char %= loadChars.Length;
        }
    }
}
