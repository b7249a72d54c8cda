/*
 * Launches the cutter executable, shows this small tool window beside it, and automates parts of
 * the cutting workflow. Main finds the executable from the command line, then from the ini file,
 * then from a file dialog. It starts the process, waits for it to go idle, then builds the form
 * and calls Show(Process), which wraps the cutter window in mw. A one-second timer then polls that
 * window: it answers question dialogs, warns about bad cut spans, tracks whether the list has
 * changed since the last save, and clears the list and renames the output when a new source is
 * loaded. Settings are read from an ini file beside the assembly in the constructor and written
 * back in OnClosing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LannoLor
{
    /// <summary>
    /// DraratiaCut.exeのツールウィンドウ
    /// </summary>
    public partial class ToolForm : Form
    {
        /// <summary>
        /// Section name used for every ini read and write in the constructor and OnClosing.
        /// </summary>
        const string SETTING = "Setting";
        /// <summary>
        /// Main sets this before it creates the form, and the constructor's ini reads depend on
        /// that order.
        /// </summary>
        static string iniPath;
        /// <summary>
        /// Main assigns this after construction and before Show(Process); when it is null, Show
        /// falls back to the default clipping button text.
        /// </summary>
        Options options;
        /// <summary>
        /// Created in Show(Process). The designer enables timer1, but ticks need the message loop
        /// that Application.Run starts after Show has set this.
        /// </summary>
        DraratiaWindow mw;

        /// <summary>
        /// ウィンドウ生成
        /// </summary>
        public ToolForm()
        {
            this.InitializeComponent();
            // GetPrivateProfileInteger falls back to the current Left or Top when the key is
            // missing or not an integer.
            Point p = new Point(GetPrivateProfileInteger(SETTING, "Left", Left), GetPrivateProfileInteger(SETTING, "Top", Top));
            Screen s = Screen.FromPoint(p);
            // If the saved corner is outside the working area of the nearest screen, the window
            // moves to that screen's top-left corner instead.
            if (!s.WorkingArea.Contains(p))
            {
                p = s.WorkingArea.Location;
            }
            // Manual is required or Windows Forms would ignore the Location set next.
            StartPosition = FormStartPosition.Manual;
            Location = p;
            // Any stored value except "0" counts as checked, and a missing key reads as empty, so
            // both boxes default to on.
            chAutoClearList.Checked = "0" != API.GetPrivateProfileString(SETTING, "AutoListClear", string.Empty, iniPath);
            chAutoFileRename.Checked = "0" != API.GetPrivateProfileString(SETTING, "AutoRename", string.Empty, iniPath);
            var buf = API.GetPrivateProfileString(SETTING, "Mark", string.Empty, iniPath);
            // Marks are stored '|'-separated; empty entries are dropped, so a missing key adds no
            // items.
            var ss = buf.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            cbxMarks.Items.AddRange(ss);
            raMarkAfter.Checked = "0" != API.GetPrivateProfileString(SETTING, "IsMarkAfter", "0", iniPath);
            // The GOP choice is stored as a radio button's Text. If no button matches, the
            // designer default (NO) stays checked, and checking one button unchecks its siblings.
            string GOPQ = API.GetPrivateProfileString(SETTING, "GOPQuestion", opGOPNo.Text, iniPath);
            foreach (Control r in grpGOP.Controls)
            {
                var rg = r as RadioButton;
                if (rg != null && rg.Text == GOPQ)
                {
                    rg.Checked = true;
                }
            }
            int miniMinute=0;
            // If parsing fails, TryParse leaves miniMinute at 0. The designer limits the control
            // to 0..10000, so the stored value must fall in that range.
            int.TryParse(API.GetPrivateProfileString(SETTING, "MinimumMinute", "0", iniPath),out miniMinute);
            numMinimumMinute.Value = miniMinute;
        }

        /// <summary>
        /// ツールメイン
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // アセンブリのlocationにあわせる
            iniPath = Path.ChangeExtension(typeof(ToolForm).Assembly.Location, ".ini");
            var op = Options.Analyze(Environment.GetCommandLineArgs());
            // The command-line path wins. The ini value is tried only when that file is missing,
            // and its default is a bare file name resolved against the working directory.
            if (!File.Exists(op.DraratiaFiles.ExePath))
            {
                op.DraratiaFiles.SetPath(API.GetPrivateProfileString(SETTING, "ExePath", "DraratiaCut.exe", iniPath));
            }
            // 存在しない場合はOpenFileDiaolog
            if (!File.Exists(op.DraratiaFiles.ExePath))
            {
                // Shown only when both earlier sources miss. Cancelling leaves the path unset, and
                // CheckFiles then reports the failure.
                using (var ofd = new OpenFileDialog())
                {
                    ofd.AddExtension = true;
                    ofd.CheckFileExists = true;
                    ofd.CheckPathExists = true;
                    ofd.DefaultExt = ".exe";
                    ofd.FileName = "DraratiaCut.exe";
                    ofd.Filter = "DraratiaCutter|*.exe";
                    ofd.FilterIndex = 0;
                    ofd.Title = "DraratiaCut.exeを選択";
                    ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    if (ofd.ShowDialog() == DialogResult.OK)
                    {
                        op.DraratiaFiles.SetPath(ofd.FileName);
                    }
                }
            }
            var status = op.DraratiaFiles.CheckFiles();
            // Any status other than Success shows its text and ends the program before the cutter
            // is started.
            if (status != DraratiaFiles.FileStatus.Success)
            {
                MessageBox.Show(DraratiaFiles.GetStatusString(status));
                return;
            }
            ProcessStartInfo psi = new ProcessStartInfo(op.DraratiaFiles.ExePath);
            Process p = new Process();
            p.StartInfo = psi;
            p.StartInfo.UseShellExecute = false;
            p.Start();
            // Blocks until the cutter's message loop is idle, so its window exists before
            // DraratiaWindow looks for it.
            p.WaitForInputIdle();

            ToolForm tf = new ToolForm();
            tf.options = op;
            tf.Show(p);
            // Returns only once the form closes. OnClosing refuses to close while the cutter runs,
            // so in practice this ends after the cutter exits.
            Application.Run(tf);
            // Runs after the message loop ends, so the path the user picked in the dialog is
            // remembered for the next start.
            API.WritePrivateProfileString("SETTING", "ExePath", op.DraratiaFiles.ExePath, iniPath);
        }

        /// <summary>
        /// Must run before the message loop starts, because every handler and timer tick
        /// dereferences the mw it creates.
        /// </summary>
        public void Show(Process process)
        {
            // Without EnableRaisingEvents, Exited is never raised and the tool could never close
            // itself.
            process.EnableRaisingEvents = true;
            process.Exited += process_Exited;
            if (options != null)
            {
                mw = new LannoLor.DraratiaWindow(process, options.ClippingButtonText);
                // The files checked and started: under Mono Process.MainModule is Mono's own binary.
                mw.DraratiaFiles = options.DraratiaFiles;
            }
            else
            {
                mw = new LannoLor.DraratiaWindow(process, Options.DefaultClippingButtonText);
            }
            // LoadClip can be used only when the GOP folder of the checked files exists.
            btnLoad.Enabled = Directory.Exists(mw.DraratiaFiles.GOPFilePath);

            // Mono's Form.Show(owner) looks the owner up among its own controls and throws for
            // another process's window, so under Mono the tool shows without that owner.
            if (Type.GetType("Mono.Runtime") != null) { this.Show(); } else { this.Show(mw); }
        }

        /// <summary>
        /// The close is cancelled while the cutter process is still running. Settings are saved
        /// only when the close actually goes ahead.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !mw.Process.HasExited;
            base.OnClosing(e);
            if (!e.Cancel)
            {
                API.WritePrivateProfileString(SETTING, "Top", this.Top.ToString(), iniPath);
                API.WritePrivateProfileString(SETTING, "Left", this.Left.ToString(), iniPath);
                var ss = new List<string>();
                // Casting each item to string holds because the constructor and Save add only
                // strings.
                foreach (string s in cbxMarks.Items)
                {
                    ss.Add(s);
                }
                API.WritePrivateProfileString(SETTING, "Mark", string.Join("|",ss.ToArray()), iniPath);
                API.WritePrivateProfileString(SETTING, "IsMarkAfter", raMarkAfter.Checked ? "1" : "0", iniPath);
                API.WritePrivateProfileString(SETTING, "AutoListClear", chAutoClearList.Checked ? "1" : "0", iniPath);
                API.WritePrivateProfileString(SETTING, "AutoRename", chAutoFileRename.Checked ? "1" : "0", iniPath);
                // Only the checked radio button's Text is written, matching how the constructor
                // restores it.
                foreach (Control c in grpGOP.Controls)
                {
                    var rb = c as RadioButton;
                    if (rb != null && rb.Checked)
                    {
                        API.WritePrivateProfileString(SETTING, "GOPQuestion", rb.Text, iniPath);
                    }
                }
                API.WritePrivateProfileString(SETTING, "MinimumMinute", numMinimumMinute.Value.ToString(), iniPath);
            }
        }

        /// <summary>
        /// The default is passed in as text, so a missing key parses back to the same default; a
        /// non-numeric value also returns the default.
        /// </summary>
        private int GetPrivateProfileInteger(string section, string key, int defaultvalue)
        {
            int result;
            if (int.TryParse(API.GetPrivateProfileString(section, key, defaultvalue.ToString(), iniPath), out result))
            {
                return result;
            }
            return defaultvalue;
        }
        /// <summary>
        /// Snapshot of the cutter's list taken at the last save; each timer tick compares the live
        /// list against it.
        /// </summary>
        private List<ListData> oldListDatas = new List<ListData>();
        private bool _IsSaved;
        private bool IsSaved
        {
            get
            {
                return _IsSaved;
            }
            set
            {
                if (value)
                {
                    this.oldListDatas = this.mw.GetListData();
                }
                this._IsSaved = value;
            }
        }

        /// <summary>
        /// Exited can arrive off the UI thread, so Close is marshalled with Invoke. By then
        /// HasExited is true, and OnClosing lets the form close.
        /// </summary>
        void process_Exited(object sender, EventArgs e)
        {
            MethodInvoker mi = new MethodInvoker(() =>
              {
                  Close();
              });
            Invoke(mi);
        }

        /// <summary>
        /// Example: with OutputPath C:\out\show.ts and mark A, the before option gives
        /// C:\out\Ashow.bin and the after option gives C:\out\showA.bin. With no mark, or mark
        /// unchecked, the result is C:\out\show.bin.
        /// </summary>
        private string MakeBinPath()
        {
            string result = mw.OutputPath;
            if (chMark.Checked && !string.IsNullOrEmpty(cbxMarks.Text))
            {
                string dir = Path.GetDirectoryName(result);
                string name;
                if (raMarkBefore.Checked)
                {
                    name = cbxMarks.Text + Path.GetFileName(result);
                }
                else
                {
                    name = Path.GetFileNameWithoutExtension(result) + cbxMarks.Text + Path.GetExtension(result);
                }
                result = Path.Combine(dir, name);
            }
            result = Path.ChangeExtension(result, ".bin");
            return result;
        }
        private void btnSaveClip_Click(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// On success, adds a tree root named by the bin path with one child per list entry, tagged
        /// with its ListData. Any other result only shows a message.
        /// </summary>
        private void Save()
        {
            string binPath = MakeBinPath();
            var r = mw.SaveClip(binPath);
            switch (r)
            {
                case DraratiaWindow.SaveResult.Success:
                    var root = new TreeNode(binPath);
                    var totalTime = TimeSpan.Zero;
                    foreach (var d in mw.GetListData())
                    {
                        var tn = new TreeNode();
                        tn.Text = d.OriginalString;
                        tn.Tag = d;
                        root.Nodes.Add(tn);

                        totalTime += d.Length;
                    }
                    treeView1.Nodes.Add(root);
                    if (chMark.Checked && !string.IsNullOrEmpty(cbxMarks.Text))
                    {
                        // cbxMarksの項目にないなら追加
                        string mark = cbxMarks.Text;
                        bool itemExist = false;
                        // Exact, case-sensitive comparison, so A and a are kept as separate
                        // history items.
                        foreach (string i in cbxMarks.Items)
                        {
                            if (i == mark)
                            {
                                itemExist = true;
                            }
                        }
                        if (!itemExist)
                        {
                            cbxMarks.Items.Add(mark);
                        }
                    }
                    // Unchecked after every successful save, so the mark must be chosen again for
                    // the next clip.
                    chMark.Checked = false;
                    // Snapshots the list just saved, so later edits can be detected by the timer.
                    IsSaved = true;
                    // Example: a minimum of 5 gives 300 seconds, so a saved total of 4:30 shows
                    // the warning.
                    if (totalTime.TotalSeconds < (double)(numMinimumMinute.Value * 60))
                    {
                        MessageBox.Show(this, "切り出し時間が短いかもしれません");
                    }
                    break;
                case DraratiaWindow.SaveResult.NoSaveDialog:
                    MessageBox.Show(this, "セーブダイアログが見つかりませんでした");
                    break;
                case DraratiaWindow.SaveResult.NoSaveFile:
                    MessageBox.Show(this, "binファイルの書き込みを検出できませんでした。");
                    break;
            }
        }

        void timer1_Tick(object sender, System.EventArgs e)
        {
            // Stopped for the whole tick because the message boxes below pump messages, and a
            // running timer could re-enter this handler. It is restarted on the way out.
            timer1.Stop();
            try
            {
                // None turns off auto-answering; the list checks below still run.
                if (!opGOPNone.Checked)
                {
                    var dialogs = mw.FindDialogs();
                    if (dialogs.Count > 0)
                    {
                        foreach (IntPtr hWnd in dialogs.Keys)
                        {
                            // Only visible dialogs that FindDialogs labels "question" are
                            // answered.
                            if (dialogs[hWnd] == "question" && API.IsWindowVisible(hWnd))
                            {
                                IntPtr item = IntPtr.Zero;
                                // Each checked option maps to one control ID in the dialog. If no
                                // ID is chosen or the control is not found, item stays zero and
                                // nothing is clicked.
                                if (this.opGOPYes.Checked)
                                {
                                    item = API.GetDlgItem(hWnd, 1093);
                                }
                                else if (this.opGOPNo.Checked)
                                {
                                    item = API.GetDlgItem(hWnd, 1094);
                                }
                                else if (this.opGOPCancel.Checked)
                                {
                                    item = API.GetDlgItem(hWnd, 1097);
                                }
                                if (item != IntPtr.Zero)
                                {
                                    // A button-down followed by a button-up, both sent
                                    // synchronously, acts as a click on that control.
                                    API.SendMessage(item, API.WM_LBUTTONDOWN, IntPtr.Zero, IntPtr.Zero);
                                    API.SendMessage(item, API.WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
                                }
                            }
                        }
                    }
                }
                var nowlist = this.mw.GetListData();
                if (nowlist.Count >= 2)
                {
                    // 時間を比較
                    for (int i = 0; i < nowlist.Count - 1; i++)
                    {
                        // Only neighbouring entries from the same file (case-insensitive) are
                        // compared. The first reversed or overlong span shows one warning and ends
                        // the scan, and the warning repeats on later ticks while the list is
                        // unchanged.
                        if (nowlist[i].File.Equals(nowlist[i + 1].File, StringComparison.OrdinalIgnoreCase))
                        {
                            TimeSpan ts = nowlist[i + 1] - nowlist[i];
                            if (ts.Ticks < 0)
                            {
                                ShowMessageBox("時間が逆転しています");
                                break;
                            }
                            if (ts.TotalSeconds >= ListData.CUT_SPAN_LIMIT)
                            {
                                ShowMessageBox("カット時間が長いです");
                                break;
                            }
                        }
                    }
                }
                // セーブ済みの処理
                if (this.IsSaved)
                {
                    // 前の状態と比べて項目数が違うなら保存してないとみなす
                    if (this.oldListDatas.Count != nowlist.Count)
                    {
                        // A change in entry count, or any entry that fails ListData.Equals, marks
                        // the list unsaved. The old snapshot is kept, since the setter only
                        // refreshes on true.
                        this.IsSaved = false;
                    }
                    // 同じ項目数なら項目を比較
                    else
                    {
                        for (int i = 0; i < nowlist.Count; i++)
                        {
                            if (!this.oldListDatas[i].Equals(nowlist[i]))
                            {
                                this.IsSaved = false;
                                break;
                            }
                        }
                    }
                }
                // 非フォーカスのセーブ
                if (!mw.HasForcusNewPath)
                {
                    // This block runs only while mw.HasForcusNewPath is false.
                    var origPath = mw.OriginalPath;
                    var outputPath = mw.OutputPath;
                    // Fires when a non-blank source's base name differs from the output's.
                    // Example: source D:\rec\b.ts with output C:\out\a.ts. After a rename the
                    // names match, so it runs once per change.
                    if (origPath.Trim().Length > 0 &&
                        !Path.GetFileNameWithoutExtension(origPath).Equals(Path.GetFileNameWithoutExtension(outputPath)))
                    {
                        // リストクリア
                        if (chAutoClearList.Checked)
                        {
                            if (IsSaved)
                            {
                                // The snapshot is then replaced with an empty list so it matches
                                // the cleared list on the next tick, whatever GetListData returned
                                // at this moment.
                                mw.ClickClearButton();
                                IsSaved = true;
                                this.oldListDatas = new List<ListData>();
                            }
                            else
                            {
                                if (mw.ListCount > 0)
                                {
                                    // Yes saves and clears only if the save succeeded; otherwise
                                    // the entries stay and the list stays unsaved. No clears and
                                    // counts as saved.
                                    var r = MessageBox.Show(this, "保存されていません。\r\n保存しますか?", string.Empty, MessageBoxButtons.YesNo);
                                    switch (r)
                                    {
                                        case DialogResult.Yes:
                                            Save();
                                            if (IsSaved)
                                            {
                                                mw.ClickClearButton();
                                            }
                                            break;
                                        case DialogResult.No:
                                            mw.ClickClearButton();
                                            IsSaved = true;
                                            this.oldListDatas = new List<ListData>();
                                            break;
                                    }
                                }
                                else
                                {
                                    // An empty list has nothing to lose, so it counts as saved.
                                    IsSaved = true;
                                }
                            }
                        }
                        // ファイル名変更
                        if (chAutoFileRename.Checked)
                        {
                            // Keeps the output folder and extension and takes the base name from
                            // the source. With the example above, this gives C:\out\b.ts.
                            outputPath = Path.Combine(Path.GetDirectoryName(outputPath), Path.GetFileNameWithoutExtension(origPath) + Path.GetExtension(outputPath));
                            mw.OutputPath = outputPath;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while polling the cutter closes the tool; while the cutter still runs
                // the close is refused, and the polling goes on.
                ShowMessageBox(ex.Message);
                this.Close();
                // If the cutter has exited, Close went through and the timer stays stopped.
                if (!mw.Process.HasExited) { timer1.Start(); }
                return;
            }
            timer1.Start();
        }
        private void ShowMessageBox(string msg)
        {
            // Native box owned by this form, topmost and brought to the foreground, so it shows
            // above the cutter's window.
            API.MessageBox(this.Handle, msg, this.Text, API.MessageBoxOptions.MB_OK | API.MessageBoxOptions.MB_ICONEXCLAMATION | API.MessageBoxOptions.MB_TOPMOST | API.MessageBoxOptions.MB_SETFOREGROUND);

        }

        private void btnSeek_Click(object sender, EventArgs e)
        {
            try
            {
                // Both seek buttons share this handler: true for the start button, false for the
                // end button. Errors are reported instead of escaping the click.
                mw.SeekPTSByList(sender == btnSeekStart);
            }
            catch (Exception ex)
            {
                ShowMessageBox(ex.Message);
            }
        }

        private void contextClear_Click(object sender, EventArgs e)
        {
            // Clears only this window's save history, not the cutter's list.
            treeView1.Nodes.Clear();
        }

        private void btnLoad_Click(object sender, EventArgs e)
        {
            using var ofd = new OpenFileDialog();
            ofd.Filter = "ClipList|*.bin";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                string filePath = mw.OriginalPath;
                string commonFileName = Path.GetFileName(filePath);
                // Example: source D:\rec\show.ts reads GOP data from show.ts.txt in the GOP folder
                // and writes show.bin next to the output file. Conversion errors are shown, not
                // thrown.
                string gopPath = Path.Combine(mw.DraratiaFiles.GOPFilePath, commonFileName + ".txt");
                string binPath = ofd.FileName;
                // Beside the output file: OutputPath is the output TS file's path, not a folder.
                string outBinPath = Path.Combine(Path.GetDirectoryName(mw.OutputPath), Path.ChangeExtension(commonFileName, "bin"));
                try
                {

                    LannoLor.ClipConv.ClipFile.Convert(filePath, gopPath, outBinPath, binPath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }
}
