using System;
using System.IO;
using System.Linq;
using Xunit;

namespace LannoLor.Tests
{
    public class BatchesTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        readonly string dir = Files.TempFolder();

        [Fact]
        public void Options_Analyze_ReadsEachSwitch()
        {
            // With no switches, the cutter is looked for in the current directory, and the batch
            // source is the current directory.
            Options defaults = Options.Analyze(new string[0]);
            Assert.Equal(Path.GetFullPath("DraratiaCut.exe"), defaults.DraratiaFiles.ExePath);
            Assert.Equal(Environment.CurrentDirectory, defaults.BatchPath);
            Assert.Equal("Clpping", defaults.ClippingButtonText);
            Assert.True(defaults.IncludeClipBin);

            string exe = Path.Combine(dir, "cut", "DraratiaCut.exe");
            // A word that is not a switch ("ignored") is passed over, and switch letters match in
            // any case. /D takes date and time as one argument.
            Options o = Options.Analyze(new[] { "ignored", "/m", exe, "/B", "list.txt", "/T", "/D", "2030-01-02 03:04:05",
                "/SLEEP", "/C", "Cut", "/EE", "/FE" });
            Assert.Equal(exe, o.DraratiaFiles.ExePath);
            // The ini and Clip.bin paths follow the folder of the /M executable.
            Assert.Equal(Path.Combine(dir, "cut", "DraratiaCut.ini"), o.DraratiaFiles.IniPath);
            Assert.Equal(Path.Combine(dir, "cut", "Clip.bin"), o.DraratiaFiles.ClipBinPath);
            Assert.Equal("list.txt", o.BatchPath);
            Assert.True(o.IsTest);
            Assert.Equal(new DateTime(2030, 1, 2, 3, 4, 5), o.StartTime);
            Assert.Equal(Options.Power.Sleep, o.PowerAtFinish);
            Assert.Equal("Cut", o.ClippingButtonText);
            Assert.Equal(Options.ErrorActionEnum.Exit, o.ErrorAction);
            Assert.False(o.IncludeClipBin);

            Assert.Equal(Options.Power.Standby, Options.Analyze(new[] { "/ST" }).PowerAtFinish);
            Assert.Equal(Options.Power.None, Options.Analyze(new[] { "/S" }).PowerAtFinish);
            Assert.Equal(Options.ErrorActionEnum.Continue, Options.Analyze(new[] { "/EC" }).ErrorAction);
            // When switches conflict, the last one wins.
            Assert.Equal(Options.ErrorActionEnum.None, Options.Analyze(new[] { "/EE", "/EN" }).ErrorAction);
            Assert.True(Options.Analyze(new[] { "/FE", "/FI" }).IncludeClipBin);
            // A value switch at the end throws IndexOutOfRangeException rather than a message.
            Assert.Throws<IndexOutOfRangeException>(() => Options.Analyze(new[] { "/B" }));
        }

        [Fact]
        public void ReadBatchFile_Folder_TakesEachBinWithATsBesideIt()
        {
            Files.Write(dir, "b.bin", "");
            Files.Write(dir, "a.bin", "");
            Files.Write(dir, "a.binx", "");
            Files.Write(dir, "a.ts", "");

            // The spaces around the path are trimmed. In a folder, each *.bin gets an output path
            // with the same name and .ts beside it, whether or not that .ts exists. a.binx is not
            // taken.
            Batches batches = Batches.ReadBatchFile(" " + dir + " ");

            Assert.Equal(new[] { "a.bin|a.ts", "b.bin|b.ts" },
                batches.List.Select(b => Path.GetFileName(b.ClipListPath) + "|" + Path.GetFileName(b.OutputPath)).OrderBy(s => s));
            Assert.True(batches.List.All(b => Path.GetDirectoryName(b.OutputPath) == dir));
            // A path that does not exist gives an empty list, not an exception.
            Assert.Empty(Batches.ReadBatchFile(Path.Combine(dir, "none")).List);
        }

