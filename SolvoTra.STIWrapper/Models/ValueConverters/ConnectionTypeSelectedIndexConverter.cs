/*
 * Converts a connection type enum to a selector index for WPF binding, and converts it back.
 * Convert sends SERIAL and several other types to 0, TCPIP to 1 and FTDI_USB_SPI to 2. ConvertBack
 * only knows indices 0 to 2 and otherwise returns SERIAL.
 */
using System;
using System.Windows;
using System.Windows.Data;
using static SolvoTra.CommunicationInterfaceWrapper.CIW;

namespace SolvoTra.STIWrapper.Models.ValueConverters
{
    public class ConnectionTypeSelectedIndexConverter : IValueConverter
    {
        #region IValueConverter implementation
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is E_CIW_CONNECTION_TYPE)
            {
                E_CIW_CONNECTION_TYPE connectionType = (E_CIW_CONNECTION_TYPE)value;
                switch (connectionType)
                {
                    // These types share index 0 with SERIAL, so a round trip through ConvertBack
                    // turns any of them into SERIAL.
                    case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    case E_CIW_CONNECTION_TYPE.C_SERIAL_INTERFACE_WRAPPER:
                    case E_CIW_CONNECTION_TYPE.JSON:
                        return 0;
                        
                    case E_CIW_CONNECTION_TYPE.SERIAL:
                        return 0;

                    case E_CIW_CONNECTION_TYPE.TCPIP:
                        return 1;

                    case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                        return 2;
                }
            }
            // Null, a value of another type, or an unlisted connection type also selects index 0.
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                int selectedIndex = (int)value;
                switch (selectedIndex)
                {
                    case 0:
                        return E_CIW_CONNECTION_TYPE.SERIAL;
                    case 1:
                        return E_CIW_CONNECTION_TYPE.TCPIP;
                    case 2:
                        return E_CIW_CONNECTION_TYPE.FTDI_USB_SPI;
                }
            }

            // A non-int value or an index outside 0 to 2, such as -1, falls back to SERIAL.
            return E_CIW_CONNECTION_TYPE.SERIAL;
        }
        #endregion
    }
}
