using System.ComponentModel;

namespace SolvoTra.IO_Link_Control_Tool.PopUp
{
    /// <summary>
    /// Base of the Modbus gateway models: change notification for bound views.
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
