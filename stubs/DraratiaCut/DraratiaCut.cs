// Stand-in for the outside cutter program DraratiaCut.exe, so that DraratiaBatch and the tool run
// off Windows. A console program with no screen of its own: it serves its windows to the Win32
// stand-in (stubs/win32) over a Unix-domain socket ($DRARATIA_SOCKET or /tmp/draratia-cut.sock),
// one request line and one answer line a connection. Handle 0 stands for its main window, whose
// children are the "Clpping" button and, while one is open, the "Info" or "Error" dialog.
// A click on Clpping cuts: for each item of Clip.bin beside it, the packets StartPacketIndex up to
// EndPacketIndex of the item's TS file are written to [FILE] OUTPUT of DraratiaCut.ini.
using System;
using System.Collections.Generic;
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
        public int Id;
        public string Class, Text;
        public Action Click;
    }

    static class DraratiaCut
    {
        const uint WM_SETTEXT = 0x000C, WM_GETTEXT = 0x000D, WM_GETTEXTLENGTH = 0x000E, WM_LBUTTONUP = 0x0202;
        const int WS_VISIBLE = 0x10000000;
        static readonly object sync = new object();
        static readonly List<Window> windows = new List<Window>();
        static readonly int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
        static long lastHandle = 0x100;
        static string folder, output;

        static void Main()
        {
            folder = AppDomain.CurrentDomain.BaseDirectory;
            output = ReadIni(Path.Combine(folder, "DraratiaCut.ini"), "FILE", "OUTPUT");
            Add(0, "Button", "Clpping", 0, Clipping);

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
        /// One window call of the Win32 stand-in: the numbers of its answer, then a tab and a text.
        /// </summary>
        static string Answer(string[] a)
        {
            Window w = a.Length > 1 ? windows.Find(x => x.Handle == long.Parse(a[1])) : null;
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
                    return exists ? WS_VISIBLE.ToString() : "0";
                case "GetWindowRect":
                case "IsWindow":
                case "IsWindowVisible":
                case "IsWindowEnabled":
                    return exists ? "1" : "0";
                case "GetWindowThreadProcessId":
                    return exists || a[1] == "0" ? pid + " " + pid : "0 0";
                case "AttachThreadInput":
                    return a[2] == pid.ToString() ? "1" : "0";
                case "EnumWindows":
                    return string.Join(" ", windows.FindAll(x => x.Parent == 0).ConvertAll(x => x.Handle.ToString()));
                case "SendMessage":
                    return exists ? Message(w, uint.Parse(a[2]), a[4]) : "0";
                case "PostMessage":
                    if (exists) { ThreadPool.QueueUserWorkItem(_ => { lock (sync) { Message(w, uint.Parse(a[2]), a[4]); } }); }
                    return exists ? "1" : "0";
                default: // GetFocus, SetActiveWindow: no window has the focus
                    return "0";
            }
        }

        static string Message(Window w, uint msg, string lParam)
        {
            switch (msg)
            {
                case WM_GETTEXTLENGTH:
                    return Encoding.UTF8.GetByteCount(w.Text).ToString();
                case WM_GETTEXT:
                    return Encoding.UTF8.GetByteCount(w.Text) + "\t" + w.Text;
                case WM_SETTEXT:
                    w.Text = lParam.Substring(1);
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
                using (FileStream outStream = new FileStream(output, FileMode.Create, FileAccess.Write))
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
            Add(dialog.Handle, "Button", "OK", 1, () =>
            {
                windows.RemoveAll(x => x == dialog || x.Parent == dialog.Handle);
                Monitor.PulseAll(sync);
            });
            while (windows.Contains(dialog))
            {
                Monitor.Wait(sync);
            }
        }
    }
}
