/*
 * Checks the year, month and day bounds of Date.CheckDate. Also checks that StringIO's readers ask
 * again on bad console input, using TestConsole to feed the lines.
 */
using System;
using Xunit;

namespace PHLC.Tests {
    public class InputTests {
        [Fact]
        public void CheckDateAcceptsYearsFrom2000ToTheCurrentOne() {
            Date date = new Date();
            // The upper year bound follows the clock, so it is read here rather than fixed.
            UInt16 now = (UInt16)DateTime.Now.Year;

            Assert.False(date.CheckDate(1999, 12, 31));
            Assert.True(date.CheckDate(2000, 1, 1));
            Assert.True(date.CheckDate(now, 1, 1));
            Assert.False(date.CheckDate((UInt16)(now + 1), 1, 1));
        }

        [Fact]
        public void CheckDateKeepsMonthAndDayInBounds() {
            Date date = new Date();

            Assert.False(date.CheckDate(2020, 0, 1));
            Assert.False(date.CheckDate(2020, 13, 1));
            Assert.False(date.CheckDate(2021, 4, 31));
            // 2020 is a leap year and 2021 is not, so only the first accepts February 29.
            Assert.True(date.CheckDate(2020, 2, 29));
            Assert.False(date.CheckDate(2021, 2, 29));
        }

        [Fact]
        public void ReadThreadUrlAsksAgainAndNormalisesTheAddress() {
            string url = null;
            string output = TestConsole.Run("www.example.com/tema/minta\nProHardver.hu/tema/Minta_Tema/\n", () => url = StringIO.ReadThreadUrl());

            Assert.Contains("A megadott URL hibás.", output);
            Assert.Equal("http://prohardver.hu/tema/minta_tema", url);

            TestConsole.Run("http://prohardver.hu/tema/minta\n", () => url = StringIO.ReadThreadUrl());
            Assert.Equal("http://prohardver.hu/tema/minta", url);

            // An address given with https keeps its scheme.
            TestConsole.Run("https://prohardver.hu/tema/minta\n", () => url = StringIO.ReadThreadUrl());
            Assert.Equal("https://prohardver.hu/tema/minta", url);
        }

        [Fact]
        public void ReadIntegerAsksAgainUntilANumber() {
            int number = 0;
            string output = TestConsole.Run("tizenkettő\n12\n", () => number = StringIO.ReadInteger());

            Assert.Contains("Megadott adat hibás!", output);
            Assert.Equal(12, number);
        }
    }
}
