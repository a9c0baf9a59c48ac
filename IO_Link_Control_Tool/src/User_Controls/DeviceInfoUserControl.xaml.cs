/*
 * Shows the details of the IODD chosen for a port: the control binds to its own
 * DeviceInfoViewModel_t, which SetDeviceInfo fills from the IODD-changed arguments and
 * ResetViewModel clears, and it opens links in those details with the system's default handler.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.ViewModels;
using SolvoTra.IO_Link_Control_Tool.Resources;

namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
    public partial class DeviceInfoUserControl : System.Windows.Controls.UserControl
    {
        private readonly DeviceInfoViewModel_t _viewModel = new DeviceInfoViewModel_t();
        public DeviceInfoUserControl()
        {
            InitializeComponent();
            DataContext = _viewModel;
        }

        public void SetDeviceInfo(IoddChangedEventArgs selectedIoddEventArgs)
        {
            _viewModel.SetDeviceInfo(selectedIoddEventArgs);
        }

        public void ResetViewModel()
        {
            _viewModel.Reset();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute lets the operating system open the URL with its default handler.
                // Handled is set only on success, so a failed start is shown in a message box
                // instead of being thrown.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                e.Handled = true;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, TextResources.unhandledExeptionString, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
