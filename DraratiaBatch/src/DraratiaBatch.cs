/*
 * Runs the whole batch from the command line. It validates the cutter executable and reads the job
 * list, drops Clip.bin if asked, and rejects the run if any check fails. It then waits for an
 * optional start time, runs the jobs in order and may request a power state change. Every outcome
 * is reported through Environment.ExitCode, which the jobs also set on failure; any exception ends
 * the run with ErrorLevel.Unknown.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LannoLor
{
    class DraratiaBatch
    {
        static void Main(string[] args)
        {
            Environment.ExitCode = (int)ErrorLevel.Success;

            try
            {
                Options option = Options.Analyze(args);

                DraratiaFiles.FileStatus status = option.DraratiaFiles.CheckFiles();

                if (status != DraratiaFiles.FileStatus.Success)
                {
                    Console.WriteLine(DraratiaFiles.GetStatusString(status));
                    Environment.ExitCode = 2;
                    return;
                }

                Batches batches = Batches.ReadBatchFile(option.BatchPath);

                // 実行ファイルに出力オプションが無効だった場合はClip.binを除外する
                if (!option.IncludeClipBin)
                {
                    // Walks backwards so RemoveAt does not shift entries still to be visited; the
                    // match is an exact string compare, so a path written differently from the
                    // configured Clip.bin path stays in the list.
                    for (int i = batches.List.Count - 1; i >= 0; i--)
                    {
                        if (batches.List[i].ClipListPath == option.DraratiaFiles.ClipBinPath)
                        {
                            batches.List.RemoveAt(i);
                        }
                    }
                }

                // Runs after the Clip.bin filter, so a removed job cannot fail the checks.
                Batches.CheckResult checkBatches = batches.CheckList();

                if (checkBatches.Status != Batches.CheckResult.FileCheckStatus.Success)
                {
                    Console.WriteLine(checkBatches.GetStatusString());

                    foreach (string filepath in checkBatches.ErrorFiles)
                    {
                        Console.WriteLine(filepath);
                    }

                    Environment.ExitCode = (int)ErrorLevel.InputError;
                    return;
                }

                if (batches.List.Count > 0)
                {
                    // StartTime defaults to DateTime.MinValue, so without /D this wait is skipped.
                    if (option.StartTime > DateTime.Now)
                    {
                        Console.WriteLine(option.StartTime.ToString() + "まで待機します");

                        while (option.StartTime > DateTime.Now)
                        {
                            // Redraws the clock on the same console line once a second until the
                            // start time passes; output to a file or pipe has no cursor, so there
                            // it only waits.
                            if (!Console.IsOutputRedirected)
                            {
                                Console.SetCursorPosition(0, Console.CursorTop);
                                Console.Write(DateTime.Now.ToString());
                            }
                            Thread.Sleep(1000);
                        }

                        Console.WriteLine();
                    }

                    // Jobs run in list order and the first one that returns false stops the rest;
                    // under /T each clip list path is only printed.
                    foreach (Batch batch in batches.List)
                    {
                        Console.WriteLine(batch.ClipListPath);

                        if (!option.IsTest && !batch.Action(option))
                        {
                            break;
                        }
                    }
                }

                // Errors continued under ErrorAction.Continue leave a DraratiaError exit code, so
                // this message is then not printed even though every job ran.
                if (Environment.ExitCode == (int)ErrorLevel.Success)
                {
                    Console.WriteLine("正常に終了");
                }

                if (option.PowerAtFinish != Options.Power.None)
                {
                    // Also runs when a job failed, though not when the checks rejected the run;
                    // true is passed only for Sleep and false for Standby.
                    API.SetSuspendState(
                        option.PowerAtFinish == Options.Power.Sleep, false, false
                        );
                }
            }
            catch (Exception ex)
            {
                // Also catches option parsing errors, such as /M with no following argument, and
                // the IOException from RewriteOutputPath.
                Console.WriteLine(ex.Message);
                Environment.ExitCode = (int)ErrorLevel.Unknown;
                return;
            }
        }

    }
}
