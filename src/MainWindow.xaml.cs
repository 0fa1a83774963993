/*
 * Loads the settings XML from the program folder at startup and shows its tasks in a grid. The
 * selected task's schedule is spread over an interval combo box and two offset lists. ScheduleId
 * is decoded into those three lists when a row is selected, and encoded back from them when the
 * user picks a list entry; _isShowingSchedule keeps the decode from writing back or resetting.
 * Save commits grid edits, drops empty operations and checks names and paths. It then writes the
 * settings file, one batch file and one Task Scheduler registration per task. TakeClones snapshots
 * the state after loading and after saving so that closing can ask whether to save.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml.Linq;
using HistcopySettings.Files;
using HistcopySettings.Miscellaneous;
using HistcopySettings.Models;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

namespace HistcopySettings
{
    /// <summary>
    /// 設定画面：タスクと除外パターンを編集し、設定ファイル・バッチファイル・タスクスケジューラに保存する
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>プログラムのフォルダ。設定ファイル、ライセンスファイル、タスクごとのバッチファイルを置く</summary>
        private readonly DirectoryInfo _directory = new(AppContext.BaseDirectory);
        /// <summary>
        /// Bound as the grid's ItemsSource, so adding or removing here updates the grid directly.
        /// </summary>
        private readonly ObservableCollection<SchedulerTask> _tasks = [];
        private GeneralSettings _generalSettings = new();
        /// <summary>変更の有無を調べるための、最後に読み込み・保存した内容</summary>
        private List<SchedulerTask> _savedTasks = [];
        /// <summary>
        /// Compared entry by entry with GetExclusions on close.
        /// </summary>
        private string[] _savedExclusions = [];
        /// <summary>選択したタスクのScheduleIdを3つのリストに表示している間はtrue</summary>
        private bool _isShowingSchedule;

        private string SettingsFileName => Path.Combine(_directory.FullName, "Settings.xml");
        private string LicenseFileName => Path.Combine(_directory.FullName, "License.xml");
        /// <summary>
        /// The task name is used unchanged as the file name, and Save also registers the scheduler
        /// task under that name, so deleting a registration by name finds its batch file.
        /// </summary>
        private string GetCmdFileName(string taskName) => Path.Combine(_directory.FullName, taskName + ".cmd");

        public MainWindow()
        {
            // Must run first, because the steps below fill ExclusionsTextBox.
            InitializeComponent();

            if (File.Exists(SettingsFileName))
            {
                var root = XDocument.Load(SettingsFileName).Root!;
                // Read before SetMode below so that SetMode can carry over TrialBeginDate.
                _generalSettings = XmlFile.ReadGeneralSettings(root);
                foreach (var task in XmlFile.ReadTasks(root))
                    _tasks.Add(task);
                ExclusionsTextBox.Text = string.Join(Environment.NewLine, XmlFile.ReadExclusions(root));
            }

            // Standardは有効なライセンスファイルがあるときだけ
            if (File.Exists(LicenseFileName) && LicenseFile.Validate(LicenseFileName))
                SetMode(Mode.Standard);
            else
                SetMode(_generalSettings.Mode == Mode.Standard ? Mode.Lite : _generalSettings.Mode);

            TasksGrid.ItemsSource = _tasks;
            IntervalComboBox.ItemsSource = Interval.Array;
            // Taken after loading, so a window closed without edits does not ask to save.
            TakeClones();
        }

        /// <summary>
        /// GeneralSettings has only getters, so a new object replaces the old one, keeping the
        /// trial date. Example: a file saved as Standard with no valid License.xml opens as Lite,
        /// while Trial and Lite are kept as read.
        /// </summary>
        private void SetMode(Mode mode)
        {
            _generalSettings = new GeneralSettings(mode, _generalSettings.TrialBeginDate);
            Title = $"Histcopy 設定 - {mode}";
        }

        /// <summary>
        /// Splitting with StringSplitOptions.None keeps blank lines, and an empty box gives one
        /// empty string, so adding just a blank line counts as a change on close.
        /// </summary>
        private string[] GetExclusions() => ExclusionsTextBox.Text.Split(["\r\n", "\n"], StringSplitOptions.None);

        private void TakeClones()
        {
            // Tasks are edited in place through bindings, so the snapshot must hold copies;
            // keeping the same references would always compare equal.
            _savedTasks = _tasks.Select(task => task.Clone()).ToList();
            _savedExclusions = GetExclusions();
        }

        #region タスクの一覧

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var task = new SchedulerTask();
            _tasks.Add(task);
            // Selecting the new row raises SelectionChanged, which enables the details panel
            // before focus moves to the name box.
            TasksGrid.SelectedItem = task;
            TasksGrid.ScrollIntoView(task);
            WpfUtility.FocusIfNotFocused(this, NameTextBox);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected nothing happens; the task's registration and batch file are
            // removed only on the next Save.
            if (TasksGrid.SelectedItem is SchedulerTask task)
                _tasks.Remove(task);
        }

        private void TasksGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // 行のダブルクリックでその行（クリックで選択済み）のタスク名へ
            if (WpfUtility.HasParent<DataGridRow>(e.OriginalSource as DependencyObject, TasksGrid))
                WpfUtility.FocusIfNotFocused(this, NameTextBox);
        }

        private void TasksGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Appsキー・Shift+F10では座標が-1になる。そのときは選択行の下に、マウスではマウスの位置に開く
            var isKeyboard = e.CursorLeft < 0 && e.CursorTop < 0;
            // Returning without Handled lets WPF open the menu at the mouse point; for the
            // keyboard case the default opening is cancelled and the menu is opened through
            // WpfUtility instead.
            TasksGrid.ContextMenu.Placement = isKeyboard ? PlacementMode.Bottom : PlacementMode.MousePoint;
            if (isKeyboard)
            {
                e.Handled = true;
                WpfUtility.ShowContextMenu(TasksGrid);
            }
        }

        private void TasksGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null task disables the panel, and the steps below clear all three lists.
            var task = TasksGrid.SelectedItem as SchedulerTask;
            DetailsPanel.IsEnabled = task != null;

            // ScheduleId = 間隔のId×10000＋日付のId×100＋時刻のId。リストのインデックスがOffset.Id
            var id = task?.ScheduleId;
            // Order matters: setting the combo box runs IntervalComboBox_SelectionChanged at once,
            // which swaps the list sources before the indexes are set. The flag stops that handler
            // from resetting the lists to 0 and stops OffsetListBox_SelectionChanged from
            // rewriting ScheduleId. Example: 100105 selects interval 10, date index 1, time index
            // 5. A null id matches no interval, and both indexes become -1.
            _isShowingSchedule = true;
            IntervalComboBox.SelectedItem = Interval.Array.FirstOrDefault(interval => interval.Id == id / 10000);
            DateListBox.SelectedIndex = id / 100 % 100 ?? -1;
            TimeListBox.SelectedIndex = id % 100 ?? -1;
            _isShowingSchedule = false;
        }

        #endregion

        #region 選択したタスク

        private void IntervalComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var interval = IntervalComboBox.SelectedItem as Interval;
            // A null interval empties both lists.
            DateListBox.ItemsSource = interval?.DateOffsets;
            TimeListBox.ItemsSource = interval?.TimeOffsets;
            // Only a user choice of interval resets to the first date and time. That change raises
            // OffsetListBox_SelectionChanged, which stores the new id; choosing 毎日 gives 80000.
            if (!_isShowingSchedule)
            {
                DateListBox.SelectedIndex = 0;
                TimeListBox.SelectedIndex = 0;
            }
        }

        private void OffsetListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If any of the three lists has no selection, ScheduleId becomes null. Example:
            // interval 9, date 1, time 5 gives 90105.
            if (!_isShowingSchedule && TasksGrid.SelectedItem is SchedulerTask task)
                task.ScheduleId = IntervalComboBox.SelectedItem is Interval interval && DateListBox.SelectedItem is Offset date && TimeListBox.SelectedItem is Offset time
                    ? interval.Id * 10000 + date.Id * 100 + time.Id
                    : null;
        }

        /// <summary>
        /// New rows start with empty paths; rows left empty are removed again in Save.
        /// </summary>
        private void OperationsGrid_AddingNewItem(object sender, AddingNewItemEventArgs e)
            => e.NewItem = new Operation("", "");

        #endregion

        #region 保存・ライセンス・終了

        private void SaveButton_Click(object sender, RoutedEventArgs e) => Save();

        /// <returns>true：保存した　false：入力に誤りがあり保存しなかった</returns>
        private bool Save()
        {
            // Commits any cell still being edited so that its value reaches the model before
            // checking and writing.
            foreach (var dataGrid in WpfUtility.GetChildren<DataGrid>(this))
                dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
            // ToList copies the empty rows first, because the collection cannot change while it is
            // enumerated.
            foreach (var task in _tasks)
                foreach (var operation in task.Operations.Where(operation => operation.IsEmpty()).ToList())
                    task.Operations.Remove(operation);

            // On any error nothing is written, not even the settings file.
            if (FindError() is { } error)
            {
                MessageBox.Show(this, error, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // Written before the scheduler calls; if those throw, the file stays written but no
            // snapshot is taken, so closing still asks.
            File.WriteAllBytes(SettingsFileName, XmlFile.GetBytes(_generalSettings, _tasks, GetExclusions()));

            // The assembly's company name serves as the scheduler folder name and as the author
            // passed to TaskItem.Create.
            var company = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCompanyAttribute>()!.Company;
            using var service = new TaskService();
            // With false as the last argument, CreateFolder returns the existing folder instead of
            // throwing.
            var folder = service.RootFolder.CreateFolder(company, null, false);
            foreach (var task in _tasks)
            {
                File.WriteAllBytes(GetCmdFileName(task.Name), CmdFile.GetBytes(task));
                // Today's date is the base that TaskItem.Create adds the schedule's offset to; a
                // task with the same name in the folder is registered again.
                folder.RegisterTaskDefinition(task.Name, TaskItem.Create(service, company, task, DateTime.Today, _directory));
            }
            // 一覧から消えたタスクは、バッチファイルとともに削除する
            foreach (var registered in folder.Tasks.Where(registered => !_tasks.Any(task => task.Name == registered.Name)).ToList())
            {
                // Names are compared exactly. Renaming a task from A to B registers B with B.cmd
                // here, then deletes A and A.cmd. ToList is needed because tasks are deleted while
                // looping.
                folder.DeleteTask(registered.Name, false);
                File.Delete(GetCmdFileName(registered.Name));
            }

            TakeClones();
            return true;
        }

        /// <returns>保存できない理由。なければnull</returns>
        private string? FindError()
        {
            var names = new HashSet<string>();
            foreach (var task in _tasks)
            {
                if (task.Name.Length == 0)
                    return "タスク名のないタスクがあります。";
                // HashSet.Add returns false for a name already seen; only the first error in list
                // order is reported.
                if (!names.Add(task.Name))
                    return $"タスク名「{task.Name}」が重複しています。";
                // Source and destination are both checked; PathValidation accepts only rooted
                // drive paths and UNC paths with a share.
                foreach (var operation in task.Operations)
                    foreach (var path in new[] { operation.Source, operation.Destination })
                        if (!PathValidation.IsValid(path))
                            return $"タスク「{task.Name}」のパス「{path}」が正しくありません。";
            }
            return null;
        }

        private void LicenseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "ライセンスファイル (*.xml)|*.xml" };
            if (dialog.ShowDialog(this) != true)
                return;

            // Checked before copying, so an invalid file never replaces an existing License.xml.
            if (!LicenseFile.Validate(dialog.FileName))
            {
                MessageBox.Show(this, "ライセンスを確認できませんでした。", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            File.Copy(dialog.FileName, LicenseFileName, true);
            // The mode and title change at once. The license applies on every start because the
            // constructor checks License.xml again.
            SetMode(Mode.Standard);
            MessageBox.Show(this, LicenseFile.GetText(dialog.FileName), Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Relies on SchedulerTask.Equals, which takes the order of operations into account,
            // and on an exact line-by-line comparison of exclusions.
            if (_tasks.SequenceEqual(_savedTasks) && GetExclusions().SequenceEqual(_savedExclusions))
                return;

            switch (MessageBox.Show(this, "変更を保存しますか？", Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
            {
                case MessageBoxResult.Yes:
                    // If saving fails, the window stays open so the input can be corrected; No
                    // closes without saving.
                    e.Cancel = !Save();
                    break;
                case MessageBoxResult.Cancel:
                    e.Cancel = true;
                    break;
            }
        }

        #endregion
    }
}
