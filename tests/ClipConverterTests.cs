using System;
using System.IO;
using Xunit;

namespace LannoLor.Tests
{
    using LannoLor.ClipConv;

    public class ClipConverterTests
    {
        readonly string dir = Files.TempFolder();

        static Item Clip(string path, ulong ptsStart, ulong ptsEnd)
        {
            // 192 is the packet size given in the input. The expected items below are built the
            // same way, so the size is kept through the conversion.
            return new Item { Path = path, PtsStart = ptsStart, PtsEnd = ptsEnd, PacketSize = 192 };
        }

        /// <summary>
        /// A TS_CUT header, then one row per GOP with its PTS in the fourth field and its packet
        /// count in the fifth, and "Last" with the total packet count.
        /// </summary>
        const string Gop = "TS_CUT,1\n0,0,0,1000,10\n0,0,0,5000,20\n0,0,0,9000,30\n0,0,0,12000,40\nLast,100\n";

        /// <summary>
        /// The arguments go through Options.Analyze as on a command line.
        /// </summary>
        static void Main(params string[] args)
        {
            ClipFile.Convert(Options.Analyze(args));
        }

        [Fact]
        public void Convert_TakesPositionsFromTheGopFileAndTheNewPath()
        {
            string orig = Files.Write(dir, "orig.bin", Files.ClipList(Clip(@"C:\rec\old.ts", 1000, 5000), Clip(@"C:\rec\old.ts", 9000, 12000)));
            string gop = Files.Write(dir, "gop.txt", Gop);
            string output = Path.Combine(dir, "out.bin");

            Main("/B", orig, "/G", gop, "/T", "/new/show.ts", "/O", output);

            // Packet indexes are the running totals that include the matching segment.
            Item first = Clip("/new/show.ts", 1000, 5000);
            // The running totals are 10, 10+20=30, 30+30=60 and 60+40=100. PTS 1000 is entry 0,
            // which gives 10, and PTS 5000 is entry 1, which gives 30.
            first.StartIndex = 0; first.EndIndex = 1; first.StartPacket = 10; first.EndPacket = 30; first.LastPacket = 100;
            Item second = Clip("/new/show.ts", 9000, 12000);
            second.StartIndex = 2; second.EndIndex = 3; second.StartPacket = 60; second.EndPacket = 100; second.LastPacket = 100;
            Assert.Equal(Files.ClipList(first, second), File.ReadAllBytes(output));
        }

        [Fact]
        public void PathRewrite_ChangesOnlyThePath()
        {
            Item item = Clip("/rec/old.ts", 1000, 5000);
            // Every field is set, including Unknown1, so that a rewrite changing anything but the
            // path would show in the bytes.
            item.StartIndex = 4; item.EndIndex = 9; item.StartPacket = 11; item.EndPacket = 22; item.LastPacket = 33; item.Unknown1 = 0xABCDEF01;
            string orig = Files.Write(dir, "orig.bin", Files.ClipList(item, item));
            string output = Path.Combine(dir, "out.bin");

            // /R rewrites the path only, with no GOP file.
            Main("/R", "/B", orig, "/T", "/new/show.ts", "/O", output);

            item.Path = "/new/show.ts";
            Assert.Equal(Files.ClipList(item, item), File.ReadAllBytes(output));
        }

        [Fact]
        public void RefusedInputs_WriteNothing()
        {
            string output = Path.Combine(dir, "out.bin");
            // Two different source files are refused both with and without /R.
            string twoFiles = Files.Write(dir, "two.bin", Files.ClipList(Clip("/rec/a.ts", 1000, 5000), Clip("/rec/b.ts", 9000, 12000)));
            // 7000 is not the PTS of any row in the GOP file.
            string noEnd = Files.Write(dir, "noend.bin", Files.ClipList(Clip("/rec/a.ts", 1000, 7000)));
            string gop = Files.Write(dir, "gop.txt", Gop);
            // The header must be the first line.
            string notGop = Files.Write(dir, "notgop.txt", "CUT\n" + Gop);
            string badNumber = Files.Write(dir, "bad.txt", "TS_CUT\n0,0,0,x,10\nLast,1\n");

            Assert.Throws<ApplicationException>(() => Main("/R", "/B", twoFiles, "/T", "/new.ts", "/O", output));
            Assert.Throws<ApplicationException>(() => Main("/B", twoFiles, "/G", gop, "/T", "/new.ts", "/O", output));
            Assert.Throws<InvalidDataException>(() => Main("/B", noEnd, "/G", gop, "/T", "/new.ts", "/O", output));
            Assert.Throws<InvalidDataException>(() => Main("/B", noEnd, "/G", notGop, "/T", "/new.ts", "/O", output));
            Assert.Throws<InvalidDataException>(() => Main("/B", noEnd, "/G", badNumber, "/T", "/new.ts", "/O", output));
            // Nothing is written for any refused input.
            Assert.False(File.Exists(output));
        }
    }
}
