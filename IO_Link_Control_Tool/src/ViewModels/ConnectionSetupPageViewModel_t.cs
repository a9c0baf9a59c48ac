/*
 * Holds the state of a connection setup page: the cycle time, master name, port count and
 * connection flags, plus the communication modules known when the page is built. Every setter
 * compares before raising its change notice, so assigning an unchanged value notifies nothing.
 * IsOffline and IsConnected also drive ApplyButtonContent, switching its text between the
 * connection header and the apply label. The module list is filled once in the constructor from
 * the shared module manager.
 */
using System.Collections.Generic;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.Resources;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    class ConnectionSetupPageViewModel_t : ViewModelBase_t
    {
        /// <summary>
        /// Starts at 50 and, like the other fields, should be changed through its property so that
        /// the view is notified.
        /// </summary>
        private ushort _cycleTime = 50;
        /// <summary>
        /// Starts with the connection header text, which matches the initial state where neither
        /// offline nor connected is set.
        /// </summary>
        private string _applyButtonContent = TextResources.connectionGroupboxHeaderString;

        private bool _isOffline;
        private string _masterName;
        private ushort _numberOfPorts = 1;
        private bool _isNotExitingMaster = true;
        private bool _isConnected;
        private readonly List<CommunicationModul_t> _communicationModules = new List<CommunicationModul_t>();
        private bool _connectButtonEnabled = false;

        /// <summary>
        /// This is a plain auto-property, so assigning it raises no change notice.
        /// </summary>
        public CommunicationModul_t SelectedModule { get; set; }

        public List<CommunicationModul_t> CommunicationModules
        {
            get { return _communicationModules; }
        }

       

        public bool ConnectButtonEnabled
        {
            set
            {
                if (_connectButtonEnabled != value)
                {
                    _connectButtonEnabled = value;
                    OnPropertyChanged("ConnectButtonEnabled");
                }
            }
            get { return _connectButtonEnabled; }
        }
     

        public bool IsNotExitingMaster
        {
            set
            {
                if (_isNotExitingMaster != value)
                {
                    _isNotExitingMaster = value;
                    OnPropertyChanged("IsNotExitingMaster");
                }
            }
            get { return _isNotExitingMaster; }
        }

        public bool IsOffline
        {
            set
            {
                if (_isOffline != value)
                {
                    _isOffline = value;

                    // The button text is updated before IsOffline is announced, so listeners to
                    // IsOffline already see the matching label.
                    if (_isOffline)
                    {
                        ApplyButtonContent = TextResources.applyString;
                    }
                    else
                    {
                        ApplyButtonContent = TextResources.connectionGroupboxHeaderString;
                    }
                    OnPropertyChanged("IsOffline");
                }
            }
            get { return _isOffline; }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    // Only the switch to true changes the label; going back to false leaves the
                    // current text as it is.
                    if (_isConnected)
                    {
                        ApplyButtonContent = TextResources.applyString;
                    }
                    OnPropertyChanged("IsConnected");
                }
            }
        }

        public ushort CycleTime
        {
            set
            {
                if (_cycleTime != value)
                {
                    _cycleTime = value;
                    OnPropertyChanged("CycleTime");
                }
            }
            get { return _cycleTime; }
        }

        public string ApplyButtonContent
        {
            set
            {
                if (_applyButtonContent != value)
                {
                    _applyButtonContent = value;
                    OnPropertyChanged("ApplyButtonContent");
                }
            }
            get { return _applyButtonContent; }
        }

        public ushort NumberOfPorts
        {
            set
            {
                if (_numberOfPorts != value)
                {
                    _numberOfPorts = value;
                    OnPropertyChanged("NumberOfPorts");
                }
            }
            get { return _numberOfPorts; }
        }

        public string MasterName
        {
            set
            {
                if(_masterName != value)
                {
                    _masterName = value;
                    OnPropertyChanged("MasterName");
                }
            }
            get { return _masterName; }
        }

        /// <summary>
        /// Copies the modules present in the singleton manager at construction time. Modules added
        /// to the manager later do not appear in this plain list, which also raises no collection
        /// change notices.
        /// </summary>
        public ConnectionSetupPageViewModel_t()
        {
            foreach (var module in CommunicationModuleManager_t.Instance.Modules)
            {
                _communicationModules.Add(module);
            }

        }
    }
}
