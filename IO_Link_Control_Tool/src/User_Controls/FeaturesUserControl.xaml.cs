/*
 * Lets the user pick one of a port's plugins. The control owns a single FeaturesControlViewModel_t
 * for its lifetime and uses it as the DataContext. Clicking a Border whose DataContext is a
 * PortPluginViewModel_t makes that plugin the SelectedPlugin, and Reset clears the selection.
 */
namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
    using ViewModels;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for FeaturesUserControl.xaml
    /// </summary>
    public partial class FeaturesUserControl : UserControl
    {
        public FeaturesControlViewModel_t FeaturesControlViewModel { get; } = new FeaturesControlViewModel_t();

        public FeaturesUserControl()
        {
            InitializeComponent();
            DataContext = FeaturesControlViewModel;
        }

        public void Reset()
        {
            FeaturesControlViewModel.SelectedPlugin = null;
        }

        /// <summary>
        /// A click on any other sender, or on a Border bound to something else, leaves the current
        /// selection unchanged.
        /// </summary>
        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border)
            {
                if (border.DataContext is PortPluginViewModel_t plugin)
                {
                    FeaturesControlViewModel.SelectedPlugin = plugin;
                }
            }
        }
    }
}
