// Stand-in for Prism 4 (Microsoft.Practices.Prism.ViewModel: NotificationObject), written from this program's callers.
using System.ComponentModel;

namespace Microsoft.Practices.Prism.ViewModel
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
