/*
 * FTDI settings page that fills a combo box with the FTDI interfaces reported by CIW and uses the
 * chosen interface's LocationId text as the connection string. Choosing a combo entry writes that
 * id into the view model. Setting the connection string selects the matching entry, which flows
 * back through the selection handler. The list loads once at construction and again on each
 * Refresh click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SolvoTra.CommunicationInterfaceWrapper;
using SolvoTra.SerialInterface.Classes;
using SolvoTra.STIWrapper.Models;
using SolvoTra.STIWrapper.ViewModels;

namespace SolvoTra.STIWrapper.Views
{
    /// <summary>
    /// Interaction logic for FtdiConfigurationControl.xaml
    /// </summary>
    public partial class FtdiConfigurationControl : UserControl, IConnectionString
    {
        private readonly FtdiConfigurationControlViewModel_t _ftdiConfigurationControlViewModel = new FtdiConfigurationControlViewModel_t();

        public string ConnectionString
        {
            get
            {
                return _ftdiConfigurationControlViewModel.FtdiPort;
            }
            set
            {
                // The setter only acts when a listed interface's LocationId text equals the value;
                // otherwise the stored port is left unchanged. For example, with listed ids "17"
                // and "33", the value "33" finds index 1. Setting SelectedIndex to 1 fires
                // SelectionChanged, which stores "33" in FtdiPort.
                if (value != null && _ftdiConfigurationControlViewModel.FtdiPorts.Exists(port => port.FtdiInterfaceModel.LocationId.ToString().Equals(value)))
                {
                    int index = _ftdiConfigurationControlViewModel.FtdiPorts.FindIndex(port => port.FtdiInterfaceModel.LocationId.ToString().Equals(value));
                    // The bounds check keeps the index within the combo box items before selecting
                    // it.
                    if(index >= 0 && index < ComboBoxFtdiPorts.Items.Count)
                    {
                        ComboBoxFtdiPorts.SelectedIndex = index;
                    }
                }
            }
        }

        public FtdiConfigurationControl()
        {
            InitializeComponent();
            // Errors are not shown at construction. The port list is filled before DataContext is
            // assigned.
            UpdatePorts(false);
            GetInterfaces();
            DataContext = _ftdiConfigurationControlViewModel;
        }

        /// <summary>
        /// Call this function only if Adapter or Device is changed!! 
        /// </summary>
        private void GetInterfaces()
        {
            var interfaces = CIW.GetSupportedInterfaces();
            foreach(var i in interfaces)
            { }
        }

        private void UpdatePorts(bool showException = false)
        {
            try
            {
                // If listing throws, control jumps to the catch, leaving the list and combo box as
                // they were before this call.
                var interfaces = CIW.GetInterfaces(CIW.E_CIW_CONNECTION_TYPE.FTDI_USB_SPI);
                _ftdiConfigurationControlViewModel.FtdiPorts.Clear();

                foreach (var i in interfaces)
                {
                    // Entries that are not FtdiInterface objects are skipped.
                    if(i is FtdiInterface)
                    {
                        var ftdi = i as FtdiInterface;

                        _ftdiConfigurationControlViewModel.FtdiPorts.Add(new FtdiInterfaceViewModel_t(ftdi));
                    }
                }
                // ItemsSource is a plain List, so it is cleared and reassigned after each refresh to
                // show the new entries.
                ComboBoxFtdiPorts.ItemsSource = null;
                ComboBoxFtdiPorts.ItemsSource = _ftdiConfigurationControlViewModel.FtdiPorts;

                if (_ftdiConfigurationControlViewModel.FtdiPorts.Count > 0)
                {
                    // The previously stored id is reselected if it is still listed, otherwise the
                    // first entry is selected. FtdiPort starts as an empty string, so the first
                    // load finds no match and picks entry 0. An empty list leaves the selection
                    // untouched.
                    if (_ftdiConfigurationControlViewModel.FtdiPort != null)
                    {
                        var index = _ftdiConfigurationControlViewModel.FtdiPorts.FindIndex(port => port.FtdiInterfaceModel.LocationId.ToString().Equals(_ftdiConfigurationControlViewModel.FtdiPort));

                        if(index >= 0 && index < ComboBoxFtdiPorts.Items.Count)
                        {
                            ComboBoxFtdiPorts.SelectedIndex = index;
                        }
                        else
                        {
                            ComboBoxFtdiPorts.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        ComboBoxFtdiPorts.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception exception)
            {
                // At construction errors are swallowed silently; a Refresh click reports them in a
                // message box.
                if (showException)
                {
                    MessageBox.Show(string.Format("Error message: {0}", exception.ToString()), "Unhandled Exception");
                }
            }
        }

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            UpdatePorts(true);
        }

        private void ComboBoxFtdiPorts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox portsComboBox = (ComboBox)sender;
            
            // SelectedItem becomes null when ItemsSource is cleared during a refresh. That case is
            // ignored, so FtdiPort keeps its last id.
            if (portsComboBox.SelectedItem != null)
            {
                FtdiInterfaceViewModel_t ftdiInterface = portsComboBox.SelectedItem as FtdiInterfaceViewModel_t;

                if (ftdiInterface != null)
                {
                    _ftdiConfigurationControlViewModel.FtdiPort = ftdiInterface.FtdiInterfaceModel.LocationId.ToString();
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
