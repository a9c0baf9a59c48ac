using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IO_Link_Control_Tool.Classes;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    /// <summary>
    /// The Features tab of a port (FeaturesUserControl): the port whose standard plugins it offers
    /// and the plugin chosen among them.
    /// </summary>
    public class FeaturesControlViewModel_t : ViewModelBase_t
    {
        private PortBase_t _port;
        private PortPluginViewModel_t _selectedPlugin;

        public PortBase_t Port
        {
            get => _port;
            set
            {
                if (_port == value) return;
                _port = value;
                // Another port's plugin is no choice for this one.
                SelectedPlugin = null;
                OnPropertyChanged(nameof(Port));
            }
        }

        public PortPluginViewModel_t SelectedPlugin
        {
            get => _selectedPlugin;
            set
            {
                if (_selectedPlugin == value) return;
                _selectedPlugin = value;
                OnPropertyChanged(nameof(SelectedPlugin));
            }
        }
    }
}
