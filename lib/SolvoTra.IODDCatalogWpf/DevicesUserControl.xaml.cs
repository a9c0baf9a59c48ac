namespace SolvoTra.IODDCatalogWpf
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Controls;
    using SolvoTra.IODDCatalogWpf.Models;
    using SolvoTra.IOLink.IODD.Types;

    /// <summary>
    /// The devices of the catalog; the selected one gives the IODD, variant, connection and the
    /// images its IODD names (null where the catalog holds no such image).
    /// </summary>
    public partial class DevicesUserControl : UserControl
    {
        CatalogDevice_t _selected;
        IoddCatalog_t _catalog;
        IOLinkDeviceDescriptionBase_t _iodd;

        /// <summary>
        /// The selected device's IODD, read anew for each showing of the window: a port keeps the
        /// values read from its device in it, so no two ports share one.
        /// </summary>
        public IOLinkDeviceDescriptionBase_t SelectedIodd => _iodd ??= _selected == null ? null : _catalog.LoadIodd(_selected.Iodd.FileName);
        public DeviceVariant_t DeviceVariant => _selected?.Variant;
        public Connection_t Connection => _selected?.Connection;
        public Bitmap VendorLogo { get; private set; }
        public Bitmap DeviceSymbol { get; private set; }
        public Bitmap ConnectionSymbol { get; private set; }

        public DevicesUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the catalog's devices again, keeping the selected device where it still stands.
        /// </summary>
        public void ShowCatalog(IoddCatalog_t catalog)
        {
            _catalog = catalog;
            var selected = _selected;
            DeviceGrid.ItemsSource = null;
            DeviceGrid.ItemsSource = catalog.Devices;
            Select(selected == null ? null : catalog.Find(selected.VendorId, selected.DeviceId, selected.ProductId, selected.IoddVersion));
        }

        public void Select(CatalogDevice_t device)
        {
            DeviceGrid.SelectedItem = device;
            if (device != null) DeviceGrid.ScrollIntoView(device);
            Apply(device);
        }

        void DeviceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) => Apply(DeviceGrid.SelectedItem as CatalogDevice_t);

        void Apply(CatalogDevice_t device)
        {
            if (device == _selected && device != null) return;
            _selected = device;
            Renew();
            // New bitmaps each time: the ones handed out stay with the port that took them.
            VendorLogo = LoadImage(device?.VendorLogoPath);
            DeviceSymbol = LoadImage(device?.DeviceSymbolPath);
            ConnectionSymbol = LoadImage(device?.ConnectionSymbolPath);
        }

        /// <summary>
        /// The next SelectedIodd is read anew.
        /// </summary>
        public void Renew() => _iodd = null;

        /// <summary>
        /// A copy of the image, so that the file stays free; null for no file or no image.
        /// </summary>
        static Bitmap LoadImage(string path)
        {
            if (path == null) return null;
            try
            {
                using (var image = new Bitmap(path))
                    return new Bitmap(image);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is IOException)
            {
                return null;
            }
        }
    }
}
