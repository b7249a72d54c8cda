/*
 * Unit tests of the TS helpers, with no process started. They cover PTS text parsing and
 * formatting with hours of 24 and more, loading a GOP text file and searching it for the nearest
 * entry, and ListData rows with their arithmetic across the PTS wrap. Each test instance writes
 * its files into its own temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace LannoLor.Tests
{
    public class TSTests
    {
        readonly string dir = Files.TempFolder();

        static TimeSpan Ms(int ms)
        {
            return TimeSpan.FromMilliseconds(ms);
        }

        [Fact]
        public void GetPTSSpan_ReadsHoursOf24AndMore()
        {
            Assert.Equal(new TimeSpan(0, 12, 34, 56, 789), TS.GetPTSSpan("12:34:56;789"));
            // Hours are not limited to 0–23: "26:00:00;500" is 1 day, 2 hours and 500 ms.
            Assert.Equal(new TimeSpan(1, 2, 0, 0, 500), TS.GetPTSSpan("26:00:00;500"));
            Assert.Throws<ArgumentException>(() => TS.GetPTSSpan("xx:00:00;000"));
            // Formatting writes total hours (26) and three-digit milliseconds, and the next line
            // checks the round trip.
            Assert.Equal("26:03:04;005", TS.ToPTSString(new TimeSpan(1, 2, 3, 4, 5)));
            Assert.Equal(new TimeSpan(1, 2, 3, 4, 5), TS.GetPTSSpan(TS.ToPTSString(new TimeSpan(1, 2, 3, 4, 5))));
        }

        [Fact]
        public void GOPFile_SearchIndex_FindsTheNearestEntryAcrossRuns()
        {
            // A PTS of zero starts a new run: [0, 9000, 18000, 27000] and [0, 45000, 54000].
            string path = Files.Write(dir, "gop.txt",
                "TS_CUT\n0,0,0,0\n0,0,0,9000\nshort,line\n0,0,0,18000\n0,0,0,27000\n0,0,0,0\n0,0,0,45000\n0,0,0,54000\nLAST,7\n0,0,0,99\n");
            TS.GOPFile gop = TS.GOPFile.Load(path);

            // PTS counts 90 kHz ticks, so 9000, 18000 and 27000 are 100, 200 and 300 ms, and 45000
            // and 54000 are 500 and 600 ms. The hit at index 2 for 200 ms shows the "short,line"
            // row isn't counted as an entry.
            Assert.Equal(2, gop.SearchIndex(Ms(200)));   // exact hit
            Assert.Equal(1, gop.SearchIndex(Ms(110)));   // nearest below
            Assert.Equal(2, gop.SearchIndex(Ms(190)));   // nearest above
            Assert.Equal(1, gop.SearchIndex(Ms(150)));   // tie: the earlier entry
            Assert.Equal(6, gop.SearchIndex(Ms(590)));   // second run, after the 4 entries of the first
            // 7 is one past the last index, 6.
            Assert.Equal(7, gop.SearchIndex(Ms(1000)));  // past the end: the end of the file
        }

        [Fact]
        public void GOPFile_Load_RefusesFilesItCannotRead()
        {
            // The three texts have a wrong header, no LAST line, and a non-numeric field; each
            // must throw InvalidDataException.
            string[] texts = { "CUT\n0,0,0,0\nLAST\n", "TS_CUT\n0,0,0,0\n", "TS_CUT\n0,0,0,x\nLAST\n" };
            foreach (string text in texts)
            {
                string path = Files.Write(dir, "gop.txt", text);
                Assert.Throws<InvalidDataException>(() => TS.GOPFile.Load(path));
            }
        }

        static ListData Row(string start, string end, string file)
        {
            // A row is "start - end file", parsed through the list reader, and its only result is
            // taken.
            return ListData.GetListData(new List<string> { start + " - " + end + " " + file })[0];
        }

        [Fact]
        public void ListData_ReadsTheRowAndUnwrapsTheName()
        {
            ListData row = Row("00:00:10;000", "25:01:00;250", "( show.ts )");
            Assert.Equal(Ms(10000), row.Start);
            Assert.Equal(new TimeSpan(1, 1, 1, 0, 250), row.End);
            // The parentheses and the spaces inside them are removed from the name.
            Assert.Equal("show.ts", row.File);
        }

        [Fact]
        public void ListData_SubtractionAndLength_CountThePTSWrap()
        {
            ListData nearMax = Row("26:30:30;000", "26:30:40;000", "a.ts");
            ListData afterWrap = Row("00:00:05;000", "00:00:20;000", "a.ts");
            ListData later = Row("00:10:00;000", "00:20:00;000", "a.ts");

            TimeSpan maxEnd = new TimeSpan(1, 2, 30, 40);
            // Subtraction measures from the right row's End to the left row's Start. Across the
            // wrap, 5 s + PTSMAX_SPAN − 26:30:40 is expected rather than a large negative span.
            Assert.Equal(Ms(5000) + TS.PTSMAX_SPAN - maxEnd, afterWrap - nearMax);
            // Without a wrap, an earlier Start simply gives a negative result: 5 s − 20 min.
            Assert.Equal(Ms(5000) - TimeSpan.FromMinutes(20), afterWrap - later); // reversed, far from the wrap
            Assert.Equal(TimeSpan.FromMinutes(10), later.Length);
            // When End is below Start, Length adds the wrap: 20 s + PTSMAX_SPAN − 26:30:30.
            Assert.Equal(Ms(20000) + TS.PTSMAX_SPAN - new TimeSpan(1, 2, 30, 30), Row("26:30:30;000", "00:00:20;000", "a.ts").Length);
        }
    }
}
