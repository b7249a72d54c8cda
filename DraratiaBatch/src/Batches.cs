/*
 * Builds the list of jobs and checks it before anything is launched. ReadBatchFile accepts a
 * folder or a text file. In a folder, each .bin becomes a job that writes a .ts of the same name
 * beside it. In a text file, each line holds a clip list and an output separated by a bar. Each
 * check property scans the list afresh against the file system. CheckList runs them in a fixed
 * order and stops at the first that finds anything, so Main can refuse the whole run before the
 * cutter starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LannoLor
{
    public class Batches
    {
        /// <summary>
        /// Exposed directly so Main can remove entries; the private constructor means code outside
        /// this class gets instances only from ReadBatchFile.
        /// </summary>
        private List<Batch> _List = new List<Batch>();
        public List<Batch> List
        {
            get { return this._List; }
        }
        private Batches()
        {
        }

        /// <summary>
        /// バッチファイルを配列形式で取得します
        /// </summary>
        /// <param name="batchPath"></param>
        /// <returns></returns>
        public static Batches ReadBatchFile(string batchPath)
        {
            Batches batches = new Batches();
             // Surrounding spaces are removed before the path is tested; a path that is neither a
             // folder nor a file gives an empty list, and no job runs.
             batchPath = batchPath.Trim();

            // フォルダ指定のときはフォルダ内の .bin をまとめて読み込む
            if (Directory.Exists(batchPath))
            {
                foreach (string binPath in Directory.GetFiles(
                    batchPath, "*.bin", SearchOption.TopDirectoryOnly))
                {
                    // Checked again because a three-letter pattern such as *.bin also matches
                    // longer extensions that begin with .bin, such as x.bin2.
                    if (Path.GetExtension(binPath).Equals(
                            ".bin", StringComparison.OrdinalIgnoreCase)
                        )
                    {
                        Batch b = new Batch();
                        b.ClipListPath = binPath;

                        // For example, x.bin in the folder gives the output x.ts in the same
                        // folder.
                        b.OutputPath
                            = Path.Combine(Path.GetDirectoryName(binPath),
                            Path.GetFileNameWithoutExtension(binPath) + ".ts"
                            );

                        batches.List.Add(b);
                    }
                }
            }

            // 一般向けのバッチファイルを開く
            else if (File.Exists(batchPath))
            {
                // Read with Encoding.Default unless the file starts with a byte order mark.
                using (StreamReader sr =
                        new StreamReader(batchPath, Encoding.Default))
                {
                    while (sr.Peek() != -1)
                    {
                        string line = sr.ReadLine();
                        // Each field is trimmed and one pair of enclosing double quotes removed;
                        // for example "x.bin" | "y.ts" gives ClipListPath x.bin and OutputPath
                        // y.ts.
                        string[] split = line.Split('|');
                        for (int i = 0; i < split.Length; i++)
                        {
                            split[i] = split[i].Trim();
                            if (split[i].StartsWith("\"") && split[i].EndsWith("\""))
                            {
                                split[i] = split[i].Substring(1, split[i].Length - 2);
                            }
                        }

                        // Lines with fewer than two fields, blank lines included, are skipped;
                        // fields after the second are ignored.
                        if (split.Length >= 2)
                        {
                            Batch b = new Batch();
                            b.ClipListPath = split[0];
                            b.OutputPath = split[1];

                            batches.List.Add(b);
                        }
                    }
                }
            }

            return batches;
        }

        /// <summary>
        /// 存在しないクリップリストの一覧
        /// </summary>
        public List<string> ClipListNotExists
        {
            get
            {
                // A new list is built on each read, from File.Exists at that moment.
                List<string> notExists = new List<string>();

                foreach (Batch b in this.List)
                {
                    if (!File.Exists(b.ClipListPath))
                    {
                        notExists.Add(b.ClipListPath);
                    }
                }

                return notExists;
            }
        }

        /// <summary>
        /// 既に出力先のファイルが存在しているクリップリストの一覧
        /// </summary>
        public List<string> OutputExists
        {
            get
            {
                List<string> exists = new List<string>();

                foreach (Batch b in this.List)
                {
                    if (File.Exists(b.OutputPath))
                    {
                        exists.Add(b.OutputPath);
                    }
                }

                return exists;
            }
        }

        /// <summary>
        /// 2回出力されるファイルパス
        /// </summary>
        public List<string> HasDoubleOutputPath
        {
            get
            {
                List<string> paths = new List<string>();

                // HashSetだとキーにインデックスが振られるので
                // 出力順を維持したい場合はこのように書く
                List<string> doublePaths = new List<string>();

                // Comparison is ordinal and case-sensitive, so paths that differ only in case or
                // form are not caught. Each further repeat is listed again, so outputs a, b, a, a
                // give [a, a].
                foreach (Batch b in this.List)
                {
                    if (paths.Contains(b.OutputPath))
                    {
                        doublePaths.Add(b.OutputPath);
                    }
                    paths.Add(b.OutputPath);
                }

                return doublePaths;
            }
        }

        /// <summary>
        /// Deletes each output that exists now; a path listed twice is deleted once, since
        /// File.Exists is false the second time.
        /// </summary>
        public void DeleteExists()
        {
            foreach (Batch b in this.List)
            {
                if (File.Exists(b.OutputPath))
                {
                    File.Delete(b.OutputPath);
                }
            }
        }

        /// <summary>
        /// A missing clip list is reported before an existing output, and both before a duplicate;
        /// only the first non-empty list ends up in ErrorFiles.
        /// </summary>
        public CheckResult CheckList()
        {
            CheckResult result = new CheckResult();

            result.ErrorFiles = ClipListNotExists;
            if (result.ErrorFiles.Count > 0)
            {
                result.Status = CheckResult.FileCheckStatus.NotList;
                return result;
            }
            result.ErrorFiles = OutputExists;
            if (result.ErrorFiles.Count > 0)
            {
                result.Status = CheckResult.FileCheckStatus.Exists;
                return result;
            }
            result.ErrorFiles = HasDoubleOutputPath;
            if (result.ErrorFiles.Count > 0)
            {
                result.Status = CheckResult.FileCheckStatus.Double;
                return result;
            }
            // On success ErrorFiles holds the empty list from the last check.
            return result;
        }

        public class CheckResult
        {
            /// <summary>
            /// Stays Success unless CheckList assigns another status.
            /// </summary>
            public FileCheckStatus Status = FileCheckStatus.Success;
            public enum FileCheckStatus
            {
                Success,
                NotList,
                Exists,
                Double
            }

            public static string GetStatusString(FileCheckStatus status)
            {
                switch (status)
                {
                    case FileCheckStatus.Success:
                        return "OK";
                    case FileCheckStatus.NotList:
                        return "ClipListが見つかりません";
                    case FileCheckStatus.Exists:
                        return "出力先が既に存在しているためキャンセルしました";
                    case FileCheckStatus.Double:
                        return "出力先が重複しているためキャンセルしました";
                }

                // Reached only for a value outside the four named ones, such as a cast integer.
                return String.Empty;
            }

            public string GetStatusString()
            {
                return GetStatusString(this.Status);
            }

            public List<string> ErrorFiles = new List<string>();
        }
    }
}
