using System.ComponentModel;

namespace SolvoTra.STIWrapper.ViewModels
{
    /// <summary>
    /// Base of the connection settings view models: tells bindings that a property changed.
    /// </summary>
    public class ViewModelBase_t : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
