/*
 * Drives one IO-Link master's view: it binds to the master connection, wires each port tab to the
 * IODD-changed and IODD-removed events, and lets the user write port configurations, switch port
 * power and open plugin windows. An IODD reaches a port either when the user picks one in the
 * shared catalog dialog or automatically when the port's device starts operating. Both paths copy
 * the catalog's current selection into the port's user configuration and raise OnIoddChanged.
 * Writing a configuration runs the device calls on a worker task, disables the port's controls
 * meanwhile, and for IO-Link modes powers the port first where the master supports it.
 */
#pragma warning disable RECS0165
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using IO_Link_Control_Tool;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.Masters;
using SolvoTra.IO_Link_Control_Tool.Resources;
using SolvoTra.IO_Link_Control_Tool.ViewModels;
using SolvoTra.IO_Link_Control_Tool.Views;
using SolvoTra.IOLink.IODD.Types;
using IODDVersion = SolvoTra.IOLink.IODD.Types.IODDVersion;

namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
    public partial class MasterControlUserControl : System.Windows.Controls.UserControl
    {
        #region Private memebers and IoddHelper needed for IODD changed event

        /// <summary>
        /// Set only by the constructor that takes a connection; the parameterless constructor
        /// leaves it null, so that view has no DataContext and wires no ports.
        /// </summary>
        private readonly MasterConnectionBase_t _masterControlViewModel = null;
        public MasterConnectionBase_t ViewModel => _masterControlViewModel;

        /// <summary>
        /// Carries the port number and the catalog's selected IODD with its variant, connection and
        /// images; raised by AssignSelectedIodd.
        /// </summary>
        public delegate void IoddChangedEventHandler(ushort portNumber, IoddChangedEventArgs eventArgs);
        public event IoddChangedEventHandler OnIoddChanged;

        /// <summary>
        /// Raised when the catalog dialog closes with nothing selected, so the port's tab can drop
        /// its IODD.
        /// </summary>
        public delegate void IoddRemovedEventHandler(ushort portNumber);
        public event IoddRemovedEventHandler OnIoddRemoved;

        /// <summary>
        /// Opens the shared IODD catalog for a port. When the port has a stored device (vendor ID
        /// above 0), the catalog is first set to that vendor, device, product and revision, with
        /// IO-Link 1.1 mapped to IODD 1.1 and every other revision to 1.0. The dialog is modal, so
        /// the selection is read only after the user closes it.
        /// </summary>
        void SelectIodd(Port_t portModel)
        {
            if (portModel.StoredDeviceInfo.VendorId > 0)
            {
                MainWindow.IODDCatalog.SetDeviceInfo(portModel.StoredDeviceInfo.VendorId, portModel.StoredDeviceInfo.DeviceId,
                    portModel.StoredDeviceInfo.ProductId,
                    portModel.StoredDeviceInfo.Revision == IOLinkRevision.IOLinkRevision_1_1 ? IODDVersion.Version_1_1 : IODDVersion.Version_1_0);
            }
            MainWindow.IODDCatalog.ShowDialog();
            if (MainWindow.IODDCatalog.DevicesUserControl.SelectedIodd != null)
            {
                AssignSelectedIodd(portModel);
            }
            else
            {
                OnIoddRemoved?.Invoke(portModel.PortNumber);
            }
        }

        /// <summary>
        /// Gives a port whose device starts operating the catalog's IODD for it, as choosing it in
        /// the catalog does; Port_t.FindIodd tells whether and which.
        /// </summary>
        void LoadIoddAutomatically(Port_t portModel)
        {
            // A null result means the catalog holds no matching IODD, and the port is left
            // unchanged.
            var device = portModel.FindIodd(MainWindow.IODDCatalog.Catalog);
            if (device == null) return;
            // AssignSelectedIodd reads everything from the catalog control's current selection, so
            // the found device must be selected there first.
            MainWindow.IODDCatalog.DevicesUserControl.Select(device);
            MainWindow.IODDCatalog.DevicesUserControl.Renew();
            AssignSelectedIodd(portModel);
        }

        /// <summary>
        /// Copies the device chosen in the catalog into the port's user configuration and hands its
        /// IODD to the port's tab.
        /// </summary>
        void AssignSelectedIodd(Port_t portModel)
        {
            // The vendor and device IDs set here are what ButtonDownloadPortConfiguration_Click
            // sends in IO-Link mode; a vendor ID of 0 there stops the download.
            portModel.UserConfiguredVendorId = MainWindow.IODDCatalog.DevicesUserControl.SelectedIodd.DeviceBasicInfo.VendorId;
            portModel.UserConfiguredDeviceId = MainWindow.IODDCatalog.DevicesUserControl.SelectedIodd.DeviceBasicInfo.DeviceId;

            portModel.UserConfiguredCycleTime = (ushort)MainWindow.IODDCatalog.DevicesUserControl.SelectedIodd.DeviceBasicInfo.MinCycleTime;
            // IODD version 1.1 maps to IO-Link revision 1.1 and any other version to 1.0, the
            // reverse of the mapping in SelectIodd.
            portModel.UserConfiguredRevision = MainWindow.IODDCatalog.DevicesUserControl.SelectedIodd.DeviceBasicInfo.IoddVersion == IODDVersion.Version_1_1 ? IOLinkRevision.IOLinkRevision_1_1 : IOLinkRevision.IOLinkRevision_1_0;

            IoddChangedEventArgs ioddChangedEventArgs = new IoddChangedEventArgs(
               MainWindow.IODDCatalog.DevicesUserControl.SelectedIodd,
               MainWindow.IODDCatalog.DevicesUserControl.DeviceVariant,
               MainWindow.IODDCatalog.DevicesUserControl.Connection,
               MainWindow.IODDCatalog.DevicesUserControl.VendorLogo,
               MainWindow.IODDCatalog.DevicesUserControl.DeviceSymbol,
               MainWindow.IODDCatalog.DevicesUserControl.ConnectionSymbol,
               MainWindow.IODDCatalog.DevicesUserControl.DeviceSymbol);

            // With no subscribed tab the event is skipped, while the user configuration above is
            // still updated.
            OnIoddChanged?.Invoke(portModel.PortNumber, ioddChangedEventArgs);
        }

        /// <summary>
        /// Switches a port's power on before it is configured, and only when the master supports
        /// setting power. If the master can also report the power state, the port is switched on
        /// only when it reads as off; otherwise it is switched on unconditionally. Failed results
        /// and exceptions are logged and never thrown, so the caller's configuration steps continue
        /// either way.
        /// </summary>
        void TrySetPowerState(Port_t portModel)
        {
            // Names the step in progress for the exception log; it is changed to SetPowerMode just
            // before that call.
            string currentCommand = "GetPowerState";
            try
            {
                //If the power set of the port is supported then check
                if (portModel.MasterConnection.SetPowerModeEnabled)
                {
                    Result_t result;
                    if (portModel.MasterConnection.GetPowerStateEnabled)
                    {
                        result = portModel.CommunicationInterface.GetPowerState(portModel.PortNumber, out bool actPortPowerState);

                        if (result == Result_t.SuccessResult)
                        {
                            if (!actPortPowerState)
                            {
                                currentCommand = "SetPowerMode";
                                result = portModel.CommunicationInterface.SetPowerMode(portModel.PortNumber, true);
                                // Pauses 500 ms after the power command before returning to the
                                // caller's next configuration step.
                                Thread.Sleep(500);
                                if (result != Result_t.SuccessResult)
                                {
                                    MessageLogger.Instance.LogError($"Setting the power failed with the following result: {result.ServiceResult}, error message: {result.ErrorMessage}.");
                                }
                            }
                        }
                        else
                        {
                            MessageLogger.Instance.LogError($"Querying the power state failed with the following result: {result.ServiceResult}, error message: {result.ErrorMessage}.");
                        }
                    }
                    else
                    {
                        currentCommand = "SetPowerMode";
                        result = portModel.CommunicationInterface.SetPowerMode(portModel.PortNumber, true);
                        Thread.Sleep(500);
                        if (result != Result_t.SuccessResult)
                        {
                            MessageLogger.Instance.LogError($"Setting the power failed with the following result: {result.ServiceResult}, error message: {result.ErrorMessage}.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageLogger.Instance.LogError($"Not handled exception occurred while issuing the command: {currentCommand}, the error trace is: {ex}.");
            }
        }

        #endregion

        /// <summary>
        /// Tracks the plugin menu toggle in Button_Click; it starts true, so the first click runs
        /// CloseMenu and shows the plugin list.
        /// </summary>
        bool state = true;

        public MasterControlUserControl()
        {
            InitializeComponent();
            // ViewModel is null here, so this view has no bound data and no port wiring.
            DataContext = ViewModel;
        }

        public MasterControlUserControl(MasterConnectionBase_t masterConnection)
        {
            InitializeComponent();
            _masterControlViewModel = masterConnection;
            DataContext = ViewModel;

            // The IODD chosen in the catalog reaches the port tabs; each tab takes only its own port's.
            foreach (TabItem tabItem in masterConnection.TabItemPortList)
            {
                if (tabItem.Content is MasterPortUserControl portControl)
                {
                    OnIoddChanged += portControl.DeviceControlUserControl_OnIoddChanged;
                    OnIoddRemoved += portControl.DeviceControlUserControl_OnIoddRemoved;
                }
            }

            // A device that starts operating, or operates already, may get its IODD from the catalog.
            foreach (var port in masterConnection.Ports.OfType<Port_t>())
            {
                // Each iteration's port is its own variable, so every handler loads the IODD for
                // the port that raised the event.
                port.DeviceOperating += () => LoadIoddAutomatically(port);
                // The event reports only later starts, so a port already operating when the view
                // is built is handled now. The tab handlers are subscribed above first, so the
                // IODD found here reaches its tab.
                if (port.IsOperating) LoadIoddAutomatically(port);
            }

            if (masterConnection is MasterConnection_t connection)
            {
                // Only a MasterConnection_t gives the Modbus control a master; other connection
                // types leave it unset.
                modbusControl.Master = connection;
            }
        }

        /// <summary>
        /// Writes the port's chosen mode to the master. The device calls run in Task.Run so the UI
        /// thread stays free, while UIEnabled keeps the port's controls disabled until the finally
        /// block. Every mode but Inactive first deactivates the port. The results of those
        /// deactivation calls are not checked; only the final SetPortConfiguration result is.
        /// </summary>
        private async void ButtonDownloadPortConfiguration_Click(object sender, RoutedEventArgs e)
        {
            object senderDataContext = ((Button)sender).DataContext;

            if (senderDataContext is Port_t portModel)
            {
                portModel.UIEnabled = false;
                try
                {
                    var result = await Task.Run(() =>
                    {
                        switch (portModel.PortMode)
                        {
                            case PortMode.PortModeInactive:
                                return portModel.CommunicationInterface.SetPortConfiguration(portModel.PortNumber, new DeactivatedPortConfiguration_t());
                            case PortMode.PortModeIOLink:
                                // With no vendor ID there is nothing to configure: the user is
                                // told, and a success result is returned so no second failure
                                // dialog follows.
                                if (portModel.UserConfiguredVendorId == 0)
                                {
                                    MessageBox.Show(TextResources.ThereisnomanufacturerID, TextResources.errorString, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return new Result_t(ServiceResult.SuccessResult);
                                }
                                portModel.CommunicationInterface.SetPortConfiguration(portModel.PortNumber, new DeactivatedPortConfiguration_t());
                                TrySetPowerState(portModel);
                                // Picks the device check. IO-Link 1.0 always uses
                                // CompatibleDevice. For 1.1, data storage Disabled gives
                                // NoDeviceCheck, Restore gives TypeCompatibleV11DevicePairing, and
                                // any other mode gives TypeCompatibleV11DeviceInspectionOnly. For
                                // example, revision 1.1 with Restore yields device pairing.
                                ValidationAndBackupMode validationAndBackup = ValidationAndBackupMode.NoDeviceCheck;
                                if (portModel.Revision == IOLinkRevision.IOLinkRevision_1_0)
                                {
                                    validationAndBackup = ValidationAndBackupMode.CompatibleDevice;
                                }
                                else
                                {
                                    if (portModel.DataStorageMode == DataStorageMode.Disabled)
                                    {
                                        validationAndBackup = ValidationAndBackupMode.NoDeviceCheck;
                                    }
                                    else if (portModel.DataStorageMode == DataStorageMode.Restore)
                                    {
                                        validationAndBackup = ValidationAndBackupMode.TypeCompatibleV11DevicePairing;
                                    }
                                    else
                                    {
                                        validationAndBackup = ValidationAndBackupMode.TypeCompatibleV11DeviceInspectionOnly;
                                    }
                                }

                                // Pin 2 is left unconfigured in manual IO-Link mode. The cycle
                                // time is the user-configured one, which AssignSelectedIodd sets
                                // to the IODD's minimum cycle time.
                                var portConfig = new ManualPortModeConfiguration_t(
                                    portModel.UserConfiguredVendorId,
                                    portModel.UserConfiguredDeviceId,
                                    validationAndBackup,
                                    portModel.UserConfiguredCycleTime,
                                    Pin2Configuration.Pin2ConfigurationNa);

                                return portModel.CommunicationInterface.SetPortConfiguration(portModel.PortNumber, portConfig);
                            // Autostart also powers the port but sends no vendor or device IDs, so
                            // it needs no user configuration.
                            case PortMode.PortModeIOLinkAutostart:
                                portModel.CommunicationInterface.SetPortConfiguration(portModel.PortNumber, new DeactivatedPortConfiguration_t());
                                TrySetPowerState(portModel);
                                return portModel.CommunicationInterface.SetPortConfiguration(portModel.PortNumber, new AutostartPortConfiguration_t());
                            // Digital input and output modes skip the power step.
                            case PortMode.PortModeDI:
                                portModel.CommunicationInterface.SetPortConfiguration(portModel.PortNumber, new DeactivatedPortConfiguration_t());
                                return portModel.CommunicationInterface.SetPortConfiguration(portModel.PortNumber, new DigitalInputPortConfiguration_t());
                            case PortMode.PortModeDO:
                                portModel.CommunicationInterface.SetPortConfiguration(portModel.PortNumber, new DeactivatedPortConfiguration_t());
                                return portModel.CommunicationInterface.SetPortConfiguration(portModel.PortNumber, new DigitalOutputPortConfiguration_t());
                            // An unknown mode returns InvalidArgument, which the check below
                            // reports as a failure.
                            default:
                                return new Result_t(ServiceResult.InvalidArgument);
                        }
                    });
                    // A failure with an error message shows that message captioned with the
                    // service result; without one, the service result itself is shown under a
                    // generic caption.
                    if (result != Result_t.SuccessResult)
                    {
                        string msg;
                        if (!string.IsNullOrEmpty(result.ErrorMessage))
                        {
                            msg = TextResources.Settingtheportconfigurationfailedwiththeerror + result.ErrorMessage;
                            MessageBox.Show(msg, result.ServiceResult.ToString());
                        }
                        else
                        {
                            msg = TextResources.Settingtheportconfigurationfailedwiththeservice + result.ServiceResult.ToString();
                            MessageBox.Show(msg, "Error");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The log gets the full exception with its stack trace, while the dialog shows
                    // only its message.
                    string msg = TextResources.Nothandledexceptionoccurredwhile + ex;
                    MessageLogger.Instance.LogError(msg);
                    msg = TextResources.Nothandledexceptionoccurredwhile + ex.Message;
                    MessageBox.Show(msg, "Error");
                }
                finally
                {
                    // Runs on the UI thread after the awaited task, so the 500 ms pause delays
                    // re-enabling the port's controls.
                    Thread.Sleep(500);
                    portModel.UIEnabled = true;
                }
            }
        }

        private void ButtonIoddCatalog_Click(object sender, RoutedEventArgs e)
        {
            // The button finds its port through its DataContext; any other data context does
            // nothing.
            Port_t senderDataContext = ((Button)sender).DataContext as Port_t;

            if (senderDataContext != null)
            {
                Grid myGrid = ((Button)sender)?.Parent as Grid;
                // Moves keyboard focus to the first element of the button's grid before the modal
                // catalog opens.
                myGrid?.Children[0].Focus();
                
                SelectIodd(senderDataContext);
            }
        }

        /// <summary>
        /// Toggles the plugin side menu. With state true the CloseMenu storyboard runs and the
        /// plugin list becomes visible; with false OpenMenu runs and the list is hidden. The flag
        /// then flips.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!state)
            {
                // FindResource throws if the key is not found, so both storyboard keys must exist
                // in this control's resources or above it.
                Storyboard openMenu = this.FindResource("OpenMenu") as Storyboard;
                openMenu.Begin();
                ItemsControlPlugins.Visibility = Visibility.Hidden;
            }
            else
            {
                Storyboard closeMenu = this.FindResource("CloseMenu") as Storyboard;
                closeMenu.Begin();
                ItemsControlPlugins.Visibility = Visibility.Visible;
            }
            state = !state;
        }

        /// <summary>
        /// Opens the clicked plugin's window modally. Any exception while building or running it is
        /// shown with its full text instead of reaching the caller.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((sender as System.Windows.Controls.Border)?.DataContext is MasterPluginViewModel_t plugin)
            {
                try
                {
                    MasterPluginWindow masterPluginWindow = new MasterPluginWindow(plugin);
                    masterPluginWindow.ShowDialog();
                }
                catch (Exception ex)
                {
                    string msg = TextResources.Nothandledexceptionoccurredinthepluginmodule + ex?.ToString();
                    MessageBox.Show(msg, "Error");
                }
            }
        }

        /// <summary>
        /// Switches port power off through the port's service handler on the UI thread. A failed
        /// result or an exception is reported in message boxes shaped like the download handler's.
        /// </summary>
        private void ButtonPowerOff_Click(object sender, RoutedEventArgs e)
        {
            Port_t senderDataContext = ((Button)sender).DataContext as Port_t;

            if (senderDataContext != null)
            {
                try
                {
                    Result_t result = senderDataContext.ServiceHandler.SetPowerMode(false);
                    if (result != Result_t.SuccessResult)
                    {
                        if (!string.IsNullOrEmpty(result.ErrorMessage))
                        {
                            string msg = $"Setting the port power failed with the error message: {result.ErrorMessage}.";
                            MessageBox.Show(msg, result.ServiceResult.ToString());
                        }
                        else
                        {
                            MessageBox.Show($"Setting the port power failed with the service result: {result.ServiceResult}.", "Error");
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Not handled exception occurred while setting the port power, the error message is: {ex.Message}.", "Error");
                }
            }
        }

        /// <summary>
        /// Same as ButtonPowerOff_Click but switches power on. Unlike TrySetPowerState, this
        /// handler neither checks the master's power support itself nor waits afterwards.
        /// </summary>
        private void ButtonPowerOn_Click(object sender, RoutedEventArgs e)
        {
            Port_t senderDataContext = ((Button)sender).DataContext as Port_t;

            if (senderDataContext != null)
            {
                try
                {
                    Result_t result = senderDataContext.ServiceHandler.SetPowerMode(true);
                    if (result != Result_t.SuccessResult)
                    {
                        if (!string.IsNullOrEmpty(result.ErrorMessage))
                        {
                            string msg = $"Setting the port power failed with the error message: {result.ErrorMessage}.";
                            MessageBox.Show(msg, result.ServiceResult.ToString());
                        }
                        else
                        {
                            MessageBox.Show($"Setting the port power failed with the service result: {result.ServiceResult}.", "Error");
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Not handled exception occurred while setting the port power, the error message is: {ex.Message}.", "Error");
                }
            }
        }

    }
}
