using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Common.ViewModels
{
    /// <summary>
    /// A view model that form entries and views can bind to by property name.
    /// </summary>
    public class BindableViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
