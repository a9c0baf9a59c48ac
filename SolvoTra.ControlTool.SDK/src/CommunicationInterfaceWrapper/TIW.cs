/*
 * Wraps a native IO-Link master driver DLL, chosen at runtime, behind static methods that return
 * E_TIW_RET codes. DLL_Selected resolves the driver's exports by name into static delegates.
 * Communication_start parses the connection string, initialises the driver with this class's
 * callbacks, sizes the per-port queues, reads the master's identity strings and starts exchange,
 * and Communication_stop ends it and appends the collected log lines to a file. While the driver
 * runs, it pushes connection, exchange-mode, port, event and error notifications into
 * event_callback, which updates shared flags and per-port lists that Status_get, Events_get and
 * Parameter_read later read. Public methods take 0-based ports and add 1 for the driver, so calls
 * go DLL_Selected, then Communication_start (or Config_DLL alone), then port methods, then
 * Communication_stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using SolvoTra.SerialInterfaceWrapper;

namespace SolvoTra.CommunicationInterfaceWrapper
{
    static class TIW
    {

        #region private_defines_and_consts

        const string TIW_DLL_PATH = @".\DUT_IF_RS232_ICBTECH.dll";
        const CallingConvention TIW_CALLING_CONVENTION = CallingConvention.Cdecl;

        /// <summary>
        /// Buffer lengths in bytes for data exchanged with the driver; the ones referenced below
        /// size both the managed arrays and the SizeConst values in the delegate signatures, so
        /// changing one here changes both sides at once.
        /// </summary>
        const byte TIW_EVENT_BUFFER_MAX_LENGTH = 16;
        const byte TIW_MAX_NUMBER_OF_PORTS = 8;
        const byte TIW_PARAMETER_DATA_MAX_LENGTH = 232;
        const byte TIW_EVENT_LIST_LENGTH_PER_PORT = 32;
        const byte TIW_MASTER_PARAMS_MAX_LENGTH = 65;
        const byte TIW_DEVICE_PARAMS_MAX_LENGTH = 65;
        const byte TIW_PROCESS_DATA_MAX_LENGTH = 32;
        const byte TIW_CONFIGURATION_KEY_MAX_LENGTH = 64;
        /// <summary>
        /// 16 × 1024 = 16384 bytes, which still fits in a UInt16; it bounds the configuration XML
        /// buffers handed to Start and filled by GetConfig.
        /// </summary>
        const UInt16 TIW_MAX_SETTINGS_MAX_LENGTH = 16 * 1024; // 16k

        /// <summary>
        /// Identity strings from GetInfo are read into a buffer of this size, and the length the
        /// driver reports includes their terminating zero byte.
        /// </summary>
        const byte TIW_MAX_INFO_SIZE = 65;
        const byte TIW_MAX_PD_SIZE = 32;

        #endregion private_defines_and_consts

        #region enumerations

        /// <summary>
        /// The numeric values of these enums are part of the driver's binary interface: they cross
        /// the boundary as int arguments or arrive as raw payload bytes, so they must not be
        /// renumbered.
        /// </summary>
        public enum E_CONNECTION_STATUS : int
        {
            eDUT_DISCONNECTED = 0,
            eDUT_CONNECTED = 1
        }
        public enum E_DS_STATUS : int
        {
            eINACTIVE = 0,
            eACTIVE = 1
        }
        public enum E_EXCHANGE_MODE : int
        {
            eSTOPPED = 0,
            eSTARTED = 1
        }
        public enum E_INFO_ID : int
        {
            eVENDOR = 0,
            ePRODUCT_NAME = 1,
            ePRODUCT_ID = 2,
            eSERIAL_NO = 3,
            eSW_REVISION = 4,
            eHW_REVISION = 5,
            eDESCRIPTION = 6,
        }
        public enum E_PD_VALID_STATUS : int
        {
            ePD_INVALID = 0,
            ePD_VALID = 1
        }
        /// <summary>
        /// event_callback casts the second payload byte of a port-status event straight to this
        /// type, and setPortToDesiredState walks these states in the order FALL_BACK, WAKE_UP,
        /// PRE_OPERATE, OPERATE.
        /// </summary>
        public enum E_PORT_STATUS : int
        {
            eFALL_BACK = 0,
            eWAKE_UP = 1,
            ePRE_OPERATE = 2,
            eOPERATE = 3,
            eOPERATE_INVALID = 4,
            eRECONFIGURATION = 5,
        }
        public enum E_DUT_EVENT : int
        {
            eCONNECTION_STATUS_CHANGED = 0,//UINT8 
            eEXCHANGE_MODE = 1,            //UINT8 E_EXCHANGE_MODE.
            ePORT_STATUS_CHANGED = 2,      //UINT8 port (1-8)
                                           //UINT8 portstatus; E_PORT_STATUS.
            ePROCESS_DATA_CHANGED = 3,     //UINT8 port (1-8)
            eIOL_EVENT = 4,                //UINT8 port (1-8)
                                           //UINT8 qualifier (instance, origin, type, mode)
                                           //UINT16 code
            eIOL_ERROR = 5,                //UINT8 port (1-8)
                                           //UINT16 error code from IOLINK stack, ACQ_ST_ERR_SET_ID
            eSYSTEM_EVENT = 6,             //UINT8 eventId from TI_SE_SyetemEvents
            eSYSTEM_EVENT_RAW_DATA = 7     //UINT8 eventId from TI_SE_SyetemEvents
                                           //UINT8 dataLength
                                           //UINT8[] data
        }
        /// <summary>
        /// Only eMASTER_TESTER_DLL is handled; Communication_start returns
        /// eCOMMUNICATION_INTERFACE_NOT_SUPPORTED for any other value.
        /// </summary>
        public enum E_TIW_CONNECTION_TYPE : int
        {
            eMASTER_TESTER_DLL = 0,
            eUNKNOWN
        }
        /// <summary>
        /// Every public method returns one of these, but eOK from a parameter method can still
        /// carry a failed request in its state argument, as Parameter_read shows.
        /// </summary>
        public enum E_TIW_RET : int
        {
            eOK = 0,
            eMASTER_NOT_CONNECTED = 1,
            eDEVICE_NOT_IN_IOLINK = 2,
            eINVALID_PORT = 3,
            eCOMMUNICATION_INTERFACE_NOT_SUPPORTED = 4,
            eGENERAL_ERROR = 5,
            eTIMEOUT_ERROR = 6,
            eIOL_FAULT = 7,
            eSERVICE_NOT_SUPPORTED = 8,
            eCONNECTION_STRING_ERROR = 9,
        };

        #endregion enumerations

        #region DLL_FUNCTIONS
        /// <summary>
        /// Holds the driver's exports as static delegates so every method of TIW can call them
        /// without an instance; the constructor is the only place they are assigned, and
        /// DLLInterface_Load runs it on each DLL_Selected.
        /// </summary>
        private class Master_Tester_DLL {
        /// <summary>
        /// The error and log callbacks carry no calling-convention attribute, so they use the
        /// marshaller's platform default, while the event callback is declared StdCall and the
        /// export delegates are Cdecl.
        /// </summary>
        public delegate void tiw_error_callback_t(string sError);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void tiw_event_callback_t(E_DUT_EVENT e_dutEvent, IntPtr buffer, uint size);
        public delegate void tiw_log_callback_t(string sLog);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool CleanUpDelegate();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool ConfigDelegate([Out][MarshalAs(
        UnmanagedType.LPStr)] string settings);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool GetConfigDelegate([In][MarshalAs(
        UnmanagedType.LPArray, SizeConst = (int)16 * 1024, SizeParamIndex = 0)]
		byte[] config, uint sizeBuffer, ref uint pConfigSize);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool GetDSActivationStatusDelegate(byte port, ref E_DS_STATUS status);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool GetInfoDelegate(E_INFO_ID id, [In]
        [MarshalAs(UnmanagedType.LPArray, SizeConst = (int)TIW_MAX_INFO_SIZE, SizeParamIndex = 0)]
		byte[] info, uint sizeBuffer, ref uint pInfoSize);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool GetPDValidStatusDelegate(byte port, ref E_PD_VALID_STATUS status);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool GetPortStatusDelegate(byte port, ref E_PORT_STATUS status);
        /// <summary>
        /// settings_path is the settings folder built from dll_name; the three callbacks registered
        /// here are the ones held in the static callback fields below.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool InitDelegate(string settings_path, tiw_event_callback_t event_callback, tiw_error_callback_t error_callback, tiw_log_callback_t log_callback);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool IsConnectedDelegate();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool IsDataExchangeDelegate();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool ReadParaDataDelegate(byte port, ushort index, byte sub_index, [In]
        [MarshalAs(UnmanagedType.LPArray, SizeConst = (int)TIW_PARAMETER_DATA_MAX_LENGTH, SizeParamIndex = 0)]
		byte[] buffer, uint size_buffer, ref uint size_data);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool ReadProcessDataDelegate(byte port, [In]
        [MarshalAs(UnmanagedType.LPArray, SizeConst = (int)TIW_MAX_PD_SIZE, SizeParamIndex = 0)]
		byte[] buffer, uint size_buffer, ref uint size_data);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool SetDSActivationStatusDelegate(byte port, E_DS_STATUS status);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool SetPortStatusDelegate(byte port, E_PORT_STATUS status);
        /// <summary>
        /// config_key and settings are expected as zero-terminated ASCII; every caller builds them
        /// that way by zeroing the last byte of each array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool StartDelegate([Out][MarshalAs(UnmanagedType.LPArray, SizeConst = (int)TIW_CONFIGURATION_KEY_MAX_LENGTH, SizeParamIndex = 0)]
		byte[] config_key, [Out][MarshalAs(UnmanagedType.LPArray, SizeConst = (int)TIW_MAX_SETTINGS_MAX_LENGTH, SizeParamIndex = 0)]
		byte[] settings);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool StopDelegate();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool WriteParaDataDelegate(byte port, ushort index, byte sub_index, [Out][MarshalAs(UnmanagedType.LPArray, SizeConst = (int)TIW_PARAMETER_DATA_MAX_LENGTH, SizeParamIndex = 0)]
		byte[] buffer, uint size_buffer);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool WriteProcessDataDelegate(byte port, [Out][MarshalAs(UnmanagedType.LPArray, SizeConst = (int)TIW_MAX_PD_SIZE, SizeParamIndex = 0)]
		byte[] buffer, uint size_buffer);
            /// <summary>
            /// Assigned only in the constructor, so calling any of these before DLL_Selected throws
            /// a NullReferenceException.
            /// </summary>
            public static InitDelegate Init;
            public static CleanUpDelegate CleanUp;
            public static ConfigDelegate Config;
            public static GetConfigDelegate GetConfig;
            public static StartDelegate Start;
            public static StopDelegate Stop;
            public static IsConnectedDelegate IsConnected;
            public static GetInfoDelegate GetInfo;
            public static IsDataExchangeDelegate IsDataExchange;
            public static WriteProcessDataDelegate WriteProcessData;
            public static ReadProcessDataDelegate ReadProcessData;
            public static WriteParaDataDelegate WriteParaData;
            public static ReadParaDataDelegate ReadParaData;
            public static SetPortStatusDelegate SetPortStatus;
            public static GetPortStatusDelegate GetPortStatus;
            public static SetDSActivationStatusDelegate SetDSActivationStatus;
            public static GetDSActivationStatusDelegate GetDSActivationStatus;
            public static GetPDValidStatusDelegate GetPDValidStatus;
            /// <summary>
            /// Keeping the callback delegates in static fields keeps them reachable while the
            /// driver may still call them, so the garbage collector cannot free them under the
            /// native pointers handed to Init.
            /// </summary>
            public static tiw_event_callback_t event_callback;
            public static tiw_error_callback_t error_callback;
            public static tiw_log_callback_t log_callback;

            /// <summary>
            /// Asks the driver whether a port's process data is valid, converting the 0-based port
            /// to the driver's 1-based number itself. Any status other than ePD_INVALID counts as
            /// valid; when the driver call fails, b_pd_validity keeps its previous value and false
            /// is returned.
            /// </summary>
            public static bool getPDValidityFromDLL(byte port, ref bool b_pd_validity)
            {
                E_PD_VALID_STATUS status = E_PD_VALID_STATUS.ePD_INVALID;
                bool b_ok = GetPDValidStatus((byte)(port + 1), ref status);
                if (b_ok)
                {
                    if (status != E_PD_VALID_STATUS.ePD_INVALID)
                    {
                        b_pd_validity = true;
                    }
                    else
                    {
                        b_pd_validity = false;
                    }
                }
                return b_ok;
            }

                /// <summary>
                /// Each export is wrapped in a fresh delegate of the same type and stored in the
                /// shared statics, so constructing a second instance replaces the functions used by
                /// all of TIW.
                /// </summary>
                public Master_Tester_DLL(InitDelegate init, CleanUpDelegate cleanUp,ConfigDelegate config,GetConfigDelegate getConfig,
                StartDelegate start,StopDelegate stop,IsConnectedDelegate isConnected,GetInfoDelegate getInfo,
                IsDataExchangeDelegate isDataExchange, WriteProcessDataDelegate writeProcessData, ReadProcessDataDelegate readProcessData,
                WriteParaDataDelegate writeParaData, ReadParaDataDelegate readParaData, SetPortStatusDelegate setPortStatus,
                GetPortStatusDelegate getPortStatus, SetDSActivationStatusDelegate setDSActivationStatus , GetDSActivationStatusDelegate getDSActivationStatus,
                GetPDValidStatusDelegate getPDValidStatus, tiw_event_callback_t event_c, tiw_error_callback_t error_c, tiw_log_callback_t log_c)
                 {

                // Wrapping a delegate already bound to the export still calls the same native
                // function.
                Init = new InitDelegate(init);

                CleanUp = new CleanUpDelegate(cleanUp);

                Config = new ConfigDelegate(config);

                GetConfig = new GetConfigDelegate(getConfig);

                Start = new StartDelegate(start);

                Stop = new StopDelegate(stop);

                IsConnected = new IsConnectedDelegate(isConnected);

                GetInfo = new GetInfoDelegate(getInfo);

                IsDataExchange = new IsDataExchangeDelegate(isDataExchange);

                WriteProcessData = new WriteProcessDataDelegate(writeProcessData);

                ReadProcessData = new ReadProcessDataDelegate(readProcessData);

                WriteParaData = new WriteParaDataDelegate(writeParaData);

                ReadParaData = new ReadParaDataDelegate(readParaData);

                SetPortStatus = new SetPortStatusDelegate(setPortStatus);

                GetPortStatus = new GetPortStatusDelegate(getPortStatus);

                SetDSActivationStatus = new SetDSActivationStatusDelegate(setDSActivationStatus);

                GetDSActivationStatus = new GetDSActivationStatusDelegate(getDSActivationStatus);

                GetPDValidStatus = new GetPDValidStatusDelegate(getPDValidStatus);

                event_callback = event_c;

                error_callback = error_c;

                log_callback = log_c;
            }
        };

        /// <summary>
        /// Resolves a named export of a DLL into a delegate of type T through the Win32 loader
        /// calls.
        /// </summary>
        private class FunctionLoader
        {
            [DllImport("Kernel32.dll")]
            private static extern IntPtr LoadLibrary(string path);

            [DllImport("Kernel32.dll")]
            private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

            /// <summary>
            /// LoadLibrary returns the already-loaded module when called again with the same path,
            /// so calling this once per export does not load the DLL repeatedly. If the library or
            /// the export is missing, the address is zero and Marshal.GetDelegateForFunctionPointer
            /// throws an ArgumentNullException.
            /// </summary>
            public static Delegate LoadFunction<T>(string dllPath, string functionName)
            {
                var hModule = LoadLibrary(dllPath);
                var functionAddress = GetProcAddress(hModule, functionName);
                return Marshal.GetDelegateForFunctionPointer((IntPtr)functionAddress, typeof(T));
            }
        }

        #endregion DLL_FUNCTIONS


        #region private_struct_and_classes

        /// <summary>
        /// Element names of the configuration XML that packSetting writes.
        /// </summary>
        private class CKey_word_in_XML
        {
            public const string m_KeyName = "KeyName";
            public const string m_Comment = "Comment";
            public const string m_FirstIOLPortNo = "FirstIOLPortNo";
            public const string m_PDInSize = "PDInSize";
            public const string m_PDOutSize = "PDOutSize";
            public const string m_VID = "VID";
            public const string m_DID = "DID";
            public const string m_SerialNumber = "SerialNumber";
            public const string m_InspectionLevel = "InspectionLevel";
            public const string m_DSActivation = "DSActivation";
            public const string m_DSUpload = "DSUpload";
            public const string m_DSDownload = "DSDownload";
            public const string m_REVID = "REVID";
        }

        #endregion private_struct_and_classes

        #region private_parameters

        /// <summary>
        /// Only the constructor's side effect matters here: it fills the static delegates of
        /// Master_Tester_DLL.
        /// </summary>
        static Master_Tester_DLL master_tester_dll;

        /// <summary>
        /// Driver file name set by DLL_Selected; its text before the first dot names the settings
        /// folder passed to Init, and packSetting matches substrings of it to pick the XML tool
        /// tag.
        /// </summary>
        static string dll_name = "";
        /// <summary>
        /// Collects timestamped lines from both the driver's error and log callbacks;
        /// Communication_start clears it and Communication_stop appends it to log.txt.
        /// </summary>
        static List<string> m_log_msg = new List<string>();
        static List<string> m_error_msg = new List<string>();

        /// <summary>
        /// Written only by event_callback from connection-status events; Communication_stop polls
        /// it to wait for the disconnect.
        /// </summary>
        static bool m_b_isConnected = false;
        /// <summary>
        /// True while IOL_configuration_set stops and restarts the driver, so that
        /// Communication_status does not report that planned disconnect.
        /// </summary>
        static bool m_b_configuration_change_ongoing = false;
        /// <summary>
        /// Mirrors the driver's exchange-mode events: any non-zero payload byte means started.
        /// </summary>
        static bool m_b_isDataExchangeModeStarted = false;
        /// <summary>
        /// Per-port lists indexed by the 0-based port, created by Communication_start with one
        /// entry per configured port and filled by event_callback from the driver's side; only the
        /// event lists are locked, because Events_get drains them.
        /// </summary>
        static List<Event>[] m_iol_events;
        /// <summary>
        /// ISDU error codes queued per port; Parameter_read pops the newest one to decide whether a
        /// read failed.
        /// </summary>
        static List<UInt16>[] m_iol_isdu_error;
        static List<E_PORT_STATUS>[] m_port_status;
        static List<bool>[] m_pd_data_changed;

        #endregion private_parameters

        #region private_methods

        /// <summary>
        /// Builds the driver's configuration XML for one port from an IOLink_configuration and
        /// returns the key name it belongs under. The tool tag in the outer element names depends
        /// on which of two driver names dll_name contains; for any other driver it returns false
        /// and leaves setting and key_name unchanged. Values are appended as text in a fixed
        /// element order: port 0, PD in 2 and PD out 1 give
        /// &lt;FirstIOLPortNo&gt;1&lt;/FirstIOLPortNo&gt;&lt;PDInSize&gt;2&lt;/PDInSize&gt;&lt;PDOutSize&gt;1&lt;/PDOutSize&gt;.
        /// </summary>
        static bool packSetting(ref string setting, ref string key_name, IOLink_configuration iolink_configuration, UInt16 port)
        {
            string str_tiw_inspection_mode = "0";
            string str_tiw_ds_activation = "0";
            string str_tiw_ds_upload = "0";
            string str_tiw_ds_download = "0";

            string str_curr_tool = "";

            if (dll_name.Contains("DUT_IF_RS232_ICBTECH"))
            {
                str_curr_tool = "RS232_ICBTECH";
            }
            else
                if (dll_name.Contains("DUT_IF_MARSHALLER_HILSCHER"))
            {
                str_curr_tool = "Hilscher_TestInterface";
            }
            else
            {
                return false;
            }

            // The key name is fixed, so every configuration produced here is stored under the same
            // key.
            key_name = "SolvoTra_Control_Tool";

            // Inspection level: COMP gives 0, FIXED_TYPE_COMP gives 1, and any other target mode
            // gives 2.
            if (iolink_configuration.e_target_mode == IOL_enumerations.E_TARGET_MODE.COMP)
            {
                str_tiw_inspection_mode = "0";
            }
            else if (iolink_configuration.e_target_mode == IOL_enumerations.E_TARGET_MODE.FIXED_TYPE_COMP)
            {
                str_tiw_inspection_mode = "1";
            }
            else
            {
                str_tiw_inspection_mode = "2";
            }

            // The backup level sets the activation, upload and download flags: no backup gives
            // 0/0/0, backup-restore gives 1/1/1 and restore gives 1/0/1; any other level keeps the
            // initial 0/0/0.
            if (iolink_configuration.e_backup_level == IOL_enumerations.E_BACKUP_LEVEL.NO_BACKUP_RESTORE)
            {
                str_tiw_ds_activation = "0";
                str_tiw_ds_upload = "0";
                str_tiw_ds_download = "0";
            }
            else if (iolink_configuration.e_backup_level == IOL_enumerations.E_BACKUP_LEVEL.BACKUP_RESTORE)
            {
                str_tiw_ds_activation = "1";
                str_tiw_ds_upload = "1";
                str_tiw_ds_download = "1";
            }
            else if (iolink_configuration.e_backup_level == IOL_enumerations.E_BACKUP_LEVEL.RESTORE)
            {
                str_tiw_ds_activation = "1";
                str_tiw_ds_upload = "0";
                str_tiw_ds_download = "1";
            }

            // The outer and set elements carry the tool tag as a name suffix; the inner elements
            // follow the order of CKey_word_in_XML.
            setting = "<Configurations_" + str_curr_tool + ">";
            setting += "<ConfigurationSet_" + str_curr_tool + ">";

            setting += "<KeyName>";
            setting += key_name;
            setting += "</KeyName>";
            setting += "<Comment>" + "-" + "</Comment>";
            setting += "<FirstIOLPortNo>";
            // The XML uses the driver's 1-based numbering, so port 0 becomes 1.
            setting += ((port + 1)).ToString();
            setting += "</FirstIOLPortNo>";
            setting += "<PDInSize>";
            setting += (iolink_configuration.pd_in_length).ToString();
            setting += "</PDInSize>";
            setting += "<PDOutSize>";
            setting += (iolink_configuration.pd_out_length).ToString();
            setting += "</PDOutSize>";
            setting += "<VID>";
            setting += (iolink_configuration.vendor_id).ToString();
            setting += "</VID>";
            setting += "<DID>";
            setting += (iolink_configuration.device_id).ToString();
            setting += "</DID>";
            setting += "<SerialNumber>";
            setting += iolink_configuration.serial_number;
            setting += "</SerialNumber>";
            setting += "<InspectionLevel>";
            setting += str_tiw_inspection_mode;
            setting += "</InspectionLevel>";
            setting += "<DSActivation>";
            setting += str_tiw_ds_activation;
            setting += "</DSActivation>";
            setting += "<DSUpload>";
            setting += str_tiw_ds_upload;
            setting += "</DSUpload>";
            setting += "<DSDownload>";
            setting += str_tiw_ds_download;
            setting += "</DSDownload>";
            setting += "<REVID>";
            setting += (iolink_configuration.revision_id).ToString();
            setting += "</REVID>";
            setting += "</ConfigurationSet_" + str_curr_tool + ">";
            setting += "</Configurations_" + str_curr_tool + ">";
            return true;
        }

        /// <summary>
        /// When IOLINK is requested, steps a port through the driver's states FALL_BACK, WAKE_UP,
        /// PRE_OPERATE and OPERATE, starting from current_port_status. INACTIVE sends the port to
        /// FALL_BACK, and any other mode does nothing and leaves eOK. Each request passes port to
        /// SetPortStatus unchanged, so the caller supplies the driver's port number.
        /// </summary>
        static void setPortToDesiredState(ref UInt16 port, ref E_TIW_RET e_tiw_ret, ref IOL_enumerations.E_OPERATING_MODE req_port_status, ref E_PORT_STATUS current_port_status)
        {
            e_tiw_ret = E_TIW_RET.eOK;
            // From PRE_OPERATE one request is needed, from WAKE_UP two and from FALL_BACK three;
            // OPERATE_INVALID or RECONFIGURATION first drops to FALL_BACK and then takes all
            // three, and a port already in OPERATE gets no request.
            if (req_port_status == IOL_enumerations.E_OPERATING_MODE.IOLINK)
            {
                if (current_port_status == E_PORT_STATUS.ePRE_OPERATE)
                {
                    if (!Master_Tester_DLL.SetPortStatus((byte)port, E_PORT_STATUS.eOPERATE))
                    {
                        e_tiw_ret = E_TIW_RET.eGENERAL_ERROR;
                        return;
                    }
                }
                else if (current_port_status == E_PORT_STATUS.eWAKE_UP)
                {
                    // A failed intermediate step records eGENERAL_ERROR but the remaining steps
                    // still run, so the result reports whether any step failed.
                    if (!Master_Tester_DLL.SetPortStatus((byte)port, E_PORT_STATUS.ePRE_OPERATE))
                    {
                        e_tiw_ret = E_TIW_RET.eGENERAL_ERROR;
                    }
                    if (!Master_Tester_DLL.SetPortStatus((byte)port, E_PORT_STATUS.eOPERATE))
                    {
                        e_tiw_ret = E_TIW_RET.eGENERAL_ERROR;
                        return;
                    }
                }
                else if (current_port_status == E_PORT_STATUS.eFALL_BACK)
                {
                    if (!Master_Tester_DLL.SetPortStatus((byte)port, E_PORT_STATUS.eWAKE_UP))
                    {
                        e_tiw_ret = E_TIW_RET.eGENERAL_ERROR;
                    }
                    if (!Master_Tester_DLL.SetPortStatus((byte)port, E_PORT_STATUS.ePRE_OPERATE))
                    {
                        e_tiw_ret = E_TIW_RET.eGENERAL_ERROR;
                    }
                    if (!Master_Tester_DLL.SetPortStatus((byte)port, E_PORT_STATUS.eOPERATE))
                    {
                        e_tiw_ret = E_TIW_RET.eGENERAL_ERROR;
                        return;
                    }
                }
                else if (current_port_status == E_PORT_STATUS.eOPERATE_INVALID
                    || current_port_status == E_PORT_STATUS.eRECONFIGURATION)
                {
                    if (!Master_Tester_DLL.SetPortStatus((byte)port, E_PORT_STATUS.eFALL_BACK))
                    {
                        e_tiw_ret = E_TIW_RET.eGENERAL_ERROR;
                    }
                    if (!Master_Tester_DLL.SetPortStatus((byte)port, E_PORT_STATUS.eWAKE_UP))
                    {
                        e_tiw_ret = E_TIW_RET.eGENERAL_ERROR;
                    }
                    if (!Master_Tester_DLL.SetPortStatus((byte)port, E_PORT_STATUS.ePRE_OPERATE))
                    {
                        e_tiw_ret = E_TIW_RET.eGENERAL_ERROR;
                    }
                    if (!Master_Tester_DLL.SetPortStatus((byte)port, E_PORT_STATUS.eOPERATE))
                    {
                        e_tiw_ret = E_TIW_RET.eGENERAL_ERROR;
                        return;
                    }
                }
            }
            else if (req_port_status == IOL_enumerations.E_OPERATING_MODE.INACTIVE)
            {
                if (!Master_Tester_DLL.SetPortStatus((byte)port, E_PORT_STATUS.eFALL_BACK))
                {
                    e_tiw_ret = E_TIW_RET.eGENERAL_ERROR;
                }
            }

            
        }
        
        /// <summary>
        /// Takes the most recently queued ISDU error for the port, last in first out, and removes
        /// it; it returns false and leaves error_code untouched when none is queued. Older errors
        /// stay in the list and come back on later reads.
        /// </summary>
        static bool _iolErrorCode(UInt16 port, ref UInt16 error_code)
        {
            bool b_retVal;
            if (m_iol_isdu_error[port].Count > 0)
            {
                error_code = m_iol_isdu_error[port][m_iol_isdu_error[port].Count - 1];
                m_iol_isdu_error[port].RemoveAt(m_iol_isdu_error[port].Count - 1);
                b_retVal = true;
            }
            else
            {
                b_retVal = false;
            }

            return (b_retVal);
        }

        /// <summary>
        /// The driver calls this for each notification; the payload layout for each type is listed
        /// in E_DUT_EVENT. It copies the native buffer first, then updates the shared flags or
        /// appends to a per-port list after turning the payload's 1-based port into a 0-based
        /// index, so that port's list must already exist. System events and any unlisted type are
        /// copied and otherwise ignored.
        /// </summary>
        static private void event_callback(E_DUT_EVENT e_dutEvent, IntPtr dataPtr, uint size)
        {

            byte[] buffer = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(dataPtr, buffer, 0, (int)size); //Creation copy buffer
            Event one_event = new Event();

            if (e_dutEvent == E_DUT_EVENT.eCONNECTION_STATUS_CHANGED)
            {
                // Any non-zero status byte counts as connected, not only the value of
                // eDUT_CONNECTED.
                if (buffer[0] != (int)E_CONNECTION_STATUS.eDUT_DISCONNECTED)
                {
                    m_b_isConnected = true;
                }
                else
                {
                    m_b_isConnected = false;
                }

            }
            else if (e_dutEvent == E_DUT_EVENT.eEXCHANGE_MODE)
            {
                if (buffer[0] != (int)E_EXCHANGE_MODE.eSTOPPED)
                {
                    m_b_isDataExchangeModeStarted = true;
                }
                else
                {
                    m_b_isDataExchangeModeStarted = false;
                }

            }
            else if (e_dutEvent == E_DUT_EVENT.eIOL_ERROR)
            {
                UInt16 port = (UInt16)(buffer[0] - 1);
                // The code arrives big-endian: bytes 0x12 and 0x34 in positions 1 and 2 give
                // 0x1234.
                UInt16 error_over_wire = (UInt16)( (((UInt16)buffer[1]) << 8) | buffer[2]);
                m_iol_isdu_error[port].Add(error_over_wire);
            }
            else if (e_dutEvent == E_DUT_EVENT.eIOL_EVENT)
            {
                // This branch needs a port byte of at least 1 and four bytes in all; otherwise the
                // event is dropped.
                if ((buffer[0] >= 1) && (buffer.Length >= 4))
                {
                    UInt16 port = (UInt16)(buffer[0] - 1);
                    // The qualifier byte splits into instance bits 0-2, origin bit 3, type bits
                    // 4-5 and mode bits 6-7. For 0xE4 this gives instance 4, origin 0, type 2 and
                    // mode 3.
                    one_event.e_instance = (IOL_enumerations.E_EVENT_INSTANCE)(buffer[1] & 0x07);//3 bits
                    one_event.e_mode = (IOL_enumerations.E_EVENT_MODE)((buffer[1] & 0xC0) >> 6);//2 bits
                    one_event.e_origin = (IOL_enumerations.E_EVENT_ORIGIN)((buffer[1] & 0x08) >> 3);
                    one_event.e_type = (IOL_enumerations.E_EVENT_TYPE)((buffer[1] & 0x30) >> 4);//2 bits
                    // The event code is big-endian in bytes 2 and 3.
                    one_event.event_code = (UInt16)(buffer[2] << 8 | buffer[3]);
                    // Locked because Events_get copies and clears the same list from the caller's
                    // thread.
                    lock (m_iol_events[port])
                    {
                        m_iol_events[port].Add(one_event);
                    }
                }
            }
            else if (e_dutEvent == E_DUT_EVENT.ePORT_STATUS_CHANGED)
            {
                UInt16 port = (UInt16)(buffer[0] - 1);
                // Every status change is appended, so the list holds the history in arrival order.
                m_port_status[port].Add((E_PORT_STATUS)((int)buffer[1]));
            }
            else if (e_dutEvent == E_DUT_EVENT.ePROCESS_DATA_CHANGED)
            {
                UInt16 port = (UInt16)(buffer[0] - 1);
                // Only a marker is queued; the data itself is read with PD_in_get.
                m_pd_data_changed[port].Add(true);
            }
        }

        /// <summary>
        /// Error text goes into the same list as log text; only the ERR prefix tells them apart,
        /// and each line is stamped with local time to the second.
        /// </summary>
        static private void error_callback(string sError)
        {
            m_log_msg.Add("[ERR " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + sError);
        }

        static private void log_callback(string sLog)
        {
            m_log_msg.Add("[LOG " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + sLog);
        }
        #endregion  private_methods

        #region public_methdos

        /// <summary>
        /// Starts the driver from a tab-separated connection string of port count,
        /// use-local-settings and key: "4\tTrue\tKeyA" gives 4 ports, the driver's own stored
        /// configuration and the key KeyA. dll_name must contain a dot, as DLL_Selected sets it, or
        /// the call fails with eGENERAL_ERROR. Any exception from parsing, the driver calls or
        /// decoding is caught and turned into eGENERAL_ERROR.
        /// </summary>
        public static E_TIW_RET Communication_start(E_TIW_CONNECTION_TYPE e_connection_type, 
            string connection_string, UInt16 cycle_time, ref Master_info master_info, Advanced_communication_settings advanced_communication_settings = null)
        {
            #region master_info_and_settings
            if (e_connection_type == E_TIW_CONNECTION_TYPE.eMASTER_TESTER_DLL)
            {
                if ((dll_name != "")&&(dll_name.Split('.').Length>1))
                {
                    // Fewer than three tab-separated fields fail before anything reaches the
                    // driver; extra fields are ignored.
                    if (connection_string.Split('\t').Length < 3)
                    {
                        return E_TIW_RET.eCONNECTION_STRING_ERROR;
                    }
                    try
                    {
                        // A non-numeric or out-of-range port count throws here and is caught below
                        // as eGENERAL_ERROR; only the exact text True turns on local settings.
                        master_info.num_of_ports = Convert.ToUInt16(connection_string.Split('\t')[0]);
                        bool b_use_local_settings = (connection_string.Split('\t')[1] == "True");
                        string cname = connection_string.Split('\t')[2];
                        
                        uint pSize = 0;
                        byte[] bInfo = new byte[TIW_MAX_INFO_SIZE];

                        m_log_msg.Clear();

                        // The settings folder is the DLL name up to its first dot, under the
                        // working directory: driver.dll gives .\driver\.
                        Master_Tester_DLL.Init(@".\" + dll_name.Split('.')[0] + "\\", Master_Tester_DLL.event_callback, Master_Tester_DLL.error_callback, Master_Tester_DLL.log_callback);

                        byte[] ckey = new byte[TIW_CONFIGURATION_KEY_MAX_LENGTH];
                        // The key is written as ASCII into a 64-byte array whose last byte is then
                        // zeroed to terminate it. A key longer than 64 characters makes GetBytes
                        // throw, and one of exactly 64 characters loses its last character.
                        System.Text.Encoding.ASCII.GetBytes(cname, 0, cname.Length, ckey, 0);
                        ckey[ckey.Length - 1] = 0;

                        byte[] config_data = new byte[TIW_MAX_SETTINGS_MAX_LENGTH];
                        uint configSize = 0;
                        // With local settings, the driver's stored configuration is read back and
                        // later passed unchanged to Start together with the key from the
                        // connection string.
                        if (b_use_local_settings == true)
                        {
                            if (!Master_Tester_DLL.GetConfig(config_data, TIW_MAX_SETTINGS_MAX_LENGTH, ref configSize))
                            {
                                return E_TIW_RET.eGENERAL_ERROR;
                            }
                        }

                        // The per-port lists are rebuilt on every start, which drops anything
                        // queued in an earlier session. Their length comes from the connection
                        // string, so it must cover every port the driver reports in its events.
                        m_port_status = new List<E_PORT_STATUS>[master_info.num_of_ports];
                        for (int port = 0; port < master_info.num_of_ports; port++)
                        {
                            m_port_status[port] = new List<E_PORT_STATUS>();
                        }

                        m_iol_events = new List<Event>[master_info.num_of_ports];

                        for (int port = 0; port < master_info.num_of_ports; port++)
                        {
                            m_iol_events[port] = new List<Event>();
                        }

                        m_iol_isdu_error = new List<UInt16>[master_info.num_of_ports];

                        for (int port = 0; port < master_info.num_of_ports; port++)
                        {
                            m_iol_isdu_error[port] = new List<UInt16>();
                        }

                        m_pd_data_changed = new List<bool>[master_info.num_of_ports];

                        for (int port = 0; port < master_info.num_of_ports; port++)
                        {
                            m_pd_data_changed[port] = new List<bool>();
                        }

                        try
                        {
                            // Without local settings, packSetting generates the configuration from
                            // a default IOLink_configuration for port 0, and both the key and the
                            // settings buffer are replaced, so the connection-string key is not
                            // used. An unrecognised driver name makes packSetting return false,
                            // which ends the call with eGENERAL_ERROR.
                            if (b_use_local_settings == false)
                            {

                                string key_name = "";
                                string packed_setting = "";
                                UInt16 port = 0;
                                IOLink_configuration iolink_configuration = new IOLink_configuration();

                                if (!packSetting(ref packed_setting, ref key_name, iolink_configuration, port))
                                {
                                    return E_TIW_RET.eGENERAL_ERROR;
                                }

                                byte[] ckey2 = new byte[TIW_CONFIGURATION_KEY_MAX_LENGTH];
                                System.Text.Encoding.ASCII.GetBytes(key_name, 0, key_name.Length, ckey2, 0);
                                ckey2[ckey2.Length - 1] = 0;

                                byte[] config_data2 = new byte[TIW_MAX_SETTINGS_MAX_LENGTH];
                                System.Text.Encoding.ASCII.GetBytes(packed_setting, 0, packed_setting.Length, config_data2, 0);
                                config_data2[config_data2.Length - 1] = 0;

                                ckey = ckey2; config_data = config_data2;
                            }


                            // Each identity string is read into the same 65-byte buffer, and pSize
                            // counts the terminating zero, so pSize - 1 bytes are decoded. A size
                            // of 0 gives a length of -1 and GetString throws, which ends as
                            // eGENERAL_ERROR.
                            if (!Master_Tester_DLL.GetInfo(E_INFO_ID.eVENDOR, bInfo, TIW_MAX_INFO_SIZE, ref pSize))
                            {
                                return E_TIW_RET.eGENERAL_ERROR;
                            }
                            master_info.vendor_name = Encoding.UTF8.GetString(bInfo, 0, ((int)pSize) - 1);

                            if (!Master_Tester_DLL.GetInfo(E_INFO_ID.ePRODUCT_NAME, bInfo, TIW_MAX_INFO_SIZE, ref pSize))
                            {
                                return E_TIW_RET.eGENERAL_ERROR;
                            }
                            master_info.product_name = Encoding.UTF8.GetString(bInfo, 0, ((int)pSize) - 1);

                            if (!Master_Tester_DLL.GetInfo(E_INFO_ID.ePRODUCT_ID, bInfo, TIW_MAX_INFO_SIZE, ref pSize))
                            {
                                return E_TIW_RET.eGENERAL_ERROR;
                            }
                            master_info.product_id = Encoding.UTF8.GetString(bInfo, 0, ((int)pSize) - 1);

                            if (!Master_Tester_DLL.GetInfo(E_INFO_ID.eSW_REVISION, bInfo, TIW_MAX_INFO_SIZE, ref pSize))
                            {
                                return E_TIW_RET.eGENERAL_ERROR;
                            }
                            master_info.sw_revision = Encoding.UTF8.GetString(bInfo, 0, ((int)pSize) - 1);

                            if (!Master_Tester_DLL.GetInfo(E_INFO_ID.eHW_REVISION, bInfo, TIW_MAX_INFO_SIZE, ref pSize))
                            {
                                return E_TIW_RET.eGENERAL_ERROR;
                            }
                            master_info.hw_revision = Encoding.UTF8.GetString(bInfo, 0, ((int)pSize) - 1);

                            if (!Master_Tester_DLL.GetInfo(E_INFO_ID.eSERIAL_NO, bInfo, TIW_MAX_INFO_SIZE, ref pSize))
                            {
                                return E_TIW_RET.eGENERAL_ERROR;
                            }
                            master_info.serial_number = Encoding.UTF8.GetString(bInfo, 0, ((int)pSize) - 1);

                            if (!Master_Tester_DLL.GetInfo(E_INFO_ID.eDESCRIPTION, bInfo, TIW_MAX_INFO_SIZE, ref pSize))
                            {
                                return E_TIW_RET.eGENERAL_ERROR;
                            }
                            master_info.description = Encoding.UTF8.GetString(bInfo, 0, ((int)pSize) - 1);

                            // Start receives the key and the XML; after it succeeds the thread
                            // sleeps 250 ms before reporting eOK.
                            if (Master_Tester_DLL.Start(ckey, config_data))
                            {
                                System.Threading.Thread.Sleep(250);
                                return E_TIW_RET.eOK;
                            }
                            else
                            {
                                return E_TIW_RET.eGENERAL_ERROR;
                            }
                        }
                        catch
                        {
                            return E_TIW_RET.eGENERAL_ERROR;
                        }
                    }
                    catch
                    {
                        return E_TIW_RET.eGENERAL_ERROR;
                    }
                }
                else
                {
                    return E_TIW_RET.eGENERAL_ERROR;
                }

            }
            #endregion master_info_and_settings
            else
            {
                return E_TIW_RET.eCOMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Resolves each export by its exact name and builds a Master_Tester_DLL from them together
        /// with this class's three callbacks, replacing any functions loaded before. A missing
        /// export throws out of this method.
        /// </summary>
        static void DLLInterface_Load(string dll_name) {
            master_tester_dll = new Master_Tester_DLL(
                (Master_Tester_DLL.InitDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.InitDelegate>(dll_name, "Init"),
                (Master_Tester_DLL.CleanUpDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.CleanUpDelegate>(dll_name, "CleanUp"),
                (Master_Tester_DLL.ConfigDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.ConfigDelegate>(dll_name, "Config"),
                (Master_Tester_DLL.GetConfigDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.GetConfigDelegate>(dll_name, "GetConfig"),
                (Master_Tester_DLL.StartDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.StartDelegate>(dll_name, "Start"),
                (Master_Tester_DLL.StopDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.StopDelegate>(dll_name, "Stop"),
                (Master_Tester_DLL.IsConnectedDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.IsConnectedDelegate>(dll_name, "IsConnected"),
                (Master_Tester_DLL.GetInfoDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.GetInfoDelegate>(dll_name, "GetInfo"),
                (Master_Tester_DLL.IsDataExchangeDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.IsDataExchangeDelegate>(dll_name, "IsDataExchange"),
                (Master_Tester_DLL.WriteProcessDataDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.WriteProcessDataDelegate>(dll_name, "WriteProcessData"),
                (Master_Tester_DLL.ReadProcessDataDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.ReadProcessDataDelegate>(dll_name, "ReadProcessData"),
                (Master_Tester_DLL.WriteParaDataDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.WriteParaDataDelegate>(dll_name, "WriteParaData"),
                (Master_Tester_DLL.ReadParaDataDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.ReadParaDataDelegate>(dll_name, "ReadParaData"),
                (Master_Tester_DLL.SetPortStatusDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.SetPortStatusDelegate>(dll_name, "SetPortStatus"),
                (Master_Tester_DLL.GetPortStatusDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.GetPortStatusDelegate>(dll_name, "GetPortStatus"),
                (Master_Tester_DLL.SetDSActivationStatusDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.SetDSActivationStatusDelegate>(dll_name, "SetDSActivationStatus"),
                (Master_Tester_DLL.GetDSActivationStatusDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.GetDSActivationStatusDelegate>(dll_name, "GetDSActivationStatus"),
                (Master_Tester_DLL.GetPDValidStatusDelegate)FunctionLoader.LoadFunction<Master_Tester_DLL.GetPDValidStatusDelegate>(dll_name, "GetPDValidStatus"),
                #region callbacks
                new Master_Tester_DLL.tiw_event_callback_t(event_callback),
                new Master_Tester_DLL.tiw_error_callback_t(error_callback),
                new Master_Tester_DLL.tiw_log_callback_t(log_callback));
                #endregion
        }

        /// <summary>
        /// Stops exchange, then polls up to 2000 times with 1 ms sleeps, about two seconds or more,
        /// waiting for event_callback to clear m_b_isConnected; it carries on after the limit
        /// either way. The collected messages are appended to log.txt in the working directory
        /// before CleanUp. m_log_msg is not cleared here, only by the next Communication_start. A
        /// failed Stop returns eGENERAL_ERROR without writing the log or cleaning up.
        /// </summary>
        public static E_TIW_RET Communication_stop()
        {
            if (Master_Tester_DLL.Stop())
            {
                UInt16 timeout_cnt = 0;
                while (m_b_isConnected && timeout_cnt < 2000)
                {
                    timeout_cnt++;
                    System.Threading.Thread.Sleep(1);
                }
                System.IO.StreamWriter sw = new System.IO.StreamWriter(@".\log.txt", true);
                foreach (string lmg in m_log_msg)
                {
                    sw.WriteLine(lmg);
                }
                sw.Close();
                
                if (Master_Tester_DLL.CleanUp())
                {
                    return E_TIW_RET.eOK;
                }
                else
                {
                    return E_TIW_RET.eGENERAL_ERROR;
                }
            }
            else
            {
              return E_TIW_RET.eGENERAL_ERROR;
            }
        }

        /// <summary>
        /// Reports a disconnect only when the driver says it is not connected and no configuration
        /// change is running, so the Stop and Start inside IOL_configuration_set stay invisible to
        /// callers. Always returns eOK.
        /// </summary>
        public static E_TIW_RET Communication_status(ref bool b_is_communication_disconnected)
        {
            b_is_communication_disconnected = false;
            if ((!Master_Tester_DLL.IsConnected())&&(!m_b_configuration_change_ongoing))
            {
                b_is_communication_disconnected = true;
            }
            return E_TIW_RET.eOK;
        }

        /// <summary>
        /// Maps the driver's port status to two flags: OPERATE means operating and PRE_OPERATE
        /// means ready to operate, both with NOFAULT. Any other state clears both flags but leaves
        /// e_portfault as it was. A failed GetPortStatus leaves all three untouched and still
        /// returns eOK, and b_data_storage_changed is always false.
        /// </summary>
        public static E_TIW_RET Status_get(UInt16 port, ref byte appeared_event_counter, ref bool b_data_storage_changed, ref IOL_enumerations.E_PORTFAULT e_portfault, ref bool b_ready_to_operate, ref bool b_operating)
        {
            E_PORT_STATUS port_status;

            if (!Master_Tester_DLL.IsConnected())
            {
                return E_TIW_RET.eMASTER_NOT_CONNECTED;
            }

            port_status = E_PORT_STATUS.eFALL_BACK;

            // The driver takes 1-based ports, hence port + 1, while the event list below is
            // indexed with the 0-based port.
            if (Master_Tester_DLL.GetPortStatus((byte)((port + 1)), ref port_status))
            {
                if (port_status == E_PORT_STATUS.eOPERATE)
                {
                    e_portfault = IOL_enumerations.E_PORTFAULT.NOFAULT;
                    b_ready_to_operate = false;
                    b_operating = true;
                }
                else if (port_status == E_PORT_STATUS.ePRE_OPERATE)
                {
                    e_portfault = IOL_enumerations.E_PORTFAULT.NOFAULT;
                    b_ready_to_operate = true;
                    b_operating = false;
                }
                else
                {
                    b_ready_to_operate = false;
                    b_operating = false;
                }
            }
            b_data_storage_changed = false;

            // The number of undrained events is cast to byte, so it wraps above 255: 300 queued
            // events read as 44.
            appeared_event_counter = ((byte)(m_iol_events[port].Count));

            return E_TIW_RET.eOK;
        }

        /// <summary>
        /// This service and the other unsupported ones below return eSERVICE_NOT_SUPPORTED without
        /// checking the connection or the port.
        /// </summary>
        public static E_TIW_RET LPvoltage_on(UInt16 port) //Not used by Master_Tester_DLL
        {
            return E_TIW_RET.eSERVICE_NOT_SUPPORTED;
        }

        public static E_TIW_RET LPvoltage_off(UInt16 port) //Not used by Master_Tester_DLL
        {
            return E_TIW_RET.eSERVICE_NOT_SUPPORTED;
        }

        /// <summary>
        /// Requests only one state: IOLINK sends WAKE_UP and any other mode sends FALL_BACK. It
        /// does not wait for or check the state the port reaches.
        /// </summary>
        public static E_TIW_RET Operatingmode_set(UInt16 port, IOL_enumerations.E_OPERATING_MODE e_operating_mode, bool b_set_pd_lengths_automatically = false)
        {
            E_PORT_STATUS portstatus_to_set;

            if (!Master_Tester_DLL.IsConnected())
            {
                return E_TIW_RET.eMASTER_NOT_CONNECTED;
            }

            if (e_operating_mode == IOL_enumerations.E_OPERATING_MODE.IOLINK)
            {
                portstatus_to_set = E_PORT_STATUS.eWAKE_UP;
            }
            else
            {
                portstatus_to_set = E_PORT_STATUS.eFALL_BACK;
            }

            if (Master_Tester_DLL.SetPortStatus((byte)(port + 1), portstatus_to_set))
            {
                return E_TIW_RET.eOK;
            }
            else
            {
                return E_TIW_RET.eGENERAL_ERROR;
            }
        }

        /// <summary>
        /// Only OPERATE maps to IOLINK; PRE_OPERATE and every other state report INACTIVE. If the
        /// status read fails, e_operating_mode keeps its value.
        /// </summary>
        public static E_TIW_RET Operatingmode_get(UInt16 port, ref IOL_enumerations.E_OPERATING_MODE e_operating_mode)
        {
            if (!Master_Tester_DLL.IsConnected())
            {
                return E_TIW_RET.eMASTER_NOT_CONNECTED;
            }
            E_PORT_STATUS port_status = E_PORT_STATUS.eFALL_BACK;
            if(Master_Tester_DLL.GetPortStatus((byte)(port + 1), ref port_status))
            {
                if (port_status == E_PORT_STATUS.eOPERATE)
                {
                    e_operating_mode = IOL_enumerations.E_OPERATING_MODE.IOLINK;
                }
                else if (port_status == E_PORT_STATUS.ePRE_OPERATE)
                {
                    e_operating_mode = IOL_enumerations.E_OPERATING_MODE.INACTIVE;
                }
                else
                {
                    e_operating_mode = IOL_enumerations.E_OPERATING_MODE.INACTIVE;
                }
                return E_TIW_RET.eOK;
            }
            else
            {
              return E_TIW_RET.eGENERAL_ERROR;
            }   
        }

        
        /// <summary>
        /// Rebuilds the configuration XML for this port and restarts the driver with it. Both
        /// buffers are sized to the ASCII byte count plus one for the terminating zero. The flag
        /// set before Stop keeps Communication_status from reporting the restart, and it is cleared
        /// again before returning.
        /// </summary>
        public static E_TIW_RET IOL_configuration_set(UInt16 port, IOLink_configuration iolink_configuration)
        {
            E_TIW_RET retVal = E_TIW_RET.eGENERAL_ERROR;
            string curr_settings = "";
            string key_name = "";


            // For an unrecognised driver name, packSetting leaves both strings empty, so each
            // buffer then holds only the terminating zero.
            packSetting(ref curr_settings, ref key_name, iolink_configuration, port);
            
            byte[] config_data = new byte[(System.Text.Encoding.ASCII).GetByteCount(curr_settings) + 1];
            (System.Text.Encoding.ASCII).GetBytes(curr_settings, 0, curr_settings.Length, config_data, 0);
            config_data[config_data.Length - 1] = 0;

            byte[] ckey = new byte[(System.Text.Encoding.ASCII).GetByteCount(key_name) + 1];
            (System.Text.Encoding.ASCII).GetBytes(key_name, 0, key_name.Length, ckey, 0);
            ckey[ckey.Length - 1] = 0;

            m_b_configuration_change_ongoing = true;
            if (Master_Tester_DLL.Stop())
            {
                UInt16 timeout_cnt = 0;

                // Unlike Communication_stop, this loop polls the driver's IsConnected directly, up
                // to 5000 times with 1 ms sleeps. If the driver is still connected after that,
                // Start is skipped and eGENERAL_ERROR is returned with the driver stopped.
                while (Master_Tester_DLL.IsConnected() && timeout_cnt < 5000)
                {
                    timeout_cnt++;
                    System.Threading.Thread.Sleep(1);
                }

                if (timeout_cnt < 5000)
                {
                    if (Master_Tester_DLL.Start(ckey, config_data))
                    {
                        retVal = E_TIW_RET.eOK;
                    }
                }
            }
            m_b_configuration_change_ongoing = false;
            return retVal;
        }

        public static E_TIW_RET IOL_configuration_get(UInt16 port, ref IOLink_configuration iolink_configuration) //Not supported
        {
            return E_TIW_RET.eSERVICE_NOT_SUPPORTED;
        }

        /// <summary>
        /// Reads the direct parameter page, unpacks the device identity fields at fixed byte
        /// offsets, then tries four optional string indices. Only the page read decides the result:
        /// a failed optional read leaves that field as it was and the call still returns eOK.
        /// </summary>
        public static E_TIW_RET Connecteddevice_getinfo(UInt16 port, ref Complete_device_info complete_device_info)
        {
            if (!Master_Tester_DLL.IsConnected())
            {
                return E_TIW_RET.eMASTER_NOT_CONNECTED;
            }
            IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_ERROR;
            byte[] readbuffer = null;
            UInt16 error_code = 0;
            if (Parameter_read(port, (UInt16)IOL_helper_methods.E_IOL_PREDEFINED_INDICES.DIRECT_PARAMETER_PAGE, 0, ref readbuffer, ref e_param_request_state, ref error_code) == E_TIW_RET.eOK)
            {
                if (e_param_request_state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                {
                    // Offsets used: 1 cycle time, 2 minimum cycle time, 3 M-sequence capability, 4
                    // revision ID, 5 and 6 process data in and out, 7-8 vendor ID, 9-11 device ID
                    // and 12-13 function ID, all big-endian, so the page must hold at least 14
                    // bytes or indexing throws. Vendor bytes 0x01 0x2A give 0x012A; device bytes
                    // 0x00 0x10 0x05 give 0x001005.
                    complete_device_info.vendorID = (UInt16)((UInt16)readbuffer[7] << 8 | (UInt16)readbuffer[8]);
                    complete_device_info.deviceID = ((UInt32)readbuffer[9] << 16 | (UInt32)readbuffer[10] << 8 | (UInt32)readbuffer[11]);
                    complete_device_info.cycleTime = readbuffer[1];
                    complete_device_info.minCycleTime = readbuffer[2];
                    complete_device_info.msequenceCapability = readbuffer[3];
                    complete_device_info.revisionID = readbuffer[4];
                    complete_device_info.processDataIn = readbuffer[5];
                    complete_device_info.processDataOut = readbuffer[6];
                    complete_device_info.functionID = (UInt16)((UInt16)readbuffer[12] << 8 | (UInt16)readbuffer[13]);

                    // A read that succeeds on the driver but ends with an ISDU error keeps the
                    // previous readbuffer, so each field is taken only from a successful request.
                    if (Parameter_read(port, (UInt16)IOL_helper_methods.E_IOL_OPTIONAL_INDICES.VendorName, 0, ref readbuffer, ref e_param_request_state, ref error_code) == E_TIW_RET.eOK && e_param_request_state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                    {
                        // The whole returned buffer is decoded, so every byte the device sends
                        // becomes part of the string.
                        complete_device_info.vendorName = System.Text.Encoding.UTF8.GetString(readbuffer);
                    }
                    if (Parameter_read(port, (UInt16)IOL_helper_methods.E_IOL_OPTIONAL_INDICES.ProductName, 0, ref readbuffer, ref e_param_request_state, ref error_code) == E_TIW_RET.eOK && e_param_request_state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                    {
                        complete_device_info.productName = System.Text.Encoding.UTF8.GetString(readbuffer);
                    }
                    if (Parameter_read(port, (UInt16)IOL_helper_methods.E_IOL_OPTIONAL_INDICES.ProductID, 0, ref readbuffer, ref e_param_request_state, ref error_code) == E_TIW_RET.eOK && e_param_request_state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                    {
                        complete_device_info.productID = System.Text.Encoding.UTF8.GetString(readbuffer);
                    }
                    if (Parameter_read(port, (UInt16)IOL_helper_methods.E_IOL_OPTIONAL_INDICES.SerialNumber, 0, ref readbuffer, ref e_param_request_state, ref error_code) == E_TIW_RET.eOK && e_param_request_state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                    {
                        complete_device_info.serialNumber = System.Text.Encoding.UTF8.GetString(readbuffer);
                    }
                    return E_TIW_RET.eOK;
                }
                else
                {
                    return E_TIW_RET.eGENERAL_ERROR;
                }
            }
            else
            {
                return E_TIW_RET.eGENERAL_ERROR;
            }
        }

        /// <summary>
        /// Reads one ISDU parameter into a 232-byte buffer and trims the result to the length the
        /// driver reports. If the driver succeeds but an ISDU error is queued, it returns eOK with
        /// FINISHED_ERROR and leaves data unchanged. A failed driver call returns eGENERAL_ERROR
        /// with FINISHED_ERROR and leaves error_code unchanged.
        /// </summary>
        public static E_TIW_RET Parameter_read(UInt16 port, UInt16 index, byte sub_index, ref byte[] data, ref IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state, ref UInt16 error_code) //Error only at the next Parameter request
        {
            byte[] isdu_buffer = new byte[TIW_PARAMETER_DATA_MAX_LENGTH];
            UInt32 isdu_read_request_cnt = 0;

            if (!Master_Tester_DLL.IsConnected())
            {
                return E_TIW_RET.eMASTER_NOT_CONNECTED;
            }

            // isdu_read_request_cnt receives the byte count of the reply, which sizes data below.
            if (Master_Tester_DLL.ReadParaData((byte)(port + 1), index, sub_index, isdu_buffer, (uint)isdu_buffer.Length, ref isdu_read_request_cnt))
            {

                // Errors reach m_iol_isdu_error only through event_callback, so an error arriving
                // after ReadParaData returns is picked up by a later read on the same port.
                if (_iolErrorCode(port, ref error_code))
                {
                    e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_ERROR;
                }
                else
                {
                    e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS;
                    error_code = 0;


                    data = new byte[isdu_read_request_cnt];
                    Array.Copy(isdu_buffer, data, (int)(isdu_read_request_cnt));

                }
                return E_TIW_RET.eOK;
            }
            else
            {
                e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_ERROR;
                return E_TIW_RET.eGENERAL_ERROR;
            }
        }

        /// <summary>
        /// Success depends only on the driver's return value. Queued ISDU errors are not consulted
        /// here and stay queued, so the next Parameter_read on the port can report them. A null
        /// data array throws before the driver is called, and the length is cast to ushort before
        /// it is passed.
        /// </summary>
        public static E_TIW_RET Parameter_write(UInt16 port, UInt16 index, byte sub_index, byte[] data, ref IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state, ref UInt16 error_code)
        {
            if (!Master_Tester_DLL.IsConnected())
            {
                return E_TIW_RET.eMASTER_NOT_CONNECTED;
            }

            if (Master_Tester_DLL.WriteParaData((byte)(port + 1), index, sub_index, data, (ushort)data.Length))
            {
                e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS;
                error_code = 0;
                return E_TIW_RET.eOK;
            }
            else
            {
                e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_ERROR;
                return E_TIW_RET.eGENERAL_ERROR;
            }
        }

        public static E_TIW_RET PD_configuration_set(Process_data_configuration process_data_configuration) //Not used by Master_Tester_DLL
        {
            return E_TIW_RET.eSERVICE_NOT_SUPPORTED;
        }

        public static E_TIW_RET PD_configuration_get(ref Process_data_configuration process_data_configuration) //Not used by Master_Tester_DLL
        {
            return E_TIW_RET.eSERVICE_NOT_SUPPORTED;
        }

        /// <summary>
        /// Reads up to 32 bytes of input process data, returns a copy trimmed to the length the
        /// driver reports, then asks for its validity. pd_in is replaced even when the validity
        /// query then fails and eGENERAL_ERROR is returned.
        /// </summary>
        public static E_TIW_RET PD_in_get(UInt16 port, ref bool b_pd_in_validity, ref byte[] pd_in)
        {
            if (!Master_Tester_DLL.IsConnected())
            {
                return E_TIW_RET.eMASTER_NOT_CONNECTED;
            }

            byte[] pd_in2 = new byte[TIW_PROCESS_DATA_MAX_LENGTH];

            uint pd_in2_read_done_cnt = 0;

            if(Master_Tester_DLL.ReadProcessData((byte)(port+1), pd_in2, (uint)pd_in2.Length, ref pd_in2_read_done_cnt))
            {
                pd_in = new byte[pd_in2_read_done_cnt];
                Array.Copy(pd_in2, pd_in, (int)pd_in2_read_done_cnt);
                // port is passed 0-based here because getPDValidityFromDLL adds the 1 itself.
                if (Master_Tester_DLL.getPDValidityFromDLL((byte)port, ref b_pd_in_validity))
                {
                    return E_TIW_RET.eOK;
                }
                else
                {
                    return E_TIW_RET.eGENERAL_ERROR; 
                }

            }
            else
            {
                 return E_TIW_RET.eGENERAL_ERROR;
            }
        }

        /// <summary>
        /// Copies pd_out into a zero-filled 32-byte buffer and passes its real length. More than 32
        /// bytes makes Array.Copy throw an ArgumentException out of this method, and a null array
        /// returns eOK without calling the driver.
        /// </summary>
        public static E_TIW_RET PD_out_set(UInt16 port, bool b_pd_out_validity, byte[] pd_out) //b_pd_out_validity not used be Master_Tester_DLL
        {
            if (!Master_Tester_DLL.IsConnected())
            {
                return E_TIW_RET.eMASTER_NOT_CONNECTED;
            }

            if (pd_out != null)
            {
                byte[] pd_out2 = new byte[TIW_PROCESS_DATA_MAX_LENGTH];

                Array.Copy(pd_out, pd_out2, pd_out.Length);

                if (!Master_Tester_DLL.WriteProcessData((byte)(port + 1), pd_out2, (uint)pd_out.Length))
                {
                    return E_TIW_RET.eGENERAL_ERROR;
                }
                else
                {
                    return E_TIW_RET.eOK;
                }
            }
            else//empty OUTPUT is allowed
            {
                return E_TIW_RET.eOK;
            }
        }

        /// <summary>
        /// Returns eMASTER_NOT_CONNECTED before touching the list, so queued events survive a
        /// disconnect until the next Communication_start rebuilds the lists.
        /// </summary>
        public static E_TIW_RET Events_get(UInt16 port, ref Event[] iol_event)
        {
            if (!Master_Tester_DLL.IsConnected())
            {
                return E_TIW_RET.eMASTER_NOT_CONNECTED;
            }
            // Hands back all queued events for the port and empties the queue. Null, not an empty
            // array, means no events.
            // The driver thread adds to the same list, so the copy and clear hold its lock.
            lock (m_iol_events[port])
            {
                if (m_iol_events[port].Count > 0)
                {
                    iol_event = m_iol_events[port].ToArray();
                    m_iol_events[port].Clear();
                }
                else
                {
                    iol_event = null;
                }
            }
            return E_TIW_RET.eOK;
        }

        public static E_TIW_RET Events_acknowledge(UInt16 port) //Not used by Master_Tester_DLL
        {
            return E_TIW_RET.eSERVICE_NOT_SUPPORTED;
        }

        public static E_TIW_RET Datastorage_get(UInt16 port, ref byte[] datastorage_buffer, ref UInt16 datastorage_length, ref bool b_validity) //Not used by Master_Tester_DLL
        {
            return E_TIW_RET.eSERVICE_NOT_SUPPORTED;
        }

        public static E_TIW_RET Datastorage_set(UInt16 port, byte[] datastorage_buffer, UInt16 datastorage_length) //Not used by Master_Tester_DLL
        {
            return E_TIW_RET.eSERVICE_NOT_SUPPORTED;
        }

        public static E_TIW_RET Datastorage_clear(UInt16 port) //Not used by Master_Tester_DLL
        {
            return E_TIW_RET.eSERVICE_NOT_SUPPORTED;
        }

        /// <summary>
        /// Records the driver file name and loads its exports. It must run before any other method,
        /// since all of them call through the delegates it fills. It returns eOK whenever it
        /// returns; a missing export throws instead.
        /// </summary>
        public static E_TIW_RET DLL_Selected(string dllname)
        {
            dll_name = dllname;
            DLLInterface_Load(dll_name);
            return E_TIW_RET.eOK;
        }

        /// <summary>
        /// Initialises the driver with its settings folder, passes settings to Config, reads back
        /// the resulting configuration of up to 16 KB as UTF-8, and then calls CleanUp. It needs
        /// only DLL_Selected, not Communication_start. When Config fails it returns eOK without
        /// CleanUp, and new_settings keeps its value.
        /// </summary>
        public static E_TIW_RET Config_DLL(string settings, ref string new_settings)
        {
            Master_Tester_DLL.Init(@".\" + dll_name.Split('.')[0] + "\\", Master_Tester_DLL.event_callback, Master_Tester_DLL.error_callback, Master_Tester_DLL.log_callback);
            if (Master_Tester_DLL.Config(settings))
            {
                byte[] newSettings = new byte[TIW_MAX_SETTINGS_MAX_LENGTH];
                uint newSettingsSize = 0;

                if (Master_Tester_DLL.GetConfig(newSettings, TIW_MAX_SETTINGS_MAX_LENGTH, ref newSettingsSize))
                {
                    // A reported size above the buffer length is refused, so GetString never reads
                    // past the array.
                    if (newSettingsSize <= TIW_MAX_SETTINGS_MAX_LENGTH)
                    {
                        new_settings = Encoding.UTF8.GetString(newSettings, 0, (int)newSettingsSize);
                        Master_Tester_DLL.CleanUp();
                        return E_TIW_RET.eOK;
                    }
                    Master_Tester_DLL.CleanUp();
                    return E_TIW_RET.eGENERAL_ERROR;
                }
              Master_Tester_DLL.CleanUp();
              return E_TIW_RET.eGENERAL_ERROR;
            }
            else
            {
                return E_TIW_RET.eOK;
            }
        }
        #endregion public_methods
    }
}
