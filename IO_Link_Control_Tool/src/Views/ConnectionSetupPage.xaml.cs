/*
 * Collects the settings for a master connection and turns the Apply button into one of three
 * events for the hosting window. The settings are the name, cycle time, port count, communication
 * module and the module's own connection properties, all held in a view model that serves as
 * DataContext. The parameterless constructor serves a new master and preselects the first
 * registered module on first load. The other constructor fills the view model from an existing
 * MasterConnection_t and reselects its module once loaded. Choosing a module shows that module's
 * properties control in the frame. Apply reads and validates that control's configuration, creates
 * a communication interface from the module's type, and raises OnOfflineMasterSetup, OnConnect or
 * MasterNameChanged. The page never connects by itself.
 */
namespace SolvoTra.IO_Link_Control_Tool.Views
{
    using ControlTool.SDK.Communication;
    using IO_Link_Control_Tool.Classes;
    using IO_Link_Control_Tool.Masters;
    using IO_Link_Control_Tool.Resources;
    using IO_Link_Control_Tool.ViewModels;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ControlTool.Shared.Classes;

    /// <summary>
    /// User interaction logic for ConnectionSetupPage.xaml
    /// </summary>
    public partial class ConnectionSetupPage : Page
    {
        #region delegates
        /// <summary>
        /// The communication connect request delegate
        /// </summary>
        public delegate void OnConnectionRequest(string masterName, string communicationModuleName, ushort numberOfPorts, IUnifiedCommunication communicationInterface);

        /// <summary>
        /// the offline master creation delegate.
        /// </summary>
        public delegate void OnOfflineConnectionSetup(string masterName, string communicationModuleName, ushort numberOfPorts, IUnifiedCommunication communicationInterface);

        /// <summary>
        /// the master name changed delegate.
        /// </summary>
        public delegate void OnMasterNameChanged(string name);
        #endregion

        #region Members
        /// <summary>
        /// Shared by the XAML bindings and this code-behind; CycleTime and MasterName read straight
        /// from it, so they return whatever the user has entered at the moment they are read.
        /// </summary>
        private readonly ConnectionSetupPageViewModel_t _connectionSetupPageViewModel = new ConnectionSetupPageViewModel_t();

        /// <summary>
        /// Keeps the default module selection to the first load only, since Loaded can be raised
        /// again when a frame navigates back to this page and would otherwise overwrite the user's
        /// choice.
        /// </summary>
        private bool _firstInitialization = true;
        #endregion

        #region events
        /// <summary>
        /// the close event.
        /// </summary>
        public event EventHandler OnClose;

        /// <summary>
        /// the connection request event.
        /// </summary>
        public event OnConnectionRequest OnConnect;

        /// <summary>
        /// the offline setup event.
        /// </summary>
        public event OnOfflineConnectionSetup OnOfflineMasterSetup;

        /// <summary>
        /// the master name changed event.
        /// </summary>
        public event OnMasterNameChanged MasterNameChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the configured cycle time.
        /// </summary>
        public ushort CycleTime { get => _connectionSetupPageViewModel.CycleTime; }

        /// <summary>
        /// Gets the master name.
        /// </summary>
        public string MasterName { get => _connectionSetupPageViewModel.MasterName; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes the connection setup page for a new master connection.
        /// </summary>
        public ConnectionSetupPage()
        {
            this.InitializeComponent();
            DataContext = _connectionSetupPageViewModel;
            _firstInitialization = true;

            // Setting SelectedIndex raises SelectionChanged, which stores the module and shows its
            // properties control; with no registered modules nothing is selected and the flag
            // stays set.
            Loaded += (o, e) =>
            {
                if (_firstInitialization && CommunicationModuleManager_t.Instance.Modules.Count > 0)
                {
                    ComboBoxCommunicaitonInterface.SelectedIndex = 0;
                    _firstInitialization = false;
                }
            };
        }

        /// <summary>
        /// Initializes the connection setup page for a existing connection.
        /// </summary>
        /// <param name="masterConnection">the master connection.</param>
        public ConnectionSetupPage(MasterConnection_t masterConnection)
        {
            this.InitializeComponent();

            // IsConnected and IsOffline come from the same state and are always opposites here;
            // any state other than Online counts as offline and not connected.
            _connectionSetupPageViewModel.IsConnected = masterConnection.ConnectionState == ConnectionState.Online;
            _connectionSetupPageViewModel.MasterName = masterConnection.Name;
            _connectionSetupPageViewModel.CycleTime = masterConnection.CycleTime;
            _connectionSetupPageViewModel.IsOffline = !(masterConnection.ConnectionState == ConnectionState.Online);
            _connectionSetupPageViewModel.NumberOfPorts = masterConnection.NumberOfPorts;
            // Cleared because this constructor edits an existing master rather than creating one.
            _connectionSetupPageViewModel.IsNotExitingMaster = false;
            DataContext = _connectionSetupPageViewModel;

            Loaded += (o, e) =>
            {
                // Matches by exact module name; List.Find returns the first match or null, and
                // with no match nothing is preselected.
                var module = CommunicationModuleManager_t.Instance.Modules.Find(x => x.Name.Equals(masterConnection.CommunicationModuleName));
                if (module != null)
                {
                    // Fills the module's properties control with the stored configuration before
                    // selecting it, so when SelectionChanged shows that same control it already
                    // holds the existing values.
                    module.ConnectionPropertiesUserControl.ConnectionPropertiesControl.SetConnectionProperties(masterConnection.WiredCommunicationInterface.ConnectionConfiguration);
                    ComboBoxCommunicaitonInterface.SelectedItem = module;
                }
            };
        }
        #endregion

        #region Events
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            OnClose?.Invoke(sender, e);
        }

