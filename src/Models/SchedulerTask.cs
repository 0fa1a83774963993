/*
 * A scheduled task holding a name, a schedule key, optional start and end pause messages and an
 * ordered collection of Operations. Each property raises PropertyChanged when its value changes.
 * ScheduleText is derived from ScheduleId through Interval.Dictionary. OperationText is derived
 * from the operations and kept current by subscribing to the collection and to each operation's
 * PropertyChanged. Clone gives a deep copy, and Equals compares the stored settings and operations
 * but not the two derived texts.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace HistcopySettings.Models
{
    public class SchedulerTask: INotifyPropertyChanged, IEquatable<SchedulerTask>
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        private static readonly PropertyChangedEventArgs _nameArgs = new(nameof(Name));
        private string _name = "";
        public string Name
        {
            get => _name;
            set
            {
                // Every setter compares first, so assigning an unchanged value raises no
                // notification.
                if (value != _name)
                {
                    _name = value;
                    PropertyChanged?.Invoke(this, _nameArgs);
                }
            }
        }

        /// <summary>
        /// Interval.Dictionaryのキー。
        /// ScheduleIdが有効な値を持つ場合、それに対応する文字列をScheduleText に自動設定する。
        /// </summary>
        private static readonly PropertyChangedEventArgs _scheduleIdArgs = new(nameof(ScheduleId));
        private int? _scheduleId;
        public int? ScheduleId
        {
            get => _scheduleId;
            set
            {
                if (value != _scheduleId)
                {
                    // The ScheduleId notification fires before ScheduleText is updated, so its
                    // handlers still see the old text. A null id or a key missing from
                    // Interval.Dictionary yields an empty ScheduleText.
                    _scheduleId = value;
                    PropertyChanged?.Invoke(this, _scheduleIdArgs);

                    // 自動設定
                    ScheduleText = _scheduleId.HasValue && Interval.Dictionary.TryGetValue(_scheduleId.Value, out var text)
                        ? text : "";
                }
            }
        }

        private static readonly PropertyChangedEventArgs _scheduleTextArgs = new(nameof(ScheduleText));
        private string _scheduleText = "";
        public string ScheduleText
        {
            get => _scheduleText;
            set
            {
                if (value != _scheduleText)
                {
                    _scheduleText = value;
                    PropertyChanged?.Invoke(this, _scheduleTextArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs _operationTextArgs = new(nameof(OperationText));
        private string _operationText = "";
        public string OperationText
        {
            get => _operationText;
            set
            {
                if (value != _operationText)
                {
                    _operationText = value;
                    PropertyChanged?.Invoke(this, _operationTextArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs _isBeginWaitArgs = new(nameof(IsBeginWait));
        private bool _isBeginWait;
        public bool IsBeginWait
        {
            get => _isBeginWait;
            set
            {
                if (value != _isBeginWait)
                {
                    _isBeginWait = value;
                    PropertyChanged?.Invoke(this, _isBeginWaitArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs _beginMessageArgs = new(nameof(BeginMessage));
        private string _beginMessage = "";
        public string BeginMessage
        {
            get => _beginMessage;
            set
            {
                if (value != _beginMessage)
                {
                    _beginMessage = value;
                    PropertyChanged?.Invoke(this, _beginMessageArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs _isEndWaitArgs = new(nameof(IsEndWait));
        private bool _isEndWait;
        public bool IsEndWait
        {
            get => _isEndWait;
            set
            {
                if (value != _isEndWait)
                {
                    _isEndWait = value;
                    PropertyChanged?.Invoke(this, _isEndWaitArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs _endMessageArgs = new(nameof(EndMessage));
        private string _endMessage = "";
        public string EndMessage
        {
            get => _endMessage;
            set
            {
                if (value != _endMessage)
                {
                    _endMessage = value;
                    PropertyChanged?.Invoke(this, _endMessageArgs);
                }
            }
        }

        /// <summary>
        /// The constructor assigns the passed collection to this field, so the caller and the task
        /// share it.
        /// </summary>
        private readonly ObservableCollection<Operation> _operations = [];
        public ObservableCollection<Operation> Operations => _operations;

        /// <summary>
        /// Starts with empty texts, no schedule, no waits and a new empty operation list.
        /// </summary>
        public SchedulerTask()
            : this("", null, false, "", false, "", [])
        {
        }
        /// <summary>
        /// Fields are assigned directly, so no PropertyChanged fires during construction.
        /// ScheduleText is looked up the same way as in the ScheduleId setter.
        /// </summary>
        public SchedulerTask(string name, int? scheduleId, bool isBeginWait, string beginMessage, bool isEndWait, string endMessage, ObservableCollection<Operation> operations)
        {
            _name = name;

            _scheduleId = scheduleId;
            _scheduleText = scheduleId.HasValue && Interval.Dictionary.TryGetValue(scheduleId.Value, out var value) ? value : "";

            _isBeginWait = isBeginWait;
            _beginMessage = beginMessage;
            _isEndWait = isEndWait;
            _endMessage = endMessage;

            _operations = operations;
            _operations.CollectionChanged += Operations_CollectionChanged;
            // Each existing operation gets a handler that rebuilds OperationText. The handler is
            // skipped when one whose target is this task is already attached.
            foreach (var operation in _operations)
                if (!operation.IsRegistered(this))
                    operation.PropertyChanged += (s, e) => RefreshText();
            // Fills OperationText for the initial operations, since no collection event fires for
            // them.
            RefreshText();
        }

        private void Operations_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only added items are subscribed. For events such as Reset, NewItems is null and only
            // the text is rebuilt.
            var items = e.NewItems;
            if (items != null)
                foreach (var operation in items.OfType<Operation>())
                    if (!operation.IsRegistered(this))
                        operation.PropertyChanged += (s, e) => RefreshText();
            RefreshText();
        }

        /// <summary>
        /// Joins each operation's ToString (source → destination) with CRLF, so two operations give
        /// two lines. The setter raises a notification only if the text differs.
        /// </summary>
        private void RefreshText() => OperationText = string.Join("\r\n", _operations);

        /// <summary>
        /// Operations are cloned one by one into a new collection. The constructor then subscribes
        /// the new task to them and recomputes both derived texts.
        /// </summary>
        public SchedulerTask Clone() => new(_name, _scheduleId, _isBeginWait, _beginMessage, _isEndWait, _endMessage,
            new ObservableCollection<Operation>(_operations.Select(operation => operation.Clone())));

        public bool Equals(SchedulerTask? other)
        {
            if (other == null || _name != other._name || _scheduleId != other._scheduleId || _isBeginWait != other._isBeginWait || _beginMessage != other._beginMessage ||
                _isEndWait != other._isEndWait || _endMessage != other._endMessage)
                return false;
            // The comparison is order-sensitive and uses Operation.Equals, so the same operations
            // in another order are unequal.
            return _operations.SequenceEqual(other._operations);
        }
    }
}
