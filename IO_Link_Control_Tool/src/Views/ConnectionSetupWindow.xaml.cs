/*
 * Hosts a ConnectionSetupPage in a frame and turns its events into a MasterConnection result for a
 * modal dialog. DialogResult is set, so the window must be shown with ShowDialog, and callers read
 * MasterConnection once it returns true. Offline setup builds a wired or wireless connection
 * object at once and closes. A connect request switches the frame to a ConnectionPage progress
 * view and runs Connect on a background thread. It then checks the returned identification, builds
 * the connection, goes online and updates plugins before closing. _canClose blocks closing while
 * this runs. cleanUp returns to the setup page and allows closing again after any failure.
 */
namespace SolvoTra.IO_Link_Control_Tool.Views
{
    using ControlTool.SDK.Communication;
    using IO_Link_Control_Tool.Classes;
    using IO_Link_Control_Tool.Masters;
    using IO_Link_Control_Tool.Resources;
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using System.Windows;
    using ControlTool.SDK.Types;
    using ControlTool.SDK.Enumerations;
    /// <summary>
    /// Interaction logic for ConnectionSetupWindow.xaml
    /// </summary>
    public partial class ConnectionSetupWindow : Window
    {
        #region

        /// <summary>
        /// Kept so cleanUp can navigate back to the same page instance, with the user's entries
        /// still in place.
        /// </summary>
        private readonly ConnectionSetupPage _connectionSetupPage;
        /// <summary>
        /// One progress page reused for every attempt; ResetView is called before each use and in
        /// cleanUp.
        /// </summary>
        private readonly ConnectionPage _connectionPage = new ConnectionPage();

        /// <summary>
        /// Read by Window_Closing; set false only at the start of a connect attempt and set true
        /// again on success or in cleanUp.
        /// </summary>
        private bool _canClose = true; // Do not allow closing while communication is going on. 

