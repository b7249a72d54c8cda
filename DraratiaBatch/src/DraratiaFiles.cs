/*
 * Holds the path of the cutter executable and of the two files beside it that each job rewrites:
 * its ini and Clip.bin. CheckFiles validates the executable before any job runs. For each job,
 * RewriteOutput_And_CopyClipList writes the output path into the ini, puts the job's clip list in
 * place as Clip.bin, then reads one more ini setting. Ini values are read through the API wrapper
 * on each access, except IsEnableShowElapsedWindow, which keeps the value read during the last
 * rewrite.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace LannoLor
{
    /// <summary>
    /// 必要なファイルのパスを集約する
    /// </summary>
    public class DraratiaFiles
    {
        public const string DEFAULT_EXE_FILENAME = "DraratiaCut.exe";
        public DraratiaFiles(): this(DEFAULT_EXE_FILENAME)
        {
        }
        public DraratiaFiles(string exePath)
        {
            this.SetPath(exePath);
        }

        /// <summary>
        /// FileInfo resolves a relative path against the current directory, so ExePath is absolute
        /// and the ini and Clip.bin are taken from the exe's folder; calling this again, as /M
        /// does, moves all three.
        /// </summary>
        public void SetPath(string exePath)
        {
            FileInfo fi = new FileInfo(exePath);

            this.ExePath = fi.FullName;
            this.IniPath = System.IO.Path.Combine(fi.Directory.FullName, "DraratiaCut.ini");
            this.ClipBinPath = System.IO.Path.Combine(fi.Directory.FullName, "Clip.bin");
        }

        public string ExePath { get; private set; }
        public string IniPath { get; private set; }
        public string ClipBinPath { get; private set; }

        public string GOPFilePath
        {
            get
            {
                // Read afresh on each access; an absent key gives the empty default.
                return API.GetPrivateProfileString("FILE", "GOPF", String.Empty, this.IniPath).Trim();
            }
        }

        public static string GetStatusString(FileStatus status)
        {
            switch (status)
            {
                case FileStatus.Success:
                    return "OK";

                case FileStatus.NotFound:
                    return "DraratiaCutterが見つかりません";

                case FileStatus.NotEXE:
                    return "DraratiaCutterのパスがexeではありません";

                case FileStatus.NotDraratiaCutter:
                    return "DraratiaCutterと認識できませんでした";

                case FileStatus.NotSupportedVersion:
                    return "DraratiaCutterのバージョンが古いです";
            }
            return String.Empty;
        }

        public enum FileStatus
        {
            Success,
            NotFound,
            NotEXE,
            NotDraratiaCutter,
            NotSupportedVersion
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: existence, then the .exe extension,
        /// then the product name, then a minimum file version of 1.9.8.1.
        /// </summary>
        public FileStatus CheckFiles()
        {
            // check DraratiaCutter
            FileStatus status = DraratiaFiles.FileStatus.Success;

            if (!File.Exists(this.ExePath))
            {
                status = DraratiaFiles.FileStatus.NotFound;
            }
            else if (!Path.GetExtension(this.ExePath).Equals(
                ".exe", StringComparison.OrdinalIgnoreCase))
            {
                status = DraratiaFiles.FileStatus.NotEXE;
            }
            else
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(this.ExePath);
                Version version = new Version(
                    info.FileMajorPart, info.FileMinorPart,
                    info.FileBuildPart, info.FilePrivatePart
                    );

                if (info.ProductName != "Draratia Cutter")
                {
                    status = FileStatus.NotDraratiaCutter;
                }
                else if (version < new Version(1, 9, 8, 1))
                {
                    // バージョン情報のないものはここ
                    status = FileStatus.NotSupportedVersion;
                }
            }

            return status;
        }

        private bool _IsEnableShowElapsedWindow = false;
        public bool IsEnableShowElapsedWindow
        {
            get { return this._IsEnableShowElapsedWindow; }
        }

        public void RewriteOutputPath(string outputPath)
        {
            if (!API.WritePrivateProfileString("FILE", "OUTPUT", outputPath, this.IniPath))
            {
                // Throwing ends the run in Main's catch before the cutter is launched for this
                // job.
                throw new System.IO.IOException("INIファイルに書き込み出来ませんでした");
            }
        }

        public void CopyClipList(string newClipListPath)
        {
            FileInfo newClipListInfo = new FileInfo(newClipListPath);
            FileInfo ignoreClipListInfo = new FileInfo(this.ClipBinPath);

            // Full paths are compared ignoring case, so a job whose clip list already is Clip.bin
            // is not copied onto itself; otherwise Clip.bin is overwritten.
            if (!newClipListInfo.FullName.Equals(ignoreClipListInfo.FullName,
                    StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(newClipListPath, this.ClipBinPath, true);
            }
        }

        public void RewriteOutput_And_CopyClipList(
            Batch batch)
        {
            // The ini is written before the copy, so a failed ini write leaves Clip.bin untouched.
            RewriteOutputPath(batch.OutputPath);
            CopyClipList(batch.ClipListPath);

            // Any value other than "0" turns the flag on; a missing key reads as "0".
            this._IsEnableShowElapsedWindow = "0" != API.GetPrivateProfileString("FILE", "OUTTIME", "0", this.IniPath);
        }
    }
}
