namespace SolvoTra.IODDCatalogWpf
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using SolvoTra.IODDCatalogWpf.Models;
    using SolvoTra.IOLink.IODD.Types;

    /// <summary>
    /// The IODD catalog window: the devices of the IODD files in the catalog folder, importing
    /// more, and choosing one (DevicesUserControl) or none for a port.
    /// </summary>
    public partial class IODDCatalogWindow : Window
    {
        readonly IoddCatalog_t _catalog;
        bool _closeForGood;

        /// <summary>
        /// The catalog of the default folder, whose IODDs are read with these standard definitions.
        /// </summary>
        public IODDCatalogWindow(string standardDefinitionV11Path, string standardDefinitionV101Path, string standardUnitDefinitionV11Path)
        {
            InitializeComponent();
            _catalog = new IoddCatalog_t(IoddCatalog_t.DefaultDirectory, standardDefinitionV11Path, standardDefinitionV101Path, standardUnitDefinitionV11Path);
            _catalog.Load();
            ShowCatalog();
            IsVisibleChanged += (s, e) => { if (IsVisible) DevicesUserControl.Renew(); };

            // The one window is shown again for every port, so closing only hides it. It closes
            // for good with the main window, or it would keep the application running.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var main = Application.Current?.MainWindow;
                if (main != null && main != this)
                    main.Closed += (s, e) => { _closeForGood = true; Close(); };
            }));
        }

        public IoddCatalog_t Catalog => _catalog;

        /// <summary>
        /// Preselects the device of these ids found on the port; none when the catalog has no IODD
        /// for it.
        /// </summary>
        public void SetDeviceInfo(ushort vendorId, uint deviceId, string productId, IODDVersion ioddVersion)
        {
            DevicesUserControl.Select(_catalog.Find(vendorId, deviceId, productId, ioddVersion));
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_closeForGood) return;
            e.Cancel = true;
            Hide();
        }

        void ShowCatalog()
        {
            DevicesUserControl.ShowCatalog(_catalog);
            TextBlockStatus.Text = _catalog.Problems.Count == 0 ? _catalog.CatalogDirectory
                : "Not read: " + string.Join("; ", _catalog.Problems);
        }

        void ButtonImport_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "IODD (*.xml, *.zip)|*.xml;*.zip" };
            if (dialog.ShowDialog(this) != true) return;
            try
            {
                _catalog.Import(dialog.FileName);
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, ex.Message, "IODD import", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            ShowCatalog();
        }

        void ButtonNone_Click(object sender, RoutedEventArgs e)
        {
            DevicesUserControl.Select(null);
            Hide();
        }

        void ButtonSelect_Click(object sender, RoutedEventArgs e) => Hide();
    }
}
