/*
 * Bindable countdown value for a token. TokenModel.UpdateTime creates it once and writes Timer on
 * each call, and Timer raises PropertyChanged only when its value actually changes.
 */
using ObriMex.Annotations;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObriMex.Models
{
    public class TimeProgress : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int _timer;

        public int Timer
        {
            get { return _timer; }
            set
            {
                if (_timer == value)
                    return;

                _timer = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain property without change notification, set once when TokenModel creates this
        /// object.
        /// </summary>
        public bool IsPeriodSixty { get; set; }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
