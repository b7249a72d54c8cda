/*
 * Runs one clip-list job by driving the external cutter through its window. The public Action
 * passes itself to the static Action. That method writes the output path into the cutter's ini and
 * copies the clip list over Clip.bin, then starts the exe and wraps its main window in
 * DraratiaWindow. It clicks the clipping button, waits for the work to end and closes the process.
 * Problems are printed and recorded in Environment.ExitCode; a failure that ends the job returns
 * false, which stops the remaining jobs in Main.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace LannoLor
{
    public class Batch
    {
        public string ClipListPath { get; set; }
        public string OutputPath { get; set; }

        /// <summary>
        /// バッチ処理の開始
        /// </summary>
        /// <returns>エラーなく実施した場合 True</returns>
        public bool Action(Options option)
        {
            return Action(this, option);
        }

        /// <summary>
        /// バッチ処理
        /// </summary>
        /// <param name="batch"></param>
        /// <returns>エラーなく実施した場合 True</returns>
        private static bool Action(Batch batch, Options option)
        {
            Console.WriteLine(" -> " + batch.OutputPath);

            // Starts true and never goes from false back to true; each branch that makes it false
            // also sets ExitCode, so the caller can still tell which failure ended the run.
            bool result = true;

            // [START] ini書き込み
            option.DraratiaFiles.RewriteOutput_And_CopyClipList(batch);
            // [END] ini書き込み

            // [START] Murdoc起動
            ProcessStartInfo p_info
                = new ProcessStartInfo(option.DraratiaFiles.ExePath);

            // The cutter is started with no arguments and picks up the output path and Clip.bin
            // written just above, so those writes must come first.
            Process process = new Process();
            process.StartInfo = p_info;
            process.Start();
            // Waits until the window exists so DraratiaWindow can find its controls.
            process.WaitForInputIdle();

            // [END] Murdoc起動
            DraratiaWindow host = new DraratiaWindow(process, option.ClippingButtonText);

            // [START] Murdoc操作
            if (host.hClippingButton == IntPtr.Zero)
            {
                // Without the button handle no click can be sent, so the job fails here; the
                // process is still closed below.
                Console.WriteLine("Clippingボタンが見つかりませんでした");
                Environment.ExitCode = (int)ErrorLevel.WorkError;
                result = false;
            }
            else
            {
                // Gets the first dialog result that the watcher thread saw while the click was
                // being handled, or NotFound if none appeared.
                WorkDialogResult status = ClickClippingButton(host, option);

                switch (status)
                {
                    // An Info dialog that was seen and closed during the click counts as the work
                    // being done, so no polling follows.
                    case WorkDialogResult.DialogClose:
                        break;

                    case WorkDialogResult.DraratiaError:
                    case WorkDialogResult.WorkError:
                        result = CheckContinue(status, option.ErrorAction);
                        break;


                    // No dialog yet means the work is still running. The loop polls once a second,
                    // closing any dialog that appears, until the button shows the configured
                    // caption again and is enabled.
                    case WorkDialogResult.NotFound:
                        do
                        {
                            Thread.Sleep(1000);

                            status = host.WorkDialog();

                            if (status == WorkDialogResult.DraratiaError
                                || status == WorkDialogResult.WorkError)
                            {
                                result = CheckContinue(status, option.ErrorAction);
                                // This break leaves only the do-while; the break after the loop
                                // then ends the switch.
                                break;
                            }

                        } while (host.ClippingButtonText != option.ClippingButtonText
                                 || !host.ClippingButtonEnabled);

                        break;
                }
            }
            // [END] Murdoc操作

            Thread.Sleep(1000);

            // [START] Draratia 終了
            process.CloseMainWindow();
            // CloseMainWindow only asks the window to close. If the process is still alive after
            // 10 seconds the job fails, and Dispose below does not kill it.
            if (!process.WaitForExit(10000))
            {
                Console.WriteLine("閉じることが出来ませんでした");
                Environment.ExitCode = (int)ErrorLevel.WorkError;
                result = false;
            }
            // [END] Murdoc終了
            process.Dispose();

            return result;
        }

        /// <summary>
        /// エラー時(警告、致命的エラー)
        /// に継続オプションなら True, 異常終了オプションなら False
        /// </summary>
        /// <param name="workresult"></param>
        private static bool CheckContinue(WorkDialogResult workresult,
            Options.ErrorActionEnum errorAction)
        {
            // WorkError always stops the run; DraratiaError stops only under ErrorAction.Exit.
            switch (workresult)
            {
                case WorkDialogResult.DialogClose:
                    return true;

                case WorkDialogResult.WorkError:
                    Console.WriteLine("DraratiaCutterが想定外の動作をしています");
                    Environment.ExitCode = (int)ErrorLevel.WorkError;
                    return false;

                case WorkDialogResult.DraratiaError:
                    Console.WriteLine("DraratiaCutterでエラーが表示されました");
                    // With ErrorAction.None the error is printed but ExitCode is left alone and
                    // the job carries on; Continue also carries on but records DraratiaError as
                    // the exit code.
                    if (errorAction != Options.ErrorActionEnum.None)
                    {
                        Environment.ExitCode = (int)ErrorLevel.DraratiaError;
                    }
                    if (errorAction == Options.ErrorActionEnum.Exit)
                    {
                        Console.WriteLine("処理を中止します。");
                        return false;
                    }
                    else
                    {
                        return true;
                    }

                default:
                    return true;
            }
        }

        /// <summary>
        /// Clipping ボタンをクリック
        /// 
        /// クリックした結果ボタンが押せなくなった
        /// または
        /// ダイアログ表示を検出したとき or Errorを検知したときに
        /// ループを抜けて処理を戻す
        /// </summary>
        /// <param name="mw"></param>
        private static WorkDialogResult ClickClippingButton(
            DraratiaWindow mw, Options option)
        {
            // Captured by the delegate below, so setting it on this thread ends the watcher's
            // polling loop.
            bool dialogcheck = false; //dialog thread quit

            // Clippingボタンを押した直後の一瞬のダイアログ(量が少ないとき)を捕まえるため
            // スレッドでダイアログを待機する
            ParameterizedThreadStart d = delegate(object param)
            {
                object[] p = (object[])param;
                DraratiaWindow mw2 = (DraratiaWindow)p[0];

                // Polls every 100 ms; the first result other than NotFound is stored and ends the
                // thread, so at most one dialog result is reported.
                while (!dialogcheck)
                {
                    Thread.Sleep(100);
                    WorkDialogResult working = mw2.WorkDialog();
                    if (working != WorkDialogResult.NotFound)
                    {
                        p[2] = working;
                        break;
                    }
                }
            };

            // Slot 2 starts as NotFound and is overwritten only when the watcher sees a dialog, so
            // that value is returned when none appeared.
            object[] parameters = new object[] {
                mw, option, WorkDialogResult.NotFound
            };

            Thread getDialog = new Thread(d);
            getDialog.IsBackground = true;
            getDialog.Start(parameters); //dialog start

            // The click messages are sent synchronously, so this returns only after the cutter has
            // handled the press. The watcher runs meanwhile and can catch a dialog that opens and
            // closes during that time.
            mw.ClickClipButton(); //draratia clipping start
            dialogcheck = true; //stop dialog thread
            // Join makes sure the watcher has finished writing slot 2 before it is read.
            getDialog.Join();

            return (WorkDialogResult)parameters[2];
        }
    }
}
