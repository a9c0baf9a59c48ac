/*
 * A WPF user control that shows eight port tabs, each holding a per-port SIO configuration
 * control, and drives them through one shared communication interface. The constructor gathers the
 * XAML-generated tabs and port controls into two arrays indexed by port and numbers the ports from
 * zero. Setting CommunicationInterface hands it on to every port control. On load,
 * InitializeLayout asks the master how many ports it has and shows only those tabs; the visible
 * ports then query their supported options and, if every query succeeds, read their current state.
 * The Set button sends the selected port's C/Q and I/Q configurations and reports the status of
 * each line in message boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SolvoTra.ControlTool.SDK;

using SolvoTra.ControlTool.SDK.GUITypes;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.ControlTool.SDK.LocalTypes;
using SolvoTra.ControlTool.SDK.Interfaces;

namespace SolvoTra.Plugins.SIOConfiguration.View
{
    using SolvoTra.ControlTool.SDK.Communication;
    using SolvoTra.Plugins.SIOConfiguration.Models;

    /// <summary>
    /// Interaction logic for SIOConfigurationControl.xaml
    /// </summary>
    public partial class SIOConfigurationControl : UserControl
    {
        #region Members

        /// <summary>
        /// The communication interface.
        /// </summary>
        private IUnifiedCommunication _communicationInterface;

        /// <summary>
        /// The tab items in the tab control.
        /// </summary>
        private readonly TabItem[] _tabItems;

        /// <summary>
        /// The IO configuration controls.
        /// </summary>
        private readonly PortSIOConfigurationControl[] _portControls;

        /// <summary>
        /// Holds a reference to a logger interface to log communication and errors.
        /// </summary>
        public static ILogger Logger;
        #endregion

        #region Properties

        /// <summary>
        /// The communication interface, passed on to all port controls.
        /// </summary>
        public IUnifiedCommunication CommunicationInterface
        {
            get
            {
                return this._communicationInterface; 
            }
            set
            {
                // The value is stored first and then pushed to each port control, so they all use
                // the same interface, and a null value is pushed on as well. Assigning the port
                // controls directly would bypass this and let them drift from this control.
                this._communicationInterface = value;

                for (int i = 0; i < this._portControls.Length; i++)
                {
                    this._portControls[i].CommunicationInterface = this._communicationInterface;
                }
            }
        }

        /// <summary>
        /// The logger used to log communication and errors.
        /// </summary>
        public ILogger MessageLogger
        {
            // Logger is a static field, so assigning it on any instance replaces the logger for
            // every instance of this control. The property is write-only and has no getter.
            set => Logger = value;
        }

        #endregion
        #region X'Tors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SIOConfigurationControl()
        {
            // InitializeComponent must run first, because the named tabs and port controls
            // collected below only exist once the XAML has been loaded.
            InitializeComponent();
            
            // Populate the tab items and port configuration controls in an array to allow dynamic behavior.
            this._tabItems = new TabItem[] 
            {
                this.TabItemPort1,
                this.TabItemPort2,
                this.TabItemPort3,
                this.TabItemPort4,
                this.TabItemPort5,
                this.TabItemPort6,
                this.TabItemPort7,
                this.TabItemPort8
            };
            // The two arrays are parallel: index i in _tabItems and index i in _portControls
            // belong to the same port. The visibility and load loops depend on both arrays having
            // the same length and order.
            this._portControls = new PortSIOConfigurationControl[]
            {
                this.Port1SIOConfiguratorControl,
                this.Port2SIOConfiguratorControl,
                this.Port3SIOConfiguratorControl,
                this.Port4SIOConfiguratorControl,
                this.Port5SIOConfiguratorControl,
                this.Port6SIOConfiguratorControl,
                this.Port7SIOConfiguratorControl,
                this.Port8SIOConfiguratorControl
            };
            // Each port control addresses its tab's port (0 based, as the SIO telegrams count).
            for (int i = 0; i < this._portControls.Length; i++)
            {
                // Port numbers run from 0 to 7, so the ushort cast never truncates; for example,
                // TabItemPort3 sits at index 2 and its control gets Port 2.
                this._portControls[i].Port = (ushort)i;
            }
        }

        #endregion
        #region Events
        /// <summary>
        /// The on close event is raised to indicate the control should be closed.
        /// </summary>
        public event EventHandler OnClose;

        #endregion
        #region Methods

        /// <summary>
        /// Initilializes the layout with the proper port options.
        /// </summary>
        public void InitializeLayout()
        {
            // Each of the three checks logs its own error when it fails, and in that case the tab
            // visibility is left as the XAML declared it.
            if (this.CommunicationInterface != null)
            {
                if (this.CommunicationInterface.IsConnected)
                {
                    MasterIdentification_t masterIdentification = this.CommunicationInterface.GetMasterIdentification();

                    if (masterIdentification != null)
                    {
                        for (int i = 0; i < this._tabItems.Length; i++)
                        {
                            // For example, if NumberOfPorts is 4, tabs 0 to 3 are shown and tabs 4
                            // to 7 are collapsed. Any value of 8 or more shows all tabs, and zero
                            // collapses every tab.
                            if (i < masterIdentification.NumberOfPorts)
                            {
                                this._tabItems[i].Visibility = Visibility.Visible;
                            }
                            else
                            {
                                this._tabItems[i].Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    else
                    {
                        // When no logger has been assigned, the null-conditional call skips
                        // logging, so these failures pass silently.
                        Logger?.LogError("SIO CONFIGURATION: the queried identification object is null.");
                    }
                }
                else
                {
                    Logger?.LogError("SIO CONFIGURATION: Could not query the master information, the Master is not connected.");
                }
            }
            else
            {
                Logger?.LogError("SIO CONFIGURATION: Could not query the master information, the communication interface is not yet set.");
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // The button's own sender and event arguments are forwarded, so subscribers receive
            // the button as the sender rather than this control.
            this.OnClose?.Invoke(sender, e);
        }

        private void ButtonRefreshConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // The tab order in the TabControl matches the array order, so the selected tab's index
            // is also the index of its port control.
            int selectedTabItemIndex = this.TabControlPorts.SelectedIndex;

            if (selectedTabItemIndex < this._portControls.Length)
            {
                // Only the selected port is refreshed; the other ports keep the state they last
                // displayed.
                this._portControls[selectedTabItemIndex].ActualizeState();
            }
        }

        private void ButtonSetConfiguration_Click(object sender, RoutedEventArgs e)
        {
            int selectedTabItemIndex = this.TabControlPorts.SelectedIndex;

            if (selectedTabItemIndex < this._portControls.Length)
            {
                try
                {
                    // Both line configurations are read from the selected port control; any
                    // exception thrown while reading or sending is caught by the handler below.
                    PortSIOConfiguration_t cqConfiguration = this._portControls[selectedTabItemIndex].CQSIOConfiguration;
                    PortSIOConfiguration_t iqConfiguration = this._portControls[selectedTabItemIndex].IQSIOConfiguration;
                    // The telegram uses the control's Port property, which the constructor set
                    // equal to the tab index, and the response bytes are decoded only when the
                    // transfer reports success.
                    Result_t result = this.CommunicationInterface.TransferData(Converter.SetSIOConfigurationTelegram(this._portControls[selectedTabItemIndex].Port, cqConfiguration, iqConfiguration), out byte[] telegramResponse);
                    if (result == Result_t.SuccessResult)
                    {
                        // The response is decoded into two separate statuses, one for the C/Q line
                        // and one for the I/Q line.
                        Converter.TelegramToConfigurationStatus(telegramResponse, out E_SIO_CONFIGURATION_STATUS_t cqStatus, out E_SIO_CONFIGURATION_STATUS_t iqStatus);

                        // Only when both lines report CLEARED is a general communication error
                        // shown. When just one line is CLEARED, only the other line's status is
                        // examined.
                        if (cqStatus == E_SIO_CONFIGURATION_STATUS_t.CLEARED && iqStatus == E_SIO_CONFIGURATION_STATUS_t.CLEARED)
                        {
                            MessageBox.Show("General communication error with the master, can't set the configuration.", "Error");
                        }
                        else if (cqStatus != E_SIO_CONFIGURATION_STATUS_t.CLEARED)
                        {
                            // A status value that matches none of these branches produces no
                            // message for this line.
                            if (cqStatus == E_SIO_CONFIGURATION_STATUS_t.DI_MODE_INVALID)
                            {
                                MessageBox.Show("The Digital Input mode is invalid for the C/Q line.", "Error");
                            }
                            else if (cqStatus == E_SIO_CONFIGURATION_STATUS_t.DO_MODE_INVALID)
                            {
                                MessageBox.Show("The Digital Output mode is invalid for the C/Q line.", "Error");
                            }
                            else if (cqStatus == E_SIO_CONFIGURATION_STATUS_t.DI_CURRENT_STRENGTH_INVALID)
                            {
                                MessageBox.Show("The C/Q input current strength configuration is not applied.", "Error");
                            }
                            else if (cqStatus == E_SIO_CONFIGURATION_STATUS_t.DI_THRESHOLD_INVALID)
                            {
                                MessageBox.Show("The C/Q input threshold configuration is not applied.", "Error");
                            }
                            else if (cqStatus == E_SIO_CONFIGURATION_STATUS_t.DO_SLOPE_INVALID)
                            {
                                MessageBox.Show("The C/Q Digital Output slope is invalid.", "Error");
                            }
                        }
                        // This is a separate if rather than an else-if, so a C/Q error and an I/Q
                        // error can each show their own message box, one after the other.
                        if (iqStatus != E_SIO_CONFIGURATION_STATUS_t.CLEARED)
                        {
                            if (iqStatus == E_SIO_CONFIGURATION_STATUS_t.DI_MODE_INVALID)
                            {
                                MessageBox.Show("The Digital Input mode is invalid for the I/Q line.", "Error");
                            }
                            else if (iqStatus == E_SIO_CONFIGURATION_STATUS_t.DO_MODE_INVALID)
                            {
                                MessageBox.Show("The Digital Output mode is invalid for the I/Q line.", "Error");
                            }
                            else if (iqStatus == E_SIO_CONFIGURATION_STATUS_t.DI_CURRENT_STRENGTH_INVALID)
                            {
                                MessageBox.Show("The I/Q input current strength configuration is not applied.", "Error");
                            }
                            else if (iqStatus == E_SIO_CONFIGURATION_STATUS_t.DI_THRESHOLD_INVALID)
                            {
                                MessageBox.Show("The I/Q input threshold configuration is not applied.", "Error");
                            }
                            else if (iqStatus == E_SIO_CONFIGURATION_STATUS_t.DO_SLOPE_INVALID)
                            {
                                MessageBox.Show("The I/Q Digital Output slope is invalid.", "Error");
                            }
                        }
                    }
                    else
                    {
                        // The message box caption is the text of the service result, and the body
                        // carries the transfer's error message.
                        MessageBox.Show($"Setting the SIO configuration failed with the error message: {result.ErrorMessage}.", result.ServiceResult.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Interpolating ex uses its ToString, so the message includes the exception
                    // type and stack trace, not just the message text.
                    MessageBox.Show($"Unhandled exception occurred while setting the SIO configuration, the error message is: {ex}.", "Error");
                }
            }
            else
            {
                MessageBox.Show("Invalid port, can't set the configuration.", "Error");
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The layout must be set first, because the loops below act only on tabs that are
            // visible for the master's port count.
            this.InitializeLayout();
            
            bool supportedOptionsQueried = true;
            for (int i = 0; i < this._tabItems.Length; i++)
            {
                if (this._tabItems[i].Visibility == Visibility.Visible)
                {
                    // The &= operator does not short-circuit, so every visible port still runs its
                    // query after an earlier failure. For example, results of true, false and true
                    // give false overall.
                    supportedOptionsQueried &= this._portControls[i].QuerieSupportedOptions();
                }
            }
            if (!supportedOptionsQueried)
            {
                // A single failed query disables refreshing and setting for every port, and no
                // port reads its state.
                this.ButtonRefreshConfiguration.IsEnabled = false;
                this.ButtonSetConfiguration.IsEnabled = false;
            }
            else
            {
                for (int i = 0; i < this._portControls.Length; i++)
                {
                    if (this._tabItems[i].Visibility == Visibility.Visible)
                    {
                        // Only visible ports read their state, so ports beyond the master's
                        // reported count are never contacted.
                        this._portControls[i].ActualizeState();
                    }
                }
            }
        }
        #endregion          
    }
}