        /// <summary>
        /// The as-cast yields null when the selection is cleared or the item is not a module, which
        /// disables the connect button; SelectedModule is then left as it was.
        /// </summary>
        private void ComboBoxCommunicaitonInterface_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var communicationModule = ComboBoxCommunicaitonInterface.SelectedItem as CommunicationModul_t;
            if (communicationModule != null)
            {
                _connectionSetupPageViewModel.SelectedModule = communicationModule;
                _connectionSetupPageViewModel.ConnectButtonEnabled = true;
                // The properties control belongs to the module, so the instance shown here is the
                // one Apply reads later, and values typed into it remain when switching between
                // modules.
                FrameProtocolSpecificConfiguration.Navigate(communicationModule.ConnectionPropertiesUserControl.ConnectionPropertiesControl);
            }
            else
            {
                _connectionSetupPageViewModel.ConnectButtonEnabled = false;
            }
        }

        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no module has been selected yet.
            if (_connectionSetupPageViewModel.SelectedModule != null)
            {
                var configuration = _connectionSetupPageViewModel.SelectedModule.ConnectionPropertiesUserControl.ConnectionPropertiesControl.GetConnectionProperties();

                // On failed validation the error text (or empty if null) is shown and nothing is
                // created or raised.
                if (!configuration.Validate(out string errorMessage))
                {
                    MessageBox.Show(string.Format(TextResources.Thespecifiedconnection, errorMessage ?? string.Empty, Environment.NewLine), "Error");
                    return;
                }

                // Events are raised synchronously, so this catch covers Activator failures, a
                // failed cast, and exceptions thrown by a subscriber before it first awaits.
                try
                {
                    // When not connected, each Apply creates a fresh interface instance, and the
                    // configuration is assigned before the event so the subscriber receives it
                    // ready to use.
                    if (!_connectionSetupPageViewModel.IsConnected)
                    {
                        IUnifiedCommunication communicationInterface = null;
                        if (_connectionSetupPageViewModel.SelectedModule.IsWired)
                        {
                            // Activator.CreateInstance needs a public parameterless constructor on
                            // CommunicationInterfaceType; if the type does not implement the
                            // interface matching IsWired, the cast throws and the catch below
                            // reports it.
                            communicationInterface = (IWiredCommunication)Activator.CreateInstance(_connectionSetupPageViewModel.SelectedModule.CommunicationInterfaceType);
                        }
                        else
                        {
                            communicationInterface = (IWirelessCommunication)Activator.CreateInstance(_connectionSetupPageViewModel.SelectedModule.CommunicationInterfaceType);
                        }
                        communicationInterface.ConnectionConfiguration = configuration;

                        // Offline setup builds a master without contacting a device; otherwise the
                        // subscriber attempts a real connection.
                        if (_connectionSetupPageViewModel.IsOffline)
                        {
                            OnOfflineMasterSetup?.Invoke(_connectionSetupPageViewModel.MasterName, _connectionSetupPageViewModel.SelectedModule.Name, _connectionSetupPageViewModel.NumberOfPorts, communicationInterface);
                        }
                        else
                        {
                            OnConnect?.Invoke(_connectionSetupPageViewModel.MasterName, _connectionSetupPageViewModel.SelectedModule.Name, _connectionSetupPageViewModel.NumberOfPorts, communicationInterface);
                        }
                    }
                    else
                    {
                        // We are connected, but it could be a change of the master name
                        MasterNameChanged?.Invoke(_connectionSetupPageViewModel.MasterName);
                    }
                }
                catch (Exception ex)
                {
                    // Shows the full exception text, including the stack trace, through the
                    // resource format string.
                    MessageBox.Show(string.Format(TextResources.Anerroroccurredwhenthecommunication, ex.ToString(), Environment.NewLine), "Error");
                }
            }
        }
        #endregion
    }
}
