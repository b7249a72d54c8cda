/*
 * Converts between PTS-style time text and TimeSpan, handles wraparound of the 33-bit 90 kHz
 * clock, and reads GOP files into lists of PTS counts that can be searched for the entry nearest a
 * given time. GetPTSSpan and ToPTSString share the HH:MM:SS;fff layout, with one day folded into
 * the hours. GOPFile.Load builds the instance that SearchIndex then queries, and SearchIndex
 * returns a position counted across all lists.
 */
namespace LannoLor
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	public class TS
	{
		/// <summary>
		/// PTS表記を参考に TimeSpan を作成する
		/// </summary>
		public static TimeSpan GetPTSSpan(string s)
		{
			int hh;
			if (int.TryParse(s.Substring(0, 2), out hh))
			{
				// Turns the separator into a dot so TimeSpan.Parse reads fractional seconds; for
				// example "25:00:01;500" becomes "25:00:01.500", then the hours move into a day,
				// giving "1.01:00:01.500".
				s = s.Substring(0, 8) + '.' + s.Substring(9);
				if (hh >= 24)
				{
					hh -= 24;
					s = "1." + hh.ToString("00") + s.Substring(2);
				}
				return TimeSpan.Parse(s);
			}
			throw new ArgumentException();
		}

		/// <summary>
		/// One full PTS cycle: 2^33 counts of a 90 kHz clock, about 95443.7 seconds or 26.5 hours.
		/// </summary>
		public static TimeSpan PTSMAX_SPAN = new TimeSpan((long)(Math.Pow(2, 33) / 90000 * TimeSpan.TicksPerSecond));

		public static TimeSpan Subtract(TimeSpan last, TimeSpan first)
		{
			// When last precedes first, the clock is taken to have wrapped once, so one cycle is
			// added before subtracting.
			if (last < first)
				last += PTSMAX_SPAN;
			return last - first;
		}

		public static String ToPTSString(TimeSpan span)
		{
			int hours = span.Hours;
			int minutes = span.Minutes;
			int seconds = span.Seconds;
			int milliseconds = span.Milliseconds;
			// Only a single extra day is folded back into hours; written as "HH:MM:SS;fff", the
			// layout that GetPTSSpan reads.
			if (0 < span.Days)
				hours += 24;
			return String.Format("{0:00}:{1:00}:{2:00};{3:000}", hours, minutes, seconds, milliseconds);
		}

		/// <summary>
		/// GOP情報を表します
		/// </summary>
		public class GOP
		{
			public int PID;
			public long PTS;
		}

		/// <summary>
		/// GOPファイル情報を表します
		/// </summary>
		public class GOPFile
		{
			/// <summary>
			/// Each inner list holds consecutive PTS counts; a new list starts at the first entry
			/// and at every PTS of zero.
			/// </summary>
			List<List<long>> lists = new List<List<long>>();
			
			GOPFile() { }

			/// <summary>
			/// 指定パスにあるファイルを読み込んで GOPFile オブジェクトに変換する
			/// </summary>
			public static GOPFile Load(String path)
			{
				using (StreamReader sr = new StreamReader(path))
				{
					String line = sr.ReadLine();
					// An empty file, where ReadLine returns null, is refused the same way.
					if (line == null || !line.StartsWith("TS_CUT", StringComparison.InvariantCultureIgnoreCase))
						throw new InvalidDataException("GOPファイルと認識できませんでした");
					bool hasLast = false;
					GOPFile file = new GOPFile();
					List<long> list = null;
					// Reads until a LAST line; lines with fewer than four comma fields are
					// skipped, and the fourth field is the PTS.
					while (sr.Peek() != -1)
					{
						line = sr.ReadLine();
						if (line.StartsWith("LAST", StringComparison.InvariantCultureIgnoreCase))
						{
							hasLast = true;
							break;
						}
						String[] splited = line.Split(',');
						if (splited.Length < 4)
							continue;
						long pts;
						if (!long.TryParse(splited[3], out pts))
							throw new InvalidDataException("GOPファイルにPTSカウントと認識できないデータが記述されています");
						if (pts == 0 || list == null)
						{
							list = new List<long>();
							file.lists.Add(list);
						}
						list.Add(pts);
					}
					// A file with no LAST marker is rejected even if data was read.
					if (!hasLast)
						throw new InvalidDataException("GOPファイルの終端を認識できませんでした");
					return file;
				}
			}

			/// <summary>
			/// GOPファイルに含まれる指定PTSの含まれるリストの位置を検索する
			/// </summary>
			public int SearchIndex(TimeSpan pts)
			{
				// Converts the time to 90 kHz counts; for example 1.5 s gives 90000 + 500 * 90 =
				// 135000.
				long target = (pts.Days * 86400 + pts.Hours * 3600 + pts.Minutes * 60 + pts.Seconds) * (long)90000;
				target += pts.Milliseconds * 90000 / 1000;
				if (lists.Count == 0)
					return 0;
				if (lists.Count == 1)
				{
					if (lists[0].Count == 0)
						return 0;
					if (target <= lists[0][0])
						return 0;
				}
				int index = 0;
				// Lists are scanned in order, and index accumulates the sizes of earlier lists so
				// the result is a position across all of them.
				foreach (List<long> l in lists)
				{
					if (l[0] <= target && l[l.Count - 1] >= target)
					{
						int first = 0;
						int last = l.Count - 1;
						// Binary search keeps the target between l[first] and l[last] until the
						// two are adjacent, which is when middle equals first.
						while (true)
						{
							long firstValue = l[first];
							long lastValue = l[last];
							int middle = (first + last) >> 1;
							if (first == middle)
							{
								// Picks the nearer neighbour; with values 900 and 1800 and a
								// target of 1300, f1 = 400 and f2 = 500, so first wins.
								long f1 = target - firstValue;
								long f2 = lastValue - target;
								if (f1 < f2)
								{
									return index + first;
								}
								else if (f1 > f2)
								{
									return index + last;
								}
								{	// 90刻みに丸めてみる
									// On a tie both values are rounded to multiples of 90 and
									// compared again; if they still tie, the earlier entry is
									// returned.
									firstValue = (long)(Math.Round(firstValue / 90.0, MidpointRounding.AwayFromZero) * 90.0);
									lastValue = (long)(Math.Round(lastValue / 90.0, MidpointRounding.AwayFromZero) * 90.0);
									f1 = target - firstValue;
									f2 = lastValue - target;
									if (f1 < f2)
									{
										return index + first;
									}
									else if (f1 > f2)
									{
										return index + last;
									}
								}
								return index + first;
							}
							long middleValue = l[middle];
							if (middleValue == target) {    // ぴったり
								return index + middle;
							}
							else if (target < middleValue)
								last = middle;
							else
								first = middle;
						}
					}
					index += l.Count;
				}
				// 指定したPTSが指定できる範囲を超えている場合はGOPファイルの終端を返す
				return index;
			}
		}
	}
}
