/*
 * Parses the command line into the settings for one run, starting from defaults. By default the
 * exe is DraratiaCut.exe, the batch path is the current directory, there is no start time and no
 * power action, ErrorAction is None and Clip.bin is included. Analyze reads switches left to
 * right, so a later switch overrides an earlier one. The result is used by Main, Batches and each
 * Batch.Action.
 */
using System;

namespace LannoLor
{
    public class Options
    {
        /// <summary>
        /// Also the default for the one-argument DraratiaWindow constructor; /C changes only the
        /// instance field.
        /// </summary>
        public static string DefaultClippingButtonText = "Clpping";

        /// <summary>
        /// Built from the bare exe name, which is resolved against the current directory when
        /// Options is created.
        /// </summary>
        public DraratiaFiles DraratiaFiles = new DraratiaFiles();

        public string ClippingButtonText = DefaultClippingButtonText;
        /// <summary>
        /// When this is a folder, ReadBatchFile takes every .bin in it as a job.
        /// </summary>
        public string BatchPath = Environment.CurrentDirectory;


        public bool IncludeClipBin = true;
        public bool IsTest = false;
        /// <summary>
        /// MinValue means no wait, since it is never later than now.
        /// </summary>
        public DateTime StartTime = DateTime.MinValue;

        public Power PowerAtFinish = Power.None;
        public enum Power
        {
            None,
            Sleep,
            Standby
        }


        /// <summary>
        /// None prints cutter errors but leaves ExitCode alone and keeps going; see CheckContinue.
        /// </summary>
        public ErrorActionEnum ErrorAction = ErrorActionEnum.None;
        public enum ErrorActionEnum
        {
            None,
            Continue,
            Exit
        }

        /// <summary>
        /// 入力されたオプションを取得
        /// 不正なオプションは規定値を取得する
        /// </summary>
        /// <param name="args"></param>
        public static Options Analyze(string[] args)
        {
            Options option = new Options();

            for (int i = 0; i < args.Length; i++)
            {
                // Only the first two characters pick a switch; arguments not starting with a slash
                // are ignored, and an empty argument or a lone slash throws, ending the run in
                // Main's catch.
                if (args[i][0] == '/')
                {
                    // Letters are matched ignoring case; an unknown letter is ignored.
                    switch (Char.ToUpper(args[i][1]))
                    {
                        case 'M':
                            // Switches that take a value read the next argument and skip over it;
                            // if it is missing, the index passes the end of the array and throws.
                            i++;
                            // SetPath moves the ini and Clip.bin paths along with the exe.
                            option.DraratiaFiles.SetPath(args[i]);
                            break;

                        case 'B':
                            i++;
                            option.BatchPath = args[i];
                            break;

                        case 'T':
                            option.IsTest = true;
                            break;

                        case 'D':
                            i++;
                            // Parsed with the current culture's date format.
                            option.StartTime = DateTime.Parse(args[i]);
                            break;

                        // Matched by prefix, so /SLEEP also selects Sleep; /S alone or with
                        // another letter leaves the setting unchanged.
                        case 'S':
                            if (args[i].StartsWith(
                                "/SL",
                                StringComparison.OrdinalIgnoreCase))
                            {
                                option.PowerAtFinish = Power.Sleep;

                            }
                            else if (args[i].StartsWith(
                                "/ST",
                                StringComparison.OrdinalIgnoreCase))
                            {
                                option.PowerAtFinish = Power.Standby;
                            }
                            break;

                        case 'C':
                            i++;
                            option.ClippingButtonText = args[i];
                            break;

                        // The same prefix scheme: /EC continue, /EE exit, /EN none; anything else
                        // leaves the setting unchanged.
                        case 'E':
                            if (args[i].StartsWith(
                                "/EC",
                                StringComparison.OrdinalIgnoreCase))
                            {
                                option.ErrorAction = ErrorActionEnum.Continue;

                            }
                            else if (args[i].StartsWith(
                                "/EE",
                                StringComparison.OrdinalIgnoreCase))
                            {
                                option.ErrorAction = ErrorActionEnum.Exit;
                            }
                            else if (args[i].StartsWith(
                                "/EN",
                                StringComparison.OrdinalIgnoreCase))
                            {
                                option.ErrorAction = ErrorActionEnum.None;
                            }
                            break;

                        // /FE drops the job whose clip list is the configured Clip.bin; /FI
                        // restores the default of keeping it.
                        case 'F':
                            if (args[i].StartsWith(
                                "/FI",
                                StringComparison.OrdinalIgnoreCase))
                            {
                                option.IncludeClipBin = true;

                            }
                            else if (args[i].StartsWith(
                                "/FE",
                                StringComparison.OrdinalIgnoreCase))
                            {
                                option.IncludeClipBin = false;
                            }
                            break;
                    } // switch
                } // if
            }

            return option;
        }

    }
}
