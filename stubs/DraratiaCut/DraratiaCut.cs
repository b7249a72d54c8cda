// Stand-in for the outside cutter program DraratiaCut.exe, so that DraratiaBatch and the tool run
// off Windows. A console program with no screen of its own: it serves its windows to the Win32
// stand-in (stubs/win32) over a Unix-domain socket ($DRARATIA_SOCKET or /tmp/draratia-cut.sock),
// one request line and one answer line a connection. Handle 0 stands for its main window, whose
// children are the buttons Clpping, Save and Clear, the clip ListBox, the slider Slider1, two
// 84x17 Static labels and two Edits: the source box (read-only) and the output box, which starts
// as [FILE] OUTPUT of DraratiaCut.ini. Dialogs are top-level "#32770" windows.
// A click on Clpping cuts: for each item of Clip.bin beside it, the packets StartPacketIndex up to
// EndPacketIndex of the item's TS file are written to the path in the output box.
// A click on Save opens the "ファイル選択" dialog, whose OK writes the list as a clip list (ClipFile).
// The user's own actions come as lines on standard input (see Command); each change is printed as
// one line on standard output. The slider's range is fixed: the stand-in plays no video.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LannoLor.ClipConv;
using Mono.Unix;

namespace LannoLor.Stubs
{
    class Window
    {
        public long Handle, Parent;
        public int Id, Style = 0x10000000; // WS_VISIBLE
        public int[] Rect = new int[4];
        public string Class, Text;
        public Action Click;
    }

    /// <summary>
    /// One row of the clip list: the file it was added for and its start and end.
    /// </summary>
    class Row
    {
        public string FilePath;
        public TimeSpan Start, End;

