/*
 * Builds an Options object from command-line arguments. An argument starting with '/' is matched
 * on its second letter, case-insensitively: B, G, O and T take the following argument as a path,
 * and R selects path rewriting. Arguments without a leading slash are skipped.
 */
namespace LannoLor.ClipConv
{
	/// <summary>
	/// オプションを保持するクラス
	/// </summary>
	public class Options
	{
		/// <summary>
		/// 元となるClipファイルのパス
		/// </summary>
		public string PathOriginalBin { get; set; }
		/// <summary>
		/// 出力先のClipファイルのパス
		/// </summary>
		public string PathOutputBin { get; set; }
		/// <summary>
		/// 出力先のTSファイルパス
		/// </summary>
		public string PathTS { get; set; }
		/// <summary>
		/// 新しいGOPファイルのパス
		/// </summary>
		public string PathGOP { get; set; }
		/// <summary>
		/// 動作モード
		/// </summary>
		public ConvertMode Mode { get; set; }

		/// <summary>
		/// オプションの設定
		/// </summary>
		public static Options Analyze( string[] args )
		{
			// Mode stays Convert unless /R is given, because Convert is the enum's zero value.
			Options opt = new Options();
			for ( int i = 0; i < args.Length; i++ )
			{
				if ( args[i][0] == '/' )
				{
					switch ( char.ToUpper( args[i][1] ) )
					{
					case 'B':
						opt.PathOriginalBin = args[++i];
						break;
					case 'G':
						opt.PathGOP = args[++i];
						break;
					case 'S':
						break;
					case 'O':
						opt.PathOutputBin = args[++i];
						break;
					case 'T':
						opt.PathTS = args[++i];
						break;
					case 'R':
						opt.Mode = ConvertMode.PathRewite;
						break;
					}
				}
			}
			return opt;
		}
	}

	public enum ConvertMode
	{
		Convert,
		PathRewite,
	}
}
