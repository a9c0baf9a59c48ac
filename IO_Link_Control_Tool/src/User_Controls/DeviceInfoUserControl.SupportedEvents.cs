/*
 * Shows the view model's supported events in a modal window owned by the window that hosts this
 * control.
 */
using System.Linq;
using System.Windows;
using SolvoTra.IO_Link_Control_Tool.Views;

namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
    public partial class DeviceInfoUserControl
    {
        /// <summary>
        /// Lists the events the port's IODD declares.
        /// </summary>
        private void ButtonSupportedEvents_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until that window closes.
            new SupportedEventsWindow(_viewModel.SupportedEvents.ToList()) { Owner = Window.GetWindow(this) }.ShowDialog();
        }
    }
}
