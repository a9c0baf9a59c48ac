/*
 * WPF value converters that turn SDK port status and pin 2 configuration values into booleans or
 * display text for bindings, alongside small enums for conversion kinds, license levels, data
 * storage mode and memory type. Each converter checks the input type with a pattern match, picks a
 * result in a switch, and returns a fixed fallback for anything else, including null. ConvertBack
 * always returns null, so the converters work in one direction only. The converters keep no state
 * and need no order of calls.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// Sorts statuses into two groups: no device, deactivated, port diagnosis, power off and not
    /// available give true, while operate, digital input, digital output and preoperate give false.
    /// </summary>
    public class StatusInfoToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The pattern match fails for null or for a value of another type, so those inputs
            // skip the switch and reach the final return.
            if (value is SolvoTra.ControlTool.SDK.Enumerations.StatusInfo statusInfo_value)
            {
                switch (statusInfo_value)
                {
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_NO_DEVICE:
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_DEACTIVATED:
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_PORT_DIAGNOSIS:
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_PORT_POWER_OFF:
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_NOT_AVAILABLE:
                        return true;

                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_OPERATE:
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_DIGITAL_INPUT:
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_DIGITAL_OUTPUT:
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_PREOPERATE:
                        return false;
                }
            }

            // Any input not listed above, such as a non-StatusInfo object, null or an enum member
            // missing from the switch, falls into the same group as the inactive states.
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // There is no mapping from a boolean back to a status, so a two-way binding would hand
            // null to its source.
            return null;
        }
    }

    /// <summary>
    /// Maps each known status to a fixed English label for display.
    /// </summary>
    public class StatusInfoToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SolvoTra.ControlTool.SDK.Enumerations.StatusInfo statusInfo_value)
            {
                switch (statusInfo_value)
                {
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_NO_DEVICE:
                        return "No Device";
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_DEACTIVATED:
                        return "Deactivated";
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_PORT_DIAGNOSIS:
                        return "Port Diagnosis";
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_PORT_POWER_OFF:
                        return "Powered Off";
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_NOT_AVAILABLE:
                        return "Not Available";

                    // The preoperate state is shown as "Starting" rather than by its enum name.
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_PREOPERATE:
                        return "Starting";

                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_OPERATE:
                        return "Operate";
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_DIGITAL_INPUT:
                        return "Digital Input";
                    case SolvoTra.ControlTool.SDK.Enumerations.StatusInfo.STATUS_DIGITAL_OUTPUT:
                        return "Digital Output";
                }
            }

            // Null, a non-StatusInfo value or an unlisted member yields "NotAvailable", written
            // without the space used in the STATUS_NOT_AVAILABLE label.
            return "NotAvailable";
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture) => null;
    }

    /// <summary>
    /// Members take implicit values from zero in declaration order, so FwVerConverter is 0,
    /// SingleConverter is 2 and IpAddrConverter is 7; inserting a member shifts every later value.
    /// </summary>
    public enum ConvertType
    {
        FwVerConverter,

        FwDateConverter,

        /// <summary>
        /// Single (Real-Time Data)
        /// </summary>
        SingleConverter,

        /// <summary>
        /// String (Gateway Name)
        /// </summary>
        NameConverter,

        /// <summary>
        /// String (Device Name)
        /// </summary>
        DeviceNameConverter,

        /// <summary>
        /// string (Software Version/Production Date)
        /// </summary>
        NetXVerOrProdDateConverter,

        /// <summary>
        /// String (MAC-Address)
        /// </summary>
        MacAddrConverter,

        /// <summary>
        /// String (IP-Address)
        /// </summary>
        IpAddrConverter
    }

    /// <summary>
    /// Values run from DemoUser 0 through StandardUser 1 to SuperUser 2 in declaration order.
    /// </summary>
    public enum LicenseType
    {
        DemoUser,
        StandardUser,
        SuperUser
    }

    /// <summary>
    /// Disabled is member zero, so an uninitialized field of this type reads as Disabled.
    /// </summary>
    public enum DataStorageMode
    {
        /// <summary>
        /// Data-Storage function is switched off
        /// </summary>
        Disabled,

        Restore,

        BackupAndRestore
    }

    /// <summary>
    /// Coil is pinned to 0 and Register follows implicitly as 1.
    /// </summary>
    public enum MemoryType
    {
        /// <summary>
        /// Coil
        /// </summary>
        Coil = 0,

        /// <summary>
        /// Input Register
        /// </summary>
        Register
    }

    /// <summary>
    /// NOT_SUPPORTED and UNAUTHORIZED_DEVICE_NUMBER both produce the same "Not Supported" text, so
    /// the label cannot tell them apart.
    /// </summary>
    public class Pin2ModeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SolvoTra.ControlTool.SDK.Enumerations.Pin2Configuration pin2Mode_value)
            {
                switch (pin2Mode_value)
                {
                    case SolvoTra.ControlTool.SDK.Enumerations.Pin2Configuration.NOT_SUPPORTED:
                        return "Not Supported";
                    case SolvoTra.ControlTool.SDK.Enumerations.Pin2Configuration.INPUT:
                        return "Digital Input";
                    case SolvoTra.ControlTool.SDK.Enumerations.Pin2Configuration.OUTPUT:
                        return "Digital Output";
                    case SolvoTra.ControlTool.SDK.Enumerations.Pin2Configuration.UNAUTHORIZED_DEVICE_NUMBER:
                        return "Not Supported";
                }
            }

            // Null, non-Pin2Configuration input and any member not handled above display as
            // "Deactivated".
            return "Deactivated";
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture) => null;
    }
}
