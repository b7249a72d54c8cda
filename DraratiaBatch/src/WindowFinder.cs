/*
 * Collects top-level windows in the same process as an owner window, filtered by class name and
 * excluding given titles, as handle-to-title pairs. FindWindows fills a fresh instance's fields
 * and resolves the owner's process ID. EnumWindows then calls EnumDialogProc for each top-level
 * window, and it adds matches to the instance's dictionary.
 */
namespace LannoLor
{
	using System;
	using System.Collections.Generic;
	class WindowFinder
	{
		private IntPtr hOwner;
		private uint processID;
		private string className;
		private IEnumerable<string> excludeTitles;
		Dictionary<IntPtr, string> windows = new Dictionary<IntPtr, string>();

		/// <summary>
		/// ダイアログを検索する
		/// </summary>
		public static Dictionary<IntPtr, string> FindDialogs(IntPtr hOwner)
		{
			return FindDialogs(hOwner, null);
		}

		/// <summary>
		/// ダイアログを検索する
		/// </summary>
		public static Dictionary<IntPtr, string> FindDialogs(IntPtr hOwner, IEnumerable<string> excludeTitles)
		{
			return FindWindows(hOwner, "#32770", excludeTitles);
		}

		/// <summary>
		/// A null or empty className accepts any class, and a null excludeTitles excludes nothing.
		/// </summary>
		public static Dictionary<IntPtr, string> FindWindows(IntPtr hOwner, string className, IEnumerable<string> excludeTitles)
		{
			WindowFinder finder = new WindowFinder();
			finder.hOwner = hOwner;
			finder.className = className;
			finder.excludeTitles = excludeTitles;
			API.GetWindowThreadProcessId(hOwner, out finder.processID);
			// ダイアログ検索
			API.EnumWindows(new API.EnumWindowsProc(finder.EnumDialogProc), IntPtr.Zero);
			return finder.windows;
		}

		private bool EnumDialogProc(IntPtr hWnd, IntPtr lParam)
		{
			// The owner itself is skipped; returning true keeps the enumeration going through
			// every window.
			if (hWnd == hOwner)
				return true;
			uint targetID;
			API.GetWindowThreadProcessId(hWnd, out targetID);
			if (targetID != processID)
				return true;
			if (!string.IsNullOrEmpty(className) && API.GetClassName(hWnd) != className)
				return true;
			string text = API.GetText(hWnd);
			bool excluded = false;
			if(excludeTitles != null) {
				foreach (string s in excludeTitles) {
					// Titles must match exactly, with case-sensitive ordinal equality.
					if (text == s) {
						excluded = true;
					}
				}
			}
			if (!excluded)
				windows.Add(hWnd, text);
			return true;
		}
	}
}
