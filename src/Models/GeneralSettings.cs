/*
 * Holds the operating mode and trial begin date as read-only values. MainWindow replaces the whole
 * object through SetMode. The parameterless form stands for Lite with no date.
 */
namespace HistcopySettings.Models
{
    /// <summary>
    /// 設定ファイルのGeneral要素（動作モードと試用開始日）
    /// </summary>
    internal class GeneralSettings
        (Mode mode, DateTime? trialBeginDate)
    {
        public Mode Mode { get; } = mode;
        public DateTime? TrialBeginDate { get; } = trialBeginDate;

        /// <summary>General要素のない設定ファイル用：Lite、試用開始日なし</summary>
        public GeneralSettings()
            : this(Mode.Lite, null)
        {
        }
    }
}
