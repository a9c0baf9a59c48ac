using System;
using System.Drawing;
using SolvoTra.IOLink.IODD.Types;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// The IODD chosen for a port in the catalog, with the variant, connection and images shown
    /// with it (MasterControlUserControl.SelectIodd). A port holds it as its IoddInfo.
    /// </summary>
    public class IoddChangedEventArgs : EventArgs
    {
        public IoddChangedEventArgs(IOLinkDeviceDescriptionBase_t selectedIodd, DeviceVariant_t selectedVariant, Connection_t connection,
            Bitmap vendorLogo, Bitmap deviceSymbol, Bitmap connectionSymbol, Bitmap deviceIcon)
        {
            SelectedIodd = selectedIodd;
            SelectedVariant = selectedVariant;
            Connection = connection;
            VendorLogo = vendorLogo;
            DeviceSymbol = deviceSymbol;
            ConnectionSymbol = connectionSymbol;
            DeviceIcon = deviceIcon;
        }

        public IOLinkDeviceDescriptionBase_t SelectedIodd { get; }

        public DeviceVariant_t SelectedVariant { get; }

        public Connection_t Connection { get; }

        public Bitmap VendorLogo { get; }

        public Bitmap DeviceSymbol { get; }

        public Bitmap ConnectionSymbol { get; }

        public Bitmap DeviceIcon { get; }
    }
}
