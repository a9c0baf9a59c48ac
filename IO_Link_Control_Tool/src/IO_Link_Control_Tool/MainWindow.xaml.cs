using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Newtonsoft.Json;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.IODDCatalogWpf;
using SolvoTra.IOLink.IODD.Helper;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.Masters;
using SolvoTra.IO_Link_Control_Tool.User_Controls;
using SolvoTra.IO_Link_Control_Tool.ViewModels;
using SolvoTra.IO_Link_Control_Tool.Views;

namespace IO_Link_Control_Tool
{
    /// <summary>
    /// The main window: the master tree, the active master's control and its port tabs, the
    /// application events and the user role. Its menu opens the connection setup, settings,
    /// plugin, log and user role windows.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainWindowViewModel_t _viewModel = new MainWindowViewModel_t();
        private readonly Dictionary<MasterConnectionBase_t, MasterControlUserControl> _masterControls = new Dictionary<MasterConnectionBase_t, MasterControlUserControl>();

        private static IODDCatalogWindow _ioddCatalog;

        /// <summary>
        /// The IODD catalog through which a port gets its IODD (MasterControlUserControl.SelectIodd).
        /// Made when first asked for, once the settings are loaded, with the standard definitions
        /// they name.
        /// </summary>
        public static IODDCatalogWindow IODDCatalog => _ioddCatalog ??= new IODDCatalogWindow(
            StandardFile(ApplicationSettings_t.Instance.Standards.StandardDefinitionV11Path),
            StandardFile(ApplicationSettings_t.Instance.Standards.StandardDefinitionV101Path),
            StandardFile(ApplicationSettings_t.Instance.Standards.StandardUnitDefinitionV11Path));

        public MainWindow()
        {
            InitializeComponent();
            // The logger is written from worker threads too; WPF reads it under the same lock.
            BindingOperations.EnableCollectionSynchronization(MessageLogger.Instance.Messages, MessageLogger.Instance.Messages);
            _viewModel.ApplicationEvents = MessageLogger.Instance.Messages;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            DataContext = _viewModel;
        }

        // The standard files are in the common application data folder where installed, else in
        // Standards beside the program, where the IODD library puts its copies.
        private static string StandardFile(string path) =>
            File.Exists(path) ? path : Path.Combine(AppContext.BaseDirectory, "Standards", Path.GetFileName(path));

        // App.Main creates this window before App.OnStartup loads the settings, so what comes
        // from them is taken here.
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.SelectedUserRole = ApplicationSettings_t.Instance.UserRole;
            try
            {
                var masterEvents = StandardMasterEventCollection_t.Instance;
                masterEvents.StandardMasterEventsPath = StandardFile(masterEvents.StandardMasterEventsPath);
                masterEvents.ParseStandardMasterEvents();
                ProfileCharacteristicCollection_t.ParseIOLinkProfiles(XmlHelper.LoadXml(StandardFile(ProfileCharacteristicCollection_t.IOLinkProfilesPath)));
            }
            catch (Exception ex)
            {
                MessageLogger.Instance.LogError($"Loading the standard master events and IO-Link profiles failed with error message: {ex.Message}.");
            }

            _viewModel.LoadConfigurations(ApplicationSettings_t.Instance.Masters);
        }

        // Saves the settings with the masters as they are now (online or not), so that the next
        // start restores them; the CRC lets the next start's check accept the file.
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var settings = ApplicationSettings_t.Instance;
            settings.Masters = _viewModel.GetMastersConfiguration();
            settings.UserRole = _viewModel.SelectedUserRole;
            try
            {
                CrcChecker.WriteFile(Constants.ApplicationConfigurationPath, JsonConvert.SerializeObject(settings));
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Saving the application configuration failed with error message: {ex.Message}.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            foreach (var master in _viewModel.PC.Masters) master.GoOffline();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(MainWindowViewModel_t.ActiveMaster)) return;

            var master = _viewModel.ActiveMaster;
            if (master != null && !_masterControls.ContainsKey(master))
            {
                _masterControls[master] = new MasterControlUserControl(master);
                // A master's port tabs are made with it; they take the role chosen before.
                foreach (var tabItem in master.TabItemPortList) (tabItem.Content as MasterPortUserControl)?.ChangeUserRole(_viewModel.SelectedUserRole);
            }
            MasterControlHost.Content = master == null ? null : _masterControls[master];
        }

        private void TreeViewMasters_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is MasterConnectionBase_t master) _viewModel.SetMasterAsActive(master);
        }

        private void MenuItemAddMaster_Click(object sender, RoutedEventArgs e)
        {
            var window = new ConnectionSetupWindow { Owner = this };
            if (window.ShowDialog() == true) _viewModel.AddMaster(window.MasterConnection);
        }

        // The master tree's context menu: online and offline, edit (name, or the connection of
        // an offline master, which then replaces it) and remove.
        private static MasterConnectionBase_t MasterOf(object sender) => (sender as FrameworkElement)?.DataContext as MasterConnectionBase_t;

        private async void MenuItemGoOnline_Click(object sender, RoutedEventArgs e)
        {
            var master = MasterOf(sender);
            if (master == null) return;
            var result = await Task.Run(() => master.GoOnline());
            if (result.ServiceResult == ServiceResult.Success) master.UpdatePlugins();
            else MessageBox.Show($"Can't connect to the master ({master.Name}), the error message is: {result.ErrorMessage}.", "Error");
        }

        private async void MenuItemGoOffline_Click(object sender, RoutedEventArgs e)
        {
            var master = MasterOf(sender);
            if (master != null) await Task.Run(() => master.GoOffline());
        }

        private void MenuItemEditMaster_Click(object sender, RoutedEventArgs e)
        {
            if (!(MasterOf(sender) is MasterConnection_t master)) return;
            var window = new ConnectionSetupWindow(master) { Owner = this };
            if (window.ShowDialog() == true && window.MasterConnection != master)
            {
                _masterControls.Remove(master);
                _viewModel.ReconfigureMasterPorts(master, window.MasterConnection);
            }
        }

        private void MenuItemRemoveMaster_Click(object sender, RoutedEventArgs e)
        {
            var master = MasterOf(sender);
            if (master == null) return;
            master.GoOffline();
            _masterControls.Remove(master);
            _viewModel.RemoveMaster(master);
            // RemoveMaster leaves the last master active: its control and port tabs go with it.
            if (!_viewModel.HasAvailableMaster) _viewModel.ActiveMaster = null;
        }

        private void MenuItemSettings_Click(object sender, RoutedEventArgs e) => new SettingsWindow { Owner = this }.ShowDialog();

        private void MenuItemPlugins_Click(object sender, RoutedEventArgs e) => new ManagePluginWindow { Owner = this }.ShowDialog();

        private void MenuItemLog_Click(object sender, RoutedEventArgs e) => new LoggingWindow { Owner = this }.ShowDialog();

        private void MenuItemUserRole_Click(object sender, RoutedEventArgs e)
        {
            var window = new UserRoleSelectorWindow(_viewModel.SelectedUserRole) { Owner = this };
            if (window.ShowDialog() == true) _viewModel.SelectedUserRole = window.SelectedUserRole;
        }
    }
}
