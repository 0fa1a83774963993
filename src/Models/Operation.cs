/*
 * A copy step from Source to Destination. It raises PropertyChanged, reusing cached argument
 * objects, only when a value actually changes. SchedulerTask uses IsRegistered so it does not
 * subscribe to the same operation twice.
 */
using System.ComponentModel;

namespace HistcopySettings.Models
{
    public class Operation: INotifyPropertyChanged, IEquatable<Operation>
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        private static readonly PropertyChangedEventArgs _sourceArgs = new(nameof(Source));
        private string _source;
        public string Source
        {
            get => _source;
            set
            {
                if (value != _source)
                {
                    _source = value;
                    PropertyChanged?.Invoke(this, _sourceArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs _destinationArgs = new(nameof(Destination));
        private string _destination;
        public string Destination
        {
            get => _destination;
            set
            {
                if (value != _destination)
                {
                    _destination = value;
                    PropertyChanged?.Invoke(this, _destinationArgs);
                }
            }
        }

        public Operation(string source, string destination)
        {
            _source = source;
            _destination = destination;
        }

        public override string ToString() => Source + " → " + Destination;

        /// <summary>
        /// True if any subscribed handler's delegate target is obj.
        /// </summary>
        public bool IsRegistered(object obj)
        {
            var events = PropertyChanged?.GetInvocationList();
            if (events != null)
                foreach (var e in events)
                    if (e.Target == obj)
                        return true;
            return false;
        }

        /// <summary>
        /// MemberwiseClone also copies the PropertyChanged delegate, so the clone starts with the
        /// original's subscribers.
        /// </summary>
        public Operation Clone() => (Operation)MemberwiseClone();

        /// <summary>
        /// Both paths are compared ordinally, and SchedulerTask.Equals relies on this through
        /// SequenceEqual.
        /// </summary>
        public bool Equals(Operation? other) => other != null && _source == other._source && _destination == other._destination;

        /// <summary>
        /// Empty only when both paths are zero-length.
        /// </summary>
        public bool IsEmpty() => _source.Length == 0 && _destination.Length == 0;
    }
}
