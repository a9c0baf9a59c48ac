/*
 * Holds bindable state for a configuration control: an enable flag that starts true, and a list of
 * message strings whose additions and removals notify bound views.
 */
using System.Collections.ObjectModel;
using SolvoTra.ControlTool.Shared;
using SolvoTra.ControlTool.Shared.ViewModels;

namespace SolvoTra.Plugins.MasterFrimwareUpdate.ViewModels
{
    class SIOConfigurationControlViewModel_t : ViewModelBase_t
    {
        public bool UIEnabled
        {
            get { return _uiEnabled; }
            set
            {
                // Equal values are skipped, so no redundant change notification is raised.
                if (_uiEnabled != value)
                {
                    _uiEnabled = value;
                    OnPropertyChanged("UIEnabled");
                }
            }
        }
        private bool _uiEnabled = true;

        public ObservableCollection<string> Messages { get; } = new ObservableCollection<string>();
    }
}
