using System.Text.RegularExpressions;

namespace SolvoTra.STIWrapper.ViewModels
{
    public class EthernetConfigurationControlViewModel_t : ViewModelBase_t
    {
        private Regex IPAddressRegularExpression = new Regex(@"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");

        private string _ipAddress = "127.0.0.1";
        private ushort _port = 7;

        public string IPAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                // The pattern accepts four dot-separated groups of one to three digits, without
                // checking the range of each group, and the match may sit inside a longer string.
                // A rejected value keeps the old address, but the change event still fires so the
                // bound view shows the kept value.
                if (IPAddressRegularExpression.IsMatch(value))
                    _ipAddress = value;

                OnPropertyChanged("IPAddress");

            }
        }

        public ushort Port
        {
            get
            {
                return _port;
            }
            set
            {
                if (_port != value)
                {
                    _port = value;
                }

                // The event fires even when the port is unchanged.
                OnPropertyChanged("Port");
            }
        }
    }
}