        [Fact]
        public void ReadBatchFile_ListFile_ReadsQuotedPairsAndSkipsShortLines()
        {
            // Each row is "clip list|output". The quotes and spaces around each field are trimmed,
            // rows with fewer than two fields are skipped, and fields after the second are
            // ignored.
            string list = Files.Write(dir, "list.txt", " \"/rec/a b.bin\" | \"/out/a b.ts\" \nshort line\n\n/rec/c.bin|/out/c.ts|extra\n");

            Batches batches = Batches.ReadBatchFile(list);

            Assert.Equal(new[] { "/rec/a b.bin", "/rec/c.bin" }, batches.List.Select(b => b.ClipListPath));
            Assert.Equal(new[] { "/out/a b.ts", "/out/c.ts" }, batches.List.Select(b => b.OutputPath));
        }

        [Fact]
        public void CheckList_StopsAtTheFirstFailingCategory()
        {
            string a = Files.Write(dir, "a.bin", ""), b = Path.Combine(dir, "b.bin");
            string existing = Files.Write(dir, "done.ts", ""), output = Path.Combine(dir, "new.ts");
            // The rows are built so that each check fails in turn as files are added or removed.
            string list = Files.Write(dir, "list.txt", string.Join("\n",
                a + "|" + output, b + "|" + existing, a + "|" + existing, a + "|" + output, a + "|" + output));

            Batches.CheckResult result = Batches.ReadBatchFile(list).CheckList();
            // Only the missing clip list is reported. The later checks are not run once this one
            // fails.
            Assert.Equal(Batches.CheckResult.FileCheckStatus.NotList, result.Status);
            Assert.Equal(new[] { b }, result.ErrorFiles);

            Files.Write(dir, "b.bin", "");
            result = Batches.ReadBatchFile(list).CheckList();
            Assert.Equal(Batches.CheckResult.FileCheckStatus.Exists, result.Status);
            // An existing output is listed once for each row that names it.
            Assert.Equal(new[] { existing, existing }, result.ErrorFiles);

            File.Delete(existing);
            result = Batches.ReadBatchFile(list).CheckList();
            Assert.Equal(Batches.CheckResult.FileCheckStatus.Double, result.Status);
            // Each repeat after the first is listed. existing appears twice and is listed once;
            // output appears three times and is listed twice.
            Assert.Equal(new[] { existing, output, output }, result.ErrorFiles);

            File.WriteAllText(list, a + "|" + output);
            Assert.Equal(Batches.CheckResult.FileCheckStatus.Success, Batches.ReadBatchFile(list).CheckList().Status);
        }

        [Fact]
        public void RewriteOutput_And_CopyClipList_KeepsTheRestOfTheIni()
        {
            // OUTPUT appears in two sections. Only the one under [file] may change.
            string ini = Files.Write(dir, "DraratiaCut.ini",
                "[General]\r\nOUTPUT=keep.ts\r\n\r\n[file]\r\nGOPF= /gop \r\noutput=old.ts\r\nOUTTIME=1\r\n\r\n[Other]\r\nX=1\r\n");
            string clipList = Files.Write(dir, "new.bin", Files.ClipList(new Item { Path = "/rec/a.ts" }));
            DraratiaFiles files = new DraratiaFiles(Path.Combine(dir, "DraratiaCut.exe"));

            files.RewriteOutput_And_CopyClipList(new Batch { ClipListPath = clipList, OutputPath = "/out/new.ts" });

            // The section and key match in any case. The key is rewritten in place as "OUTPUT",
            // and the other lines keep their order.
            Assert.Equal("[General]\r\nOUTPUT=keep.ts\r\n\r\n[file]\r\nGOPF= /gop \r\nOUTPUT=/out/new.ts\r\nOUTTIME=1\r\n\r\n[Other]\r\nX=1\r\n",
                File.ReadAllText(ini));
            // The GOPF value is trimmed: " /gop " becomes "/gop".
            Assert.Equal("/gop", files.GOPFilePath);
            // Read from OUTTIME=1.
            Assert.True(files.IsEnableShowElapsedWindow);
            Assert.Equal(File.ReadAllBytes(clipList), File.ReadAllBytes(files.ClipBinPath));

            // A new key goes to the end of its section, a new section to the end of the file.
            API.WritePrivateProfileString("Other", "Y", "2", ini);
            API.WritePrivateProfileString("New", "Z", "3", ini);
            Assert.EndsWith("[Other]\r\nX=1\r\nY=2\r\n[New]\r\nZ=3\r\n", File.ReadAllText(ini));
            Assert.Equal("none", API.GetPrivateProfileString("Other", "Z", "none", ini));
        }
    }
}
