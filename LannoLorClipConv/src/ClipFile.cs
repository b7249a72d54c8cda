/*
 * Reads a binary clip file made of a fixed header followed by ListCount fixed-size item records,
 * marshalling the bytes through pinned buffers, and writes it back the same way. An edit either
 * replaces every item's stream path, or scans a GOP text file to fill in each item's segment and
 * packet indexes by matching its start and end PTS values. Both edits work on an object returned
 * by Load and end in Save.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;

namespace LannoLor.ClipConv
{
	[StructLayout( LayoutKind.Sequential )]
	public class ClipFile
	{
		public ClipHeader Header;

		public ClipItem[] Items;

		/// <summary>
		/// Clipファイルをmarshal経由で読み込む
		/// </summary>
		public static ClipFile Load( string path )
		{
			using ( FileStream fs = new FileStream( path, FileMode.Open, FileAccess.Read ) )
			{
				// Header構造体を読み込む
				int size = Marshal.SizeOf( typeof( ClipHeader ) );
				byte[] buffer = new byte[size];
				fs.Read( buffer, 0, buffer.Length );
				ClipHeader header;
				// The buffer is pinned so its address stays fixed while PtrToStructure reads from
				// it, and it is freed right after.
				GCHandle hHandle = GCHandle.Alloc( buffer, GCHandleType.Pinned );
				header = (ClipHeader)Marshal.PtrToStructure( hHandle.AddrOfPinnedObject(), typeof( ClipHeader ) );
				hHandle.Free();

				// ClipItem構造体を一つずつ読む
				ClipItem[] items = new ClipItem[header.ListCount];
				size = Marshal.SizeOf( typeof( ClipItem ) );
				buffer = new byte[size];
				for ( int i = 0; i < header.ListCount; i++ )
				{
					fs.Read( buffer, 0, buffer.Length );
					hHandle = GCHandle.Alloc( buffer, GCHandleType.Pinned );
					items[i] = (ClipItem)Marshal.PtrToStructure( hHandle.AddrOfPinnedObject(), typeof( ClipItem ) );
					hHandle.Free();
				}

				ClipFile clip = new ClipFile();
				clip.Header = header;
				clip.Items = items;
				return clip;
			}
		}

		/// <summary>
		/// Clipファイルをmarshal経由で保存する
		/// </summary>
		public void Save( string path )
		{
			// MarshalStructure経由でバイト列に変換できないため、コピーで実装
			int size = Marshal.SizeOf( typeof( ClipHeader ) ) + Marshal.SizeOf( typeof( ClipItem )) * Items.Length;
			// The whole file is built in one zero-filled buffer: with a 12-byte header and
			// 562-byte items, two items make 12 + 2 × 562 = 1136 bytes.
			byte[] bytes = new byte[size];
			GCHandle hHandle = GCHandle.Alloc( bytes, GCHandleType.Pinned );
			Marshal.StructureToPtr( Header, hHandle.AddrOfPinnedObject(), true );
			IntPtr ptr = hHandle.AddrOfPinnedObject();
			// Items start right after the header, and each is written at a running address that
			// advances by one record size.
			long offset = ptr.ToInt64() + Marshal.SizeOf( typeof(ClipHeader) );
			for ( int i = 0; i < Items.Length; i++ )
			{
				Marshal.StructureToPtr( Items[i], new IntPtr(offset), true );
				offset += Marshal.SizeOf( typeof( ClipItem ) );
			}
			// The handle is released only after every structure is written, because the raw
			// addresses stay valid only while the buffer is pinned.
			hHandle.Free();

			using ( FileStream fs = new FileStream( path, FileMode.Create, FileAccess.Write ) )
			{
				fs.Write( bytes, 0, bytes.Length );
			}
		}

		/// <summary>
		/// Bin中の指定されたTSへのパスを書き換える
		/// </summary>
		/// <param name="tsFilePath">書きこみ先のTSファイルパス</param>
		/// <param name="newClipFilePath">新しいClipファイル</param>
		/// <param name="originalClipFilePath">元となるClipファイル</param>
		public static void RewriteTSFilePath( string tsFilePath, string newClipFilePath, string originalClipFilePath )
		{
			ClipFile clip = Load( originalClipFilePath );
			clip.RewriteTSFilePath( tsFilePath );
			clip.Save( newClipFilePath );
		}

		/// <summary>
		/// Bin中の指定されたTSへのパスを書き換える
		/// </summary>
		/// <param name="tsFilePath">書きこみ先のTSファイルパス</param>
		void RewriteTSFilePath( string tsFilePath )
		{
			byte[] bytes = Encoding.Default.GetBytes( tsFilePath );
			// FilePath is marshalled as ByValTStr into the 500-byte field before offset 500, which
			// holds 499 bytes and the terminator; paths of 500 bytes or more in the system ANSI
			// encoding are rejected.
			if ( bytes.Length >= 500 )
			{
				throw new ArgumentOutOfRangeException( "新しいファイルのパスが長すぎます" );
			}

			// Every item must carry the same path, and the whole array is checked before any item
			// is changed, so a refused clip stays as loaded.
			string origPath = string.Empty;
			foreach ( ClipItem item in Items )
			{
				if ( origPath == string.Empty )
				{
					origPath = item.FilePath;
				}
				else if ( origPath != item.FilePath )
				{
					throw new ApplicationException( "複数のTSファイルを含むClipFileはサポートしていません" );
				}
			}

			foreach ( ClipItem item in Items )
			{
				item.FilePath = tsFilePath;
			}
		}

		/// <summary>
		/// GOPファイルからClipファイルの情報を書き換える
		/// </summary>
		/// <param name="gopFilePath">指定されたGOPファイル</param>
		/// <param name="newClipFilePath">GOPファイルのTSデータが保存されているファイル</param>
		public void Convert( string gopFilePath, string newClipFilePath )
		{
			// Each item gets its own found flags; ClipItem does not override equality, so the keys
			// are the item references.
			Dictionary<ClipItem, PTSCheck> checks = new Dictionary<ClipItem, PTSCheck>();
			foreach ( ClipItem item in this.Items )
			{
				checks.Add( item, new PTSCheck() );
			}

			using ( StreamReader sr = new StreamReader( gopFilePath ) )
			{
				string gopLine = sr.ReadLine();
				// The first line must start with "TS_CUT"; a file with no lines at all is refused
				// the same way.
				if ( gopLine == null || !gopLine.StartsWith( "TS_CUT" ) )
				{
					throw new InvalidDataException( "GOPファイルを認識できませんでした" );
				}

				// lastPacketIndex sums the packet counts of the data lines read so far, the
				// current one included, and segmentIndex numbers those lines from zero.
				ulong lastPacketIndex = 0;
				uint segmentIndex = 0;
				while ( sr.Peek() != -1 )
				{
					gopLine = sr.ReadLine();
					string[] states = gopLine.Split( new char[] {','} );
					// Field 3 is a PTS and field 4 a packet count; with counts 100, 200 and 150
					// and a start PTS matching the second line, StartIndex becomes 1 and
					// StartPacketIndex becomes 300.
					if ( states.Length >= 5 )
					{
						ulong ptsStart, packetCount;
						if ( !ulong.TryParse( states[3], out ptsStart ) || !ulong.TryParse( states[4], out packetCount) )
						{
							throw new InvalidDataException( "GOPファイルのデータを認識できませんでした" );
						}
						lastPacketIndex += packetCount;

						// Only the first matching line is kept for start and for end, and one line
						// can set both when the two PTS values are equal.
						foreach ( ClipItem item in checks.Keys )
						{
							if ( item.PTSStart == ptsStart && !checks[item].HasStart )
							{
								item.StartIndex = segmentIndex;
								item.StartPacketIndex = lastPacketIndex;
								checks[item].HasStart = true;
							}
							if ( item.PTSEnd == ptsStart && !checks[item].HasEnd )
							{
								item.EndIndex = segmentIndex;
								item.EndPacketIndex = lastPacketIndex;
								checks[item].HasEnd = true;
							}
						}

						segmentIndex++;
					}
					else if ( states.Length == 2 && gopLine.StartsWith( "Last" ) )
					{
						foreach ( ClipItem item in checks.Keys )
						{
							item.LastPacketIndex = ulong.Parse( states[1] );
						}
					}
				}

				// If any item lacks either PTS match, nothing is saved.
				foreach ( PTSCheck check in checks.Values )
				{
					if ( !check.HasEnd || !check.HasStart )
					{
						throw new InvalidDataException( "新しいGOPファイルには必要なPTSが含まれていませんでした" );
					}
				}
			}

			Save( newClipFilePath );
		}

		/// <summary>
		/// GOPファイルからClipファイルのパスを書き換える
		/// </summary>
		/// <param name="tsFilePath">GOPファイルのTSファイルへのパス</param>
		/// <param name="gopFilePath">指定されたGOPファイル</param>
		/// <param name="newClipFilePath">新しいClipファイル</param>
		/// <param name="originalClipFilePath">元となるClipファイル</param>
		public static void Convert( string tsFilePath, string gopFilePath, 
			string newClipFilePath, string originalClipFilePath )
		{
			// The path check runs before the GOP file is read, and both edits act on the same
			// loaded object.
			ClipFile clip = Load( originalClipFilePath );
			clip.RewriteTSFilePath( tsFilePath );
			clip.Convert( gopFilePath, newClipFilePath );
			clip.Save( newClipFilePath );
		}

		/// <summary>
		/// 指定されたオプションでclipファイルを編集
		/// </summary>
		public static void Convert( Options opt )
		{
			// Any mode other than PathRewite runs the GOP conversion, which also needs a GOP path.
			if ( opt.Mode == ConvertMode.PathRewite )
			{
				RewriteTSFilePath( opt.PathTS, opt.PathOutputBin, opt.PathOriginalBin );
			}
			else
			{
				Convert( opt.PathTS, opt.PathGOP, opt.PathOutputBin, opt.PathOriginalBin );
			}
		}

		class PTSCheck
		{
			public bool HasStart,HasEnd;
		}
	}

	/// <summary>
	/// Twelve bytes on disk: eight magic bytes, a ushort that is never read, and then the count of
	/// the item records that follow.
	/// </summary>
	[StructLayout( LayoutKind.Explicit, Pack=1 )]
	public class ClipHeader
	{
		[MarshalAs( UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U1 )]
		[FieldOffset( 0 )]
		public byte[] Magic;

		[FieldOffset( 8 )]
		public ushort Unknown;

		[FieldOffset( 10 )]
		public ushort ListCount;
	}

	/// <summary>
	/// One record per list entry, with every field at a fixed byte offset and no padding, so the
	/// 64-bit fields sit at unaligned offsets such as 508.
	/// </summary>
	[StructLayout( LayoutKind.Explicit, Pack=1 )]
	public class ClipItem
	{
		/// <summary>
		/// The path in the system ANSI encoding, in a 500-byte slot ended by a zero byte.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 500 )]
		[FieldOffset( 0 )]
		public string FilePath;

		[FieldOffset( 500 )]
		public uint StartIndex;

		[FieldOffset( 504 )]
		public uint EndIndex;

		[FieldOffset( 508 )]
		public ulong StartPacketIndex;

		[FieldOffset( 516 )]
		public ulong EndPacketIndex;

		[FieldOffset( 524 )]
		public ulong LastPacketIndex;

		[FieldOffset( 532 )]
		public ulong PTSStart;

		[FieldOffset( 540 )]
		public ulong PTSEnd;

		[FieldOffset( 548 )]
		public uint PacketSize;

		[FieldOffset( 552 )]
		public uint Unknown1;

		[FieldOffset( 556 )]
		public uint Unknown2;

		[FieldOffset( 560 )]
		public ushort Unknown3;
	}
}
