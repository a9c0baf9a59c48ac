/*
 * Serial settings page that lists the machine's serial port names and uses the selected name as
 * the connection string. Ports are listed synchronously at construction, then relisted on a
 * background task when the control loads and on each Refresh click, with the page's controls
 * disabled while the list is rebuilt. Every selected name passes through the view model's COM-name
 * check.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.IO.Ports;
using System.Linq;
using SolvoTra.STIWrapper.ViewModels;
using SolvoTra.STIWrapper.Models;

namespace SolvoTra.STIWrapper.Views
{
    /// <summary>
    /// Interaction logic for SerialConfigurationControl.xaml
    /// </summary>
    public partial class SerialConfigurationControl : UserControl, IConnectionString
    {
        private readonly SerialConnectionPageViewModel_t _serialConnectionPageViewModel = new SerialConnectionPageViewModel_t();

        /// <summary>
        /// Connection Properties for Serial Port.(eg. COMx)
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return _serialConnectionPageViewModel.SerialPort;
            }
            set
            {
                _serialConnectionPageViewModel.SerialPort = value;
            }
        }

        public SerialConfigurationControl()
        {
            InitializeComponent();
            DataContext = _serialConnectionPageViewModel;
            // The combo box is bound to the observable collection, so later Clear and Add calls
            // show up without rebinding.
            ComboBoxSerialPorts.ItemsSource = _serialConnectionPageViewModel.SerialPorts;

            string[] ports = SerialPort.GetPortNames();
            foreach (var port in SerialPort.GetPortNames())
            {
                _serialConnectionPageViewModel.SerialPorts.Add(port);
            }

            // The first listed port is preselected. The view model ignores it if the name does not
            // match its COM pattern.
            if (ports.Length > 0)
            {
                _serialConnectionPageViewModel.SerialPort = ports[0];
            }
        }

        /// <summary>
        /// Walks the logical tree recursively and returns false as soon as the object or any
        /// logical descendant carries a validation error.
        /// </summary>
        public static bool IsControlValid(DependencyObject obj)
        {
            return !Validation.GetHasError(obj) &&
                LogicalTreeHelper.GetChildren(obj).OfType<DependencyObject>().All(IsControlValid);
        }

        private Task<List<string>> GetSerialPorts()
        {
            // Port names are read on a thread-pool task so the UI thread is not blocked while they
            // are listed.
            return Task.Factory.StartNew(() =>
            {
                return SerialPort.GetPortNames().ToList();
            });
        }

        private async void UpdatePorts()
        {
            // The current selection is captured before the list is cleared so it can be restored
            // afterwards.
            string selectedPort = _serialConnectionPageViewModel.SerialPort;

            // The lookup is started before the UI is disabled and the list cleared, so it runs
            // alongside those steps.
            var updateTask = GetSerialPorts();

            _serialConnectionPageViewModel.UIEnabled = false;

            _serialConnectionPageViewModel.SerialPorts.Clear();
            var ports = await updateTask;
            foreach (var port in ports)
            {
                _serialConnectionPageViewModel.SerialPorts.Add(port);
            }

            _serialConnectionPageViewModel.UIEnabled = true;

            // The earlier selection is restored even if that port is no longer listed. With no
            // earlier selection, the first listed port is chosen.
            if (!string.IsNullOrEmpty(selectedPort))
            {
                _serialConnectionPageViewModel.SerialPort = selectedPort;
            }
            else if (ports.Count > 0)
            {
                _serialConnectionPageViewModel.SerialPort = ports[0];
            }
        }

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            UpdatePorts();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // When window loaded serial ports will be updated automatically.
            UpdatePorts();
        }

        private void ComboBoxSerialPorts_LostFocus(object sender, RoutedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                // Typed text is upper-cased, so "com3" becomes "COM3", which the view model's
                // case-sensitive pattern accepts.
                comboBox.Text = comboBox.Text.ToUpper();
            }
        }
    }
}
