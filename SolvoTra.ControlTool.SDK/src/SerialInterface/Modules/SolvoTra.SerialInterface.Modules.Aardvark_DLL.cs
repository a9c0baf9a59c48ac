/*
 * Loads the aardvark_net assembly at run time by reflection and exposes its static API functions
 * and two enums through object-typed methods, so callers need no compile-time reference to it.
 * init must succeed first: it caches the API class and the enum types and reads the
 * AA_PORT_NOT_FREE constant. Each wrapper looks its function up by name on the cached type and
 * invokes it without a target. Failures become -1 from the wrappers, 0 from the enum getters and
 * null from baseClass.
 */
using System;
using System.Reflection;

namespace SolvoTra.SerialInterface.Modules
{
    public class Aardvark_DLL
    {
        #region Private member variables

        /// <summary>
        /// init sets these and resets them to null when it fails; every wrapper reads apiType, so
        /// before a successful init each call fails inside its own try and returns -1.
        /// </summary>
        private Assembly assembly;
        private Type apiType;
        private Type configType;
        private Type bitorderType;

        #endregion

        #region Constants

        /// <summary>
        /// AARDVARK_NET.DLL path
        /// </summary>
        private const string dllPath = "aardvark_net.dll";

        /// <summary>
        /// AardvarkApi class namespace
        /// </summary>
        private const string dllNamespace = "TotalPhase";

        /// <summary>
        /// AardvarkApi class name
        /// </summary>
        private const string ClassName = "AardvarkApi";

        /// <summary>
        /// AardvarkApi function name aa_open
        /// </summary>
        private const string aa_open_function_name = "aa_open";

        /// <summary>
        /// AardvarkApi function name aa_close
        /// </summary>
        private const string aa_close_function_name = "aa_close";

        /// <summary>
        /// AardvarkApi function name aa_configure
        /// </summary>
        private const string aa_configure_function_name = "aa_configure";

        /// <summary>
        /// AardvarkApi function name aa_spi_configure
        /// </summary>
        private const string aa_spi_configure_function_name = "aa_spi_configure";

        /// <summary>
        /// AardvarkApi function name aa_spi_bitrate
        /// </summary>
        private const string aa_spi_bitrate_function_name = "aa_spi_bitrate";

        /// <summary>
        /// AardvarkApi function name aa_target_power
        /// </summary>
        private const string aa_target_power_function_name = "aa_target_power";

        /// <summary>
        /// AardvarkApi function name aa_find_devices_ext
        /// </summary>
        private const string aa_find_devices_ext_function_name = "aa_find_devices_ext";

        /// <summary>
        /// AardvarkApi function name aa_spi_write
        /// </summary>
        private const string aa_spi_write_function_name = "aa_spi_write";

        /// <summary>
        /// AardvarkApi enumeration name AardvarkConfig
        /// </summary>
        private const string aardvarkconfig_enum_name = "AardvarkConfig";

        /// <summary>
        /// AardvarkApi Enumeration name AardvarkSpiBitorder
        /// </summary>
        private const string aardvarkspibitorder_enum_name = "AardvarkSpiBitorder";

        /// <summary>
        /// AardvarkApi enumeration member name AA_PORT_NOT_FREE
        /// </summary>
        private const string aa_port_not_free_member_name = "AA_PORT_NOT_FREE";

        #endregion

        /// <summary>
        /// Stays 0 until init finds a public static field named AA_PORT_NOT_FREE on the API class.
        /// </summary>
        private ushort _aa_port_not_free;

        public Aardvark_DLL()
        {
        }

        /// <summary>
        /// Returns true once the assembly loads and the API class's fields can be read.
        /// Assembly.GetType returns null for a missing name, so a missing API class fails here
        /// through GetFields, while missing enum types only show up later as 0 from the enum
        /// getters.
        /// </summary>
        public bool init()
        {
            try
            {
                assembly = Assembly.LoadFrom(dllPath);
                apiType = assembly.GetType($"{dllNamespace}.{ClassName}");
                configType = assembly.GetType($"{dllNamespace}.{aardvarkconfig_enum_name}");
                bitorderType = assembly.GetType($"{dllNamespace}.{aardvarkspibitorder_enum_name}");

                // Stops at the first public static field with this exact, case-sensitive name; if
                // none matches, _aa_port_not_free keeps its value and init still returns true.
                foreach (FieldInfo field in apiType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    // Get the flags-member.
                    if (string.Compare(aa_port_not_free_member_name, field.Name) == 0)
                    {
                        // The field is static, so GetValue takes no instance; the unboxing cast
                        // throws unless the value is a ushort or an enum over ushort, which sends
                        // init to the catch.
                        _aa_port_not_free = (ushort)field.GetValue(null);
                        break;
                    }
                }
            }
            catch
            {
                // Clears the cached types so later calls fail inside their own try blocks rather
                // than use a half-loaded state.
                assembly = null;
                apiType = null;
                configType = null;
                bitorderType = null;

                return (false);
            }

            return (true);
        }

