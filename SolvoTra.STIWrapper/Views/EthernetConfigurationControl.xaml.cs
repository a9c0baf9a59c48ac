/*
 * Ethernet settings page that exposes its view model's address and port as a single "address:port"
 * connection string.
 */
using System.Windows.Controls;
using SolvoTra.STIWrapper.Models;
using SolvoTra.STIWrapper.ViewModels;

namespace SolvoTra.STIWrapper.Views
{
    /// <summary>
    /// Interaction logic for EthernetConfigurationControl.xaml
    /// </summary>
    public partial class EthernetConfigurationControl : UserControl, IConnectionString
    {
        private readonly EthernetConfigurationControlViewModel_t _ethernetConfigurationViewModel = new EthernetConfigurationControlViewModel_t();

        public string ConnectionString
        {
            get
            {
                return string.Format("{0}:{1}", _ethernetConfigurationViewModel.IPAddress, _ethernetConfigurationViewModel.Port.ToString());
            }
            set
            {
                var addressAndPort = value.Split(':');

                _ethernetConfigurationViewModel.IPAddress = addressAndPort[0];
                _ethernetConfigurationViewModel.Port = ushort.Parse(addressAndPort[1]);
            }
        }

        public EthernetConfigurationControl()
        {
            InitializeComponent();
            DataContext = _ethernetConfigurationViewModel;
        }
    }
}
