using System.Windows;
using System.Windows.Controls;
using SolvoTra.CommunicationInterfaceWrapper;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.STIWrapper.Models;
using SolvoTra.STIWrapper.ViewModels;

namespace SolvoTra.STIWrapper.Views
{
    /// <summary>
    /// Interaction logic for ConnectionConfigurationView.xaml
    /// </summary>
    public partial class ConnectionConfigurationView : ConnectionPropertiesControl_t
    {
        public readonly ConnectionConfigurationViewModel_t ConnectionConfigurationViewModel;
        public ConnectionConfigurationView()
        {
            InitializeComponent();

            // The view model is created after InitializeComponent, so bindings resolve only once
            // DataContext is assigned here.
            ConnectionConfigurationViewModel = new ConnectionConfigurationViewModel_t();
            DataContext = ConnectionConfigurationViewModel;
        }

        /// <summary>
        /// This function is called when there is a need to show current configuration in the GUI.
        /// </summary>
        public override void SetConnectionProperties(IConnectionConfiguration connectionConfiguration)
        {
            // Configurations of any other type are ignored and leave the view unchanged.
            StiConnectionConfiguration_t stiConnectionConfiguration = connectionConfiguration as StiConnectionConfiguration_t;
            if (stiConnectionConfiguration != null)
            {
                // Cycle time is copied into the view model so GetConnectionProperties returns it.
                ConnectionConfigurationViewModel.CycleTime = stiConnectionConfiguration.CycleTime;
                ConnectionConfigurationViewModel.InitializeView(stiConnectionConfiguration.ConnectionType, stiConnectionConfiguration.ConnectionString);
            }
        }

        /// <summary>
        /// This function is called when Connetion Properties are needed from the UI.
        /// </summary>
        public override IConnectionConfiguration GetConnectionProperties()
        {
            return new StiConnectionConfiguration_t()
            {
                ConnectionType = ConnectionConfigurationViewModel.ConnectionType,
                ConnectionString = ConnectionConfigurationViewModel.ConnectionString,
                CycleTime = ConnectionConfigurationViewModel.CycleTime
            };
        }

        /// <summary>
        /// Shows the settings page of the connection type just picked; the view model has already
        /// swapped ConnectionProperties through the two-way binding.
        /// </summary>
        private void ComboBoxConnectionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FrameConnectionSettings.Navigate(ConnectionConfigurationViewModel.ConnectionProperties);
        }

        private void ConnectionPropertiesControl_t_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Falls back to a serial connection with no port only when SetConnectionProperties has
            // not already set up the view.
            if (ConnectionConfigurationViewModel.ConnectionProperties == null)
                ConnectionConfigurationViewModel.InitializeView(CIW.E_CIW_CONNECTION_TYPE.SERIAL, "");
        }
    }
}