        public ushort AA_PORT_NOT_FREE
        {
            get => _aa_port_not_free;
        }

        /// <summary>
        /// Arguments pass through as objects, so they must match the API function's parameter types
        /// at run time; a mismatch makes Invoke throw and the result is -1.
        /// </summary>
        public int aa_open(
            Object param1)
        {
            int ret = 0;

            try
            {
                // GetMethod by name alone throws if the name is overloaded, and Invoke wraps
                // exceptions thrown by the function itself; both reach the catch below, as does a
                // return value that does not unbox to int.
                ret = (int)apiType.GetMethod(aa_open_function_name).Invoke(null, new object[] { param1 });
            }
            catch (Exception)
            {
                ret = -1;
            }

            return ret;
        }
        public int aa_close(
            Object param1)
        {
            int ret = 0;

            try
            {
                ret = (int)apiType.GetMethod(aa_close_function_name).Invoke(null, new object[] { param1 });
            }
            catch (Exception)
            {
                ret = -1;
            }

            return ret;
        }

        public int aa_configure(
            Object param1,
            Object param2)
        {
            int ret = 0;

            try
            {
                ret = (int)apiType.GetMethod(aa_configure_function_name).Invoke(null, new object[] { param1, param2 });
            }
            catch (Exception)
            {
                ret = -1;
            }

            return ret;
        }

        public int aa_spi_configure(
            Object param1,
            Object param2,
            Object param3,
            Object param4)
        {
            int ret = 0;

            try
            {
                ret = (int)apiType.GetMethod(aa_spi_configure_function_name).Invoke(null, new object[] { param1, param2, param3, param4 });
            }
            catch (Exception)
            {
                ret = -1;
            }

            return ret;
        }

        public int aa_spi_bitrate(
            Object param1,
            Object param2)
        {
            int ret = 0;

            try
            {
                ret = (int)apiType.GetMethod(aa_spi_bitrate_function_name).Invoke(null, new object[] { param1, param2 });
            }
            catch (Exception)
            {
                ret = -1;
            }

            return ret;
        }

        public int aa_target_power(
            Object param1,
            Object param2)
        {
            int ret = 0;

            try
            {
                ret = (int)apiType.GetMethod(aa_target_power_function_name).Invoke(null, new object[] { param1, param2 });
            }
            catch (Exception)
            {
                ret = -1;
            }

            return ret;
        }

        /// <summary>
        /// Only the int return value comes back; any objects the function fills in place, such as
        /// arrays, are seen by the caller through the references it passed.
        /// </summary>
        public int aa_find_devices_ext(
                Object param1,
                Object param2,
                Object param3,
                Object param4)
        {
            int ret = 0;

            try
            {
                ret = (int)apiType.GetMethod(aa_find_devices_ext_function_name).Invoke(null, new object[] { param1, param2, param3, param4 });
            }
            catch (Exception)
            {
                ret = -1;
            }

            return ret;
        }

        /// <summary>
        /// This is the five-argument form of the same pattern and returns -1 on any failure,
        /// including a call made before init.
        /// </summary>
        public int aa_spi_write(
            Object param1,
            Object param2,
            Object param3,
            Object param4,
            Object param5)
        {
            int ret = 0;

            try
            {
                ret = (int)apiType.GetMethod(aa_spi_write_function_name).Invoke(null, new object[] { param1, param2, param3, param4, param5 });
            }
            catch (Exception)
            {
                ret = -1;
            }

            return ret;
        }

        /// <summary>
        /// Reads a named member of the AardvarkConfig enum as an int. GetField is case-sensitive,
        /// and for a static enum field GetValue ignores the object passed. An unknown name, a call
        /// before init or a failed cast returns 0.
        /// </summary>
        public int getConfigEnumField(
                string field)
        {
            try
            {
                return (int)configType.GetField(field).GetValue(configType);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Does the same lookup on the AardvarkSpiBitorder enum and returns 0 on failure.
        /// </summary>
        public int getBitorderEnumField(
                string field)
        {
            try
            {
                return (int)bitorderType.GetField(field).GetValue(bitorderType);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Creates an instance of the API class itself, or returns null if init has not cached
        /// apiType or the type cannot be constructed.
        /// </summary>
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
    }
}
