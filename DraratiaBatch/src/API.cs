using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LannoLor
{
    /// <summary>
    /// Win32 API の宣言 (user32.dll, kernel32.dll, powrprof.dll)
    /// </summary>
    public class API
    {
        /// <summary>
        /// Message numbers of the window messages (WM_), list box messages (LB_) and trackbar
        /// messages (TBM_) sent through SendMessage below. The TBM_ values sit above WM_USER, so
        /// they mean these things only to a trackbar.
        /// </summary>
        public const uint WM_SETTEXT = 0x000C;
        public const uint WM_GETTEXT = 0x000D;
        public const uint WM_GETTEXTLENGTH = 0x000E;
        public const uint WM_HSCROLL = 0x0114;
        public const uint WM_LBUTTONDOWN = 0x0201;
        public const uint WM_LBUTTONUP = 0x0202;
        public const uint LB_GETTEXT = 0x0189;
        public const uint LB_GETTEXTLEN = 0x018A;
        public const uint LB_GETCOUNT = 0x018B;
        public const uint LB_GETCURSEL = 0x0188;
        public const uint TBM_GETRANGEMIN = 0x0401;
        public const uint TBM_GETRANGEMAX = 0x0402;
        const int GWL_STYLE = -16;

        /// <summary>
        /// Values combine with |. For example, MB_ICONEXCLAMATION | MB_TOPMOST is 0x00040030.
        /// </summary>
        [Flags]
        public enum MessageBoxOptions : uint
        {
            MB_OK = 0x00000000,
            MB_ICONEXCLAMATION = 0x00000030,
            MB_SETFOREGROUND = 0x00010000,
            MB_TOPMOST = 0x00040000
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
            /// <summary>
            /// Derived from the edges. Left 100 and Right 350 give a Width of 250.
            /// </summary>
            public int Width { get { return Right - Left; } }
            public int Height { get { return Bottom - Top; } }
        }

        /// <summary>
        /// Return false to stop the enumeration early.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        // kernel32.dll: named without ".dll", which Windows adds; Mono's own config maps the name
        // "kernel32.dll" to its runtime, which lacks these entry points.

        [DllImport("kernel32")]
        static extern uint GetPrivateProfileString(string section, string key, string defaultValue,
            StringBuilder returnedString, uint size, string fileName);

        /// <summary>
        /// INIファイルの値を取得、無いときは既定値
        /// </summary>
        public static string GetPrivateProfileString(string section, string key, string defaultValue, string fileName)
        {
            // Win32 copies at most size - 1 characters plus a terminating null, so a longer value
            // comes back cut to 1023 characters.
            StringBuilder sb = new StringBuilder(1024);
            GetPrivateProfileString(section, key, defaultValue, sb, (uint)sb.Capacity, fileName);
            return sb.ToString();
        }

        /// <summary>
        /// A null value deletes the key, and a null key deletes the whole section.
        /// </summary>
        [DllImport("kernel32")]
        public static extern bool WritePrivateProfileString(string section, string key, string value, string fileName);

        /// <summary>
        /// This is the calling thread's id, to pair with GetWindowThreadProcessId in
        /// AttachThreadInput.
        /// </summary>
        [DllImport("kernel32")]
        public static extern uint GetCurrentThreadId();

        // user32.dll

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string className, string windowName);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDlgItem(IntPtr hDlg, int id);

        [DllImport("user32.dll")]
        static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        public static string GetClassName(IntPtr hWnd)
        {
            // 256 characters is the longest window class name Win32 allows.
            StringBuilder sb = new StringBuilder(256);
            GetClassName(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hWnd, int index);

        public static int GetWindowLong_Style(IntPtr hWnd)
        {
            // GWL_STYLE (-16) reads the window's style bits.
            return GetWindowLong(hWnd, GWL_STYLE);
        }

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindowEnabled(IntPtr hWnd);

        /// <summary>
        /// SendMessage waits until the target window's thread has handled the message.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        /// <summary>
        /// The StringBuilder is marshalled as a writable buffer of its Capacity, which is how
        /// WM_GETTEXT fills it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, StringBuilder lParam);

        /// <summary>
        /// PostMessage only queues the message and returns at once, without a result.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// コントロールの文字列を取得 (他プロセスのコントロールでも可)
        /// </summary>
        public static string GetText(IntPtr hWnd)
        {
            int length = SendMessage(hWnd, WM_GETTEXTLENGTH, 0, 0).ToInt32();
            // The extra 1 is for the terminating null. If the text grows between the two messages,
            // it comes back cut to the first length characters.
            StringBuilder sb = new StringBuilder(length + 1);
            SendMessage(hWnd, WM_GETTEXT, sb.Capacity, sb);
            return sb.ToString();
        }

        /// <summary>
        /// コントロールの文字列を設定 (他プロセスのコントロールでも可)
        /// </summary>
        public static void SetText(IntPtr hWnd, string text)
        {
            // WM_SETTEXT takes no wParam, so it must be 0.
            SendMessage(hWnd, WM_SETTEXT, 0, new StringBuilder(text));
        }

        /// <summary>
        /// The return value is the thread id, and the process id comes through the out parameter.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool attach);

        /// <summary>
        /// GetFocus sees only the focus of the calling thread's input queue. A window of another
        /// thread needs AttachThreadInput first.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetFocus();

        [DllImport("user32.dll")]
        public static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

        /// <summary>
        /// Returns the id of the pressed button, or 0 on failure.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int MessageBox(IntPtr hWnd, string text, string caption, MessageBoxOptions options);

        // powrprof.dll

        [DllImport("powrprof.dll")]
        public static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);
    }
}
