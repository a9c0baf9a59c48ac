using System;
using System.ComponentModel;

namespace SolvoTra.ControlTool.Shared.ViewModels
{
    /// <summary>
    /// Base of the view models: tells bindings that a property changed. Reset returns a view
    /// model to its state before any device was shown; the base has nothing to reset.
    /// </summary>
    [Serializable]
    public class ViewModelBase_t : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Reset()
        {
        }
    }
}
