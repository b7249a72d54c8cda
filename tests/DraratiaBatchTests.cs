/*
 * Runs DraratiaBatch.exe as a child process on clip lists written into a per-test temporary
 * folder, then checks its exit code, its combined console output and the TS files it writes. The
 * constructor copies the cutter into dir/cut and creates dir/lists. ClipList writes binary clip
 * lists of packet ranges into dir/lists. Run starts the batch program with quoted arguments and a
 * per-test socket variable. Packets computes the bytes a cut should produce, so each output can be
 * compared byte for byte. There are tests for the exit codes 0, 2, 10, 20 and 30.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace LannoLor.Tests
{
    /// <summary>
    /// DraratiaBatch.exe run as a process, with the cutter stand-in copied to a temporary folder.
    /// The tests that start the stand-in (collection "cutter") run one at a time.
    /// </summary>
    [Collection("cutter")]
    public class DraratiaBatchTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, and files
        /// from one test never meet another.
        /// </summary>
        readonly string dir = Files.TempFolder();
        readonly string cutter;
        /// <summary>
        /// The two files have different lengths and seeds, so their bytes differ, and any slice
        /// shows which file and packet it came from.
        /// </summary>
        readonly byte[] tsA = Files.TS(40, 1), tsB = Files.TS(30, 2);

        public DraratiaBatchTests()
        {
            // Copying the cutter also creates dir/cut, which TestMode and RefusedCutterOrList rely
            // on.
            cutter = Files.Cutter(dir);
            Directory.CreateDirectory(Path.Combine(dir, "lists"));
        }

        /// <summary>
        /// A clip list of packet ranges of one TS file.
        /// </summary>
        string ClipList(string name, string ts, params int[] ranges)
        {
            // The ranges are read as start/end pairs, and an odd trailing value is dropped by the
            // integer division. For example, (2, 5, 10, 12) gives two items, packets 2–5 and
            // 10–12, both pointing at the absolute path of the TS file.
            Item[] items = Enumerable.Range(0, ranges.Length / 2).Select(i => new Item
            {
                Path = Path.Combine(dir, ts), StartPacket = (ulong)ranges[2 * i], EndPacket = (ulong)ranges[2 * i + 1]
            }).ToArray();
            // Returns the full path of the list in dir/lists, which RunWithError joins into its
            // list file.
            return Files.Write(Path.Combine(dir, "lists"), name, Files.ClipList(items));
        }

        static byte[] Packets(byte[] ts, int start, int end)
        {
            // The end packet is exclusive. Packets(ts, 2, 5) takes bytes 376 through 939, which
            // are packets 2, 3 and 4; the batch output is expected to match this.
            return ts.Skip(start * 188).Take((end - start) * 188).ToArray();
        }

        (int code, string output) Run(params string[] args)
        {
            // Each argument is wrapped in quotes, so a path with spaces stays one argument.
            ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DraratiaBatch.exe"),
                string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir
            };
            // Gives the child a socket path inside this test's folder.
            psi.EnvironmentVariables["DRARATIA_SOCKET"] = Path.Combine(dir, "cut.sock");
            using (Process p = Process.Start(psi))
            {
                // Both streams are read asynchronously before waiting. A child blocked on a full
                // stdout or stderr pipe would otherwise never exit.
                var stdout = p.StandardOutput.ReadToEndAsync();
                var stderr = p.StandardError.ReadToEndAsync();
                Assert.True(p.WaitForExit(120000), "DraratiaBatch did not end");
                // Stdout comes first, then stderr, so assertions on the combined text can't rely
                // on how lines from the two streams were interleaved.
                return (p.ExitCode, stdout.Result + stderr.Result);
            }
        }

        string Output(string name)
        {
            // The tests expect each output beside its list, named after it with the .ts extension.
            return Path.Combine(dir, "lists", name);
        }

        [Fact]
        public void Run_CutsEachClipListIntoItsOutput()
        {
            Files.Write(dir, "a.ts", tsA);
            Files.Write(dir, "b.ts", tsB);
            ClipList("a.bin", "a.ts", 2, 5, 10, 12);
            ClipList("b.bin", "b.ts", 0, 30);

            // /M names the cutter and /B names the folder of clip lists.
            var (code, output) = Run("/M", cutter, "/B", Path.Combine(dir, "lists"));

            Assert.Equal(0, code);
            // The normal-end message, 正常に終了, must be the last text printed.
            Assert.EndsWith("正常に終了", output.Trim());
            // The ranges of one list are joined in list order into a single output.
            Assert.Equal(Packets(tsA, 2, 5).Concat(Packets(tsA, 10, 12)), File.ReadAllBytes(Output("a.ts")));
            // The range 0–30 covers all 30 packets of tsB, so the whole file comes back unchanged.
            Assert.Equal(tsB, File.ReadAllBytes(Output("b.ts")));
        }

        [Fact]
        public void TestMode_ListsAndStartsNothing_LeavingClipBinOutWithFE()
        {
            // a.ts is never written, because test mode needs no source.
            ClipList("a.bin", "a.ts", 0, 1);
            // With /FE, the test expects Clip.bin to be skipped while b.bin in the same folder is
            // listed.
            File.Copy(Output("a.bin"), Path.Combine(dir, "cut", "Clip.bin"));
            File.Copy(Output("a.bin"), Path.Combine(dir, "cut", "b.bin"));

            var (code, output) = Run("/M", cutter, "/B", Path.Combine(dir, "cut"), "/T", "/FE");

            Assert.Equal(0, code);
            Assert.Contains("b.bin", output);
            Assert.DoesNotContain("Clip.bin", output);
            Assert.Contains("正常に終了", output);
            // Neither an output nor a cutter settings file may appear, which shows that nothing
            // was started.
            Assert.False(File.Exists(Path.Combine(dir, "cut", "b.ts")));
            Assert.False(File.Exists(Path.Combine(dir, "cut", "DraratiaCut.ini")));
        }

        [Fact]
        public void StartTime_WaitsUntilThen()
        {
            ClipList("a.bin", "a.ts", 0, 1);
            // The start is set 2 s ahead, but the /D text keeps only whole seconds.
            DateTime start = DateTime.Now.AddSeconds(2);

            Stopwatch watch = Stopwatch.StartNew();
            var (code, output) = Run("/M", cutter, "/B", Path.Combine(dir, "lists"), "/T", "/D", start.ToString("yyyy-MM-dd HH:mm:ss"));

            Assert.Equal(0, code);
            Assert.Contains("まで待機します", output);
            Assert.Single(output.Split('\n'), line => line.Contains(":")); // to a pipe: the start time, and no clock
            // The formatted time drops milliseconds. For example, a start of 10:00:02.700 becomes
            // 10:00:02, so the check compares against the truncated second.
            Assert.True(DateTime.Now >= start.AddMilliseconds(-start.Millisecond), "ended before the start time");
            // Truncation removes under 1 s from a 2 s lead, so the wait must last at least 1 s.
            Assert.True(watch.Elapsed.TotalSeconds >= 1);
        }

        [Fact]
        public void Sleep_AsksForTheSuspendStateAtTheEnd()
        {
            // The lists folder is empty here, so this checks that the sleep request is still made
            // at the end when nothing was cut.
            var (code, output) = Run("/M", cutter, "/B", Path.Combine(dir, "lists"), "/SL");

            Assert.Equal(0, code);
            Assert.Contains("SetSuspendState: hibernate", output);
        }

        [Fact]
        public void RefusedCutterOrList_ExitWithTheirCodes()
        {
            // A cutter path that doesn't exist ends with code 2.
            var (code, output) = Run("/M", Path.Combine(dir, "none.exe"));
            Assert.Equal(2, code);
            Assert.Contains("DraratiaCutterが見つかりません", output);

            (code, output) = Run("/M", Path.Combine(dir, "cut", "LannoLorClipConv.exe"));
            Assert.Equal(2, code);
            Assert.Contains("DraratiaCutterと認識できませんでした", output);

            ClipList("a.bin", "a.ts", 0, 1);
            // An existing output makes the run cancel with code 20, and the message names the
            // output's path.
            Files.Write(Path.Combine(dir, "lists"), "a.ts", "");
            (code, output) = Run("/M", cutter, "/B", Path.Combine(dir, "lists"));
            Assert.Equal(20, code);
            Assert.Contains("出力先が既に存在しているためキャンセルしました", output);
            Assert.Contains(Output("a.ts"), output);
        }

        /// <summary>
        /// a.bin names a missing TS file, so the cutter shows its Error dialog; b.bin cuts well.
        /// </summary>
        (int code, string output) RunWithError(string errorAction)
        {
            Files.Write(dir, "b.ts", tsB);
            // A list file holds one clip list per line, each joined by '|' to its output path.
            // Here /B gets that file instead of a folder.
            string list = Files.Write(dir, "list.txt", ClipList("a.bin", "missing.ts", 0, 1) + "|" + Output("a.ts") + "\n"
                + ClipList("b.bin", "b.ts", 0, 1) + "|" + Output("b.ts"));
            return Run("/M", cutter, "/B", list, errorAction);
        }

        [Fact]
        public void ErrorDialog_EE_StopsWithExitCode10()
        {
            var (code, output) = RunWithError("/EE");

            // /EE stops at the first error, so b.bin after a.bin is never cut.
            Assert.Equal(10, code);
            Assert.Contains("処理を中止します。", output);
            Assert.False(File.Exists(Output("a.ts")));
            Assert.False(File.Exists(Output("b.ts")));
        }

        [Fact]
        public void ErrorDialog_EC_GoesOnWithExitCode10()
        {
            // /EC goes on after the error and cuts b.bin, but still ends with code 10 and no
            // normal-end message.
            var (code, output) = RunWithError("/EC");

            Assert.Equal(10, code);
            Assert.Contains("DraratiaCutterでエラーが表示されました", output);
            Assert.DoesNotContain("正常に終了", output);
            Assert.Equal(Packets(tsB, 0, 1), File.ReadAllBytes(Output("b.ts")));
        }

        [Fact]
        public void ErrorDialog_EN_GoesOnWithExitCode0()
        {
            // /EN ignores the error dialog and ends with code 0.
            var (code, output) = RunWithError("/EN");

            Assert.Equal(0, code);
            Assert.Contains("正常に終了", output);
            Assert.True(File.Exists(Output("b.ts")));
        }

        [Fact]
        public void UnknownButtonCaption_ExitCode30()
        {
            ClipList("a.bin", "a.ts", 0, 1);

            // /C gives the caption of the button to press. No button captioned "Cut" exists, which
            // gives code 30.
            var (code, output) = Run("/M", cutter, "/B", Path.Combine(dir, "lists"), "/C", "Cut");

            Assert.Equal(30, code);
            Assert.Contains("Clippingボタンが見つかりませんでした", output);
        }
    }
}
