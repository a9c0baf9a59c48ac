/*
 * Converts Modbus register words (ushort arrays) to display strings and back for WPF bindings.
 * DataConverter is the one a binding uses: it reads the ModbusItem passed as the converter
 * parameter, creates the formatter that item's ConvertType selects, and forwards the call. The
 * byte-based formatters split each 16-bit word with its high byte first, so 0x4142 stands for the
 * bytes 0x41 then 0x42. Convert methods mostly fall back to fixed placeholder text on bad input,
 * while ConvertBack methods return DependencyProperty.UnsetValue, which tells WPF to leave the
 * bound source unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{

    #region One Parameter type converter

    /// <summary>
    /// ushort array to string converter class
    /// </summary>
    [ValueConversion(typeof(UInt16[]), typeof(String))]
    public class DataConverter : IValueConverter
    {
        /// <summary>
        /// A new formatter is created on every call, so formatters keep no state between calls, and
        /// a NameConverter or NetXVerOrProdDateConverter always runs with its default Count of 3.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a ushort array, a parameter that is not a ModbusItem, or a
            // ConvertType with no case below (converter stays null) all land in the catch and
            // yield UnsetValue.
            try
            {
                ushort[] shortValues = (ushort[])value;
                ModbusItem item = (ModbusItem)parameter;
                IValueConverter converter = null;

                switch (item.ConvertType)
                {
                    case ConvertType.FwVerConverter:
                        converter = new FwVerConverter();
                        break;

                    case ConvertType.FwDateConverter:
                        converter = new FwDateConverter();
                        break;

                    case ConvertType.SingleConverter:
                        converter = new SingleConverter();
                        break;

                    case ConvertType.NameConverter:
                        converter = new NameConverter();
                        break;

                    case ConvertType.DeviceNameConverter:
                        converter = new DeviceNameConverter();
                        break;

                    case ConvertType.NetXVerOrProdDateConverter:
                        converter = new NetXVerOrProdDateConverter();
                        break;

                    case ConvertType.MacAddrConverter:
                        converter = new MacAddrConverter();
                        break;

                    case ConvertType.IpAddrConverter:
                        converter = new IpAddrConverter();
                        break;
                }

                return converter.Convert(shortValues, targetType, parameter, culture);
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }

        /// <summary>
        /// Same ConvertType dispatch as Convert; the edited value, normally a string, is handed on
        /// unchecked, and the parameter is passed through because DeviceNameConverter.ConvertBack
        /// casts it to ModbusItem.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                ModbusItem item = (ModbusItem)parameter;

                IValueConverter converter = null;

                switch (item.ConvertType)
                {
                    case ConvertType.FwVerConverter:
                        converter = new FwVerConverter();
                        break;

                    case ConvertType.FwDateConverter:
                        converter = new FwDateConverter();
                        break;

                    case ConvertType.SingleConverter:
                        converter = new SingleConverter();
                        break;

                    case ConvertType.NameConverter:
                        converter = new NameConverter();
                        break;

                    case ConvertType.DeviceNameConverter:
                        converter = new DeviceNameConverter();
                        break;

                    case ConvertType.NetXVerOrProdDateConverter:
                        converter = new NetXVerOrProdDateConverter();
                        break;

                    case ConvertType.MacAddrConverter:
                        converter = new MacAddrConverter();
                        break;

                    case ConvertType.IpAddrConverter:
                        converter = new IpAddrConverter();
                        break;
                }
                return converter.ConvertBack(value, targetType, parameter, culture);
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }

    /// <summary>
    /// ushort array to firmware version string converter class
    /// </summary>
    [ValueConversion(typeof(UInt16[]), typeof(String))]
    public class FwVerConverter : IValueConverter
    {
        /// <summary>
        /// Needs at least two words: the first divided by 100 gives the leading part and the second
        /// is appended after a dot, so [120, 5] gives 1.2 and then "1.2.5". The double drops
        /// trailing zeros, so [100, 2] prints "1.2". A null or shorter array falls to the "1.00"
        /// placeholder.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                ushort[] shortValues = (ushort[])value;

                ushort val1 = shortValues[0];
                ushort val2 = shortValues[1];

                double v = (double)val1 / 100.0;

                return v.ToString(CultureInfo.InvariantCulture) + "." + val2.ToString();
            }
            catch
            {
                return "1.00";    //  unknown fw version
            }
        }

        /// <summary>
        /// Parses invariant-culture text, multiplies by 100 and stores one word: "1.23" times 100
        /// is 122.999... in double, and System.Convert.ToUInt16 rounds to the nearest integer,
        /// giving [123]. Text that is not one number, or a product above 65535, throws and returns
        /// UnsetValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string strVal = value as string;

                double dVal = System.Convert.ToDouble(strVal, CultureInfo.InvariantCulture) * 100.0;

                ushort sVal = System.Convert.ToUInt16(dVal);

                List<ushort> ret = new List<ushort>();

                ret.Add(sVal);

                return ret.ToArray();
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }

    /// <summary>
    /// ushort array to firmware date string converter class
    /// </summary>
    [ValueConversion(typeof(UInt16[]), typeof(String))]
    public class FwDateConverter : IValueConverter
    {
        /// <summary>
        /// Reads three words: year, month*100+day, hour*100+minute, so [2023, 1031, 1321] gives
        /// "2023.10.31 13:21". Nothing is zero-padded, so 1305 prints as "13:5". Fewer than three
        /// words or null falls to the placeholder.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                ushort[] values = (ushort[])value;

                int year = values[0];    //    for example 2023
                int month = values[1] / 100;  //  for Sample 10
                int day = values[1] % 100;   //   for Sample 31
                int hour = values[2] / 100;  //   for Sample 13
                int minute = values[2] % 100;    //  for Sample 21

                return string.Format("{0}.{1}.{2} {3}:{4}", year, month, day, hour, minute);
            }
            catch
            {
                return "2000.1.1 00:00";    //  unknown fw date
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string strVal = value as string;

                List<ushort> ret = new List<ushort>();

                return ret.ToArray();
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }

    /// <summary>
    /// ushort array to number string converter class
    /// </summary>
    [ValueConversion(typeof(UInt16[]), typeof(String))]
    public class SingleConverter : IValueConverter
    {
        /// <summary>
        /// Shows only the first word in decimal and ignores the rest; on a null or empty array the
        /// fallback is the number 0, not text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                ushort[] shortValues = (ushort[])value;

                return shortValues[0].ToString();
            }
            catch
            {
                return (ushort)0;
            }
        }

        /// <summary>
        /// System.Convert.ToUInt16(string) parses with the current culture and returns 0 for null;
        /// non-numeric text or a value outside 0 to 65535 throws and yields UnsetValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string strVal = value as string;

                ushort sVal = System.Convert.ToUInt16(strVal);

                List<ushort> ret = new List<ushort>();

                ret.Add(sVal);

                return ret.ToArray();
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }

    /// <summary>
    /// ushort array to name string converter class
    /// </summary>
    [ValueConversion(typeof(UInt16[]), typeof(String))]
    public class NameConverter : IValueConverter
    {
        /// <summary>
        /// used convert count
        /// </summary>
        public int Count { get; set; } = 3;

        /// <summary>
        /// Every word becomes two bytes, high byte first, decoded as ASCII: [0x4142, 0x4300] reads
        /// "AB", "C" and a NUL. All words are used, so a 10-word item gives 20 characters including
        /// any NUL padding; bytes above 0x7F decode as '?'.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                ushort[] shortValues = (ushort[])value;

                // convert to array of byte from array of ushort
                List<byte> bytes = new List<byte>();
                for (int i = 0; i < shortValues.Length; i++)
                {
                    // BitConverter.GetBytes returns host byte order; on a little-endian host
                    // nums[0] is the low byte, so adding nums[1] first puts the high byte first.
                    byte[] nums = BitConverter.GetBytes(shortValues[i]);

                    bytes.Add(nums[1]);
                    bytes.Add(nums[0]);
                }

                // convert array of byte to string
                ASCIIEncoding encoder = new ASCIIEncoding();

                return encoder.GetString(bytes.ToArray());
            }
            catch
            {
                return "Unknown"; //  unknown product name
            }
        }

        /// <summary>
        /// Encodes the text as ASCII and packs two bytes per word, first byte high; an odd length
        /// leaves the last low byte 0, so "ABC" becomes [0x4142, 0x4300]. Non-ASCII characters
        /// encode as '?', and the result length is not tied to the item's AddressSize.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string strVal = value as string;

                ASCIIEncoding encoder = new ASCIIEncoding();
                byte[] bytes = encoder.GetBytes(strVal);

                List<ushort> ret = new List<ushort>();

                for (int i = 0; i < bytes.Length; i += 2)
                {
                    ushort val = 0;
                    val = (ushort)bytes[i];

                    val <<= 8;
                    // Guard for an odd byte count; without it bytes[i + 1] would read past the
                    // end.
                    if ((i + 1) < bytes.Length)
                        val += (ushort)bytes[i + 1];
                    ret.Add(val);
                }

                return ret.ToArray();
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }

    /// <summary>
    /// ushort array to device name string converter class
    /// </summary>
    [ValueConversion(typeof(UInt16[]), typeof(String))]
    public class DeviceNameConverter : IValueConverter
    {
        /// <summary>
        /// used convert count
        /// </summary>
        public int Count { get; set; } = 3;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                ushort[] shortValues = (ushort[])value;

                // convert to array of byte from array of ushort
                List<byte> bytes = new List<byte>();
                for (int i = 0; i < shortValues.Length; i++)
                {
                    byte[] nums = BitConverter.GetBytes(shortValues[i]);

                    bytes.Add(nums[1]);
                    bytes.Add(nums[0]);
                }

                // convert array of byte to string
                ASCIIEncoding encoder = new ASCIIEncoding();

                return encoder.GetString(bytes.ToArray());
            }
            catch
            {
                return "Unknown"; //  unknown product name
            }
        }

        /// <summary>
        /// Refuses text shaped like a dotted address or like "port-" plus digits, then requires a
        /// lowercase name that starts and ends with a letter or digit. A null string makes
        /// Regex.IsMatch throw, which returns UnsetValue. Accepted text is packed like
        /// NameConverter.ConvertBack.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string strVal = value as string;

                // Each [0-9]* may be empty, so even "..." counts as a dotted address and is
                // refused.
                System.Text.RegularExpressions.Regex ip = new System.Text.RegularExpressions.Regex("^[0-9]*[.][0-9]*[.][0-9]*[.][0-9]*$");

                if (ip.IsMatch(strVal))
                {
                    return DependencyProperty.UnsetValue;
                }
                System.Text.RegularExpressions.Regex port = new System.Text.RegularExpressions.Regex("^port-[0-9]*$");

                if (port.IsMatch(strVal))
                {
                    return DependencyProperty.UnsetValue;
                }

                // Uppercase letters and characters such as '_' fail, and so does a one-character
                // name, since the pattern needs separate first and last characters.
                System.Text.RegularExpressions.Regex dns = new System.Text.RegularExpressions.Regex("^[a-z0-9][a-z0-9-.]*[a-z0-9]$");

                if (!dns.IsMatch(strVal))
                {
                    return DependencyProperty.UnsetValue;
                }

                ASCIIEncoding encoder = new ASCIIEncoding();
                byte[] bytes = encoder.GetBytes(strVal);

                ModbusItem item = (ModbusItem)parameter;
                if (item.ConvertType == ConvertType.DeviceNameConverter)
                {
                    // More than 63 encoded bytes only shows a blocking information box; conversion
                    // then continues and the full text is still packed and returned.
                    if (bytes.Length > 63)
                    {
                        MessageBox.Show(
                            Resources.TextResources.Uptocharacters,
                            Resources.TextResources.informationAlarm,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                }

                List<ushort> ret = new List<ushort>();

                for (int i = 0; i < bytes.Length; i += 2)
                {
                    ushort val = 0;
                    val = (ushort)bytes[i];

                    val <<= 8;
                    if ((i + 1) < bytes.Length)
                        val += (ushort)bytes[i + 1];
                    ret.Add(val);
                }

                return ret.ToArray();
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }

    /// <summary>
    /// ushort array to version or date string converter class
    /// </summary>
    [ValueConversion(typeof(UInt16[]), typeof(String))]
    public class NetXVerOrProdDateConverter : IValueConverter
    {
        /// <summary>
        /// used count
        /// </summary>
        public int Count { get; set; } = 3;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                ushort[] shortValues = (ushort[])value;

                StringBuilder ver = new StringBuilder("", 64);

                for (int i = 0; i < Count; i++)
                {
                    ver.Append(shortValues[i].ToString() + ".");
                }

                // Drops the dot after the last number; with Count 0 the builder is empty,
                // Remove(-1, 1) throws and the fallback is returned.
                ver.Remove(ver.Length - 1, 1);

                return ver.ToString();
            }
            catch
            {
                return "0.0.0.0";
            }
        }

        /// <summary>
        /// Needs exactly Count dot-separated decimal parts; an empty part or one outside 0 to 65535
        /// throws and returns UnsetValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string strVal = value as string;

                // string to array of string
                string[] items = strVal.Split('.');

                if (items.Length != Count)
                {
                    // check size don't match
                    return DependencyProperty.UnsetValue;
                }

                //  convert array of string to array of ushort
                List<ushort> ret = new List<ushort>();

                foreach (string item in items)
                {
                    ret.Add(System.Convert.ToUInt16(item));
                }

                return ret.ToArray();
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }


    /// <summary>
    /// ushort array to MAC address string converter class
    /// </summary>
    [ValueConversion(typeof(UInt16[]), typeof(String))]
    public class MacAddrConverter : IValueConverter
    {
        /// <summary>
        /// Needs exactly three words and prints six bytes as uppercase two-digit hex, high byte of
        /// each word first: [0x0011, 0x2233, 0x4455] gives "00.11.22.33.44.55". Dots separate the
        /// bytes, matching the split in ConvertBack.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                ushort[] shortValues = (ushort[])value;

                // Any other length, including empty, shows the all-FF placeholder; a null array
                // reaches the same text through the catch.
                if (shortValues.Length != 3)
                {
                    // check size don't match
                    return "FF.FF.FF.FF.FF.FF";
                }

                byte[] addr1 = BitConverter.GetBytes(shortValues[0]);
                byte[] addr2 = BitConverter.GetBytes(shortValues[1]);
                byte[] addr3 = BitConverter.GetBytes(shortValues[2]);

                string mac = addr1[1].ToString("X2") + "."
                    + addr1[0].ToString("X2") + "."
                    + addr2[1].ToString("X2") + "."
                    + addr2[0].ToString("X2") + "."
                    + addr3[1].ToString("X2") + "."
                    + addr3[0].ToString("X2");

                return mac;
            }
            catch
            {
                return "FF.FF.FF.FF.FF.FF";
            }
        }

        /// <summary>
        /// Needs six dot-separated hex fields and packs each pair into one word, first field high,
        /// so "00.11.22.33.44.55" becomes [0x0011, 0x2233, 0x4455]; a field that is not hex throws
        /// and returns UnsetValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string strVal = value as string;

                // string to array of string
                string[] items = strVal.Split('.');

                if (items.Length != 6)
                {
                    // check size don't match
                    return DependencyProperty.UnsetValue;
                }

                //  convert array of string to array of ushort
                List<ushort> ret = new List<ushort>();

                for (int i = 0; i < items.Length; i += 2)
                {
                    ushort addr = 0;

                    addr = System.Convert.ToUInt16(items[i], 16);
                    addr <<= 8;
                    addr += System.Convert.ToUInt16(items[i + 1], 16);

                    ret.Add(addr);
                }

                return ret.ToArray();
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }

    /// <summary>
    /// ushort array to IP address string converter class
    /// </summary>
    [ValueConversion(typeof(UInt16[]), typeof(String))]
    public class IpAddrConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                ushort[] shortValues = (ushort[])value;

                byte[] bytes0 = BitConverter.GetBytes(shortValues[0]);
                byte[] bytes1 = BitConverter.GetBytes(shortValues[1]);

                string ip = bytes0[1].ToString() + "." + bytes0[0].ToString() + "." + bytes1[1].ToString() + "." + bytes1[0].ToString();

                return ip;
            }
            catch
            {
                return "0.0.0.0";
            }
        }

        /// <summary>
        /// Needs exactly four dot-separated parts, each 0 to 255; System.Convert.ToByte throws on
        /// anything else and UnsetValue is returned.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string strVal = value as string;

                // string to array of string
                string[] items = strVal.Split('.');

                if (items.Length != 4)
                {
                    // check size don't match
                    return DependencyProperty.UnsetValue;
                }

                byte[] bytes = new byte[] { 0x0, 0x0, 0x0, 0x0 };
                bytes[0] = System.Convert.ToByte(items[1]);
                bytes[1] = System.Convert.ToByte(items[0]);
                bytes[2] = System.Convert.ToByte(items[3]);
                bytes[3] = System.Convert.ToByte(items[2]);

                //  convert array of string to array of ushort
                ushort[] shortValues = new ushort[] { 0x0, 0x0 };
                shortValues[0] = BitConverter.ToUInt16(bytes, 0);
                shortValues[1] = BitConverter.ToUInt16(bytes, 2);

                return shortValues;
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }

    #endregion One Parameter type converter
}