        static string Time(TimeSpan t)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:mm\\:ss\\.fff}", (int)t.TotalHours, t);
        }

        public override string ToString()
        {
            return Time(Start) + " - " + Time(End) + " (" + Path.GetFileName(FilePath) + ")";
        }
    }

    static class DraratiaCut
    {
        const uint WM_SETTEXT = 0x000C, WM_GETTEXT = 0x000D, WM_GETTEXTLENGTH = 0x000E, WM_HSCROLL = 0x0114, WM_LBUTTONUP = 0x0202;
        const uint LB_GETCURSEL = 0x0188, LB_GETTEXT = 0x0189, LB_GETTEXTLEN = 0x018A, LB_GETCOUNT = 0x018B;
        const uint TBM_GETRANGEMIN = 0x0401, TBM_GETRANGEMAX = 0x0402, TBM_SETPOS = 0x0405;
        const int ES_READONLY = 0x0800, SLIDER_MAX = 10000;
        const string USAGE = "usage: open PATH | add START END | select N | close (times as HH:MM:SS.fff)";
        static readonly object sync = new object();
        static readonly List<Window> windows = new List<Window>();
        static readonly List<Row> rows = new List<Row>();
        static readonly int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
        static readonly Window main = new Window { Class = "Draratia", Text = "DraratiaCut" };
        static long lastHandle = 0x100;
        static int selected = -1;
        static string folder;
        static Window listBox, slider, sourceBox, outputBox;

        static void Main()
        {
            folder = AppDomain.CurrentDomain.BaseDirectory;
            Add(0, "Button", "Clpping", 0, Clipping);
            Add(0, "Button", "Save", 0, OpenSaveDialog);
            Add(0, "Button", "Clear", 0, () => { rows.Clear(); selected = -1; Console.WriteLine("clear"); });
            listBox = Add(0, "ListBox", string.Empty, 0, null);
            slider = Add(0, "msctls_trackbar32", "Slider1", 0, null);
            Add(0, "Static", string.Empty, 0, null).Rect = new[] { 10, 300, 94, 317 };
            Add(0, "Static", string.Empty, 0, null).Rect = new[] { 100, 300, 184, 317 };
            sourceBox = Add(0, "Edit", string.Empty, 0, null);
            sourceBox.Style |= ES_READONLY;
            outputBox = Add(0, "Edit", ReadIni(Path.Combine(folder, "DraratiaCut.ini"), "FILE", "OUTPUT"), 0, null);
            new Thread(ReadCommands) { IsBackground = true }.Start();

            string path = Environment.GetEnvironmentVariable("DRARATIA_SOCKET");
            if (string.IsNullOrEmpty(path)) { path = "/tmp/draratia-cut.sock"; }
            File.Delete(path);
            Socket server = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            server.Bind(new UnixEndPoint(path));
            server.Listen(16);
            // Runs until CloseMainWindow ends the process.
            while (true)
            {
                Socket client = server.Accept();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static string ReadIni(string path, string section, string key)
        {
            string current = null;
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string t = line.Trim();
                int eq = t.IndexOf('=');
                if (t.StartsWith("[") && t.EndsWith("]"))
                {
                    current = t.Substring(1, t.Length - 2).Trim();
                }
                else if (eq > 0 && Same(current, section) && Same(t.Substring(0, eq).Trim(), key))
                {
                    return t.Substring(eq + 1).Trim();
                }
            }
            return string.Empty;
        }

        static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        static Window Add(long parent, string className, string text, int id, Action click)
        {
            Window w = new Window { Handle = ++lastHandle, Parent = parent, Class = className, Text = text, Id = id, Click = click };
            windows.Add(w);
            return w;
        }

        static void Serve(Socket client)
        {
            using (NetworkStream stream = new NetworkStream(client, true))
            {
                List<byte> request = new List<byte>();
                for (int b = stream.ReadByte(); b != -1 && b != '\n'; b = stream.ReadByte())
                {
                    request.Add((byte)b);
                }
                string[] a = Encoding.UTF8.GetString(request.ToArray()).Split('\t');
                string answer;
                lock (sync)
                {
                    answer = Answer(a);
                }
                byte[] reply = Encoding.UTF8.GetBytes(answer + "\n");
                stream.Write(reply, 0, reply.Length);
            }
        }

        /// <summary>
        /// The user's actions, a line each, until the input ends.
        /// </summary>
        static void ReadCommands()
        {
            for (string line; (line = Console.ReadLine()) != null; )
            {
                string[] c = line.Trim().Split(new[] { ' ' }, 2);
                lock (sync)
                {
                    if (!Command(c[0], c.Length > 1 ? c[1].Trim() : string.Empty))
                    {
                        Console.WriteLine(USAGE);
                    }
                }
            }
        }

        /// <summary>
        /// open PATH: the file in the source box, and the "question" dialog; add START END: a row
        /// for the open file; select N: row N selected (-1: none); close: the program ends.
        /// </summary>
        static bool Command(string name, string args)
        {
            string[] a = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            TimeSpan start, end;
            int n;
            switch (name)
            {
                case "open":
                    if (args.Length == 0) { return false; }
                    sourceBox.Text = args;
                    Console.WriteLine("open " + args);
                    Window question = Add(0, "#32770", "question", 0, null);
                    foreach (var answer in new[] { Tuple.Create(1093, "YES"), Tuple.Create(1094, "NO"), Tuple.Create(1097, "CANCEL") })
                    {
                        Add(question.Handle, "Button", answer.Item2, answer.Item1, () => { Close(question); Console.WriteLine("question " + answer.Item2); });
                    }
                    return true;
                case "add":
                    if (sourceBox.Text.Length == 0 || a.Length != 2
                        || !TimeSpan.TryParse(a[0], CultureInfo.InvariantCulture, out start)
                        || !TimeSpan.TryParse(a[1], CultureInfo.InvariantCulture, out end)) { return false; }
                    rows.Add(new Row { FilePath = Path.GetFullPath(sourceBox.Text), Start = start, End = end });
                    Console.WriteLine("add " + rows[rows.Count - 1]);
                    return true;
                case "select":
                    if (a.Length != 1 || !int.TryParse(a[0], out n) || n < -1 || n >= rows.Count) { return false; }
                    selected = n;
                    Console.WriteLine("select " + n);
                    return true;
                case "close":
                    Environment.Exit(0);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// One window call of the Win32 stand-in: the numbers of its answer, then a tab and a text.
        /// </summary>
        static string Answer(string[] a)
        {
            Window w = a.Length > 1 ? (a[1] == "0" ? main : windows.Find(x => x.Handle == long.Parse(a[1]))) : null;
            bool exists = w != null;
            switch (a[0])
            {
                case "FindWindowEx":
                    long parent = long.Parse(a[1]), after = long.Parse(a[2]);
                    int start = windows.FindIndex(x => x.Handle == after) + 1; // 0 for after 0
                    Window found = start == 0 && after != 0 ? null : windows.Skip(start).FirstOrDefault(x => x.Parent == parent
                        && (a[3] == "-" || Same(x.Class, a[3].Substring(1)))
                        && (a[4] == "-" || Same(x.Text, a[4].Substring(1))));
                    return found == null ? "0" : found.Handle.ToString();
                case "GetDlgItem":
                    Window item = windows.Find(x => x.Parent == long.Parse(a[1]) && x.Id == int.Parse(a[2]));
                    return item == null ? "0" : item.Handle.ToString();
                case "GetClassName":
                    return exists ? w.Class.Length + "\t" + w.Class : "0";
                case "GetWindowLong":
                    return exists ? w.Style.ToString() : "0";
                case "GetWindowRect":
                    return exists ? "1 " + string.Join(" ", w.Rect) : "0";
                case "IsWindow":
                case "IsWindowVisible":
                case "IsWindowEnabled":
                    return exists ? "1" : "0";
                case "GetWindowThreadProcessId":
                    return exists ? pid + " " + pid : "0 0";
                case "AttachThreadInput":
                    return a[2] == pid.ToString() ? "1" : "0";
                case "EnumWindows":
                    return string.Join(" ", windows.FindAll(x => x.Parent == 0).ConvertAll(x => x.Handle.ToString()));
                case "SendMessage":
                    return exists ? Message(w, uint.Parse(a[2]), int.Parse(a[3]), a[4]) : "0";
                case "PostMessage":
                    if (exists) { ThreadPool.QueueUserWorkItem(_ => { lock (sync) { Message(w, uint.Parse(a[2]), int.Parse(a[3]), a[4]); } }); }
                    return exists ? "1" : "0";
                default: // GetFocus, SetActiveWindow: no window has the focus
                    return "0";
            }
        }

        static string Message(Window w, uint msg, int wParam, string lParam)
        {
            string row = w == listBox && wParam >= 0 && wParam < rows.Count ? rows[wParam].ToString() : null;
            switch (msg)
            {
                case LB_GETCOUNT when w == listBox:
                    return rows.Count.ToString();
                case LB_GETCURSEL when w == listBox:
                    return selected.ToString();
                case LB_GETTEXTLEN when w == listBox:
                    return row == null ? "-1" : Encoding.UTF8.GetByteCount(row).ToString();
                case LB_GETTEXT when w == listBox:
                    return row == null ? "-1" : Encoding.UTF8.GetByteCount(row) + "\t" + row;
                case TBM_GETRANGEMIN when w == slider:
                    return "0";
                case TBM_GETRANGEMAX when w == slider:
                    return SLIDER_MAX.ToString();
                case TBM_SETPOS when w == slider:
                    Console.WriteLine("slider " + lParam);
                    return "0";
                case WM_HSCROLL when w == main:
                    Console.WriteLine("seek " + ((wParam >> 16) & 0xFFFF));
                    return "0";
                case WM_GETTEXTLENGTH:
                    return Encoding.UTF8.GetByteCount(w.Text).ToString();
                case WM_GETTEXT:
                    return Encoding.UTF8.GetByteCount(w.Text) + "\t" + w.Text;
                case WM_SETTEXT:
                    w.Text = lParam.Substring(1);
                    Console.WriteLine((w == outputBox ? "output " : "text ") + w.Text);
                    return "1";
                case WM_LBUTTONUP:
                    if (w.Click != null) { w.Click(); }
                    return "0";
            }
            return "0";
        }

        /// <summary>
        /// The click on Clpping: cuts, then shows Info, or Error with nothing written, and returns
        /// once the dialog is closed, as a modal dialog does.
        /// </summary>
        static void Clipping()
        {
            string error = null;
            try
            {
                ClipFile clip = ClipFile.Load(Path.Combine(folder, "Clip.bin"));
                foreach (ClipItem item in clip.Items)
                {
                    if (!File.Exists(item.FilePath))
                    {
                        throw new FileNotFoundException("TSファイルが見つかりません: " + item.FilePath);
                    }
                }
                using (FileStream outStream = new FileStream(outputBox.Text, FileMode.Create, FileAccess.Write))
                {
                    foreach (ClipItem item in clip.Items)
                    {
                        long packetSize = item.PacketSize == 0 ? 188 : item.PacketSize;
                        byte[] bytes = new byte[(long)(item.EndPacketIndex - item.StartPacketIndex) * packetSize];
                        using (FileStream ts = new FileStream(item.FilePath, FileMode.Open, FileAccess.Read))
                        {
                            ts.Seek((long)item.StartPacketIndex * packetSize, SeekOrigin.Begin);
                            outStream.Write(bytes, 0, ts.Read(bytes, 0, bytes.Length));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            Window dialog = Add(0, "#32770", error == null ? "Info" : "Error", 0, null);
            Add(dialog.Handle, "Edit", error ?? "完了しました", 0, null);
            Add(dialog.Handle, "Button", "OK", 1, () => Close(dialog));
            while (windows.Contains(dialog))
            {
                Monitor.Wait(sync);
            }
        }

        static void Close(Window dialog)
        {
            windows.RemoveAll(x => x == dialog || x.Parent == dialog.Handle);
            Monitor.PulseAll(sync);
        }

        /// <summary>
        /// The click on Save: opens the file dialog and returns; its OK writes the list, a clip item
        /// a row (times in 90 kHz ticks, 188-byte packets), to the path in its Edit.
        /// </summary>
        static void OpenSaveDialog()
        {
            Window dialog = Add(0, "#32770", "ファイル選択", 0, null);
            Window name = Add(dialog.Handle, "Edit", string.Empty, 1152, null);
            Add(dialog.Handle, "Button", "OK", 1, () =>
            {
                ClipFile clip = new ClipFile
                {
                    Header = new ClipHeader { Magic = Encoding.ASCII.GetBytes("CLIPLIST"), Unknown = 3, ListCount = (ushort)rows.Count },
                    Items = rows.ConvertAll(r => new ClipItem
                    {
                        FilePath = r.FilePath, PacketSize = 188,
                        PTSStart = (ulong)(r.Start.Ticks * 90000 / TimeSpan.TicksPerSecond),
                        PTSEnd = (ulong)(r.End.Ticks * 90000 / TimeSpan.TicksPerSecond)
                    }).ToArray()
                };
                clip.Save(name.Text);
                Console.WriteLine("save " + name.Text + " (" + rows.Count + " rows)");
                Close(dialog);
            });
        }
    }
}
