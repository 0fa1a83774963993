/*
 * Defines the twelve schedule intervals the window offers, each with its date and time option
 * lists, and builds a lookup from every ScheduleId to display text. A ScheduleId packs interval id
 * ×10000, date id ×100 and time id, and each offset id doubles as its list index in MainWindow.
 */
using System.Globalization;

namespace HistcopySettings.Models
{
    /// <summary>
    /// スケジュールの間隔と、その日付・時刻の選択肢
    /// </summary>
    internal class Interval
        (int id, string text, TriggerType type, int value, Offset[] dateOffsets, Offset[] timeOffsets)
    {
        public int Id { get; } = id;
        public string Text { get; } = text;
        public TriggerType Type { get; } = type;
        /// <summary>Daily：実行間隔（分）　Weekly：0=週2回、1=毎週、2=隔週　Monthly：1</summary>
        public int Value { get; } = value;
        public Offset[] DateOffsets { get; } = dateOffsets;
        public Offset[] TimeOffsets { get; } = timeOffsets;

        /// <summary>
        /// Fixed to ja-JP so weekday names come out in Japanese, such as 月曜日, whatever the
        /// machine's culture.
        /// </summary>
        private static readonly CultureInfo _culture = CultureInfo.GetCultureInfo("ja-JP");
        /// <summary>
        /// A single entry with id 0 and empty text, so intervals of one day or less have 00 in the
        /// middle of the id, as in 80005, and that part is dropped from the text.
        /// </summary>
        private static readonly Offset[] _noDate = [new Offset(0, "", 0)];
        /// <summary>
        /// Shared as the time list by every interval from 毎日 onward.
        /// </summary>
        private static readonly Offset[] _timeOfDay = Offset.NewHours(48, i => "", "");

        /// <summary>
        /// The array order is the combo box order.
        /// </summary>
        public static Interval[] Array { get; } =
        [
            new(1, "15分ごと", TriggerType.Daily, 15, _noDate, Offset.NewMinutes(3)),
            new(2, "30分ごと", TriggerType.Daily, 30, _noDate, Offset.NewMinutes(6)),
            new(3, "1時間ごと", TriggerType.Daily, 60, _noDate, Offset.NewMinutes(12)),
            new(4, "2時間ごと", TriggerType.Daily, 120, _noDate, Offset.NewHours(4, true)),
            new(5, "3時間ごと", TriggerType.Daily, 180, _noDate, Offset.NewHours(6, true)),
            new(6, "6時間ごと", TriggerType.Daily, 360, _noDate, Offset.NewHours(12)),
            new(7, "12時間ごと", TriggerType.Daily, 720, _noDate, Offset.NewHours(24)),
            new(8, "毎日", TriggerType.Daily, 1440, _noDate, _timeOfDay),
            new(9, "週2回", TriggerType.Weekly, 0,
                Offset.NewDates(7, date => date.ToString("dddd", _culture) + "と" + date.AddDays(3).ToString("dddd", _culture)), _timeOfDay),
            new(10, "毎週", TriggerType.Weekly, 1, Offset.NewDates(7, date => date.ToString("dddd", _culture)), _timeOfDay),
            new(11, "隔週", TriggerType.Weekly, 2, Offset.NewDates(14, date => date.ToString("M/d（ddd）から", _culture)), _timeOfDay),
            new(12, "毎月", TriggerType.Monthly, 1, Offset.NewDates(), _timeOfDay),
        ];

        /// <summary>
        /// ScheduleId（間隔のId×10000＋日付のId×100＋時刻のId）から、間隔・日付・時刻の文字列を
        /// 空白で区切って並べた表示文字列を引く辞書
        /// </summary>
        public static Dictionary<int, string> Dictionary { get; } = Array
            .SelectMany(interval => interval.DateOffsets.SelectMany(date => interval.TimeOffsets.Select(time => new
            {
                id = interval.Id * 10000 + date.Id * 100 + time.Id,
                texts = new[] { interval.Text, date.Text, time.Text },
            })))
            .ToDictionary(d => d.id, d => string.Join(' ', d.texts.Where(text => text.Length > 0)));
    }
}
