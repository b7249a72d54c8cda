/*
 * Wraps the cutter's main window and drives it by sending Win32 messages to its child controls.
 * The constructor looks up each control once and stores the handle. Most controls are matched by
 * class and caption; the edit boxes and PTS labels are matched by style and size. A control that
 * is not found keeps IntPtr.Zero, and handles are not refreshed later. Clicks are sent as
 * button-down and button-up messages, and dialogs the cutter opens are found by title and closed
 * with their OK button. SaveClip uses a helper thread to fill in the save dialog while the calling
 * thread presses Save and then watches the file's write time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Threading;

namespace LannoLor
{
    public class DraratiaWindow : IWin32Window
    {
        // ctor

        public DraratiaWindow(Process process) : this(process, Options.DefaultClippingButtonText) { }

        public DraratiaWindow(Process process, string clippingButtonText)
        {
            _process = process;
            this.hWnd = process.MainWindowHandle;

            this.hSaveButton = API.FindWindowEx(this.Handle, IntPtr.Zero, "Button", "Save");
            // Matched by the caption from the options, so a button showing another caption leaves
            // this handle zero and Batch fails the job.
            this.hClippingButton = API.FindWindowEx(this.Handle, IntPtr.Zero, "Button", clippingButtonText);
            this.hDeleteButton = API.FindWindowEx(this.Handle, IntPtr.Zero, "Button", "×");
            this.hClearButton = API.FindWindowEx(this.Handle, IntPtr.Zero, "Button", "Clear");
            // The first ListBox child, whatever its caption, is the list that GetList reads.
            this.hListBox = API.FindWindowEx(this.Handle, IntPtr.Zero, "ListBox", null);
            this.hSlider1 = API.FindWindowEx(this.Handle, IntPtr.Zero, "msctls_trackbar32", "Slider1");

            FindPTSLabel();

            // Walks all Edit children by passing the previous handle as the start point; hidden
            // ones are ignored, and if several visible ones match, the last one found is kept.
            IntPtr hEdit = IntPtr.Zero;
            while (true)
            {
                hEdit = API.FindWindowEx(this.Handle, hEdit, "Edit", null);
                if (hEdit == IntPtr.Zero) { break; }

                uint style = (uint)API.GetWindowLong_Style(hEdit);
                if ((style & 0x10000000u) == 0x10000000u) // WS_VISIBLE
                {
                    if ((style & 0x800u) == 0x800u) // ES_READONLY
                    {
                        this.hOriginalTextBox = hEdit;
                    }
                    else
                    {
                        this.hOutputTextBox = hEdit;
                    }
                }

            }
        }

        private Process _process;
        public Process Process
        {
            get { return this._process; }
        }

        private IntPtr hWnd;
        public IntPtr Handle
        {
            get { return this.hWnd; }
        }

        /// <summary>
        /// hSaveButtion 取得、設定
        /// </summary>
        public IntPtr hSaveButton { get; private set; }

        /// <summary>
        /// hClippingButtion 取得、設定
        /// </summary>
        public IntPtr hClippingButton { get; private set; }

        /// <summary>
        /// hOriginalTextBox 取得、設定
        /// </summary>
        public IntPtr hOriginalTextBox { get; private set; }

        /// <summary>
        /// hOutputTextBox 取得、設定
        /// </summary>
        public IntPtr hOutputTextBox { get; private set; }

        /// <summary>
        /// hClearButton 取得、設定
        /// </summary>
        public IntPtr hClearButton { get; private set; }

        /// <summary>
        /// hDeleteButton 取得、設定
        /// </summary>
        public IntPtr hDeleteButton { get; private set; }

        /// <summary>
        /// hListBox 取得、設定
        /// </summary>
        public IntPtr hListBox { get; private set; }

        /// <summary>
        /// hSlider1 取得、設定
        /// </summary>
        public IntPtr hSlider1 { get; private set; }

        /// <summary>
        /// hPTSLabel を取得します
        /// 設定するときは FindPTSLabel() を使用してください
        /// </summary>
        public IntPtr hPTSLabel { get; private set; }

        /// <summary>
        /// hTimeLabel を取得します
        /// 設定するときは FindPTSLabel() を使用してください
        /// </summary>
        public IntPtr hTimeLabel { get; private set; }

        private DraratiaFiles _DraratiaFiles;
        /// <summary>
        /// DraratiaFiles 取得、設定
        /// </summary>
        public DraratiaFiles DraratiaFiles
        {
            get
            {
                // Created lazily from the running process's executable path, so it points at the
                // files beside that exe rather than at the path in the options; the setter can
                // replace it.
                if (_DraratiaFiles == null && this.Process != null)
                {
                    _DraratiaFiles = new DraratiaFiles(this.Process.MainModule.FileName);
                }
                return _DraratiaFiles;
            }
            set { _DraratiaFiles = value; }
        }

        public bool CanSeek
        {
            get
            {
                // FindPTSLabel sets both labels or neither, so this is false when the label search
                // failed.
                return this.hPTSLabel != IntPtr.Zero && this.hTimeLabel != IntPtr.Zero;
            }
        }

        // パブリック　メソッド
        /// <summary>
        /// セットされているGOPから開始位置を取得し、スクラブバー位置を合わせます
        /// GOPファイルがうまく行かないときはエラーを返します
        /// </summary>
        /// <param name="goStart"></param>
        public void SeekPTSByList(bool goStart)
        {
            // Without the labels the method returns without moving anything and without raising an
            // error.
            if (this.CanSeek)
            {
                ListData listData = this.GetCurrentListData();
                if (listData == null)
                {
                    // With no selection, a list of exactly one entry is used; an empty list or
                    // several unselected entries throw.
                    if (ListCount == 1)
                    {
                        listData = GetListData()[0];
                    }
                    else
                    {
                        throw new ApplicationException("リストが選択されてません");
                    }
                }

                // WindowのファイルパスとListData の ファイル名を照合する
                string cutFileName = Path.GetFileName(OriginalPath);
                // The slider moves only when the open file's name equals the clip's file name; on
                // a mismatch nothing happens and no error is raised.
                if (cutFileName == listData.File)
                {
                    // For example, a GOPF folder named gop and a clip file a.ts give gop\a.ts.txt.
                    string GOPText = Path.Combine(this.DraratiaFiles.GOPFilePath, listData.File);
                    GOPText += ".txt";

                    // GOPが存在しない場合
                    if (!File.Exists(GOPText))
                    {
                        throw new ApplicationException("GOPファイルが見つかりませんでした");
                    }

                    // GOP の Indexを取得
                    TS.GOPFile gopFile = TS.GOPFile.Load(GOPText);
                    int index;
                    if (goStart)
                    {
                        // The GOP index for the clip's start or end time is used directly as the
                        // slider position.
                        index = gopFile.SearchIndex(listData.Start);
                    }
                    else
                    {
                        index = gopFile.SearchIndex(listData.End);
                    }

                    this.SetSlider(index);
                }
            }
        }

        /// <summary>
        /// スクラブバーを動かす
        /// </summary>
        private void SetSlider(int value)
        {
            int range_min, range_max;
            IntPtr result;
            result = API.SendMessage(this.hSlider1, API.TBM_GETRANGEMIN, 0, 0); //return range min
            range_min = result.ToInt32();
            result = API.SendMessage(this.hSlider1, API.TBM_GETRANGEMAX, 0, 0);
            range_max = result.ToInt32(); //return range max

            // The index is clamped to the slider's range.
            if (value > range_max) { value = range_max; }
            else if (value < range_min) { value = range_min; }

            // wParam 1 asks the trackbar to redraw; for example, with a range of 0 to 500 an index
            // of 620 is set as 500.
            API.SendMessage(this.hSlider1, 0x405, 1, value); // TBM_SETPOS
            // Setting the position alone does not notify the parent, so a horizontal scroll
            // message goes to the main window. It carries the position in the high word, code 4 in
            // the low word and the slider handle as lParam; value 10 gives wParam 655364.
            API.SendMessage(this.Handle, API.WM_HSCROLL, new IntPtr((value << 16) | 4), this.hSlider1);
        }

        /// <summary>
        /// クリップのリスト数を取得
        /// </summary>
        public int ListCount
        {
            get
            {
                IntPtr result = API.SendMessage(this.hListBox, API.LB_GETCOUNT, IntPtr.Zero, IntPtr.Zero);
                return result.ToInt32();
            }
        }

        /// <summary>
        /// 選択されているクリップのリスト
        /// </summary>
        /// <returns></returns>
        public ListData GetCurrentListData()
        {
            // Every line is parsed even though one is returned, so a line that does not fit the
            // fixed column layout ListData cuts makes this throw.
            List<ListData> list = this.GetListData();
            int cur = API.SendMessage(this.hListBox, API.LB_GETCURSEL, 0, 0).ToInt32();
            // -1 means nothing is selected; the second test covers a list that changed between the
            // two messages.
            if (cur == -1 || cur >= ListCount)
            {
                return null;
            }
            return list[cur];
        }

        /// <summary>
        /// クリップのリストを取得
        /// </summary>
        /// <returns></returns>
        public List<string> GetList()
        {
            List<string> listdata = new List<string>();
            int cnt = this.ListCount;

            for (int i = 0; i < cnt; i++)
            {
                StringBuilder sb;
                // Each item's length is asked for first and used as the capacity of the buffer
                // that receives its text.
                int size = API.SendMessage(this.hListBox,
                    API.LB_GETTEXTLEN, i, (StringBuilder)null).ToInt32();
                sb = new StringBuilder(size);
                API.SendMessage(this.hListBox, API.LB_GETTEXT, i, sb);
                listdata.Add(sb.ToString());
            }

            return listdata;
        }

        /// <summary>
        /// クリップのリストを取得
        /// </summary>
        /// <returns></returns>
        public List<ListData> GetListData()
        {
            return ListData.GetListData(this.GetList());
        }

        /// <summary>
        /// Saveボタンのクリックをする
        /// </summary>
        public void ClickSaveButton()
        {
            // The button-up is posted instead of sent, so this returns without waiting for the
            // cutter to process it, unlike Click, which sends both messages.
            API.SendMessage(this.hSaveButton, API.WM_LBUTTONDOWN, new IntPtr(1), IntPtr.Zero);
            API.PostMessage(this.hSaveButton, API.WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Clippingボタンのクリックをする
        /// </summary>
        public void ClickClipButton()
        {
            this.Click(this.hClippingButton);
        }

        public bool ClippingButtonEnabled
        {
            get
            {
                return API.IsWindowEnabled(this.hClippingButton);
            }
        }

        public string ClippingButtonText
        {
            get
            {
                return API.GetText(this.hClippingButton);
            }
        }

        /// <summary>
        /// 出力先のテキストボックスにフォーカスがあるとき True
        /// </summary>
        public bool HasForcusNewPath
        {
            get
            {
                IntPtr focusHwnd = IntPtr.Zero;
                uint processID;
                uint threadID = API.GetWindowThreadProcessId(this.hWnd, out processID);
                uint curThreadID = API.GetCurrentThreadId();

                // GetFocus only sees the focus of the calling thread's input queue, so this thread
                // is attached to the window's thread for the call and detached right after; if
                // attaching fails, focusHwnd stays zero.
                if (API.AttachThreadInput(curThreadID, threadID, true))
                {
                    // スレッドの結合
                    focusHwnd = API.GetFocus();
                    API.AttachThreadInput(curThreadID, threadID, false);
                    // 切離し
                }

                return focusHwnd == this.hOutputTextBox;
            }
        }

        /// <summary>
        /// 出力ファイルパスを取得、設定
        /// </summary>
        public string OutputPath
        {
            get
            {
                return API.GetText(this.hOutputTextBox);
            }
            set
            {
                API.SetText(this.hOutputTextBox, value);
            }
        }

        /// <summary>
        /// 元ファイルのパス
        /// </summary>
        public string OriginalPath
        {
            get
            {
                return API.GetText(this.hOriginalTextBox);
            }
        }

        /// <summary>
        /// PTS時間を取得する
        /// 取得できないとき、TimeSpan MinValueを返す
        /// "LAST"のとき、TimeSpan MaxValueを返す
        /// </summary>
        public TimeSpan PTS
        {
            get
            {
                string str = API.GetText(this.hPTSLabel);
                if (String.IsNullOrEmpty(str))
                {
                    return TimeSpan.MinValue;
                }
                else if (str.Equals("LAST", StringComparison.InvariantCultureIgnoreCase))
                {
                    return TimeSpan.MaxValue;
                }
                return TS.GetPTSSpan(str);
            }
        }

        /// <summary>
        /// Deleteボタンのクリックをする
        /// </summary>
        public void ClickDeleteButton()
        {
            Click(hDeleteButton);
        }

        /// <summary>
        ///  Clearボタンのクリックをする
        /// </summary>
        public void ClickClearButton()
        {
            Click(hClearButton);
        }

        /// <summary>
        /// 開いているダイアログを探し出して、OKボタンにclickイベントを送る
        /// </summary>
        public WorkDialogResult WorkDialog()
        {
            // No dialog means the work has not shown one yet; more than one is treated as an
            // unexpected state.
            Dictionary<IntPtr, string> dialogs = this.FindDialogs();
            if (dialogs.Count == 0)
            {
                return WorkDialogResult.NotFound;
            }
            if (dialogs.Count > 1)
            {
                return WorkDialogResult.WorkError;
            }

            foreach (IntPtr dialog in dialogs.Keys)
            {
                IntPtr editBox = API.FindWindowEx(dialog, IntPtr.Zero, "Edit", null);
                IntPtr okButton = API.FindWindowEx(dialog, IntPtr.Zero, "Button", "OK");

                // A dialog without an OK button is skipped, and since it is the only one, the loop
                // ends and WorkError is returned.
                if (okButton == IntPtr.Zero)
                {
                    continue;
                }

                string typeText = dialogs[dialog];
                // The dialog's entry, and its edit box text if there is one, are printed so the
                // message reaches the console output.
                Console.WriteLine(dialogs[dialog]);
                if (editBox != IntPtr.Zero)
                {
                    Console.WriteLine(API.GetText(editBox));
                }

                int i = 0;
                // Clicks OK every 100 ms until the window no longer exists; after the 101st
                // attempt, about ten seconds in, it gives up with WorkError.
                while (API.IsWindow(dialog))
                {
                    // OKを押す
                    API.SendMessage(okButton, API.WM_LBUTTONDOWN, IntPtr.Zero, IntPtr.Zero);
                    API.SendMessage(okButton, API.WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);

                    Thread.Sleep(100);

                    if (++i > 100)
                    {
                        return WorkDialogResult.WorkError;
                    }
                }

                // Only a dialog whose stored string is Info counts as a normal close; any other
                // closed dialog is reported as a cutter error.
                if (typeText != "Info")
                {
                    return WorkDialogResult.DraratiaError;
                }
                else
                {
                    return WorkDialogResult.DialogClose;
                }
            }

            return WorkDialogResult.WorkError;
        }

        /// <summary>
        /// SaveDialog を開いた状態になるまでスレッドブロックしてから
        /// ファイルパスを入力、保存ボタンを叩く
        /// 
        /// 保存処理が終わるのを待たないので
        /// ファイルの更新日時を一定時間の間ループして確認する
        /// </summary>
        /// <param name="path"></param>
        /// <returns>正しく保存されているかはわからない</returns>
        public SaveResult SaveClip(string path)
        {
            // GetList reads the list box afresh, so an empty clip list is refused before Save is
            // pressed.
            if (this.GetList().Count == 0)
            {
                return SaveResult.NoList;
            }

            ParameterizedThreadStart dialogThreadStart =
                delegate(object value)
                {
                    object[] objs = (object[])value;
                    // Looks for the process's file dialog up to 10 times, 100 ms apart, so for
                    // about one second after the thread starts.
                    FileDialog dialog = this.FindSaveDialog(10, 100);
                    if (dialog == null)
                    {
                        // ファイル保存が選択状態ではないとき
                        objs[0] = false;
                        return;
                    }

                    // objs[1] carries the path in and objs[0] carries the outcome back; the caller
                    // reads it after Join.
                    dialog.SetPath((string)objs[1]);
                    dialog.ClickOK();
                    objs[0] = true;
                };

            // ファイルの更新日時の取得
            DateTime lastUpdateTime = DateTime.Now;
            // A new file must get a write time at or after this call started; an existing one must
            // get a newer write time than it has now.
            if (File.Exists(path))
            {
                FileInfo fi = new FileInfo(path);
                // One tick past the old write time, so the file left unchanged is not taken as saved.
                lastUpdateTime = fi.LastWriteTime.AddTicks(1);
            }

            // ファイルの保存を叩く
            Thread saveDialogThread = new Thread(dialogThreadStart);
            saveDialogThread.IsBackground = true;
            object[] p = new object[] { false, path };
            saveDialogThread.Start(p);

            // The window is activated before the Save click is sent, while the helper thread is
            // already polling for the dialog.
            API.SetActiveWindow(this.Handle);
            this.ClickSaveButton(); //ダイアログが開くまでスレッドブロック

            saveDialogThread.Join();

            SaveResult result = SaveResult.NoList;
            if ((bool)p[0] == false)
            {
                // ダイアログが開かないとき
                result = SaveResult.NoSaveDialog;
            }
            else
            {
                // Up to 50 checks 100 ms apart give the file about five seconds to appear or
                // change after the process goes idle.
                const int LOOP_CNT = 50;
                bool end = false;

                // プロセスが入力待ちになるまで最大 10 sec
                // (Mono's WaitForInputIdle returns false at once, so under Mono the file is checked.)
                if (this.Process.WaitForInputIdle(10000) || Type.GetType("Mono.Runtime") != null)
                {
                    // チェック回数は LOOP_CNTのCONST
                    for (int i = 0; i < LOOP_CNT; i++)
                    {
                        if (File.Exists(path))
                        {
                            FileInfo fi = new FileInfo(path);
                            if (fi.LastWriteTime >= lastUpdateTime)
                            {
                                result = SaveResult.Success;
                                end = true;
                                break;
                            }
                        }
                        Thread.Sleep(100); //0.1 sec wait
                    }
                }

                // ファイルが保存されていないとき
                if (!end)
                {
                    // Also reached when, outside Mono, the process does not become idle within 10
                    // seconds, because the file is then never checked.
                    result = SaveResult.NoSaveFile;
                }
            }

            return result;
        }

        public enum SaveResult
        {
            Success,
            NoList,
            NoSaveDialog,
            NoSaveFile,
        }

        /// <summary>
        /// テンプレートから開いているダイアログをタイトルで検索して、ハンドルをキーにして辞書を返す
        /// 検索タイミングの都合上まれに取りこぼしが起こる
        /// </summary>
        public Dictionary<IntPtr, string> FindDialogs()
        {
            // The title list is passed as written; the string values in the returned dictionary
            // are what WorkDialog compares with Info.
            return WindowFinder.FindDialogs(
                this.Handle, new List<string>() { "Veiw", "Input" });
        }

        // Private methods

        /// <summary>
        /// PTS表示ラベルのプロパティウィンドウを取得する関数
        /// 該当ラベルが2つでないとき、または y 位置が異なるとき hPTSLabel、hTimeLabel を Zero とする
        /// 画面の解像度を落とすとサイズが変わって取得に失敗することがあるので、1366x768 で使用する
        /// </summary>
        private void FindPTSLabel()
        {
            List<IntPtr> labelList = new List<IntPtr>();
            List<API.RECT> rectList = new List<API.RECT>();
            IntPtr label = IntPtr.Zero;

            // Collects every Static child that measures exactly 84 by 17 pixels on screen, as
            // reported by GetWindowRect.
            while (IntPtr.Zero != (label = API.FindWindowEx(this.Handle, label, "Static", null)))
            {
                API.RECT rect;
                API.GetWindowRect(label, out rect);
                if (rect.Width == 84 && rect.Height == 17)
                {
                    labelList.Add(label);
                    rectList.Add(rect);
                }
            }

            if (rectList.Count != 2 || (rectList.Count == 2 && rectList[0].Top != rectList[1].Top))
            {
                this.hPTSLabel = IntPtr.Zero;
                this.hTimeLabel = IntPtr.Zero;
                return;
            }

            // Of the two labels on one row, the left one is taken as the PTS label and the right
            // one as the time label.
            if (rectList[0].Left < rectList[1].Left)
            {
                this.hPTSLabel = labelList[0];
                this.hTimeLabel = labelList[1];
            }
            else
            {
                this.hPTSLabel = labelList[1];
                this.hTimeLabel = labelList[0];
            }
        }

        /// <summary>
        /// 指定したハンドルにマウスのクリックイベントを送る
        /// </summary>
        /// <param name="hwnd"></param>
        private void Click(IntPtr hwnd)
        {
            // Both messages are sent, so this returns only after the cutter has handled the press
            // and release, including whatever the click handler does before returning.
            API.SendMessage(hwnd, API.WM_LBUTTONDOWN, IntPtr.Zero, IntPtr.Zero);
            API.SendMessage(hwnd, API.WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
        }

        private FileDialog FindSaveDialog(int tryCount, int sleepMs)
        {
            // The dialog is searched for by process id rather than by owner window.
            return FileDialog.FindFileDialog(this.Process.Id, tryCount, sleepMs);
        }
    }
}
