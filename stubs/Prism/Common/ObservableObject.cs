// Stand-in for Prism 6 (Prism.Wpf), which no registry serves: only the members the tree calls.
using System.ComponentModel;

namespace Prism.Common
{
    /// <summary> Holds a value and tells when it changes; a control's region is kept in one. </summary>
    public class ObservableObject<T> : INotifyPropertyChanged
    {
        private T _value;

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }
}
