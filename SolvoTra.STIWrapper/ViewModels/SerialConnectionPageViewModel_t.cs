/*
 * Holds the serial port names listed on the serial settings page, the selected port name and a
 * flag that enables the page's controls.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace SolvoTra.STIWrapper.ViewModels
{
    public sealed class SerialConnectionPageViewModel_t : ViewModelBase_t
    {
        /// <summary>
        /// Serial port number is a any value between COM1 and COM999 according to:
        /// https://support.microsoft.com/en-us/help/115831/info-valid-serial-port-names
        /// </summary>
        public const string SerialPortRegex = @"^COM[0-9]{1,3}$"; 

        private bool _uiEnabled = true;
        private string _serialPort = string.Empty;
        /// <summary>
        /// The pattern is case-sensitive and requires "COM" followed by one to three digits. "COM3"
        /// and "COM999" pass, while "com3" and "COM1000" do not.
        /// </summary>
        private readonly Regex _serialPortNameRegex = new Regex(SerialPortRegex);

        /// <summary>
        /// Because this is an ObservableCollection, items added or cleared here show in the bound
        /// combo box without reassigning ItemsSource.
        /// </summary>
        public ObservableCollection<string> SerialPorts = new ObservableCollection<string>();

        public bool UIEnabled
        {
            get
            {
                return _uiEnabled;
            }
            set
            {
                if (_uiEnabled != value)
                {
                    _uiEnabled = value;
                    OnPropertyChanged("UIEnabled");
                }
            }
        }
        public string SerialPort
        {
            get
            {
                return _serialPort;
            }
            set
            {
                // A null, empty or non-matching name leaves the previous port in place. The change
                // event still fires, so the bound view reverts to the kept value.
                if (!String.IsNullOrEmpty(value) && _serialPortNameRegex.IsMatch(value))
                    _serialPort = value;

                OnPropertyChanged("SerialPort");
            }
        }
    }
}
