/*
 * Loads the USB2PMB_NET assembly at run time by reflection and hands out its types and constants
 * as plain objects, so callers need no compile-time reference. init must run first: it caches the
 * main class, three types nested inside it and two constants read from the main class's static
 * fields. The other members build instances or enum values from the cached types and return null
 * on any failure.
 */
using System;
using System.Reflection;

namespace SolvoTra.SerialInterface.Modules
{
    public class USB2PMB_DLL
    {
        #region Private member variables

        private Assembly assembly;
        private Type apiType;
        private Type deviceInfoType;
        private Type pmbStatusEnumType;
        private Type ftDeviceEnumType;

        #endregion

        #region Constants

        /// <summary>
        /// USB2PMB_NET.DLL path
        /// </summary>
        private const string dllPath = "USB2PMB_NET.dll";

        /// <summary>
        /// USB2PMB_NET namespace
        /// </summary>
        private const string dllNamespace = "USB2PMB_NET";

        /// <summary>
        /// USB2PMB main class name
        /// </summary>
        private const string ClassName = "USB2PMB";

        /// <summary>
        /// PMB_STATUS enum name
        /// </summary>
        private const string pmb_status_enum_name = "PMB_STATUS";

        /// <summary>
        /// FT_DEVICE enum name
        /// </summary>
        private const string ft_device_enum_name = "FT_DEVICE";

        /// <summary>
        /// USB2PMB_DEVICE_INFO_NODE class name
        /// </summary>
        private const string usb2pmb_device_info_node_class_name = "USB2PMB_DEVICE_INFO_NODE";

        /// <summary>
        /// SPI_CLOCK_15MHz enum member name
        /// </summary>
        private const string spi_clock_15mhz_member_name = "SPI_CLOCK_15MHz";

        /// <summary>
        /// PMB_OK enum member name
        /// </summary>
        private const string pmb_ok_member_name = "PMB_OK";

        #endregion

        private byte _pmb_ok;
        private ushort _spi_clock_15mhz;

        public USB2PMB_DLL()
        {
        }

        public bool init()
        {
            try
            {
                assembly = Assembly.LoadFrom(dllPath);
                apiType = assembly.GetType($"{dllNamespace}.{ClassName}");
                // Reflection names nested types with '+' between the outer and inner class, so
                // these lookups find types declared inside the USB2PMB class; a missing one stays
                // null without failing init.
                deviceInfoType = assembly.GetType($"{dllNamespace}.{ClassName}+{usb2pmb_device_info_node_class_name}");
                pmbStatusEnumType = assembly.GetType($"{dllNamespace}.{ClassName}+{pmb_status_enum_name}");
                ftDeviceEnumType = assembly.GetType($"{dllNamespace}.{ClassName}+{ft_device_enum_name}");

                // There is no break, so the loop scans every public static field and can pick up
                // both constants; a constant that is absent keeps its earlier value.
                foreach (FieldInfo field in apiType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    // Get the flags-member.
                    if (string.Compare(pmb_ok_member_name, field.Name) == 0)
                    {
                        // The unboxing cast throws unless the value is a byte or an enum over
                        // byte, which sends init to the catch.
                        _pmb_ok = (byte)field.GetValue(null);
                    }
                    else if (string.Compare(spi_clock_15mhz_member_name, field.Name) == 0)
                    {
                        _spi_clock_15mhz = (ushort)field.GetValue(null);
                    }
                }
            }
            catch (Exception)
            {
                assembly = null;
                apiType = null;
                deviceInfoType = null;
                pmbStatusEnumType = null;

                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Returns the byte read by init, or 0 if init did not find PMB_OK.
        /// </summary>
        public dynamic PMB_OK
        {
            get => _pmb_ok;
        }

        /// <summary>
        /// Returns the ushort read by init as a boxed value, or 0 if the constant was not found.
        /// </summary>
        public Object SPI_CLOCK_15MHz
        {
            get => _spi_clock_15mhz;
        }

        /// <summary>
        /// Returns the named PMB_STATUS member as a boxed value of the loaded enum type, not
        /// converted to an integer; an unknown name or a call before init gives null.
        /// </summary>
        public Object getPmbStatusEnumField(
                string field)
        {
            try
            {
                return pmbStatusEnumType.GetField(field).GetValue(pmbStatusEnumType);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Object getFtDeviceEnumField(
                string field)
        {
            try
            {
                return ftDeviceEnumType.GetField(field).GetValue(ftDeviceEnumType);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Activator.CreateInstance on an enum type yields its zero value, boxed as a new object on
        /// each get; before init the result is null.
        /// </summary>
        public dynamic PMB_STATUS
        {
            get
            {
                try
                {
                    return (Activator.CreateInstance(pmbStatusEnumType));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public Object FT_DEVICE
        {
            get
            {
                try
                {
                    return (Activator.CreateInstance(ftDeviceEnumType));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public Object baseClass()
        {
            try
            {
                return Activator.CreateInstance(apiType);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Resolves the nested node type again by name instead of using deviceInfoType, then builds
        /// an array of length elements, each the type's default value (null if it is a class).
        /// Returns null before init or on failure.
        /// </summary>
        public Array deviceInfoClass(
                uint length)
        {
            try
            {
                Type type = assembly.GetType($"{dllNamespace}.{ClassName}+{usb2pmb_device_info_node_class_name}");
                return (Array.CreateInstance(type, length));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns one default-constructed node, or null if deviceInfoType was not found.
        /// </summary>
        public Object deviceInfoClass()
        {
            try
            {
                return Activator.CreateInstance(deviceInfoType);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
