/*
 * Main-window state for the tool: one root item whose Masters list holds every master connection,
 * shown through Roots, plus the selected user role, busy flag and application events. Masters
 * enter through AddMaster or LoadConfigurations and leave through RemoveMaster or ReplaceItem;
 * each route ends in ActivateMaster, which keeps the Active flags and ActiveMaster in step.
 * Computed properties such as HasActiveMaster and TabItems are not stored, so the methods that
 * change the list raise their change notifications by hand. GetMastersConfiguration and
 * LoadConfigurations convert the list to and from MasterDescriptor_t objects; loading builds wired
 * or wireless connections and brings flagged masters online in parallel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;

using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.Masters;
using SolvoTra.IO_Link_Control_Tool.User_Controls;
using SolvoTra.IOLink.IODD.Types;


namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    [Serializable]
    public sealed class MainWindowViewModel_t : ViewModelBase_t
    {
        #region Private Fields

        private readonly RootItem_t _root = new RootItem_t();
        private readonly ObservableCollection<RootItem_t> _roots = new ObservableCollection<RootItem_t>();
        /// <summary>
        /// Roles offered in the menu, in the order Guest, Maintenance, Engineering.
        /// </summary>
        private readonly List<MenuRoleModel_t> _menuRoles = new List<MenuRoleModel_t>()
            {new MenuRoleModel_t(UserRole.Guest), new MenuRoleModel_t(UserRole.Maintenance), new MenuRoleModel_t(UserRole.Engineering)};
        private UserRole _selectedUserRole = UserRole.Engineering;
        private MasterConnectionBase_t _activeMaster;

        #region Backing Fields

        private bool _connected = false;
        private string _connectedMasterInfo = string.Empty;
        private bool _hasMasterPhyEvent = false;
        private bool _backgroundProcessing = false;

        #endregion

        #endregion

        #region Constructor(s)

        public MainWindowViewModel_t()
        {
            // Roots exposes the single PC root as a one-item collection for binding.
            _roots.Add(PC);
        }

        #endregion

        #region Public Properties

        #region Backing Properties

        /// <summary>
        /// Set to true for the whole of LoadConfigurations and cleared in its finally block.
        /// </summary>
        public bool BackgroundProcessing
        {
            get
            {
                return _backgroundProcessing;
            }
            set
            {
                if (_backgroundProcessing != value)
                {
                    _backgroundProcessing = value;

                    OnPropertyChanged(nameof(BackgroundProcessing));
                }
            }
        }

        #endregion

        /// <summary>
        /// Derived from the list on every read and not cached, so AddMaster, RemoveMaster and
        /// ActivateMaster must raise its change notification themselves.
        /// </summary>
        public bool HasAvailableMaster => PC.Masters.Count > 0;

        public bool HasActiveMaster => PC.Masters.ExistEx(x => x.Active);

        public string ConnectedMasterInfo
        {
            get { return _connectedMasterInfo; }
            // Unlike the other setters, this one raises PropertyChanged even when the value is
            // unchanged.
            set
            {
                _connectedMasterInfo = value;

                OnPropertyChanged(nameof(ConnectedMasterInfo));
            }
        }

        /// <summary>
        /// Null while no master is active, because of the null-conditional on ActiveMaster.
        /// </summary>
        public ObservableCollection<TabItem> TabItems => ActiveMaster?.TabItemPortList;

        public MasterConnectionBase_t ActiveMaster
        {
            get { return _activeMaster; }
            set
            {
                _activeMaster = value;

                OnPropertyChanged(nameof(ActiveMaster));
                // TabItems is computed from ActiveMaster, so it is notified here as well.
                OnPropertyChanged(nameof(TabItems));
            }
        }

        public ObservableCollection<RootItem_t> Roots => _roots;

        public RootItem_t PC => _root;

        public ObservableCollection<Message_t> ApplicationEvents { get; set; } = new ObservableCollection<Message_t>();

        public List<MenuRoleModel_t> MenuRoles => _menuRoles;

        public string ComPorts = "";

        /// <summary>
        /// Selected user role, by default Engineering!
        /// </summary>
        public UserRole SelectedUserRole
        {
            get
            {
                return _selectedUserRole;
            }
            set
            {
                // When the role changes, it is pushed to every port tab of every master. Tab
                // contents that are not a MasterPortUserControl are skipped by the as-cast.
                if (SelectedUserRole != value)
                {
                    _selectedUserRole = value;

                    PC.Masters.ForAll(master => master.TabItemPortList.ForAll(tabItem =>
                    {
                        (tabItem.Content as MasterPortUserControl)?.ChangeUserRole(SelectedUserRole);
                    }));

                    OnPropertyChanged(nameof(SelectedUserRole));
                }
            }
        }

        public bool Connected
        {
            get
            {
                return _connected;
            }
            set
            {
                if (_connected != value)
                {
                    _connected = value;

                    OnPropertyChanged(nameof(Connected));
                }
            }
        }

        public bool HasMasterPhyEvent
        {
            get { return _hasMasterPhyEvent; }
            set
            {
                if (_hasMasterPhyEvent != value)
                {
                    _hasMasterPhyEvent = value;

                    OnPropertyChanged(nameof(HasMasterPhyEvent));
                }
            }
        }


        public bool SafetyExtensionSupported
        {
            get
            {
                // Looks for SafetyExtension.dll beside the running assembly on each read, so a
                // file added or removed while the tool runs changes the result.
                var extensionPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SafetyExtension.dll");
                return File.Exists(extensionPath);
            }
        }

        #endregion

        #region Public Methods

        public void AddMaster(MasterConnectionBase_t master, bool activateIfFirst = true)
        {
            if (master != null)
            {
                PC.Masters.Add(master);
                // Only wired connections carry COM ports. ComPorts holds the value from the most
                // recently added wired master.
                if (master is MasterConnection_t wiredMaster) ComPorts = wiredMaster.ComPorts;
                // Only the master that makes the count reach one is activated. For example, adding
                // A to an empty list activates A, and adding B after it leaves A active.
                if (activateIfFirst && PC.Masters.Count == 1)
                {
                    SetMasterAsActive(master);
                }

                OnPropertyChanged(nameof(Roots));
                OnPropertyChanged(nameof(HasAvailableMaster));
                OnPropertyChanged(nameof(HasActiveMaster));
            }
        }

        public void RemoveMaster(MasterConnectionBase_t master)
        {
            if (master != null)
            {
                PC.Masters.Remove(master);
                // Removing the active master hands activation to the first remaining master. If
                // the list is now empty, ActiveMaster keeps its old reference.
                if (master.Active && PC.Masters.Count > 0)
                {
                    SetMasterAsActive(PC.Masters[0]);
                }

                OnPropertyChanged(nameof(Roots));
                OnPropertyChanged(nameof(HasAvailableMaster));
                OnPropertyChanged(nameof(HasActiveMaster));
            }
        }

        #endregion

        #region Private Methods

        #region Configuration

        /// <summary>
        /// Builds one descriptor per master, in list order. LoadConfigurations turns these back
        /// into connections.
        /// </summary>
        internal List<MasterDescriptor_t> GetMastersConfiguration()
        {
            var mastersConfiguration = new List<MasterDescriptor_t>();
            foreach (var masterEntry in PC.Masters)
            {
                mastersConfiguration.Add(new MasterDescriptor_t(masterEntry));
            }

            return mastersConfiguration;
        }

        /// <summary>
        /// Clears BackgroundProcessing in the finally block, whether loading succeeds or throws.
        /// </summary>
        internal async void LoadConfigurations(List<MasterDescriptor_t> masterDescriptors)
        {
            try
            {
                BackgroundProcessing = true;

                var connectionTasks = new List<Task>();

                foreach (var masterDescriptor in masterDescriptors)
                {
                    // Matches a descriptor to a communication module by exact name. A descriptor
                    // with no matching module is skipped without being logged.
                    var communicationModule = CommunicationModuleManager_t.Instance.Modules.Find(x => x.Name.Equals(masterDescriptor.ConnectionType));
                    if (communicationModule != null)
                    {
                        MasterConnectionBase_t masterConnection = null;
                        if (communicationModule.IsWired)
                        {
                            var communicationInstance = (SolvoTra.ControlTool.SDK.Communication.IWiredCommunication)
                                Activator.CreateInstance(communicationModule.CommunicationInterfaceType);

                            // The saved connection string is applied only when the module's
                            // interface exposes a configuration object; otherwise it is ignored.
                            if (communicationInstance.ConnectionConfiguration != null)
                                communicationInstance.ConnectionConfiguration.Deserialize(masterDescriptor.ConnectionString);

                            masterConnection = new MasterConnection_t(masterDescriptor.ConnectionType, masterDescriptor.NumberOfPorts, communicationInstance)
                            {
                                Name = masterDescriptor.Name,
                                CycleTime = masterDescriptor.CycleTime
                            };
                        }
                        else
                        {
                            // Same steps as the wired branch, but with the wireless interface and
                            // WirelessMasterConnection_t.
                            var communicationInstance = (SolvoTra.ControlTool.SDK.Communication.IWirelessCommunication)
                                Activator.CreateInstance(communicationModule.CommunicationInterfaceType);

                            if (communicationInstance.ConnectionConfiguration != null)
                                communicationInstance.ConnectionConfiguration.Deserialize(masterDescriptor.ConnectionString);

                            masterConnection = new WirelessMasterConnection_t(masterDescriptor.ConnectionType, masterDescriptor.NumberOfPorts, communicationInstance)
                            {
                                Name = masterDescriptor.Name,
                                CycleTime = masterDescriptor.CycleTime
                            };
                        }

                        // activateIfFirst is false so that the first loaded master is not
                        // activated just for being first. Activation comes only from the
                        // descriptor's IsActive flag. If several descriptors are flagged, the last
                        // one wins, because ActivateMaster clears the others.
                        AddMaster(masterConnection, activateIfFirst: false);

                        if (masterDescriptor.IsActive) SetMasterAsActive(masterConnection);

                        if (masterDescriptor.IsOnline)
                        {
                            // Each online master connects on a thread-pool task, so slow masters
                            // do not block each other. masterConnection is declared inside the
                            // loop, so each lambda captures its own connection.
                            connectionTasks.Add(Task.Run(() =>
                            {
                                var result = masterConnection.GoOnline(out bool wrongNumberOfPorts);
                                // A port-count mismatch is logged using the count the master
                                // reports, and the result check below still runs.
                                if (wrongNumberOfPorts)
                                {
                                    // The specified number of port is incorrect.
                                    MessageLogger.Instance.LogError($"Can't initialize the communication with the master: {masterConnection.Name} with connection settings: {masterDescriptor.ConnectionString}, the specified number of port: {masterDescriptor.NumberOfPorts.ToString()} is incorrect, the actual number of port is: {masterConnection.MasterInfo.NumberOfPorts.ToString()}.");
                                }
                                // Connection failures are logged rather than thrown, so one
                                // failing master does not stop the others.
                                if (result.ServiceResult != ControlTool.SDK.Enumerations.ServiceResult.Success)
                                {
                                    MessageLogger.Instance.LogError($"Can't connect to the master ({masterConnection.Name}), the error message is: {result.ErrorMessage}.");
                                }
                            }));
                        }
                    }
                }

                // Plugins are updated only after every connection attempt has finished.
                await Task.WhenAll(connectionTasks);

                // The masters that went online are offered their plugins, as a master set up in
                // ConnectionSetupWindow is.
                PC.Masters.ForAll(master => { if (master.ConnectionState == SolvoTra.ControlTool.Shared.Classes.ConnectionState.Online) master.UpdatePlugins(); });
            }
            catch
            {
                throw;
            }
            finally
            {
                BackgroundProcessing = false;
            }
        }

        #endregion

        #region Application

        public void SetMasterAsActive(MasterConnectionBase_t masterConnection)
        {
            if (masterConnection == null) return;
            // Returns early for a master that is already active, so its tab selection is not
            // reset.
            if (masterConnection.Active) return;

            ActivateMaster(masterConnection);

            // After activation, TabItems comes from the new ActiveMaster, and its first port tab
            // is selected.
            TabItems[0].IsSelected = true;
        }

        public void ReconfigureMasterPorts(MasterConnectionBase_t masterToReplace, MasterConnectionBase_t masterConnection)
        {
            // Replace the old master connection with the new
            PC.Masters.ReplaceItem(masterToReplace, masterConnection);

            // Activation is carried over only if the replaced master was the active one.
            // ActivateMaster is called directly because the new connection's own Active flag is
            // not checked here.
            if (masterToReplace.Active)
            {
                ActivateMaster(masterConnection);

                TabItems[0].IsSelected = true;
            }
        }

        private void ActivateMaster(MasterConnectionBase_t masterConnection)
        {
            if (masterConnection == null) return;

            // Every master is cleared first, so afterwards only the given connection holds Active
            // = true.
            foreach (var master in PC.Masters) master.Active = false;

            masterConnection.Active = true;

            ActiveMaster = masterConnection;

            // These computed properties depend on the Active flags just changed, so their
            // notifications are raised here.
            OnPropertyChanged(nameof(HasAvailableMaster));
            OnPropertyChanged(nameof(HasActiveMaster));
        }

        #endregion

        #endregion
    }
}
