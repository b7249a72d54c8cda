/*
 * Starts the copied cutter as a child process and drives it with text commands on its standard
 * input, such as open, add, select and close. It then waits for the exact lines the cutter prints,
 * while DraratiaWindow reads and controls the same cutter. Start keeps the last process in a field
 * and collects its output into a shared list on a reader thread, so Start or Cutter must run
 * before Do or WaitFor. The constructor writes the cutter's settings file naming an output file
 * and a GOP folder, and Dispose kills whatever still runs from the test folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LannoLor.ClipConv;
using Xunit;

namespace LannoLor.Tests
{
    /// <summary>
    /// The tool's jobs: DraratiaWindow on a started cutter stand-in, driven by the stand-in's
    /// standard input as a user would; and LannoLor.exe itself under xvfb-run.
    /// </summary>
    [Collection("cutter")]
    public class ToolTests : IDisposable
    {
        readonly string dir = Files.TempFolder();
        readonly string cutter, sock;
        /// <summary>
        /// Filled on the output reader's thread, so every access locks it.
        /// </summary>
        readonly List<string> printed = new List<string>();
        /// <summary>
        /// Do writes to this process, so a test must start one first.
        /// </summary>
        Process process;

        public ToolTests()
        {
            cutter = Files.Cutter(dir);
            Directory.CreateDirectory(Path.Combine(dir, "gop"));
            // OUTPUT gives the initial output path checked in ListWatch, and GOPF is the folder
            // where the seek test puts its GOP file.
            Files.Write(Path.Combine(dir, "cut"), "DraratiaCut.ini", "[FILE]\r\nOUTPUT=" + Path.Combine(dir, "old.ts") + "\r\nGOPF=" + Path.Combine(dir, "gop") + "\r\n");
            sock = Path.Combine(dir, "cut.sock");
            Environment.SetEnvironmentVariable("DRARATIA_SOCKET", sock); // for the Win32 stand-in in this process
        }

        public void Dispose()
        {
            // pkill -f matches full command lines. The cutter's path and the tool's arguments both
            // contain the test folder, so both end here even after a failed test.
            Process.Start("pkill", "-f " + dir).WaitForExit();
        }

        /// <summary>
        /// Starts a program with its standard output collected and its standard input ours to write.
        /// </summary>
        Process Start(string program, string args, string folder)
        {
            ProcessStartInfo psi = new ProcessStartInfo(program, args)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = folder
            };
            psi.EnvironmentVariables["DRARATIA_SOCKET"] = sock;
            process = Process.Start(psi);
            // The handler is attached before BeginOutputReadLine, so no line is missed. A null
            // Data marks the end of the stream and is not stored.
            process.OutputDataReceived += (s, e) => { lock (printed) { if (e.Data != null) { printed.Add(e.Data); } } };
            process.BeginOutputReadLine();
            return process;
        }

        /// <summary>
        /// The cutter stand-in, and the DraratiaWindow on it with the files that the tool hands it.
        /// </summary>
        DraratiaWindow Cutter()
        {
            DraratiaWindow mw = new DraratiaWindow(Start(cutter, string.Empty, dir));
            mw.DraratiaFiles = new DraratiaFiles(cutter);
            return mw;
        }

        /// <summary>
        /// A user's line to the stand-in; waits for the line it prints.
        /// </summary>
        void Do(string command, string expected)
        {
            process.StandardInput.WriteLine(command);
            // Flushing sends the line now, not when the buffer fills.
            process.StandardInput.Flush();
            WaitFor(expected);
        }

        void WaitFor(string line)
        {
            // Polls every 100 ms, up to 300 times, so each wait lasts about 30 s at most.
            for (int i = 0; i < 300 && !Printed(line); i++)
            {
                Thread.Sleep(100);
            }
            // The failure message lists everything printed so far, to show what the cutter did
            // print.
            Assert.True(Printed(line), "not printed: " + line + "\n" + string.Join("\n", printed));
        }

        bool Printed(string line)
        {
            // Whole lines are matched exactly, not as substrings.
            lock (printed) { return printed.Contains(line); }
        }

        string TwoRows()
        {
            string ts = Path.Combine(dir, "show.ts");
            Do("open " + ts, "open " + ts);
            // The cutter echoes times with three-digit milliseconds and the file name in
            // parentheses, so "15.5" comes back as 15.500.
            Do("add 00:00:05 00:00:15.5", "add 00:00:05.000 - 00:00:15.500 (show.ts)");
            Do("add 00:00:20 00:00:30", "add 00:00:20.000 - 00:00:30.000 (show.ts)");
            return ts;
        }

        [Fact]
        public void SaveClip_WritesTheCuttersRowsAsClipItems()
        {
            DraratiaWindow mw = Cutter();
            string bin = Path.Combine(dir, "show.bin");
            // Saving before any row exists gives NoList.
            Assert.Equal(DraratiaWindow.SaveResult.NoList, mw.SaveClip(bin));

            string ts = TwoRows();
            Assert.Equal(DraratiaWindow.SaveResult.Success, mw.SaveClip(bin));

            ClipItem[] items = ClipFile.Load(bin).Items;
            Assert.Equal(new[] { ts, ts }, items.Select(i => i.FilePath));
            // PTS counts 90 kHz ticks: 5 s is 450000, 20 s is 1800000, 15.5 s is 1395000 and 30 s
            // is 2700000.
            Assert.Equal(new ulong[] { 450000, 1800000 }, items.Select(i => i.PTSStart));
            Assert.Equal(new ulong[] { 1395000, 2700000 }, items.Select(i => i.PTSEnd));
            Assert.All(items, i => Assert.Equal(188u, i.PacketSize));
            // Saving over an existing file still succeeds.
            Assert.Equal(DraratiaWindow.SaveResult.Success, mw.SaveClip(bin)); // over the file saved before
        }

        [Fact]
        public void SeekPTSByList_MovesTheSliderToTheGopIndexOfTheSelectedRow()
        {
            // The GOP file is named after the TS file plus ".txt". Its entries sit at 0, 10, 20
            // and 30 s, so they are indices 0 through 3.
            Files.Write(Path.Combine(dir, "gop"), "show.ts.txt", "TS_CUT\n0,0,0,0,10\n0,0,0,900000,20\n0,0,0,1800000,20\n0,0,0,2700000,20\nLast,100\n");
            DraratiaWindow mw = Cutter();
            TwoRows();
            Assert.True(mw.CanSeek);

            Do("select 1", "select 1");
            // Row 1 runs from 20 to 30 s. true seeks to its start, index 2, and false seeks to its
            // end, index 3.
            mw.SeekPTSByList(true);
            WaitFor("seek 2");
            mw.SeekPTSByList(false);
            WaitFor("seek 3");

            Do("select -1", "select -1");
            // Row −1 means no row is selected, which must throw with the message shown.
            Assert.Equal("リストが選択されてません", Assert.Throws<ApplicationException>(() => mw.SeekPTSByList(true)).Message);
        }

        [Fact]
        public void GopQuestion_IsFoundAndAnsweredByItsButton()
        {
            DraratiaWindow mw = Cutter();
            TwoRows();

            // Adding the rows should leave exactly one dialog, captioned "question". FindDialogs
            // maps each handle to its caption.
            IntPtr question = mw.FindDialogs().Single(d => d.Value == "question").Key;
            IntPtr yes = API.GetDlgItem(question, 1093);
            // A button-down followed by a button-up makes a full click sent as messages, without
            // moving the mouse.
            API.SendMessage(yes, API.WM_LBUTTONDOWN, IntPtr.Zero, IntPtr.Zero);
            API.SendMessage(yes, API.WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);

            WaitFor("question YES");
            Assert.Empty(mw.FindDialogs());
        }

        [Fact]
        public void ListWatch_ReadsTheRowsAndTheSourceAndRenamesTheOutput()
        {
            DraratiaWindow mw = Cutter();
            string ts = TwoRows();

            List<ListData> rows = mw.GetListData();
            Assert.Equal(new[] { TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(20) }, rows.Select(r => r.Start));
            Assert.Equal(new[] { TimeSpan.FromSeconds(15.5), TimeSpan.FromSeconds(30) }, rows.Select(r => r.End));
            Assert.All(rows, r => Assert.Equal("show.ts", r.File));
            Assert.Equal(ts, mw.OriginalPath);
            Assert.False(mw.HasForcusNewPath);

            Assert.Equal(Path.Combine(dir, "old.ts"), mw.OutputPath);
            // Setting the property makes the cutter print its new output. The test waits for that
            // line before reading the value back.
            mw.OutputPath = Path.Combine(dir, "show.ts");
            WaitFor("output " + Path.Combine(dir, "show.ts"));
            Assert.Equal(Path.Combine(dir, "show.ts"), mw.OutputPath);

            mw.ClickClearButton();
            Assert.Equal(0, mw.ListCount);
        }

        [Fact]
        public void Tool_StartsTheCutterWithItsSettingsAndWritesThemWhenTheCutterCloses()
        {
            string tool = Directory.CreateDirectory(Path.Combine(dir, "tool")).FullName;
            // Every program and shared library from the test folder is copied, so the tool runs
            // from its own folder with its settings file beside it.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory)
                .Where(f => f.EndsWith(".exe") || f.EndsWith(".so")))
            {
                File.Copy(file, Path.Combine(tool, Path.GetFileName(file)));
            }
            string ini = Files.Write(tool, "LannoLor.ini", "[Setting]\r\nLeft=30\r\nTop=40\r\nMark=A|B\r\nIsMarkAfter=1\r\nAutoListClear=0\r\n"
                + "AutoRename=1\r\nGOPQuestion=YES\r\nMinimumMinute=3\r\n");

            // xvfb-run -a picks a free display, so the window can open without a screen. /M points
            // the tool at the copied cutter.
            Start("xvfb-run", "-a mono LannoLor.exe /M " + cutter, tool);
            string ts = Path.Combine(dir, "show.ts");
            // Opening a file makes the cutter ask its question. The test expects the tool to
            // answer YES, as GOPQuestion says, and then, with AutoRename=1, to set the output to
            // the opened file.
            Do("open " + ts, "question YES");
            WaitFor("output " + ts);
            process.StandardInput.WriteLine("close");
            process.StandardInput.Flush();

            // Closing the cutter must end the tool within 60 s.
            Assert.True(process.WaitForExit(60000), "the tool did not close with the cutter");
            string[] lines = File.ReadAllLines(ini);
            // The settings read at start must all be written back unchanged, along with ExePath
            // set to the cutter passed with /M.
            foreach (string setting in new[] { "Left=30", "Top=40", "Mark=A|B", "IsMarkAfter=1", "AutoListClear=0", "AutoRename=1", "GOPQuestion=YES",
                "MinimumMinute=3", "ExePath=" + cutter })
            {
                Assert.Contains(setting, lines);
            }
        }
    }
}
