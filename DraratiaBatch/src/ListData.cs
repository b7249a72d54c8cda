using System;
using System.Collections.Generic;

namespace LannoLor
{
    /// <summary>
    /// One row of the cutter's clip list box: start and end positions and the file name.
    /// </summary>
    public class ListData : IEquatable<ListData>
    {
        /// <summary>
        /// Seconds between two clips of one file from which the tool warns of a long cut.
        /// </summary>
        public const int CUT_SPAN_LIMIT = 300;

        // ctor
        private ListData(string originalString)
        {
            this.OriginalString = originalString;
            // Fixed layout: start at columns 0-11, end at 15-26, file name from column 28; shorter
            // rows throw ArgumentOutOfRangeException.
            this.Start = TS.GetPTSSpan(originalString.Substring(0, 12));
            this.End = TS.GetPTSSpan(originalString.Substring(15, 12));
            this.File = originalString.Substring(28).Trim();

            // A name wrapped in parentheses is unwrapped and trimmed again.
            if (File.StartsWith("(") && File.EndsWith(")"))
            {
                File = File.Substring(1, File.Length - 2).Trim();
            }
        }

        /// <summary>
        /// リストボックスに表示されているクリップリストの各行文字列からこのオブジェクトのリストを取得する
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<ListData> GetListData(IEnumerable<string> list)
        {
            List<ListData> d = new List<ListData>();
            foreach (string s in list)
            {
                ListData l = new ListData(s);
                d.Add(l);
            }
            return d;
        }

        /// <summary>
        /// インスタンス取得
        /// </summary>
        public TimeSpan Start { get; private set; }

        /// <summary>
        /// インスタンス取得
        /// </summary>
        public TimeSpan End { get; private set; }

        /// <summary>
        /// インスタンス取得
        /// 番組名などが記載されます
        /// </summary>
        public string File { get; private set; }

        /// <summary>
        /// インスタンス取得
        /// リストで表示している原文そのままです
        /// </summary>
        public string OriginalString { get; private set; }

        /// <summary>
        /// 静的定数　CUTLOW
        /// </summary>
        private static TimeSpan PTS_CUTLOW = new TimeSpan((long)3e9);

        /// <summary>
        /// 静的定数　CUTHIGH
        /// </summary>
        private static TimeSpan PTS_CUTHIGH = TS.PTSMAX_SPAN - PTS_CUTLOW;

        /// <summary>
        /// PTSの増加開始がよからぬ位置にカウントアップされたときに補正をかける
        /// 最低限の補正
        /// </summary>
        /// <param name="nextStartListData"></param>
        /// <param name="endListData"></param>
        /// <returns></returns>
        public static TimeSpan operator -(ListData nextStartListData, ListData endListData)
        {
            TimeSpan startTS = nextStartListData.Start;
            TimeSpan endTS = endListData.End;

            // 丸め込みの確認
            if (startTS < endTS && startTS < PTS_CUTLOW && endTS > PTS_CUTHIGH)
            {
                // 丸め込まれていないときと付け足すところだけ逆
                // PTS最大超えの時間(減算)
                startTS += TS.PTSMAX_SPAN;
            }
            return startTS - endTS;
        }

        /// <summary>
        /// Clipのデータ長
        /// 次のクリップの開始開始位置や次のマゼンタクリップの終了位置を拾うと完全に間違ったものになるので
        /// 自身の Start と End で計算する
        /// </summary>
        public TimeSpan Length
        {
            get
            {
                TimeSpan end = this.End;
                // An end below the start is treated as having wrapped past the maximum; for
                // example, start 10 s before the maximum and end 5 s after zero gives a length of
                // 15 s.
                if (this.Start > end)
                {
                    end += TS.PTSMAX_SPAN;
                }

                return end - this.Start;
            }
        }

        public override string ToString()
        {
            return this.OriginalString;
        }

        public bool Equals(ListData other)
        {
            // Equality compares only the raw row text; a null argument throws.
            return this.OriginalString == other.OriginalString;
        }
    }
}
