namespace LannoLor
{
	/// <summary>
	/// Outcome of waiting on a work dialog.
	/// </summary>
	public enum WorkDialogResult
	{
		/// <summary>
		/// ダイアログが正常に閉じられた
		/// </summary>
		DialogClose,

		/// <summary>
		/// ダイアログが見つからない
		/// </summary>
		NotFound,

		/// <summary>
		/// マードックによるエラー
		/// </summary>
		DraratiaError,

		/// <summary>
		/// 作業中の子ウィンドウにエラーが見つかった
		/// </summary>
		WorkError
	}
}
