/*
 * Builds arrays of Offset items, each pairing a row index, a text and a value. They cover time
 * offsets that repeat across a period, weekday positions in a cycle counted from Sunday, and days
 * of the month.
 */
using System;
using System.Linq;

namespace HistcopySettings.Models
{
    /// <summary>
    /// ListBoxのアイテムのインデックスと、実際の時刻を保存するクラス
    /// </summary>
    internal class Offset
        (int id, string text, int value)
    {
        public int Id { get; } = id;
        public string Text { get; } = text;
        /// <summary>補正値（実際の時刻）</summary>
        public int Value { get; } = value;

        public static Offset[] NewMinutes(int rowCount)
            => NewMinutes(rowCount, 5, i => $"+{i}分（毎時", "分）");

        public static Offset[] NewMinutes(int rowCount, int rowStep, Func<int, string> formatHeader, string footer, bool isOmitted = false)
            => NewTime(rowCount, rowStep, 60, i => $"{i:00}", formatHeader, footer, isOmitted);

        public static Offset[] NewHours(int rowCount, bool isOmitted = false)
            => NewHours(rowCount, i => $"+{i / 60d}時間（毎日", "）", isOmitted);

        public static Offset[] NewHours(int rowCount, Func<int, string> formatHeader, string footer, bool isOmitted = false)
            => NewTime(rowCount, 30, 1440, i => $"{i / 60:00}:{i % 60:00}", formatHeader, footer, isOmitted);

        /// <summary>
        /// Each row lists every time that equals its value modulo rowCount*rowStep. For example,
        /// NewHours(4) gives 1440/4/30 = 12 columns 120 minutes apart, so row 1 (value 30) shows
        /// 00:30, 02:30 … 22:30. Integer division drops any remainder.
        /// </summary>
        public static Offset[] NewTime(int rowCount, int rowStep, int maxValue, Func<int, string> formatValue,
            Func<int, string> formatHeader, string footer, bool isOmitted = false)
        {
            var columnCount = maxValue / rowCount / rowStep;
            var array = new Offset[rowCount];
            var step = rowCount * rowStep;

            for (var row = 0; row < rowCount; row++)
            {
                var rowValue = row * rowStep;

                var texts = Enumerable.Range(0, columnCount)
                    .Select(columnIndex => formatValue(rowValue + columnIndex * step));
                if (isOmitted)
                    texts = texts.Take(3).Append("…").Concat(texts.Skip(columnCount - 2));

                array[row] = new Offset(row, formatHeader(rowValue) + string.Join('、', texts) + footer, rowValue);
            }

            return array;
        }

        /// <summary>
        /// 起点日からrowCount-1日後までを
        /// 日曜日=0, 月曜日=1, ..., 土曜日=6（隔週では2週目の土曜日=13）に分類したリストを作る
        /// </summary>
        public static Offset[] NewDates(int rowCount, Func<DateTime, string> format)
        {
            var array = new Offset[rowCount];

            var baseDate = DateTime.Today;
            // DateTime(1,1,7) is a Sunday, so the days since it modulo rowCount give today's
            // position in the cycle. With rowCount 7 on a Wednesday that position is 3 and start
            // is 4, so row 0 gets today+4 (Sunday) and row 3 gets today+0.
            var start = rowCount - (int)(baseDate - new DateTime(1, 1, 7)).TotalDays % rowCount;
            for (var i = 0; i < rowCount; i++)
            {
                var date = baseDate.AddDays((start + i) % rowCount);
                var text = format(date);
                array[i] = new Offset(i, text, i);
            }

            return array;
        }

        public static Offset[] NewDates()
        {
            var array = new Offset[32];
            for (var i = 0; i < 32; i++)
            {
                // Index 31 is the month-end entry and carries value 32, one past the last numbered
                // day.
                var text = i == 31 ? "末日" : $"{i + 1}日";
                array[i] = new Offset(i, text, i + 1);
            }
            return array;
        }
    }
}
