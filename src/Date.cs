using System;

namespace PHLC {
    class Date {
        private byte[] monthLength = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 }; // Hónapok hossza

        /// <summary>
        /// Accepts years 2000 up to the current year only.
        /// </summary>
        public bool CheckDate(UInt16 year, byte month, byte day) {
            if (year < 2000 || year > DateTime.Now.Year) { //Nem létező jövő vagy nem létező múlt ellenőrzése
                return false;
            } else if (month <= 0 || month > 12) { // Hónap ellenőrzése
                return false;
            } else if (day <= 0 || day > monthLength[month - 1] + ((month == 2 && year % 4 == 0) ? 1 : 0)) { // Nap ellenőrzése (az adott hónapnak megfelelüen)
                return false;
            }

            return true;
        }

    }
}
