using System;
using System.Globalization;
using System.Windows.Data;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// Shows a ModbusItem's registers as DataConverter formats them: DataConverter takes the item
    /// as its parameter, which a binding can't bind, so ModbusControl binds both, the registers
    /// (values[0]) and the item (values[1]).
    /// </summary>
    public class ModbusValueConverter_t : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return new DataConverter().Convert(values[0], targetType, values[1], culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
