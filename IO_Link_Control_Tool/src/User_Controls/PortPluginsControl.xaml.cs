/*
 * Lists the assigned port's plugins in ItemsControlPlugins. Assigning PortControl, or calling
 * UpdatePlugins, reads the port's Plugins again and sets it as the ItemsSource. A null port gives
 * a null source, which shows an empty list.
 */
using System.Windows.Controls;

namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
    /// <summary>
    /// Interaction logic for PortPluginsControl.xaml
    /// </summary>
    public partial class PortPluginsControl : UserControl
    {
        private Classes.PortBase_t _portControl;
        public Classes.PortBase_t PortControl
        {
            get { return _portControl; }
            set
            {
                _portControl = value;
                InitializePlugins();
            }
        }

        /// <summary>
        /// Reading Plugins again lets the list pick up a different collection object that the port
        /// may now return.
        /// </summary>
        public void UpdatePlugins()
        {
            InitializePlugins();
        }

        public void InitializePlugins() 
        {
            ItemsControlPlugins.ItemsSource = PortControl?.Plugins;
        }

        public PortPluginsControl()
        {
            InitializeComponent();
            // PortControl is always null during construction, so this sets the ItemsSource to null
            // until a port is assigned.
            ItemsControlPlugins.ItemsSource = PortControl?.Plugins;
        }
    }
}
