/*
 * Shows one master port as tabbed child controls that all share one port view model. Assigning
 * PortViewModel rebinds the DataContext, hands the model to each child control and moves the
 * IoddChanged subscription from the old model to the new one. Device-description changes arrive
 * through that event or through the public DeviceControl handlers. The DeviceControl handlers act
 * only when the port number matches, and each path refreshes child views and decides whether the
 * Features tab is shown. Event log refreshes recolor the badge, and selecting the device-parameter
 * tab refreshes the current menu.
 */
namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using SolvoTra.ControlTool.SDK.Enumerations;
    using SolvoTra.ControlTool.SDK.Extensions;
    using SolvoTra.ControlTool.SDK.Interfaces;
    using SolvoTra.ControlTool.Shared.Interfaces;
    using SolvoTra.IO_Link_Control_Tool.Classes;
    using SolvoTra.IOLink.IODD.Extensions;
    using SolvoTra.IOLink.IODD.Types;

    /// <summary>
    ///   This user control represents one "Port" of an Master
    /// </summary>
    public partial class MasterPortUserControl : UserControl, IPortDescriptor
    {
        /// <summary>
        /// This default model for port 1 is assigned without going through the setter, so no
        /// IoddChanged handler is attached to it; the constructor only binds it as DataContext.
        /// </summary>
        PortBase_t _portViewModel = new Port_t(1, null);

        /// <summary>
        /// Compared with the portNumber argument of the DeviceControl handlers, which ignore events
        /// for any other port.
        /// </summary>
        ushort _portNumber;

        string _portName;

        public PortBase_t PortViewModel
        {
            get => _portViewModel;
            set
            {
                // Detaching from the outgoing model first stops a replaced model from still
                // driving this control's tabs.
                if (_portViewModel != null) _portViewModel.IoddChanged -= PortViewModel_IoddChanged;

                _portViewModel = value;

                DataContext = _portViewModel;

                DeviceInfoUserControl.SetDeviceInfo(_portViewModel.IoddInfo);

                EventLogControl.Port = _portViewModel;

                FeaturesControl.FeaturesControlViewModel.Port = _portViewModel;

                MenuStructureUserControl.Port = _portViewModel;

                ProcessDataControl.PortControl = _portViewModel;

                PortPluginsControl.PortControl = _portViewModel;

                DIDOUserControl.PortControl = _portViewModel;

                IQDIDOUserControl.PortControl = _portViewModel;

                // The user control subscribes to the events of the view model:
                if (_portViewModel != null) _portViewModel.IoddChanged += PortViewModel_IoddChanged;
            }
        }

        public IOLinkDeviceDescriptionBase_t IoddModel => _portViewModel.IoddModel;

        public ushort PortNumber
        {
            get => _portNumber;
            set => _portNumber = value;
        }

        public string PortName
        {
            // An unset name falls back to the number, e.g. PortNumber 3 gives "Port 3".
            get => _portName ?? $"Port {PortNumber}";
            set
            {
                _portName          = value;
                // This reads back through the getter, so assigning null pushes the fallback, such
                // as "Port 3", to the view model instead of null.
                _portViewModel.Name = PortName;
            }
        }

        public string DeviceName => PortViewModel.DeviceName;

        /// <summary>
        /// True once the view model holds a device description model.
        /// </summary>
        public bool DeviceSelected => IoddModel != null;

        public string MasterName { get; set; }

        public DeviceVariant_t DeviceVariant => PortViewModel.DeviceVariant;

        public IIsduHandler IsduHandler => _portViewModel?.IsduHandler;

        public MasterPortUserControl()
        {
            InitializeComponent();

            DataContext = PortViewModel;

            EventLogControl.EventCollectionRefreshed += EventLogControl_EventCollectionRefreshed;
        }

        /// <summary>
        /// Clears the view model and the device info, menu and process data views; Features tab
        /// visibility and the event badge are left unchanged.
        /// </summary>
        public void ResetState()
        {
            PortViewModel?.Reset();

            DeviceInfoUserControl.ResetViewModel();
            MenuStructureUserControl.ResetViewModel();
            ProcessDataControl.ResetViewModel();
        }

        public void ChangeUserRole(UserRole userRole)
        {
            MenuStructureUserControl.SetUserRole(userRole);
        }

        #region Event handler

        void PortViewModel_IoddChanged()
        {
            if (PortViewModel.IoddModel != null)
            {
                MenuStructureUserControl.SetIodd(PortViewModel.IoddModel);

                ProcessDataControl.ProcessDataViewModel.SetIodd();

                DeviceInfoUserControl.SetDeviceInfo(PortViewModel.IoddInfo);

                // The tab is shown when any one of these holds: the profile characteristics
                // contain 48 or 49, or block parameters or data storage are supported. It is
                // collapsed only if all four fail.
                if (!PortViewModel.IoddModel.Features.ProfileCharacteristic.Contains(48)
                 && !PortViewModel.IoddModel.Features.ProfileCharacteristic.Contains(49)
                 && !PortViewModel.IoddModel.Features.BlockParameter
                 && !PortViewModel.IoddModel.Features.DataStorage)
                {
                    TabItemFeatures.Visibility = Visibility.Collapsed;
                }
                else
                {
                    TabItemFeatures.Visibility = Visibility.Visible;
                }

                return;
            }

            // Reached only when the model is null: hide Features and clear the three child views
            // that depend on the description.
            TabItemFeatures.Visibility = Visibility.Collapsed;
            DeviceInfoUserControl.ResetViewModel();

            ProcessDataControl.ResetViewModel();
            MenuStructureUserControl.ResetViewModel();
        }

        void EventLogControl_EventCollectionRefreshed(EventType eventType)
        {
            // Badge color follows the reported type; any value other than Warning or Error falls
            // back to blue.
            switch (eventType)
            {
                case EventType.Warning:
                    EventBadge.BadgeBackground = Brushes.Orange;
                    break;

                case EventType.Error:
                    EventBadge.BadgeBackground = Brushes.Red;
                    break;

                default:
                    EventBadge.BadgeBackground = Brushes.Blue;
                    break;
            }
        }

        public void DeviceControlUserControl_OnIoddRemoved(ushort portNumber)
        {
            if (portNumber != PortNumber) return;

            // Clears the info on the model, then resets the views directly, in the same way as the
            // null-model branch of PortViewModel_IoddChanged.
            PortViewModel.IoddInfo = null;

            TabItemFeatures.Visibility = Visibility.Collapsed;

            DeviceInfoUserControl.ResetViewModel();

            ProcessDataControl.ResetViewModel();
            MenuStructureUserControl.ResetViewModel();
        }

        public void DeviceControlUserControl_OnIoddChanged(ushort portNumber, IoddChangedEventArgs eventArgs)
        {
            if (portNumber != PortNumber) return;

            // This path updates only the info, the device info view and the Features tab; it does
            // not call SetIodd on the menu or process data views.
            PortViewModel.IoddInfo = eventArgs;

            DeviceInfoUserControl.SetDeviceInfo(eventArgs);

            // This check uses the same conditions as PortViewModel_IoddChanged, so both paths
            // agree on the visibility of the Features tab.
            if (!eventArgs.SelectedIodd.Features.ProfileCharacteristic.Contains(48)
             && !eventArgs.SelectedIodd.Features.ProfileCharacteristic.Contains(49)
             && !eventArgs.SelectedIodd.Features.BlockParameter
             && !eventArgs.SelectedIodd.Features.DataStorage)
            {
                TabItemFeatures.Visibility = Visibility.Collapsed;
            }
            else
            {
                TabItemFeatures.Visibility = Visibility.Visible;
            }
        }

        void TabControlItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TabControlItems.SelectedItem is TabItem tab)
            {
                // Exact match on the XAML element name; renaming the tab in markup would stop this
                // menu refresh.
                if (tab.Name.Equals("TabItemDeviceParameters"))
                {
                    MenuStructureUserControl.UpdateCurrentMenu();
                }
            }
        }

        #endregion
    }
}
