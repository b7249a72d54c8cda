/*
 * Finds a visible file-selection dialog owned by a given process and drives it by writing a path
 * into its edit box and clicking its OK button. FindFileDialog scans top-level windows of the
 * standard dialog class with the fixed caption, and the private constructor resolves the child
 * controls. Callers use SetPath before ClickOK.
 */
namespace LannoLor
{
	using System;
	using System.Threading;

	class FileDialog
	{
		IntPtr hDialog;
		IntPtr hEdit;
		IntPtr hOK;


		public static FileDialog FindFileDialog(int processID)
		{
			return FindFileDialog(processID, 1, 0);
		}

		/// <summary>
		/// Makes up to tryCount passes, sleeping sleepMs after every pass that finds nothing, the
		/// last one included, and returns null if none matched; a tryCount of zero returns null at
		/// once.
		/// </summary>
		public static FileDialog FindFileDialog(int processID, int tryCount, int sleepMs)
		{
			IntPtr hDialog = IntPtr.Zero;
			for (int i = 0; i < tryCount; i++)
			{
				hDialog = IntPtr.Zero;
				while (true)
				{
					// Passing the previous handle continues the search after it; a zero result
					// ends the pass.
					hDialog = API.FindWindowEx(IntPtr.Zero, hDialog, "#32770", "ファイル選択");
					if (hDialog == IntPtr.Zero)
						break;
					uint dialogProcessID = 0;
					API.GetWindowThreadProcessId(hDialog, out dialogProcessID);
					if (dialogProcessID != processID)
						continue;
					if (!API.IsWindowVisible(hDialog))
						continue;
					var result = new FileDialog(hDialog);
					// A dialog missing its edit box or OK button is skipped and the search goes
					// on.
					if (result.hDialog != IntPtr.Zero && result.hEdit != IntPtr.Zero && result.hOK != IntPtr.Zero)
						return result;
				}
				Thread.Sleep(sleepMs);
			}
			return null;
		}

		private FileDialog(IntPtr hDialog)
		{
			this.hDialog = hDialog;
			// Falls back to a second control ID when the first edit control is absent; ID 1 is the
			// standard IDOK button.
			this.hEdit = API.GetDlgItem(hDialog, 1152);
			if (this.hEdit == IntPtr.Zero)
				this.hEdit = API.GetDlgItem(hDialog, 1148);
			this.hOK = API.GetDlgItem(hDialog, 1);
		}

		/// <summary>
		/// ファイルパス指定テキストボックスにファイルパスを入力する
		/// </summary>
		public void SetPath(string path)
		{
			API.SetText(this.hEdit, path);
		}

		/// <summary>
		/// OKボタンを押す
		/// </summary>
		public void ClickOK()
		{
			// Sending button-down then button-up gives the button a full click.
			API.SendMessage(this.hOK, API.WM_LBUTTONDOWN, IntPtr.Zero, IntPtr.Zero);
			API.SendMessage(this.hOK, API.WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
		}
	}
}