        /// <summary>
        /// Gets the master connection.
        /// </summary>
        public MasterConnectionBase_t MasterConnection { get; private set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes the connection setup window for creation of a new master connection.
        /// </summary>
        public ConnectionSetupWindow()
        {
            InitializeComponent();
            _connectionSetupPage = new ConnectionSetupPage();
            _connectionSetupPage.OnClose += ConnectionSetupPage_OnClose;
            _connectionSetupPage.OnConnect += ConnectionSetupPage_OnConnect;
            _connectionSetupPage.OnOfflineMasterSetup += ConnectionSetupPage_OnOfflineMasterSetup;
            FrameMaster.Navigate(_connectionSetupPage);
        }

        /// <summary>
        /// Initializes the connecion setup window for editing an existing connection.
        /// </summary>
        /// <param name="masterConnection">the current master connection.</param>
        public ConnectionSetupWindow(MasterConnection_t masterConnection)
        {
            InitializeComponent();
            // Assigned up front so MasterNameChanged can rename this object; an offline setup or a
            // new connection replaces it with a new object.
            MasterConnection = masterConnection;
            _connectionSetupPage = new ConnectionSetupPage(masterConnection);
            _connectionSetupPage.OnClose += ConnectionSetupPage_OnClose;
            _connectionSetupPage.OnConnect += ConnectionSetupPage_OnConnect;
            _connectionSetupPage.OnOfflineMasterSetup += ConnectionSetupPage_OnOfflineMasterSetup;
            // Only the editing window listens for renames, because only an existing master can
            // reach the page's connected branch.
            _connectionSetupPage.MasterNameChanged += ConnectionSetupPage_MasterNameChanged;
            FrameMaster.Navigate(_connectionSetupPage);
        }
        #endregion

        #region Events
        private void ConnectionSetupPage_OnOfflineMasterSetup(string masterName, string communicationModuleName, ushort numberOfPorts, IUnifiedCommunication communicationInterface)
        {
            // The interface type picks the connection class; the port count comes from the page,
            // since no device is asked.
            if (communicationInterface is IWirelessCommunication)
            {
                MasterConnection = new WirelessMasterConnection_t(communicationModuleName, numberOfPorts, (IWirelessCommunication)communicationInterface) { CycleTime = _connectionSetupPage.CycleTime, Name = masterName };
            }
            else
            {
                MasterConnection = new MasterConnection_t(communicationModuleName, numberOfPorts, (IWiredCommunication)communicationInterface) { CycleTime = _connectionSetupPage.CycleTime, Name = masterName };
            }

            // Setting DialogResult to true ends ShowDialog with success; Close follows the same
            // path as the other handlers.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// async void: the page's synchronous invoke returns at the first await, so exceptions
        /// after it never reach the page's catch; every failure path is handled here and ends in
        /// cleanUp or a close.
        /// </summary>
        private async void ConnectionSetupPage_OnConnect(string masterName, string communicationModuleName, ushort numberOfPorts, IUnifiedCommunication communicationInterface)
        {
            if (communicationInterface != null)
            {
                _canClose = false;
                _connectionPage.ResetView();
                _connectionPage.ProcessMessage = TextResources.TryingtoconnecttotheIOLink;

                FrameMaster.Navigate(_connectionPage);
                MasterIdentification_t masterIdentification = null;
                Result_t result;
                try
                {
                    // Connect runs on the thread pool so the progress view keeps updating;
                    // masterIdentification is a captured local filled through the out parameter
                    // and read after the await.
                    result = await Task.Run(() => 
                    {
                        return communicationInterface.Connect(out masterIdentification);
                    });
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Unexpected error occurred while establishing the connection.{0}Error message: {1}.", Environment.NewLine, ex), "Error");
                    cleanUp();
                    return;
                }

                // Any result other than Success reports an error and returns to the setup page.
                if (result.ServiceResult == ServiceResult.Success)
                {
                    // Disconnects before cleanUp so a rejected attempt does not leave the
                    // interface connected.
                    if (masterIdentification == null)
                    {
                        communicationInterface.Disconnect();

                        cleanUp();
                        MessageBox.Show(TextResources.Themasteridentificationwasnotprovided, TextResources.errorString);
                        return;
                    }
                    else if (masterIdentification.NumberOfPorts == 0 || masterIdentification.NumberOfPorts > ApplicationSettings_t.Instance.MaximumNumberOfPorts)
                    {
                        communicationInterface.Disconnect();
                        cleanUp();
                        MessageBox.Show(string.Format("The number of ports ({0}) provided by the master identification object is invalid.", masterIdentification.NumberOfPorts), "Error");
                        return;
                    }

                    // Unlike offline setup, the port count here comes from the device's
                    // identification rather than from the page.
                    if(communicationInterface is IWirelessCommunication)
                    {
                        MasterConnection = new WirelessMasterConnection_t(communicationModuleName, (ushort)masterIdentification.NumberOfPorts, (IWirelessCommunication)communicationInterface)
                        {
                            Name = masterName,
                            MasterInfo = masterIdentification,
                            CycleTime = _connectionSetupPage.CycleTime,
                        };
                    }
                    else
                    {
                        MasterConnection = new MasterConnection_t(communicationModuleName, (ushort)masterIdentification.NumberOfPorts, (IWiredCommunication)communicationInterface)
                        {
                            Name = masterName,
                            MasterInfo = masterIdentification,
                            CycleTime = _connectionSetupPage.CycleTime 
                        };
                    }
                    // GoOnline must run before UpdatePlugins; if either throws, the connection is
                    // taken offline and the window returns to the setup page.
                    try
                    {
                        MasterConnection.GoOnline();
                        MasterConnection.UpdatePlugins();
                    }
                    catch (Exception ex)
                    {
                        MasterConnection.GoOffline();
                        MessageBox.Show(string.Format("Unexpected error occurred while establishing the connection.{0}Error message: {1}.", Environment.NewLine, ex), "Error");
                        cleanUp();
                        return;
                    }
                    // Re-enables closing first, otherwise Window_Closing would cancel the Close
                    // below.
                    _canClose = true;
                    DialogResult = true;
                    Close();
                }
                else
                {
                    MessageBox.Show(TextResources.Youarecurrentlyconnected, TextResources.errorString);
                    cleanUp();
                    _canClose = true;
                }
            }
            else
            {
                // Reached when the page passes a null interface; no progress view is shown, so
                // nothing needs to be reset.
                MessageBox.Show(TextResources.Somethingwentwrongthecommunication, TextResources.errorString);
            }
        }

        /// <summary>
        /// Renames only when both names are non-null and differ, then closes with success in every
        /// case.
        /// </summary>
        private void ConnectionSetupPage_MasterNameChanged(string name)
        {
            if (MasterConnection != null && MasterConnection.Name != null && name != null)
            {
                if (!MasterConnection.Name.Equals(name))
                {
                    MasterConnection.Name = name;
                }
            }

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Cancel path: DialogResult false tells the caller to ignore MasterConnection.
        /// </summary>
        private void ConnectionSetupPage_OnClose(object sender, EventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Shared failure path: resets the progress view, shows the setup page again and allows
        /// closing.
        /// </summary>
        private void cleanUp()
        {
            _connectionPage.ResetView();
            FrameMaster.Navigate(_connectionSetupPage);
            _canClose = true;
        }

        /// <summary>
        /// Cancels every close while a connection attempt is running, including the title-bar
        /// button and calls to Close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_canClose)
            {
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }
        #endregion
    }
}
