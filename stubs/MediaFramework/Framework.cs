// Stand-in for the Silverlight Media Framework's shared types (Microsoft.SilverlightMediaFramework):
// the event arguments that carry one result and the change-notifying base class.
using System;
using System.ComponentModel;

namespace Microsoft.SilverlightMediaFramework
{
    /// <summary>Event arguments carrying one result.</summary>
    public class SimpleEventArgs<T> : EventArgs
    {
        public SimpleEventArgs(T result)
        {
            Result = result;
        }

        public T Result { get; private set; }
    }

    /// <summary>Raises PropertyChanged for a named property.</summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
