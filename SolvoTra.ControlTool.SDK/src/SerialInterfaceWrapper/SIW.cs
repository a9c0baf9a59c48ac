using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Linq;
using System.Text;
using SolvoTra.SerialInterface;
using SolvoTra.Common.FirmwareDownload;

namespace SolvoTra.SerialInterfaceWrapper
{
    /// <summary>
    /// The SerialInterface wrapper class for LabVIEW.
    /// </summary>
    public class SIW
    {
        /// <summary>
        /// The SerialInterface object; It is for internal use only by LabVIEW.wrapper
        /// </summary>
        public SolvoTra.SerialInterface.SI SerialInterface { get { return SI; } }
        #region enumerators

        /// <summary>
        /// Return value used by the SerialInterface wrapper
        /// </summary>
        public enum E_SIW_RET
        {
            /// <summary>
            /// Success
            /// </summary>
            OK,
            /// <summary>
            /// The IO-Link master is not connected
            /// </summary>
            MASTER_NOT_CONNECTED,
            /// <summary>
            /// The specified device is not in idle state.
            /// </summary>
            DEVICE_NOT_IN_IOLINK,
            /// <summary>
            /// The specified port isn't supported by the master
            /// </summary>
            INVALID_PORT,
            /// <summary>
            /// The specified communication interface isn't supported
            /// </summary>
            COMMUNICATION_INTERFACE_NOT_SUPPORTED,
            /// <summary>
            /// General error
            /// </summary>
            GENERAL_ERROR,
            /// <summary>
            /// Timeout
            /// </summary>
            TIMEOUT_ERROR,
            /// <summary>
            /// SerialInterface DLL IoL port fault
            /// </summary>
            IOL_FAULT,
            /// <summary>
            /// Function not supported
            /// </summary>
            FUNCTION_NOT_SUPPORTED
        };

        /// <summary>
        /// Connection types supported by the SerialInterface wrapper
        /// </summary>
        public enum E_SIW_CONNECTION_TYPE
        {
            /// <summary>
            /// Serial port
            /// </summary>
            SERIAL,
            /// <summary>
            /// TCP/IP
            /// </summary>
            TCPIP,
            /// <summary>
            /// SPI
            /// </summary>
            SPI,
            /// <summary>
            /// Aardvark adapter
            /// </summary>
            AARDVARK,
            /// <summary>
            /// USB-CAN Plus adapter
            /// </summary>
            USB_CAN_PLUS,
            /// <summary>
            /// FTDI USB-SPI adapter
            /// </summary>
            FTDI_USB_SPI,
            /// <summary>
            /// PEAK PCAN-USB adapter
            /// </summary>
            PEAK_PCAN_USB,
            /// <summary>
            /// Unknown connection type
            /// </summary>
            UNKNOWN
        };

        /// <summary>
        /// Return value used specifically for the blob functionality
        /// </summary>
        public enum E_BLOB_RET
        {
            /// <summary>
            /// Success
            /// </summary>
            OK,
            /// <summary>
            /// The write of one of the firmware file regions (data after the BootHead) has failed. The write is aborted.
            /// </summary>
            SEGMENT_WRITE_ERROR,
            /// <summary>
            /// The write of the last segment has failed. The write is aborted. This can occur if the last basic segment has less than the negotiated bytes.
            /// </summary>
            LAST_SEGMENT_WRITE_ERROR,
            /// <summary>
            /// The write of the device CRC value has failed. The write is aborted.
            /// </summary>
            CRC_WRITE_ERROR,
            /// <summary>
            /// The write of the finish code has failed. Only the blob content is written, but the blob may not be correct interpreted
            /// </summary>
            BLOB_FINISH_WRITE_ERROR,
            /// <summary>
            /// The detected blob information is invalid
            /// </summary>
            INCORRECT_BLOB_INFO,
            /// <summary>
            /// The blob information could not be read
            /// </summary>
            CAN_NOT_READ_BLOB_INFO,
            /// <summary>
            /// The blob transfer could not be initiated
            /// </summary>
            CAN_NOT_START_BLOB_TRANSFER,
            /// <summary>
            /// A segment frame could not be read
            /// </summary>
            SEGMENT_READ_ERROR,
            /// <summary>
            /// Invalid flow control detected while receiving segment frames
            /// </summary>
            SEGMENT_READ_INVALID_FLOWCONTROL,
            /// <summary>
            /// CRC frame could not be read
            /// </summary>
            CRC_READ_ERROR,
            /// <summary>
            /// The blob is too big for the given maximum size.
            /// </summary>
            BLOB_SIZE_EXCEEDS_MAXIMUM_SIZE
        };

        /// <summary>
        /// Extended blob commands for write
        /// </summary>
        private enum E_BLOB_COMMAND_t : byte
        {
            /// <summary>
            /// INDEX 50; SUBINDEX 1X – Indicates the blob size to the Device and request the negotiation of the number of octets of a blob to be transferred per write transfer.
            /// </summary>
            BLOB_Info_Read = 0x10,
            /// <summary>
            /// INDEX 50; SUBINDEX 1X – Allows switching between read and write mode. The command is confirmed and results in a Write or a Read mode and passes the blob size to the Device.
            /// </summary>
            BLOB_Info_Write = 0x11,
            /// <summary>
            /// INDEX 50; SUBINDEX 2X, Flow Ctrl. (Bits 0..3) – Each transfer cycle initiates a new basic segment, thus it increments the flow control field of the segment command firmware data that are organized as a single transfer process. 
            /// </summary>
            BLOB_Segment = 0x20,
            /// <summary>
            /// INDEX 50; SUBINDEX 3X – Indicates the last basic segment of the blob. If the last COUNT value is less than the negotiated value, no Zero byte padding will be performed.
            /// </summary>
            BLOB_Last = 0x30,
            /// <summary>
            /// INDEX 50; SUBINDEX 4X –After the last segment has been transmitted, a calculated CRC32 value is transferred 
            /// </summary>
            BLOB_CRC = 0x40,
            /// <summary>
            /// INDEX 50; SUBINDEX FØ – Used to abort/reset the blob sub state machine.
            /// </summary>
            BLOB_Abort = 0xF0,
            /// <summary>
            /// INDEX 50; SUBINDEX F1 – Used to start a blob transfer
            /// </summary>
            BLOB_Start = 0xF1,
            /// <summary>
            /// INDEX 50; SUBINDEX F2 – Used to finish a blob transfer
            /// </summary>
            BLOB_Finish = 0xF2
        };

        /// <summary>
        /// System commands for indicating to reset or update the device firmware.
        /// </summary>
        private enum E_BOOTLOAD_SYSCOMMAND : byte
        {
            /// <summary>
            /// INDEX 2; SUBINDEX 0X, Description: Unlock Command was valid and correct (S).
            /// </summary>
            BM_UNLOCK_S = 0x50,
            /// <summary>
            /// INDEX 2; SUBINDEX 0X, Description: Unlock Command was incorrect (F).
            /// </summary>
            BM_UNLOCK_F = 0x51,
            /// <summary>
            /// INDEX 2; SUBINDEX 0X, Description: Unlock Command is valid and correct (T).
            /// </summary>
            BM_UNLOCK_T = 0x52,
            /// <summary>
            /// INDEX 2; SUBINDEX 0X, Description: Activate Command for BM. Prepares the DL for the execution of the firmware in the BL. All prerequisites for execution of the FW are fullfilled.
            /// </summary>
            BM_ACTIVATE = 0x53,
            /// <summary>
            /// INDEX 2; SUBINDEX 0X, Description: Reset Command to BL or STD. Prepares the DL for the execution of the firmware in the BL or for a reset to Device in STD. All prerequisites for execution of the FW are fulfilled.
            /// </summary>
            RESET_DEVICE = 0x80
        };

        /// <summary>
        /// Bootloader status for indicating wether the device is already in the bootload mode or not.
        /// </summary>
        private enum E_BOOTMODE_STATUS
        {
            INACTIVE = 0,
            ACTIVE = 1
        };

        /// <summary>
        /// Return value used specifically for the device firmware upgrade functionality
        /// </summary>
        public enum E_DFU_RET
        {
            /// <summary>
            /// Success
            /// </summary>
            OK,
            /// <summary>
            /// The IOL firmware file couldn't be opened
            /// </summary>
            CAN_NOT_OPEN_IOLFW_FILE,
            /// <summary>
            /// Some ISDU parameters couldn't be read
            /// </summary>
            ISDU_READ_ERROR,
            /// <summary>
            /// Compatibility checked failed
            /// </summary>
            COMPATIBILITY_CHECK_ERROR,
            /// <summary>
            /// The device vendor ID doesn't match with the vendor ID of the IOL firmware file
            /// </summary>
            VENDOR_ID_DOESNOT_MATCH,
            /// <summary>
            /// The HardwareId of the device doesn't match with the available HardwareId key in the IOL firmware file.
            /// </summary>
            NO_MATCHING_HWIDKEY,
            /// <summary>
            /// Can't read the HardwareId key from the device.
            /// </summary>
            CAN_NOT_READ_HWIDKEY,
            /// <summary>
            /// Can't switch to bootloader mode
            /// </summary>
            CAN_NOT_CHANGE_TO_BOOTLOADER_MODE,
            /// <summary>
            /// The firmware password is incorrect
            /// </summary>
            INCORRECT_PASSWORD,
            /// <summary>
            /// Missing password parameter
            /// </summary>
            MISSING_PASSWORD_PARAMETER,
            /// <summary>
            /// Can't read bootloadermode parameter
            /// </summary>
            CAN_NOT_READ_BOOTLOADER_MODE,
            /// <summary>
            /// Can't start new firmware after a blob transfer
            /// </summary>
            CAN_NOT_START_NEW_FW,
            /// <summary>
            /// The current bootloader mode is unexpcted. This can be caused when the blob write fails.
            /// </summary>
            INVALID_BOOTLOADER_MODE_STATE,
            /// <summary>
            /// The blob transfer has failed.
            /// </summary>
            BLOB_TRANSFER_ERROR,
            /// <summary>
            /// The IOL firmware file couldn't be decompressed
            /// </summary>
            CAN_NOT_DECOMPRESS_IOLFW_FILE
        };
        #endregion enumerators

        #region structures

        private class ISDU_answer
        {
            public ushort port;
            public E_ISDUANSWER_t e_isduanswer;
            public byte error_code;
            public byte additional_error_code;
            public byte[] data;

            public ISDU_answer(ushort port, E_ISDUANSWER_t e_isduanswer, byte error_code, byte additional_error_code, byte[] data)
            {
                this.port = port;
                this.e_isduanswer = e_isduanswer;
                this.error_code = error_code;
                this.additional_error_code = additional_error_code;
                if (data == null)
                    this.data = null;
                else
                {
                    this.data = new byte[data.Length];
                    Array.Copy(data, this.data, data.Length);
                }
            }
        }
        #endregion structures

        #region private_members

        //Public enums
        /// <summary>
        /// The PD loopback modes.
        /// </summary>
        public enum E_PDLOOPBACK_MODE_t
        {
            INACTIVE, ACTIVE
        };

        //IOLINK device (BootLoader specification)
        const ushort BOOTMODE_INDEX = 0x43BF;  //SET 1
        const ushort FW_PASSWORD_INDEX = 0x43BD;    //SET 1
        const ushort HWIDKEY_INDEX = 0x43BE;    //SET 0

        //IOLINK device (Blob specification)
        const ushort BLOB_ID_INDEX = 0x31;          //SET 0
        const ushort BLOB_CH_INDEX = 0x32;	        //SET 0
        const ushort MAX_FLW_CTRL_LENGTH = 16;

        //Times in milli-seconds
        const int PORT_STARTUP_TIMEOUT_MS = 10000;
        const int PORT_START_OPEARTE_TIMEOUT_MS = 10000;
        const int PORT_FALLBACK_TIMEOUT_MS = 10000;
        const ushort ISDU_EXCHANGE_TIMEOUT_MS = 7000;
        const ushort DATASTORAGE_DOWNLOAD_TIMEOUT_MS = 5000;

        //Parameters
        SI SI = new SI();

        ushort _si_dll_cycle_time;
        //Record all event occured for all ports
        List<Event>[] _iol_events;

        bool[] _b_event_read_in_progress;

        //ISDU reading buffer
        bool[] _b_isdu_read_in_progress;
        ISDU_answer[] _ISDU_answers;

        IOL_enumerations.E_PORTFAULT[] _e_last_portfault;

        //Callback function pointers
        Action<ushort> _event_occured_callback;
        Action<ushort> _data_storage_changed_callback;
        Action<ushort, IOL_enumerations.E_PORTFAULT> _port_fault_callback;
        Action _connection_lost_with_the_master_callback;
        Action<ushort, bool, byte[]> _pd_in_changed_callback;

        //Locks LabVIEW read and write access in a switch-case statement
        Mutex[] _parameter_exchange_mutex;
        Mutex[] _operating_mode_mutex;

        ManualResetEvent[] _isdu_events;
        ManualResetEvent[] _port_started_events;
        ManualResetEvent[] _operating_set_events;
        ManualResetEvent[] _operating_reset_events;

        ushort[] _dataStorageDownloadCounter;

        //Used for detecting any change in PD In and PD In validity
        bool[] _b_pd_in_validity;
        byte[][] _pd_in;
        #endregion private_members

        /// <summary>
        /// Communication_status return value.
        /// TRUE indicates communication from the IO-Link master is disconected and can't be established by 
        /// calling the start function. FALSE indicates no communication (cable) related problems. 
        /// In this case communication should be possible between the master and attached device(s).
        /// </summary>
        /// <param name="b_is_communication_disconnected">Communication status</param>
        /// <returns>Returns the result of communication_status function</returns>
        public E_SIW_RET Communication_status(ref bool b_is_communication_disconnected)
        {
            b_is_communication_disconnected = SI.Is_ConnectionDisconnected();
            return E_SIW_RET.OK;
        }

        #region private_functions
        /// <summary>
        /// Runs the firmware update in this order: open the package, check the vendor ID and
        /// hardware ID key, optionally send the password, send the unlock sequence, confirm
        /// bootloader mode, write blob id 1, activate, then confirm standard mode. Each step runs
        /// only while e_dfu_ret is still OK.
        /// </summary>
        internal E_DFU_RET _device_Firmware_upgrade(ushort port, string iolfw_file_path, ref E_BLOB_RET e_blob_ret, string password = null)
        {
            //Upgrade the firmware with the given .iolfw file
            E_DFU_RET e_dfu_ret = E_DFU_RET.OK;

            bool b_set_back_to_standard_mode = false;

            IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_ERROR;
            ushort error_code = 0;

            IOLFirmware iol_firmware = null;

            //Read a .iolfw file and decompressing it to /temp.
            if (IOLFirmware.InitializeZipLib())
            {
                try
                {
                    // The package is unpacked into a temp folder under the current working
                    // directory. Any exception here is reported as CAN_NOT_OPEN_IOLFW_FILE.
                    iol_firmware = new IOLFirmware(iolfw_file_path, Environment.CurrentDirectory + "\\temp");
                }
                catch
                {
                    e_dfu_ret = E_DFU_RET.CAN_NOT_OPEN_IOLFW_FILE;
                }
            }
            else
                e_dfu_ret = E_DFU_RET.CAN_NOT_DECOMPRESS_IOLFW_FILE;

            //  - First read the vendorId from the device and check wether the vendorId matched the iol-firmware file or not.
            //  - Next read the Hardware Id Key and compare it with the iol-firmware file hardware id keys.
            if (e_dfu_ret == E_DFU_RET.OK)
            {
                byte[] read_buffer = null;
                // Index 0 is read to get the device's identity. The vendor ID sits big-endian in
                // bytes 7 and 8, which is the same layout Connecteddevice_getinfo decodes.
                if (E_SIW_RET.OK != Parameter_read(port, (ushort)IOL_helper_methods.E_IOL_PREDEFINED_INDICES.DIRECT_PARAMETER_PAGE, 0, ref read_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                {
                    e_dfu_ret = E_DFU_RET.ISDU_READ_ERROR;
                }
                else
                {
                    if (iol_firmware.MetaInfo.VendorID == ((read_buffer[7]<<8)|read_buffer[8]))
                    {
                        read_buffer = null;
                        if (E_SIW_RET.OK != Parameter_read(port, HWIDKEY_INDEX, 0, ref read_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                        {
                            e_dfu_ret = E_DFU_RET.CAN_NOT_READ_HWIDKEY;
                        }
                        else
                        {
                            while (read_buffer[read_buffer.Length - 1] == 0) Array.Resize(ref read_buffer, read_buffer.Length - 1);
                            HardwareIdKey read_hwidkey = new HardwareIdKey(Encoding.UTF8.GetString(read_buffer));
                            // Only IdPattern is compared. The device matches if any key in the
                            // package has the same pattern.
                            if (!iol_firmware.MetaInfo.HardwareIdKeyCollection.Exists(x => x.IdPattern == read_hwidkey.IdPattern))
                                e_dfu_ret = E_DFU_RET.NO_MATCHING_HWIDKEY;
                        }
                    }
                    else
                    {
                        e_dfu_ret = E_DFU_RET.VENDOR_ID_DOESNOT_MATCH;
                    }
                }
            }

            //  - Next read the bootloader mode
            if (e_dfu_ret == E_DFU_RET.OK)
            {
                byte[] read_buffer = null;
                if (E_SIW_RET.OK == Parameter_read(port, BOOTMODE_INDEX, 0, ref read_buffer, ref e_param_request_state, ref error_code) && e_param_request_state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                {
                    // Password, unlock and confirmation steps run only when the device is still in
                    // standard mode. If it already reports bootloader mode, these are skipped and
                    // the code goes straight to the blob write.
                    if (read_buffer[0] == (byte)E_BOOTMODE_STATUS.INACTIVE)
                    {
                        //    - Password is required ?
                        //  If it's required then write the password into the FW_PASSWORD_INDEX
                        if (iol_firmware.MetaInfo.FWPasswordRequired)
                        {
                            if (password != null)
                            {
                                byte[] write_buffer = new byte[0];
                                write_buffer = Encoding.UTF8.GetBytes(password);
                                if (E_SIW_RET.OK != Parameter_write(port, FW_PASSWORD_INDEX, 0, write_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                                    e_dfu_ret = E_DFU_RET.INCORRECT_PASSWORD;
                            }
                            else
                                e_dfu_ret = E_DFU_RET.MISSING_PASSWORD_PARAMETER;
                        }
                        //  - Write the unlock sequence into the standard command register (->write), which is Index 0x02 and Subindex 0
                        if (e_dfu_ret == E_DFU_RET.OK)
                        {
                            // The unlock is a fixed sequence of nine single-byte system commands,
                            // written to index 2, subindex 0, in exactly this order. Changing the
                            // order or the count breaks the switch into bootloader mode.
                            List<byte[]> list = new List<byte[]> { new byte[1] { (byte)E_BOOTLOAD_SYSCOMMAND.BM_UNLOCK_S }, new byte[1] { (byte)E_BOOTLOAD_SYSCOMMAND.BM_UNLOCK_F }, 
                            new byte[1] {(byte)E_BOOTLOAD_SYSCOMMAND.BM_UNLOCK_T}, new byte[1] {(byte)E_BOOTLOAD_SYSCOMMAND.BM_UNLOCK_F}, new byte[1] {(byte)E_BOOTLOAD_SYSCOMMAND.BM_UNLOCK_F}, 
                            new byte[1] {(byte)E_BOOTLOAD_SYSCOMMAND.BM_UNLOCK_F}, new byte[1] {(byte)E_BOOTLOAD_SYSCOMMAND.BM_UNLOCK_F}, new byte[1] {(byte)E_BOOTLOAD_SYSCOMMAND.BM_UNLOCK_T},
                            new byte[1] {(byte)E_BOOTLOAD_SYSCOMMAND.BM_UNLOCK_F}};
                            for (ushort idx = 0; idx < list.Count && e_dfu_ret == E_DFU_RET.OK; idx++)
                            {
                                byte[] write_buffer = list[idx];
                                if (E_SIW_RET.OK != Parameter_write(port, 0x02, 0, write_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                                    e_dfu_ret = E_DFU_RET.CAN_NOT_CHANGE_TO_BOOTLOADER_MODE;
                            }
                        }
                        //  - The BootLoaderMode Parameter Index 0x43BF must read 1 <- FW activated
                        if (e_dfu_ret == E_DFU_RET.OK)
                        {
                            // Up to three reads are allowed for the bootloader mode flag to become
                            // ACTIVE. After the third failure the device is marked for a reset
                            // back to standard mode.
                            const byte MAX_ATTEMPTS = 3;
                            byte idx = MAX_ATTEMPTS;
                            while(idx>0)
                                if ((E_SIW_RET.OK != Parameter_read(port, BOOTMODE_INDEX, 0, ref read_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS) || read_buffer == null || read_buffer[0] != (byte)E_BOOTMODE_STATUS.ACTIVE)
                                {
                                    if (--idx == 0)
                                    {
                                        b_set_back_to_standard_mode = true;
                                        e_dfu_ret = E_DFU_RET.CAN_NOT_CHANGE_TO_BOOTLOADER_MODE;
                                    }
                                }
                                else
                                    idx = 0;
                        }
                    }
                }
                else
                    e_dfu_ret = E_DFU_RET.CAN_NOT_READ_BOOTLOADER_MODE;
            }
            //3. Download the iolfw file binary into the cleared (delete) Blob
            if (e_dfu_ret == E_DFU_RET.OK)
            {
                // Firmware images always go to blob id 1.
                e_blob_ret = _writeBlob(port, 1, iol_firmware.Blob.BlobData);
                if (e_blob_ret == E_BLOB_RET.OK)
                {
                    //4. Write the BM_ACTIVATE into the Standard command (->write)
                    byte[] write_buffer = new byte[1] { (byte)E_BOOTLOAD_SYSCOMMAND.BM_ACTIVATE };
                    // BM_ACTIVATE gets up to three write attempts before the upgrade is declared
                    // unable to start the new firmware.
                    const byte MAX_ATTEMPTS = 3;
                    byte idx = MAX_ATTEMPTS;
                    while(idx>0)
                        if (E_SIW_RET.OK != Parameter_write(port, 0x02, 0, write_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                        {
                            if (--idx == 0)
                            {
                                b_set_back_to_standard_mode = true;
                                e_dfu_ret = E_DFU_RET.CAN_NOT_START_NEW_FW;
                            }
                        }
                        else
                            idx = 0;
                }
                else
                {
                    e_dfu_ret = E_DFU_RET.BLOB_TRANSFER_ERROR;
                }
                //5.The BootLoaderMode Parameter Index 0x43BF must read 0.
                if (e_dfu_ret == E_DFU_RET.OK)
                {
                    byte[] read_buffer = null;
                    // After activation the mode flag must read back INACTIVE within three
                    // attempts. This confirms the device left the bootloader.
                    const byte MAX_ATTEMPTS = 3;
                    byte idx = MAX_ATTEMPTS;
                    while(idx>0)
                        if ((E_SIW_RET.OK != Parameter_read(port, BOOTMODE_INDEX, 0, ref read_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS) || read_buffer[0] != (byte)E_BOOTMODE_STATUS.INACTIVE)
                        {
                            if (--idx == 0)
                            {
                                b_set_back_to_standard_mode = true;
                                e_dfu_ret = E_DFU_RET.INVALID_BOOTLOADER_MODE_STATE;
                            }
                        }
                        else
                            idx = 0;
                }
            }
            //6.If FW update failed, set back the device to the standard mode
            if (b_set_back_to_standard_mode)
            {
                byte[] write_buffer = new byte[] { (byte)E_BOOTLOAD_SYSCOMMAND.RESET_DEVICE };
                Parameter_write(port, 0x02, 0, write_buffer, ref e_param_request_state, ref error_code);
            }
            return e_dfu_ret;
        }

        /// <summary>
        /// Writes a blob in this order: start, read info, segments, last segment, CRC, finish. Each
        /// step runs only while the previous ones succeeded. The first failure decides the returned
        /// code.
        /// </summary>
        internal E_BLOB_RET _writeBlob(ushort port, Int16 blob_id, List<byte> blob)
        {
            // Argument checks throw instead of returning an E_BLOB_RET, so callers must supply a
            // non-null, non-empty blob and a non-negative id. Write ids are 0..Int16.MaxValue.
            if (blob == null)
                throw new ArgumentNullException("blob");
            if (blob.Count == 0)
                throw new ArgumentException("The blob is empty.", "blob");
            if (blob_id < 0)
                throw new ArgumentOutOfRangeException("blob_id", string.Format("For write direction the blob id must be in range of 0 .. {0}.", Int16.MaxValue.ToString()));

            E_BLOB_RET e_blob_ret = E_BLOB_RET.OK;
            IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_ERROR;
            ushort error_code = 0;
            byte[] read_buffer = null;

            //1.Start the blob transfer with the chosen blob ID
            byte[] write_buffer = new byte[] { (byte)E_BLOB_COMMAND_t.BLOB_Start, Convert.ToByte((blob_id & 0xFF00) >> 8), Convert.ToByte(blob_id & 0xFF) };
            if (E_SIW_RET.OK != Parameter_write(port, BLOB_CH_INDEX, 0, write_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
            {
                e_blob_ret = E_BLOB_RET.CAN_NOT_START_BLOB_TRANSFER;
            }
            else
            {
                if (E_SIW_RET.OK != Parameter_read(port, BLOB_CH_INDEX, 0, ref read_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                {
                    e_blob_ret = E_BLOB_RET.CAN_NOT_READ_BLOB_INFO;
                }
                else
                {
                    // The write-mode info answer must be exactly 6 bytes: the command, a 4-byte
                    // big-endian maximum blob size, and the per-transfer byte count. Any other
                    // shape aborts the device's blob state machine, so it is not left half-open.
                    if (read_buffer == null || read_buffer.Length != 6 || read_buffer[0] != (byte)E_BLOB_COMMAND_t.BLOB_Info_Write)
                    {
                        _blobAbort(port);
                        e_blob_ret = E_BLOB_RET.INCORRECT_BLOB_INFO;
                    }
                    else
                    {
                        /*2.The Device returns the maximum blob size and the flow control Bytecount.
                        That is no of bytes to write at a blob transfer. (Here the Device defines that the last segment will have less data than the negotiated value!)
                        Read: 0x11 <MaxBlobSize> <BytesPerTransfer>*/
                        if (blob.Count <= (uint)((read_buffer[1] << 24) | (read_buffer[2] << 16) | (read_buffer[3] << 8) | read_buffer[4]))
                        {
                            // The device reports its per-transfer byte count including the one
                            // command byte, so one is subtracted to get the payload size. For
                            // example, a reported 9 gives 8 data bytes per segment.
                            byte bytes_per_transfer = (byte)(read_buffer[5] - 1);
                            byte[] write_blob_buffer = null;

                            // This is a ceiling division. For example, 20 blob bytes at 8 bytes
                            // per transfer gives (20 + 7) / 8 = 3 transfers.
                            uint no_of_transfers = (uint)(blob.Count + bytes_per_transfer - 1) / bytes_per_transfer;
                            // The last transfer carries the remainder, which is between 1 and
                            // bytes_per_transfer. In the example above, 20 - 2 * 8 = 4 bytes go in
                            // the BLOB_Last frame, with no zero padding.
                            uint no_of_bytes_last_transfer = (uint)blob.Count - (no_of_transfers - 1) * bytes_per_transfer;
                            uint start_idx = 0;
                            // Send first cycle an segment command of single transfer segment, in which defines the number of bytes which will follow
                            for (uint cnt = 0; cnt < no_of_transfers - 1 && e_blob_ret == E_BLOB_RET.OK; cnt++)
                            {
                                // Each frame holds the command byte followed by bytes_per_transfer
                                // payload bytes.
                                write_blob_buffer = new byte[bytes_per_transfer + 1];
                                // The low nibble carries the flow-control counter, which wraps
                                // every 16 segments (0..15). The device uses it to detect a lost
                                // or repeated segment, so it must increase by exactly one per
                                // frame.
                                write_blob_buffer[0] = (byte)((byte)E_BLOB_COMMAND_t.BLOB_Segment | (byte)(cnt % MAX_FLW_CTRL_LENGTH));
                                Array.Copy(blob.GetRange((int)start_idx, (int)bytes_per_transfer).ToArray(), 0, write_blob_buffer, 1, blob.GetRange((int)start_idx, (int)bytes_per_transfer).ToArray().Length);
                                start_idx += bytes_per_transfer;

                                if (E_SIW_RET.OK != Parameter_write(port, BLOB_CH_INDEX, 0, write_blob_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                                    e_blob_ret = E_BLOB_RET.SEGMENT_WRITE_ERROR;
                            }
                            // If everything is fine, then send last cycle with the last command
                            if (e_blob_ret == E_BLOB_RET.OK)
                            {
                                // The last frame is sized to the remaining bytes only, never
                                // padded to the negotiated length.
                                write_blob_buffer = new byte[no_of_bytes_last_transfer + 1];
                                write_blob_buffer[0] = (byte)E_BLOB_COMMAND_t.BLOB_Last;
                                Array.Copy(blob.GetRange((int)start_idx, (int)no_of_bytes_last_transfer).ToArray(), 0, write_blob_buffer, 1, blob.GetRange((int)start_idx, (int)no_of_bytes_last_transfer).ToArray().Length);

                                if (E_SIW_RET.OK != Parameter_write(port, BLOB_CH_INDEX, 0, write_blob_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                                    e_blob_ret = E_BLOB_RET.LAST_SEGMENT_WRITE_ERROR;
                            }
                            //3.Calculate blob CRC and transfer it to Device 
                            //  Write: 0x40 <CKSUM> (hi) to <CKSUM> (lo)
                            if (e_blob_ret == E_BLOB_RET.OK)
                            {
                                List<byte> bytes = new List<byte>();
                                bytes.AddRange(blob);
                                // The CRC covers the whole blob payload, not the command bytes. It
                                // is sent big-endian in bytes 1..4 after the BLOB_CRC command.
                                uint crc = CRC.CalculateCRC(bytes);
                                write_buffer = new byte[] { (byte)E_BLOB_COMMAND_t.BLOB_CRC, (byte)(crc>>24), (byte)(((crc&0xFF0000)>>16)), (byte)((crc&0xFF00)>>8), (byte)(crc&0xFF)};

                                if (E_SIW_RET.OK != Parameter_write(port, BLOB_CH_INDEX, 0, write_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                                {
                                    // Only a CRC failure sends an abort here. Segment or finish
                                    // failures return without an abort.
                                    _blobAbort(port);
                                    e_blob_ret = E_BLOB_RET.CRC_WRITE_ERROR;
                                }
                            }
                            //4. Finish writing by writing Blob Command 0xF2 to BlobCH
                            if (e_blob_ret == E_BLOB_RET.OK)
                            {
                                write_buffer = new byte[] { (byte)E_BLOB_COMMAND_t.BLOB_Finish };

                                if (E_SIW_RET.OK != Parameter_write(port, BLOB_CH_INDEX, 0, write_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                                    e_blob_ret = E_BLOB_RET.BLOB_FINISH_WRITE_ERROR;
                            }
                        }
                        else
                        {
                            _blobAbort(port);
                            e_blob_ret = E_BLOB_RET.BLOB_SIZE_EXCEEDS_MAXIMUM_SIZE;
                        }
                    }
                }
            }
            return e_blob_ret;
        }

        /// <summary>
        /// Reads a blob in this order: start, 5-byte info, segments until BLOB_Last, then a CRC
        /// frame that is checked against the received data, then finish.
        /// </summary>
        internal E_BLOB_RET _readBlob(ushort port, Int16 blob_id, ref List<byte> blob)
        {
            // Read ids must be zero or negative, which is the mirror of the write rule. The list
            // is reused and cleared, or created when null, so stale contents never mix into the
            // result.
            if (blob_id > 0)
                throw new ArgumentOutOfRangeException("blob_id", string.Format("For read direction the blob id must be in range of {0} .. 0.", Int16.MinValue.ToString()));
            if (blob == null)
                blob = new List<byte>();
            else
                blob.Clear();

            E_BLOB_RET e_blob_ret = E_BLOB_RET.OK;
            IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_ERROR;
            ushort error_code = 0;

            byte[] read_buffer = null;

            //1.Start the blob transfer with the chosen blob ID
            byte[] write_buffer = new byte[] { (byte)E_BLOB_COMMAND_t.BLOB_Start, Convert.ToByte((blob_id & 0xFF00) >> 8), Convert.ToByte(blob_id & 0xFF) };
            if (E_SIW_RET.OK != Parameter_write(port, BLOB_CH_INDEX, 0, write_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
            {
                e_blob_ret = E_BLOB_RET.CAN_NOT_START_BLOB_TRANSFER;
            }
            else
            {
                if (E_SIW_RET.OK != Parameter_read(port, BLOB_CH_INDEX, 0, ref read_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                {
                    e_blob_ret = E_BLOB_RET.CAN_NOT_READ_BLOB_INFO;
                }
                else
                {
                    // The read-mode info answer is 5 bytes: the command plus a 4-byte big-endian
                    // blob size.
                    if (read_buffer == null || read_buffer.Length != 5 || read_buffer[0] != (byte)E_BLOB_COMMAND_t.BLOB_Info_Read)
                    {
                        _blobAbort(port);
                        e_blob_ret = E_BLOB_RET.INCORRECT_BLOB_INFO;
                    }
                    else
                    {
                        //2.The Blob info contains the size of the Blob to read
                        uint no_of_bytes_of_blob_to_transfer = ((uint)read_buffer[1] << 24) | ((uint)read_buffer[2] << 16) | ((uint)read_buffer[3] << 8) | read_buffer[4];
                        //3.Read segments of the Blob in a loop by reading BlobCH repeatedly from the Device until the last segment is returned

                        uint cnt = 0;
                        bool b_iolfw_trasnfer_finished = false;
                        while (!b_iolfw_trasnfer_finished && e_blob_ret == E_BLOB_RET.OK)
                        {
                            read_buffer = null;
                            if (E_SIW_RET.OK != Parameter_read(port, BLOB_CH_INDEX, 0, ref read_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS || read_buffer == null || read_buffer.Length == 0)
                            {
                                e_blob_ret = E_BLOB_RET.SEGMENT_READ_ERROR;
                            }
                            else
                            {
                                // BLOB_Last is checked first with an exact byte compare, because
                                // its high nibble differs from BLOB_Segment's.
                                if (read_buffer[0] == (byte)E_BLOB_COMMAND_t.BLOB_Last)
                                {
                                    blob.AddRange(read_buffer.Skip<byte>(1));
                                    b_iolfw_trasnfer_finished = true;
                                }
                                else if ((byte)(read_buffer[0] & 0xF0) == (byte)E_BLOB_COMMAND_t.BLOB_Segment)
                                {
                                    // The segment's flow-control nibble must equal the running
                                    // frame count modulo 16. A skipped or repeated frame therefore
                                    // stops the read with SEGMENT_READ_INVALID_FLOWCONTROL.
                                    if (cnt % MAX_FLW_CTRL_LENGTH == (byte)(read_buffer[0] & 0xF))
                                        blob.AddRange(read_buffer.Skip<byte>(1));
                                    else e_blob_ret = E_BLOB_RET.SEGMENT_READ_INVALID_FLOWCONTROL;
                                }
                                else e_blob_ret = E_BLOB_RET.SEGMENT_READ_INVALID_FLOWCONTROL;
                                // The counter also advances on the BLOB_Last frame, but no frame
                                // is read after that.
                                cnt++;
                            }
                        }
                        //4. Read CRC, calculate CRC from whole BLOB for validation
                        if (e_blob_ret == E_BLOB_RET.OK)
                        {
                            read_buffer = null;
                            // The CRC frame must be exactly 5 bytes: the command plus a big-endian
                            // CRC32.
                            if (E_SIW_RET.OK != Parameter_read(port, BLOB_CH_INDEX, 0, ref read_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS || read_buffer == null || read_buffer.Length != 5)
                            {
                                e_blob_ret = E_BLOB_RET.CRC_READ_ERROR;
                            }
                            else
                            {
                                if (read_buffer[0] == (byte)E_BLOB_COMMAND_t.BLOB_CRC)
                                {
                                    UInt32 crc = ((UInt32)read_buffer[1]) << 24 | ((UInt32)read_buffer[2]) << 16 | ((UInt32)read_buffer[3]) << 8 | read_buffer[4];
                                    if (CRC.CalculateCRC(blob) != crc)
                                    {
                                        _blobAbort(port);
                                        e_blob_ret = E_BLOB_RET.CRC_READ_ERROR;
                                    }
                                }
                                else
                                {
                                    _blobAbort(port);
                                    e_blob_ret = E_BLOB_RET.CRC_READ_ERROR;
                                }
                            }
                        }
                        else if (e_blob_ret != E_BLOB_RET.SEGMENT_READ_ERROR)
                        {
                            _blobAbort(port);
                        }

                        //5. Finish reading by writing finish command to BlobCH
                        if (e_blob_ret == E_BLOB_RET.OK)
                        {
                            write_buffer = new byte[] { (byte)E_BLOB_COMMAND_t.BLOB_Finish };

                            if (E_SIW_RET.OK != Parameter_write(port, BLOB_CH_INDEX, 0, write_buffer, ref e_param_request_state, ref error_code) || e_param_request_state != IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                                e_blob_ret = E_BLOB_RET.BLOB_FINISH_WRITE_ERROR;
                        }
                    }
                }
            }
            return e_blob_ret;
        }

        private bool _blobAbort(ushort port)
        {
            IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_ERROR;
            ushort error_code = 0;
            byte[] blob_abort = new byte[1] { (byte)E_BLOB_COMMAND_t.BLOB_Abort };
            if (E_SIW_RET.OK == Parameter_write(port, BLOB_CH_INDEX, 0, blob_abort, ref e_param_request_state, ref error_code) && e_param_request_state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                return true;
            else return false;
        }

        /// <summary>
        /// Two nulls compare equal, and a null never equals a non-null array, including an empty
        /// one.
        /// </summary>
        private bool _arraysEqual(byte[] a1, byte[] a2)
        {
            if (a1 == a2)
                return true;

            if (a1 == null || a2 == null)
                return false;

            if (a1.Length != a2.Length)
                return false;

            for (int i = 0; i < a1.Length; i++)
            {
                if (a1[i] != a2[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Runs once per cycle per port with the two status bytes. It turns flag bits into
        /// wait-handle signals, event reads, data storage downloads and ISDU answer fetches for the
        /// blocking public calls.
        /// </summary>
        private void _statusCallback(ushort port, byte[] status_bytes)
        {
            // Bit 0x20 starts one event read. The in-progress flag stops another read being issued
            // every cycle until _eventReadCallback delivers a new event.
            if ((status_bytes[0] & 0x20) != 0)
            {
                if (!_b_event_read_in_progress[port])
                {
                    SerialInterface.Event_Read(port);
                    _b_event_read_in_progress[port] = true;
                }
            }
            // Bit 0x80 releases waiters in Operatingmode_set that wait for the port to start.
            if ((status_bytes[0] & 0x80) != 0)
            {
                _port_started_events[port].Set();
            }
            // Bit 0x40 signals both started and operating. Whenever it is clear, the reset event
            // is set instead, which Operatingmode_set waits on when leaving operate.
            if ((status_bytes[0] & 0x40) != 0)
            {
                _port_started_events[port].Set();
                _operating_set_events[port].Set();
            }
            else
            {
                _operating_reset_events[port].Set();
            }
            // The callback fires only when a nonzero fault nibble differs from the last one seen,
            // so a persistent fault is reported once. A fault also releases the startup wait so
            // that Operatingmode_set can report IOL_FAULT rather than time out.
            if (((status_bytes[1] >> 4) & 0x0F) != 0 && ((status_bytes[1] >> 4) & 0x0F) != (int)_e_last_portfault[port])
            {
                _port_started_events[port].Set();
                if (_port_fault_callback != null)
                    _port_fault_callback(port, (IOL_enumerations.E_PORTFAULT)((status_bytes[1] >> 4) & 0x0F));
            }
            // The last fault is updated every cycle, including back to zero. The blob and firmware
            // entry points rely on it.
            _e_last_portfault[port] = (IOL_enumerations.E_PORTFAULT)((status_bytes[1] >> 4) & 0x0F);

            // Bit 0x01 starts a data storage download, preferring the short telegram. While a
            // download is in progress, cycle times are summed, and the download is stopped after
            // more than 5000 ms. For example, with a 100 ms cycle it stops on the 51st cycle.
            if ((status_bytes[0] & 0x01) == 0x01)
            {
                if (!SerialInterface.DataStorage[port].IsDownloading)
                {
                    _dataStorageDownloadCounter[port] = 0;
                    if (SerialInterface.SIProperties.data_storage_short_telegram_supported)
                        SerialInterface.DS_Download_Short(port, E_DS_DOWNLOAD_COMMAND_t.GETVALIDITY);
                    else if (SerialInterface.SIProperties.data_storage_telegram_supported)
                        SerialInterface.DS_Download(port);

                }
                else
                {
                    _dataStorageDownloadCounter[port] += _si_dll_cycle_time;
                    if (_dataStorageDownloadCounter[port] > DATASTORAGE_DOWNLOAD_TIMEOUT_MS)
                        SerialInterface.DS_Download_Stop(port);
                }
            }

            // The low nibble of byte 1 reports ISDU progress. Values 0 and 1 are ignored. A value
            // of 4 ends the wait with no answer stored, which _parameter_exchange turns into
            // GENERAL_ERROR. Any other value fetches the answer once.
            if (!_b_isdu_read_in_progress[port] && (byte)(status_bytes[1] & 0x0F) != 0 && (byte)(status_bytes[1] & 0x0F) != 1)
            {
                if ((byte)(status_bytes[1] & 0x0F) == 4)
                {
                    _ISDU_answers[port] = null;
                    _isdu_events[port].Set();
                }
                else
                {
                    if (SerialInterface.ISDU_Read_Answer(port))
                        _b_isdu_read_in_progress[port] = true;
                    else _b_isdu_read_in_progress[port] = false;
                }
            }
        }

        /// <summary>
        /// The answer data is copied into a new record before the waiter is released, so
        /// _parameter_exchange never sees a half-filled answer.
        /// </summary>
        private void _isduReadAnswerCallback(ushort port, E_ISDUANSWER_t e_isduanswer, byte error_code, byte additional_error_code, byte[] data)
        {
            _ISDU_answers[port] = new ISDU_answer(port, e_isduanswer, error_code, additional_error_code, data);
            _b_isdu_read_in_progress[port] = false;
            _isdu_events[port].Set();
        }

        private void _eventReadCallback(byte port, byte instance, byte mode, byte type, byte origin, ushort eventcode, byte eventsleft, bool newevent)
        {
            if (newevent)
            {
                // The event callback fires only on the transition from an empty queue to a
                // non-empty one. Further events accumulate silently until Events_get drains the
                // queue.
                int was_empty = _iol_events[port].Count == 0 ? 1 : 0;
                Event iol_event = new Event();
                iol_event.e_instance = (IOL_enumerations.E_EVENT_INSTANCE)instance;
                iol_event.e_mode = (IOL_enumerations.E_EVENT_MODE)mode;
                iol_event.e_type = (IOL_enumerations.E_EVENT_TYPE)type;
                iol_event.e_origin = (IOL_enumerations.E_EVENT_ORIGIN)origin;
                iol_event.event_code = eventcode;
                // Events_get drains the queue from another thread, so both hold its lock.
                lock (_iol_events[port])
                {
                    _iol_events[port].Add(iol_event);
                }
                _b_event_read_in_progress[port] = false;
                if (was_empty != 0 && _event_occured_callback != null)
                    _event_occured_callback(port);
            }
        }

        private void _connectionLostCallback()
        {
            if (_connection_lost_with_the_master_callback != null)
                _connection_lost_with_the_master_callback();
        }

        /// <summary>
        /// The changed-callback fires on a change of validity or content, compared byte by byte
        /// with the last copy. A copy is kept so that later changes to the caller's buffer do not
        /// affect the comparison. Nothing is tracked while no callback is registered.
        /// </summary>
        private void _pdinCallback(ushort port, bool b_pd_in_validity, byte[] pd_in_data)
        {
            if (_pd_in_changed_callback != null)
            {
                if (_b_pd_in_validity[port] != b_pd_in_validity || !_arraysEqual(_pd_in[port], pd_in_data))
                    _pd_in_changed_callback(port, b_pd_in_validity, pd_in_data);
                _b_pd_in_validity[port] = b_pd_in_validity;

                if (pd_in_data != null)
                {
                    _pd_in[port] = new byte[pd_in_data.Length];
                    Array.Copy(pd_in_data, _pd_in[port], pd_in_data.Length);
                }
                else
                    _pd_in[port] = null;

            }
        }
        private void _DC2228AEventNumberCallback(byte num_of_events)
        {
            if (num_of_events > 0)
                SI.MasterPHYEvents_Read();
        }

        /// <summary>
        /// This is the single ISDU path for reads and writes. A per-port mutex serialises requests,
        /// so only one answer can be pending per port. The call blocks for up to 7000 ms. A
        /// negative device answer still returns OK, with FINISHED_ERROR set and error_code holding
        /// the error byte in the high half and the additional byte in the low half.
        /// </summary>
        private E_SIW_RET _parameter_exchange(ushort port, bool b_read, ushort index, byte sub_index, ref byte[] data, ref IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state, ref ushort error_code)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    _parameter_exchange_mutex[port].WaitOne();
                    E_ISDUDIRECTION_t e_isduDirection;
                    if (b_read)
                        e_isduDirection = E_ISDUDIRECTION_t.READ;
                    else
                        e_isduDirection = E_ISDUDIRECTION_t.WRITE;

                    E_SIW_RET ret_val;
                    // The event is reset before the request is queued, so an answer that arrives
                    // at once is not lost.
                    _isdu_events[port].Reset();
                    if (SerialInterface.ISDU_Request(port, e_isduDirection, index, sub_index, data))
                    {
                        if (_isdu_events[port].WaitOne(ISDU_EXCHANGE_TIMEOUT_MS))
                        {
                            if (_ISDU_answers[port] != null)
                            {
                                // A positive answer counts only if its direction matches the
                                // request. A mismatched positive answer falls through to
                                // GENERAL_ERROR.
                                if (_ISDU_answers[port].e_isduanswer == E_ISDUANSWER_t.READPOSITIVE & b_read)
                                {
                                    e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS;
                                    data = new byte[_ISDU_answers[port].data.Length];
                                    Array.Copy(_ISDU_answers[port].data, data, _ISDU_answers[port].data.Length);
                                    error_code = 0;
                                    ret_val = E_SIW_RET.OK;
                                }
                                else if (_ISDU_answers[port].e_isduanswer == E_ISDUANSWER_t.WRTIEPOSITIVE & !b_read)
                                {
                                    e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS;
                                    error_code = 0;
                                    ret_val = E_SIW_RET.OK;
                                }
                                else if (_ISDU_answers[port].e_isduanswer == E_ISDUANSWER_t.READNEGATIVE || _ISDU_answers[port].e_isduanswer == E_ISDUANSWER_t.WRITENEGATIVE)
                                {
                                    e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_ERROR;
                                    error_code = (ushort)((_ISDU_answers[port].error_code << 8) | _ISDU_answers[port].additional_error_code);
                                    ret_val = E_SIW_RET.OK;
                                }
                                else
                                {
                                    ret_val = E_SIW_RET.GENERAL_ERROR;
                                }
                            }
                            else ret_val = E_SIW_RET.GENERAL_ERROR;
                        }
                        else ret_val = E_SIW_RET.GENERAL_ERROR;
                    }
                    else ret_val = E_SIW_RET.GENERAL_ERROR;

                    _parameter_exchange_mutex[port].ReleaseMutex();
                    return ret_val;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }
        #endregion private_functions

        #region public_functions

        //Master functions
        /// <summary>
        /// Used to select a communication interface and start communication with an IO-Link master.
        /// </summary>
        /// <param name="e_connection_type">Connection type</param>
        /// <param name="connection_string">Connection string of the specified connection type. 
        /// The format of the connection string varies depending specific communication interface. 
        /// A serial interface can be specified with an USB or com port number (e.g. "3" or "COM3"). For a network interface the IP address is required (e.g. "192.168.0.10" ). 
        /// IO-Link master devices often have a default fixed IP address specified in the device documentation.
        /// </param>
        /// <param name="cycle_time">Cycle time for updating the process data of the IO-Link masters</param>
        /// <param name="master_info">The default master information retrieved from the master</param>
        /// <param name="advanced_communication_settings">Advanced communication settings</param>
        /// <returns>Returns the result of communication_start function</returns>
        public E_SIW_RET Communication_start(E_SIW_CONNECTION_TYPE e_connection_type, string connection_string, ushort cycle_time, ref Master_info master_info, Advanced_communication_settings advanced_communication_settings = null)
        {
            E_SIW_RET ret_val = E_SIW_RET.OK;
            E_COMINTERFACE_t e_ComInterface_t = E_COMINTERFACE_t.SERIALPORT;
            switch (e_connection_type)
            {
                case E_SIW_CONNECTION_TYPE.SERIAL:
                    e_ComInterface_t = E_COMINTERFACE_t.SERIALPORT;
                    break;
                case E_SIW_CONNECTION_TYPE.TCPIP:
                    e_ComInterface_t = E_COMINTERFACE_t.TCPIP;
                    break;
                case E_SIW_CONNECTION_TYPE.SPI:
                    ret_val = E_SIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
                    break;
                case E_SIW_CONNECTION_TYPE.AARDVARK:
                    e_ComInterface_t = E_COMINTERFACE_t.AARDVARK;
                    break;
                case E_SIW_CONNECTION_TYPE.USB_CAN_PLUS:
                    e_ComInterface_t = E_COMINTERFACE_t.USB_CAN_PLUS;
                    break;
                case E_SIW_CONNECTION_TYPE.FTDI_USB_SPI:
                    // The FTDI adapter needs a separate driver initialisation first. Its failure
                    // is reported as an unsupported interface.
                    if (!SolvoTra.SerialInterface.SI.USB2PMBInit())
                        ret_val = E_SIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
                    e_ComInterface_t = E_COMINTERFACE_t.USB_FTDI_USB_SPI;
                    break;
                case E_SIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    e_ComInterface_t = E_COMINTERFACE_t.PEAK_PCAN_USB;
                    break;
                default:
                    ret_val = E_SIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
                    break;
            }
            if (E_SIW_RET.OK == ret_val)
            {
                // Callbacks are registered before the port is opened, so the very first status
                // cycles already reach this wrapper.
                SerialInterface.Init(null, _connectionLostCallback, _statusCallback, _pdinCallback, _isduReadAnswerCallback, _eventReadCallback, null, _DC2228AEventNumberCallback, null);

                if (SerialInterface.Init_Comport(e_ComInterface_t, connection_string))
                {
                    ushort number_of_ports_on_the_master = 0;
                    bool b_short_isdu_answer_telegram = true;
                    // These defaults are used when no advanced settings are given: the port count
                    // is detected (0), a short ISDU answer is used, and the initialisation timeout
                    // is 1000 ms.
                    UInt16 initialization_timeout_ms = 1000;
                    bool b_interleaved_communication = false;
                    ushort on_request_block_length = 0;
                    ushort pd_slices_length = 0;
                    if (advanced_communication_settings != null)
                    {
                        number_of_ports_on_the_master = advanced_communication_settings.number_of_ports_on_the_master;
                        b_short_isdu_answer_telegram = advanced_communication_settings.b_short_isdu_answer_telegram;
                        initialization_timeout_ms = advanced_communication_settings.initialization_timeout_ms;
                        b_interleaved_communication = advanced_communication_settings.b_interleaved_communication;
                        on_request_block_length = advanced_communication_settings.on_request_block_length;
                        pd_slices_length = advanced_communication_settings.pd_slices_length;
                    }
                    if (SerialInterface.Connect(number_of_ports_on_the_master, initialization_timeout_ms, b_interleaved_communication, on_request_block_length, pd_slices_length))
                    {
                        master_info.num_of_ports = SerialInterface.MasterInfo.numOfPorts;
                        master_info.vendor_name = SerialInterface.MasterInfo.vendor;
                        master_info.product_name = SerialInterface.MasterInfo.productName;
                        master_info.product_id = SerialInterface.MasterInfo.productID;
                        master_info.serial_number = SerialInterface.MasterInfo.serialNumber;
                        master_info.sw_revision = SerialInterface.MasterInfo.SWRev;
                        master_info.hw_revision = SerialInterface.MasterInfo.HWRev;
                        master_info.description = SerialInterface.MasterInfo.Description;
                        master_info.PortTypes = SerialInterface.MasterInfo.PortTypes;
                        master_info.STIRevision = SerialInterface.MasterInfo.STIRevision;
                        master_info.MasterId = SerialInterface.MasterInfo.MasterId;
                        master_info.VendorId = SerialInterface.MasterInfo.VendorId;
                        master_info.MasterType = SerialInterface.MasterInfo.MasterType;
                        // Missing port types are replaced by an array sized to the port count, so
                        // callers can always index it.
                        if (master_info.PortTypes == null)
                            master_info.PortTypes = new E_PORT_TYPE_t[master_info.num_of_ports];

                        // All per-port tables are sized from the reported port count. They are
                        // made before the start, as the status and event callbacks index them from
                        // the first cycle on. The public per-port calls assume Communication_start
                        // has returned OK.
                        _iol_events = new List<Event>[master_info.num_of_ports];
                        for (ushort Port_Number = 0; Port_Number < master_info.num_of_ports; Port_Number++)
                        {
                            _iol_events[Port_Number] = new List<Event>();
                        }
                        _b_event_read_in_progress = new bool[master_info.num_of_ports];
                        for (ushort Port_Number = 0; Port_Number < master_info.num_of_ports; Port_Number++)
                            _b_event_read_in_progress[Port_Number] = false;

                        _b_isdu_read_in_progress = new bool[master_info.num_of_ports];
                        for (ushort Port_Number = 0; Port_Number < master_info.num_of_ports; Port_Number++)
                            _b_isdu_read_in_progress[Port_Number] = false;
                        _ISDU_answers = new ISDU_answer[master_info.num_of_ports];

                        _isdu_events = new ManualResetEvent[master_info.num_of_ports];
                        for (ushort Port_Number = 0; Port_Number < master_info.num_of_ports; Port_Number++)
                            _isdu_events[Port_Number] = new ManualResetEvent(false);
                        _port_started_events = new ManualResetEvent[master_info.num_of_ports];
                        for (ushort Port_Number = 0; Port_Number < master_info.num_of_ports; Port_Number++)
                            _port_started_events[Port_Number] = new ManualResetEvent(false);
                        _operating_set_events = new ManualResetEvent[master_info.num_of_ports];
                        for (ushort Port_Number = 0; Port_Number < master_info.num_of_ports; Port_Number++)
                            _operating_set_events[Port_Number] = new ManualResetEvent(false);
                        _operating_reset_events = new ManualResetEvent[master_info.num_of_ports];
                        for (ushort Port_Number = 0; Port_Number < master_info.num_of_ports; Port_Number++)
                            _operating_reset_events[Port_Number] = new ManualResetEvent(false);
                        _e_last_portfault = new IOL_enumerations.E_PORTFAULT[master_info.num_of_ports];
                        for (ushort Port_Number = 0; Port_Number < master_info.num_of_ports; Port_Number++)
                            _e_last_portfault[Port_Number] = IOL_enumerations.E_PORTFAULT.NOFAULT;

                        _parameter_exchange_mutex = new Mutex[master_info.num_of_ports];
                        for (ushort Port_Number = 0; Port_Number < master_info.num_of_ports; Port_Number++)
                            _parameter_exchange_mutex[Port_Number] = new Mutex();

                        _operating_mode_mutex = new Mutex[master_info.num_of_ports];
                        for (ushort Port_Number = 0; Port_Number < master_info.num_of_ports; Port_Number++)
                            _operating_mode_mutex[Port_Number] = new Mutex();

                        _b_pd_in_validity = new bool[master_info.num_of_ports];
                        for (ushort Port_Number = 0; Port_Number < master_info.num_of_ports; Port_Number++)
                            _b_pd_in_validity[Port_Number] = false;
                        _pd_in = new byte[master_info.num_of_ports][];
                        for (ushort Port_Number = 0; Port_Number < master_info.num_of_ports; Port_Number++)
                            _pd_in[Port_Number] = null;
                        _dataStorageDownloadCounter = new ushort[master_info.num_of_ports];

                        // The cycle time is kept for the data storage download timeout count
                        // in _statusCallback.
                        _si_dll_cycle_time = cycle_time;

                        if (SerialInterface.Start(cycle_time, b_short_isdu_answer_telegram))
                        {
                            for (ushort Port_Number = 0; Port_Number < master_info.num_of_ports; Port_Number++)
                            {
                                SerialInterface.OD_Start(Port_Number);
                                SerialInterface.DU_Start(Port_Number);
                                SerialInterface.PD_Start(Port_Number);
                            }

                            //Upload the data storage of each port, if it is not already being downloaded
                            for (ushort Port_Number = 0; Port_Number < master_info.num_of_ports; Port_Number++)
                                if (!SerialInterface.DataStorage[Port_Number].IsDownloading)
                                {
                                    if (SerialInterface.SIProperties.data_storage_short_telegram_supported)
                                        SerialInterface.DS_Download_Short(Port_Number, E_DS_DOWNLOAD_COMMAND_t.GETVALIDITY);
                                    else if (SerialInterface.SIProperties.data_storage_telegram_supported)
                                        SerialInterface.DS_Download(Port_Number);
                                }

                            return E_SIW_RET.OK;
                        }
                    }
                }
                // A failed Init_Comport, Connect or Start is reported as MASTER_NOT_CONNECTED.
                ret_val = E_SIW_RET.MASTER_NOT_CONNECTED;
            }
            return ret_val;
        }

        /// <summary>
        /// Disables communication by calling the SolvoTra.SerialInterface.SI::Stop and SolvoTra.SerialInterface.SI::Disconnect functions successively. 
        /// </summary>
        /// <returns>Returns the result of communication_stop function</returns>
        public E_SIW_RET Communication_stop()
        {
            // Stop is called before Disconnect, so cyclic exchange ends before the link is closed.
            SerialInterface.Stop();
            SerialInterface.Disconnect();
            return E_SIW_RET.OK;
        }

        /// <summary>
        /// The set_callback_function registers a function that is called when a new event 
        /// arrives and also some other callbacks as described below.
        /// </summary>
        /// <param name="event_occured_callback">The function registers a function that is called when a new event arrives.</param>
        /// <param name="data_storage_changed_callback">The function registers a function that is called when a data storage at 
        /// any master port has changed (possible due to uploading or by the end of the device parameter update process).</param>
        /// <param name="port_fault_callback">The function registers a function that is called when there is a port fault.</param>
        /// <param name="connection_lost_with_the_master_callback">The function registers a function that is called when there is connection lost with the master.</param>
        /// <param name="pd_in_changed_callback">The function registers a function that is called when the process input data or its validity has changed at any master port.</param>
        /// <returns>Returns the result of Callback_config function</returns>
        public E_SIW_RET Callback_config(Action<UInt16> event_occured_callback,
                Action<UInt16> data_storage_changed_callback,
                Action<UInt16, IOL_enumerations.E_PORTFAULT> port_fault_callback,
                Action connection_lost_with_the_master_callback,
                Action<UInt16, bool, byte[]> pd_in_changed_callback)
        {
            _event_occured_callback = event_occured_callback;
            _data_storage_changed_callback = data_storage_changed_callback;
            _port_fault_callback = port_fault_callback;
            _connection_lost_with_the_master_callback = connection_lost_with_the_master_callback;
            _pd_in_changed_callback = pd_in_changed_callback;
            return E_SIW_RET.OK;
        }

        //Port status functions
        /// <summary>
        /// When communication in the system is established the master IOlink objects data exchange is performed after every communication cycle (cycle time).
        /// The status parameter status_bytes is updated only once for each cycle. The Status_get function returns the 
        /// latest values of “Event”, “DataStorage Change”, “Port Fault”, “READY” and “OPERATE” status flags, at the specified port.
        /// </summary>
        /// <param name="port">The port number that the operating mode will be set for.</param>
        /// <param name="appeared_event_counter">Indicates the number of active new occured events.</param>
        /// <param name="b_data_storage_changed">Indicates if the data storage is changed since the previous read (e.i., data download). 
        /// The function Datastorage_get resets the 'event' condition.</param>
        /// <param name="e_portfault">The current port fault situation of the port.</param>
        /// <param name="b_ready_to_operate">Indicates if the connected device is ready to operate over the IO-Link interface. 
        /// If the device is not connected/responding (e.g., when the "DC2228A-C Port Mode" in the IO-Link device explorer GUI 
        /// is set to "Operate" instead of "Autostart" or "IO-Link"), this parameter will remain false.</param>
        /// <param name="b_operating">Indicates if the communication state with a connected device 
        /// is IO-Link operating mode. If the device is not connected/responding (e.g., "DC2228A-C Port Mode" is set to "Operate" instead of "Autostart" or "IO-Link"), 
        /// this parameter will remain false.</param>
        /// <returns>Returns the result of Status_get function</returns>
        public E_SIW_RET Status_get(UInt16 port, ref byte appeared_event_counter, ref bool b_data_storage_changed, ref IOL_enumerations.E_PORTFAULT e_portfault, ref bool b_ready_to_operate, ref bool b_operating)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    bool b_ds_changed = false;
                    byte[] status_bytes = new byte[2];
                    SerialInterface.StatusBytes_Get(port, ref status_bytes, ref b_ds_changed);
                    // The counter is the number of queued, unread events, cast to a byte. Above
                    // 255 it wraps, so 300 queued events reads as 44.
                    appeared_event_counter = (byte)(_iol_events[port].Count);
                    b_data_storage_changed = SerialInterface.DataStorage[port].IsRefreshed;
                    e_portfault = (IOL_enumerations.E_PORTFAULT)((status_bytes[1] >> 4) & 0x0F);
                    b_ready_to_operate = (byte)(status_bytes[0] & 0x80) == 0 ? false : true;
                    b_operating = (byte)(status_bytes[0] & 0x40) == 0 ? false : true;
                    return E_SIW_RET.OK;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// When communication in the system is established the master IOlink objects data exchange is performed after every communication cycle (cycle time).
        /// The get_port_status parameter port_status is updated only once for each cycle. This function returns all the critical port status parameters as defined in the OD_get function. 
        /// There is no additional delay caused by fetching this port status info. Hence to get all the critical information with zero delay, OD_get function must be replaced by this function.
        /// </summary>
        /// <param name="port">The port number that the operating mode will be set for.</param>
        /// <param name="portStatus">The structure is filled with all the critical port status parameters</param>
        /// <returns>Returns the result of PortStatus_get function</returns>
        public E_SIW_RET PortStatus_get(ushort port, ref SolvoTra.SerialInterfaceWrapper.PortStatus_t portStatus)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    if (SerialInterface.MasterInfo.SupportedFunctions != null && SerialInterface.MasterInfo.SupportedFunctions.Contains(E_FNCID_t.GET_PORT_STATUS))
                    {
                        if (SerialInterface.PortStatus_Get(port, ref portStatus))
                            return E_SIW_RET.OK;
                        return E_SIW_RET.GENERAL_ERROR;
                    }
                    return E_SIW_RET.FUNCTION_NOT_SUPPORTED;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Increases the power limit and enables the LP voltage class B voltage. 
        /// </summary>
        /// <param name="port">The port number that the operating mode will be set for.</param>
        /// <returns>Returns the result of LPvoltage_on function</returns>
        public E_SIW_RET LPvoltage_on(ushort port)
        {
            // The power can be switched on only while the master is operating. Switching off needs
            // only a connection.
            if (SerialInterface.IsOperating && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    if (SerialInterface.Switch_ON_Port(port))
                        return E_SIW_RET.OK;
                    return E_SIW_RET.TIMEOUT_ERROR;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Decreases the power limit but keeps the LP voltage class B voltage enabled.
        /// </summary>
        /// <param name="port">The port number that the operating mode will be set for.</param>
        /// <returns>Returns the result of LPvoltage_off function</returns>
        public E_SIW_RET LPvoltage_off(ushort port)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    if (SerialInterface.Switch_OFF_Port(port))
                        return E_SIW_RET.OK;
                    return E_SIW_RET.TIMEOUT_ERROR;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Sets the operating mode of the port to INACTIVE, FIXED (IO-Link), D-IN (Digital Input), or D-OUT (Digital Output) mode.
        /// </summary>
        /// <param name="port">The port number that the operating mode will be set for.</param>
        /// <param name="e_operating_mode">Operating mode</param>
        /// <param name="b_set_pd_lengths_automatically">Reserved; currently not evaluated.</param>
        /// <returns>Returns the result of Operatingmode_set function</returns>
        public E_SIW_RET Operatingmode_set(ushort port, IOL_enumerations.E_OPERATING_MODE e_operating_mode, bool b_set_pd_lengths_automatically = false)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    E_SIW_RET ret_val;
                    _operating_mode_mutex[port].WaitOne();
                    E_OPERATINGMODE_t e_operatingMode;
                    switch (e_operating_mode)
                    {
                        case IOL_enumerations.E_OPERATING_MODE.INACTIVE:
                            e_operatingMode = E_OPERATINGMODE_t.INACTIVE;
                            break;
                        case IOL_enumerations.E_OPERATING_MODE.DI:
                            e_operatingMode = E_OPERATINGMODE_t.DI;
                            break;
                        case IOL_enumerations.E_OPERATING_MODE.DO:
                            e_operatingMode = E_OPERATINGMODE_t.DO;
                            break;
                        case IOL_enumerations.E_OPERATING_MODE.IOLINK:
                            // IOLINK maps to scan mode when the port has no inspection level, and
                            // to fixed mode otherwise. This keeps the mode consistent with the
                            // stored configuration.
                            if (SerialInterface.GetConfigurations[port].e_inspectionlevel == E_INSPECTIONLEVEL_t.NOCHECK)
                                e_operatingMode = E_OPERATINGMODE_t.SCANMODE;
                            else
                                e_operatingMode = E_OPERATINGMODE_t.FIXEDMODE;
                            break;
                        default:
                            e_operatingMode = E_OPERATINGMODE_t.INACTIVE;
                            break;
                    }
                    SerialInterface.OperatingMode_Set(port, e_operatingMode);
                    if (e_operating_mode == IOL_enumerations.E_OPERATING_MODE.IOLINK)
                    {
                        byte[] status_bytes = new byte[2];
                        bool b_ds_updated = false;
                        SerialInterface.StatusBytes_Get(port, ref status_bytes, ref b_ds_updated);
                        // If neither the ready bit nor the operating bit is set, the code waits up
                        // to 10 s for startup. It then requires no fault nibble before asking to
                        // operate and waiting another 10 s. If the port is already ready, it only
                        // asks to operate. If it is already operating, the call returns OK
                        // immediately.
                        if ((byte)(status_bytes[0] & 0xC0) == 0)
                        {
                            _port_started_events[port].Reset();
                            if (_port_started_events[port].WaitOne(PORT_STARTUP_TIMEOUT_MS))
                            {
                                SerialInterface.StatusBytes_Get(port, ref status_bytes, ref b_ds_updated);
                                if ((byte)(status_bytes[1] & 0xF0) == 0)
                                {
                                    SerialInterface.StartToOperate(port);
                                    _operating_set_events[port].Reset();
                                    if (_operating_set_events[port].WaitOne(PORT_START_OPEARTE_TIMEOUT_MS))
                                        ret_val = E_SIW_RET.OK;
                                    else
                                        ret_val = E_SIW_RET.TIMEOUT_ERROR;
                                }
                                else
                                    ret_val = E_SIW_RET.IOL_FAULT;
                            }
                            else
                                ret_val = E_SIW_RET.TIMEOUT_ERROR;
                        }
                        else
                            if ((byte)(status_bytes[0] & 0x80) != 0)
                            {
                                SerialInterface.StartToOperate(port);
                                _operating_set_events[port].Reset();
                                if (_operating_set_events[port].WaitOne(PORT_START_OPEARTE_TIMEOUT_MS))
                                    ret_val = E_SIW_RET.OK;
                                else
                                    ret_val = E_SIW_RET.TIMEOUT_ERROR;
                            }
                            else ret_val = E_SIW_RET.OK;
                    }
                    else
                    {
                        byte[] status_bytes = new byte[2];
                        bool b_ds_updated = false;
                        SerialInterface.StatusBytes_Get(port, ref status_bytes, ref b_ds_updated);
                        // When leaving IO-Link while the port is operating, the code waits up to
                        // 10 s for the operating bit to clear. If it does not clear, the result is
                        // GENERAL_ERROR.
                        if ((byte)(status_bytes[0] & 0x40) != 0)
                        {
                            _operating_reset_events[port].Reset();
                            if (_operating_reset_events[port].WaitOne(PORT_START_OPEARTE_TIMEOUT_MS))
                                ret_val = E_SIW_RET.OK;
                            else
                                ret_val = E_SIW_RET.GENERAL_ERROR;
                        }
                        else ret_val = E_SIW_RET.OK;
                    }
                    // The mutex is released on every path that reached WaitOne, because all
                    // branches fall through to here.
                    _operating_mode_mutex[port].ReleaseMutex();
                    return ret_val;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Gets the operating mode of the port (INACTIVE, IO-Link, D-IN (Digital Input), or D-OUT (Digital Output).
        /// </summary>
        /// <param name="port">The port number that the operating mode will be fetched for.</param>
        /// <param name="e_operating_mode">Operating mode</param>
        /// <returns>Returns the result of Operatingmode_get function</returns>
        public E_SIW_RET Operatingmode_get(ushort port, ref IOL_enumerations.E_OPERATING_MODE e_operating_mode)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    E_OPERATINGMODE_t e_operatingMode = E_OPERATINGMODE_t.INACTIVE;
                    SerialInterface.OperatingMode_Get(port, ref e_operatingMode);
                    switch (e_operatingMode)
                    {
                        case E_OPERATINGMODE_t.INACTIVE:
                            e_operating_mode = IOL_enumerations.E_OPERATING_MODE.INACTIVE;
                            break;
                        case E_OPERATINGMODE_t.DI:
                            e_operating_mode = IOL_enumerations.E_OPERATING_MODE.DI;
                            break;
                        case E_OPERATINGMODE_t.DO:
                            e_operating_mode = IOL_enumerations.E_OPERATING_MODE.DO;
                            break;
                        case E_OPERATINGMODE_t.SCANMODE:
                            e_operating_mode = IOL_enumerations.E_OPERATING_MODE.IOLINK;
                            break;
                        case E_OPERATINGMODE_t.FIXEDMODE:
                            e_operating_mode = IOL_enumerations.E_OPERATING_MODE.IOLINK;
                            break;
                        default:
                            e_operating_mode = IOL_enumerations.E_OPERATING_MODE.INACTIVE;
                            break;
                    }
                    return E_SIW_RET.OK;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Sets the IO-Link configuration parameters for the port.
        /// </summary>
        /// <param name="port">The port number that the IO-Link configuration parameters will be set for.</param>
        /// <param name="iolink_configuration">IO-Link configurations parameters.</param>
        /// <returns>Returns the result of IOL_configuration_set function</returns>
        public E_SIW_RET IOL_configuration_set(ushort port, IOLink_configuration iolink_configuration)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    IOL_enumerations.E_TARGET_MODE e_operating_mode;
                    E_OPERATINGMODE_t e_operatingMode;
                    E_INSPECTIONLEVEL_t e_inspection_level;

                    e_operating_mode = iolink_configuration.e_target_mode;
                    // Unknown target modes fall back to inactive with no check.
                    switch (e_operating_mode)
                    {
                        case IOL_enumerations.E_TARGET_MODE.SCAN:
                            e_operatingMode = E_OPERATINGMODE_t.SCANMODE;
                            e_inspection_level = E_INSPECTIONLEVEL_t.NOCHECK;
                            break;
                        case IOL_enumerations.E_TARGET_MODE.FIXED_TYPE_COMP:
                            e_operatingMode = E_OPERATINGMODE_t.FIXEDMODE;
                            e_inspection_level = E_INSPECTIONLEVEL_t.TYPECOMP;
                            break;
                        case IOL_enumerations.E_TARGET_MODE.FIXED_IDENTICAL:
                            e_operatingMode = E_OPERATINGMODE_t.FIXEDMODE;
                            e_inspection_level = E_INSPECTIONLEVEL_t.IDENTICAL;
                            break;
                        default:
                            e_operatingMode = E_OPERATINGMODE_t.INACTIVE;
                            e_inspection_level = E_INSPECTIONLEVEL_t.NOCHECK;
                            break;
                    }

                    IOL_enumerations.E_BACKUP_LEVEL e_backup_level = iolink_configuration.e_backup_level;
                    E_DSACTIVATIONSTATE_t e_dsactivationstate;
                    E_DSENABLE_t e_dsupload;
                    E_DSENABLE_t e_dsdownload;
                    // Unknown backup levels disable data storage but do not clear it. Only DISABLE
                    // clears it.
                    switch (e_backup_level)
                    {
                        case IOL_enumerations.E_BACKUP_LEVEL.DISABLE:
                            e_dsactivationstate = E_DSACTIVATIONSTATE_t.DSCLEARED;
                            e_dsupload = E_DSENABLE_t.DISABLE;
                            e_dsdownload = E_DSENABLE_t.DISABLE;
                            break;
                        case IOL_enumerations.E_BACKUP_LEVEL.BACKUP_RESTORE:
                            e_dsactivationstate = E_DSACTIVATIONSTATE_t.DSENABLED;
                            e_dsupload = E_DSENABLE_t.ENABLE;
                            e_dsdownload = E_DSENABLE_t.ENABLE;
                            break;
                        case IOL_enumerations.E_BACKUP_LEVEL.RESTORE:
                            e_dsactivationstate = E_DSACTIVATIONSTATE_t.DSENABLED;
                            e_dsupload = E_DSENABLE_t.DISABLE;
                            e_dsdownload = E_DSENABLE_t.ENABLE;
                            break;
                        default:
                            e_dsactivationstate = E_DSACTIVATIONSTATE_t.DSDISABLED;
                            e_dsupload = E_DSENABLE_t.DISABLE;
                            e_dsdownload = E_DSENABLE_t.DISABLE;
                            break;
                    }

                    if (SerialInterface.CnfPar_Set(port,
                                              e_operatingMode,
                                              E_PORTCYCLE_t.FREERUNNING,
                                              e_inspection_level,
                                              e_dsactivationstate,
                                              e_dsdownload,
                                              e_dsupload,
                                              (ushort)iolink_configuration.cycle_time,
                                              iolink_configuration.vendor_id,
                                              iolink_configuration.device_id,
                                              iolink_configuration.serial_number,
                                              iolink_configuration.pd_in_length,
                                              iolink_configuration.pd_out_length,
                                              iolink_configuration.revision_id,
                                              iolink_configuration.iq_behavior))
                    {
                        return E_SIW_RET.OK;
                    }
                    else
                        return E_SIW_RET.GENERAL_ERROR;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Gets the IO-Link configuration parameters of the port.
        /// </summary>
        /// <param name="port">The port number that the IO-Link configuration parameters will be fetched for.</param>
        /// <param name="iolink_configuration">IO-Link configurations parameters.</param>
        /// <returns>Returns the result of IOL_configuration_get function</returns>
        public E_SIW_RET IOL_configuration_get(ushort port, ref IOLink_configuration iolink_configuration)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    SolvoTra.SerialInterface.PortSettings_t port_settings = SerialInterface.GetConfigurations[port];
                    iolink_configuration.cycle_time = (ushort)port_settings.cycletime;
                    iolink_configuration.device_id = port_settings.deviceID;
                    iolink_configuration.pd_in_length = port_settings.pd_in_length;
                    iolink_configuration.pd_out_length = port_settings.pd_out_length;
                    iolink_configuration.revision_id = port_settings.revisionID;
                    iolink_configuration.serial_number = port_settings.serialnumber;
                    iolink_configuration.vendor_id = port_settings.vendorID;
                    iolink_configuration.iq_behavior = port_settings.iqBehavior;
                    switch (port_settings.e_operatingmode)
                    {
                        case E_OPERATINGMODE_t.FIXEDMODE:
                            if (port_settings.e_inspectionlevel == E_INSPECTIONLEVEL_t.TYPECOMP)
                                iolink_configuration.e_target_mode = IOL_enumerations.E_TARGET_MODE.FIXED_TYPE_COMP;
                            else if (port_settings.e_inspectionlevel == E_INSPECTIONLEVEL_t.IDENTICAL)
                                iolink_configuration.e_target_mode = IOL_enumerations.E_TARGET_MODE.FIXED_IDENTICAL;
                            else
                                iolink_configuration.e_target_mode = IOL_enumerations.E_TARGET_MODE.SCAN;
                            break;
                        case E_OPERATINGMODE_t.INACTIVE:
                        case E_OPERATINGMODE_t.SCANMODE:
                        default:
                            iolink_configuration.e_target_mode = IOL_enumerations.E_TARGET_MODE.SCAN;
                            break;
                    }
                    switch (port_settings.e_dsactivationstate)
                    {
                        case E_DSACTIVATIONSTATE_t.DSDISABLED:
                            iolink_configuration.e_backup_level = IOL_enumerations.E_BACKUP_LEVEL.DISABLE;
                            break;
                        case E_DSACTIVATIONSTATE_t.DSENABLED:
                            if (port_settings.e_dsdownload == E_DSENABLE_t.ENABLE && port_settings.e_dsupload == E_DSENABLE_t.ENABLE)
                                iolink_configuration.e_backup_level = IOL_enumerations.E_BACKUP_LEVEL.BACKUP_RESTORE;
                            else if (port_settings.e_dsdownload == E_DSENABLE_t.ENABLE && port_settings.e_dsupload == E_DSENABLE_t.DISABLE)
                                iolink_configuration.e_backup_level = IOL_enumerations.E_BACKUP_LEVEL.RESTORE;
                            else
                                iolink_configuration.e_backup_level = IOL_enumerations.E_BACKUP_LEVEL.DISABLE;
                            break;
                        case E_DSACTIVATIONSTATE_t.DSCLEARED:
                            iolink_configuration.e_backup_level = IOL_enumerations.E_BACKUP_LEVEL.DISABLE;
                            break;
                        default:
                            iolink_configuration.e_backup_level = IOL_enumerations.E_BACKUP_LEVEL.DISABLE;
                            break;
                    }
                    return E_SIW_RET.OK;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        public E_SIW_RET IqBehavior_set(ushort port, SolvoTra.SerialInterface.E_IQBEHAVIOR_t iqBehavior)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    // The current settings are re-sent with only the IQ behaviour changed. Mode,
                    // inspection and data storage values are normalised the same way
                    // IOL_configuration_get interprets them.
                    SolvoTra.SerialInterface.PortSettings_t port_settings = SerialInterface.GetConfigurations[port];
                    E_OPERATINGMODE_t e_operatingMode = port_settings.e_operatingmode;
                    E_OPERATINGMODE_t operating_mode_to_Set;
                    E_INSPECTIONLEVEL_t inspectionlevel_to_Set;
                    switch (e_operatingMode)
                    {
                        case E_OPERATINGMODE_t.FIXEDMODE:
                            if (port_settings.e_inspectionlevel == E_INSPECTIONLEVEL_t.TYPECOMP)
                            {
                                operating_mode_to_Set = E_OPERATINGMODE_t.FIXEDMODE;
                                inspectionlevel_to_Set = E_INSPECTIONLEVEL_t.TYPECOMP;
                            }
                            else if (port_settings.e_inspectionlevel == E_INSPECTIONLEVEL_t.IDENTICAL)
                            {
                                operating_mode_to_Set = E_OPERATINGMODE_t.FIXEDMODE;
                                inspectionlevel_to_Set = E_INSPECTIONLEVEL_t.IDENTICAL;
                            }
                            else
                            {
                                operating_mode_to_Set = E_OPERATINGMODE_t.SCANMODE;
                                inspectionlevel_to_Set = E_INSPECTIONLEVEL_t.NOCHECK;
                            }
                            break;
                        case E_OPERATINGMODE_t.INACTIVE:
                            operating_mode_to_Set = E_OPERATINGMODE_t.INACTIVE;
                            inspectionlevel_to_Set = E_INSPECTIONLEVEL_t.NOCHECK;
                            break;
                        case E_OPERATINGMODE_t.DO:
                            operating_mode_to_Set = E_OPERATINGMODE_t.DO;
                            inspectionlevel_to_Set = E_INSPECTIONLEVEL_t.NOCHECK;
                            break;
                        case E_OPERATINGMODE_t.DI:
                            operating_mode_to_Set = E_OPERATINGMODE_t.DI;
                            inspectionlevel_to_Set = E_INSPECTIONLEVEL_t.NOCHECK;
                            break;
                        case E_OPERATINGMODE_t.SCANMODE:
                        default:
                            operating_mode_to_Set = E_OPERATINGMODE_t.SCANMODE;
                            inspectionlevel_to_Set = E_INSPECTIONLEVEL_t.NOCHECK;
                            break;
                    }
                    // These defaults apply to any activation state outside the three cases listed.
                    E_DSACTIVATIONSTATE_t e_dsactivationstate = E_DSACTIVATIONSTATE_t.DSCLEARED;
                    E_DSENABLE_t e_dsupload = E_DSENABLE_t.DISABLE;
                    E_DSENABLE_t e_dsdownload = E_DSENABLE_t.DISABLE;
                    switch (port_settings.e_dsactivationstate)
                    {
                        case E_DSACTIVATIONSTATE_t.DSDISABLED:
                            e_dsactivationstate = E_DSACTIVATIONSTATE_t.DSDISABLED;
                            e_dsupload = E_DSENABLE_t.DISABLE;
                            e_dsdownload = E_DSENABLE_t.DISABLE;
                            break;
                        case E_DSACTIVATIONSTATE_t.DSENABLED:
                            if (port_settings.e_dsdownload == E_DSENABLE_t.ENABLE & port_settings.e_dsupload == E_DSENABLE_t.ENABLE)
                            {
                                e_dsactivationstate = E_DSACTIVATIONSTATE_t.DSENABLED;
                                e_dsupload = E_DSENABLE_t.ENABLE;
                                e_dsdownload = E_DSENABLE_t.ENABLE;
                            }
                            else if (port_settings.e_dsdownload == E_DSENABLE_t.ENABLE & port_settings.e_dsupload == E_DSENABLE_t.DISABLE)
                            {
                                e_dsactivationstate = E_DSACTIVATIONSTATE_t.DSENABLED;
                                e_dsupload = E_DSENABLE_t.DISABLE;
                                e_dsdownload = E_DSENABLE_t.ENABLE;
                            }
                            else
                            {
                                e_dsactivationstate = E_DSACTIVATIONSTATE_t.DSCLEARED;
                                e_dsupload = E_DSENABLE_t.DISABLE;
                                e_dsdownload = E_DSENABLE_t.DISABLE;
                            }
                            break;
                        case E_DSACTIVATIONSTATE_t.DSCLEARED:
                            e_dsactivationstate = E_DSACTIVATIONSTATE_t.DSCLEARED;
                            e_dsupload = E_DSENABLE_t.DISABLE;
                            e_dsdownload = E_DSENABLE_t.DISABLE;
                            break;
                    }

                    if (SerialInterface.CnfPar_Set(port,
                                              operating_mode_to_Set, E_PORTCYCLE_t.FREERUNNING,
                                              inspectionlevel_to_Set, e_dsactivationstate, e_dsdownload, e_dsupload,
                                              port_settings.cycletime, port_settings.vendorID, port_settings.deviceID,
                                              port_settings.serialnumber, port_settings.pd_in_length, port_settings.pd_out_length,
                                              port_settings.revisionID, iqBehavior))
                    {
                        return E_SIW_RET.OK;
                    }
                    else
                        return E_SIW_RET.GENERAL_ERROR;

                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        public E_SIW_RET IqBehavior_get(ushort port, ref SolvoTra.SerialInterface.E_IQBEHAVIOR_t iqBehavior)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    SolvoTra.SerialInterface.PortSettings_t port_settings = SerialInterface.GetConfigurations[port];
                    iqBehavior = port_settings.iqBehavior;
                    return E_SIW_RET.OK;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Gets the device information. This is the same information displayed by the device explorer when clicking on device.
        /// </summary>
        /// <param name="port">The port number that the device information will be fetched from.</param>
        /// <param name="complete_device_info">Connected device complete information structure</param>
        /// <returns>Returns the result of Connecteddevice_getinfo function</returns>
        public E_SIW_RET Connecteddevice_getinfo(ushort port, ref Complete_device_info complete_device_info)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    CompleteDeviceInfo_t sCompleteInfo = new CompleteDeviceInfo_t();
                    // When the master cannot supply the full info, it is rebuilt from ISDU reads.
                    // Index 0 gives the packed identity bytes. Text fields fall back to "-" when
                    // their own read fails.
                    if (SerialInterface.CompleteDeviceInfo_Get(port, ref sCompleteInfo, true))
                    {
                        complete_device_info.vendorID = sCompleteInfo.vendorID;
                        complete_device_info.deviceID = sCompleteInfo.deviceID;
                        complete_device_info.productID = sCompleteInfo.productID;
                        complete_device_info.serialNumber = sCompleteInfo.serialNumber;
                        complete_device_info.vendorName = sCompleteInfo.vendorName;
                        complete_device_info.productName = sCompleteInfo.productName;
                        complete_device_info.cycleTime = sCompleteInfo.cycleTime;
                        complete_device_info.minCycleTime = sCompleteInfo.minCycleTime;
                        complete_device_info.msequenceCapability = sCompleteInfo.msequenceCapability;
                        complete_device_info.revisionID = sCompleteInfo.revisionID;
                        complete_device_info.processDataIn = sCompleteInfo.processDataIn;
                        complete_device_info.processDataOut = sCompleteInfo.processDataOut;
                        complete_device_info.functionID = sCompleteInfo.functionID;
                        return E_SIW_RET.OK;
                    }
                    else
                    {
                        byte[] read_buffer = null;
                        IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS;
                        ushort error_code = 0;
                        if (E_SIW_RET.OK == _parameter_exchange(port, true, (ushort)IOL_helper_methods.E_IOL_PREDEFINED_INDICES.DIRECT_PARAMETER_PAGE, 0, ref read_buffer, ref e_param_request_state, ref error_code) && e_param_request_state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                        {
                            complete_device_info.vendorID = (ushort)(read_buffer[7] << 8 | read_buffer[8]);
                            // The device ID is three big-endian bytes, 9..11. For example, 01 02
                            // 03 gives 0x010203.
                            complete_device_info.deviceID = (uint)((read_buffer[9] << 16) | (read_buffer[10] << 8) | read_buffer[11]);
                            complete_device_info.cycleTime = (byte)(read_buffer[1]);
                            complete_device_info.minCycleTime = (byte)(read_buffer[2]);
                            complete_device_info.msequenceCapability = (byte)(read_buffer[3]);
                            complete_device_info.revisionID = (byte)(read_buffer[4]);
                            complete_device_info.processDataIn = (byte)(read_buffer[5]);
                            complete_device_info.processDataOut = (byte)(read_buffer[6]);
                            complete_device_info.functionID = (ushort)(read_buffer[12] << 8 | read_buffer[13]);
                            if (E_SIW_RET.OK == _parameter_exchange(port, true, (ushort)IOL_helper_methods.E_IOL_OPTIONAL_INDICES.ProductID, 0, ref read_buffer, ref e_param_request_state, ref error_code) && e_param_request_state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                                complete_device_info.productID = Encoding.UTF8.GetString(read_buffer);
                            else complete_device_info.productID = "-";

                            if (E_SIW_RET.OK == _parameter_exchange(port, true, (ushort)IOL_helper_methods.E_IOL_OPTIONAL_INDICES.SerialNumber, 0, ref read_buffer, ref e_param_request_state, ref error_code) && e_param_request_state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                                complete_device_info.serialNumber = Encoding.UTF8.GetString(read_buffer);
                            else complete_device_info.serialNumber = "-";
                            if (E_SIW_RET.OK == _parameter_exchange(port, true, (ushort)IOL_helper_methods.E_IOL_OPTIONAL_INDICES.VendorName, 0, ref read_buffer, ref e_param_request_state, ref error_code) && e_param_request_state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                                complete_device_info.vendorName = Encoding.UTF8.GetString(read_buffer);
                            else complete_device_info.vendorName = "-";
                            if (E_SIW_RET.OK == _parameter_exchange(port, true, (ushort)IOL_helper_methods.E_IOL_OPTIONAL_INDICES.ProductName, 0, ref read_buffer, ref e_param_request_state, ref error_code) && e_param_request_state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS)
                                complete_device_info.productName = Encoding.UTF8.GetString(read_buffer);
                            else complete_device_info.productName = "-";
                            return E_SIW_RET.OK;
                        }
                    }
                    return E_SIW_RET.GENERAL_ERROR;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        //Device parameters functions
        /// <summary>
        /// Reads IO-Link device parameters through ISDU channel.
        /// </summary>
        /// <param name="port">The port number that the device parameters will be fetched from.</param>
        /// <param name="index">Index of the device parameter.</param>
        /// <param name="sub_index">Subindex of the device parameter.</param>
        /// <param name="data">The device paramneter value that has been read from the device ISDU.</param>
        /// <param name="e_param_request_state">The result of the parameter reading process.</param>
        /// <param name="error_code">If there is a negotiation, it identifies the error source.</param>
        /// <returns>Returns the result of Parameter_read function</returns>
        public E_SIW_RET Parameter_read(ushort port, ushort index, byte sub_index, ref byte[] data, ref IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state, ref ushort error_code)
        {
            return _parameter_exchange(port, true, index, sub_index, ref data, ref e_param_request_state, ref error_code);
        }

        /// <summary>
        /// Writes device parameters to the IO-Link device through ISDU channel.
        /// </summary>
        /// <param name="port">The port number that the device parameters will be written.</param>
        /// <param name="index">Index of the device parameter.</param>
        /// <param name="sub_index">Subindex of the device parameter.</param>
        /// <param name="data">The device paramneter value that will be written to the device ISDU.</param>
        /// <param name="e_param_request_state">The result of the parameter writing process.</param>
        /// <param name="error_code">If there is a negotiation, it identifies the error source.</param>
        /// <returns>Returns the result of Parameter_write function</returns>
        public E_SIW_RET Parameter_write(ushort port, ushort index, byte sub_index, byte[] data, ref IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state, ref ushort error_code)
        {
            // A null write buffer is rejected before any ISDU request is made.
            if (data != null)
            {
                return _parameter_exchange(port, false, index, sub_index, ref data, ref e_param_request_state, ref error_code);
            }
            else return E_SIW_RET.GENERAL_ERROR;
        }

        /// <summary>
        /// Process data configuration should be set if IO-Link compatible devices are connected to the IO-Link master.
        /// The LabVIEW framework is capable of setting the total process data stream length automatically 
        /// based on the IO-Link connected device configuration: e_pd_stream_config = 1 IO-Link masters run in automatic process 
        /// data configuration. The framework reads the devices (maximum) PD In and PD Out lengths from the status bytes and subtracts 
        /// one byte for system commands and PDStatus feature, if PDStatus is operating, devices (maximum) process data lengths are calculated 
        /// and set to the master. As a result the MF.PDInStreamLength and MF.PDOutStreamLength will be SAME as the sum of PD lengths of the 
        /// connected devices but the PD lengths of each port can still be different.
        /// 
        /// Another option is when the length of the process data stream needs to be bigger than the actual process data stream. 
        /// Some application programs require that the process data size should be bigger than the actual process data. 
        /// e.g. an application program always requests a fixed process data length of 32 bytes but the process data length of actual 
        /// IO-Link connected device is less than 32 bytes (e.g. processdatalength = 5 bytes). In such cases it is called manual configuration mode 
        /// and must be configured by the application program because the framework is just not aware of it. 
        /// In this case the content of the process data stream sent to the master will be zero except the actual IO-Link process data. 
        /// For a port with IO-Link connected device the process data will be the actual process data as supposed from the IO-Link attached device. 
        /// Another use-case for the manual configuration is in “read from the master mode” (e_pd_stream_config = 3). In this case, stream and 
        /// per-port process data lenghts and also per-port PDOffsets can be read from the IO-Link master. How the configuraiton mode effects the 
        /// process data stream and per port process can be fetched by LabVIEW framework V3.1.0 and greater are summerized as follows.
        ///
        ///   - AUTOMATIC MODE:
        ///
        ///     While in "automatic" mode, user defined "pd_in_stream_length"/"pd_out_stream_length" will be ignored 
        ///     and each port PD lenghts will be determined based on the connected devices PD lengths. Total PD 
        ///     stream length also will be set in the master based on its values (If i.b2Service_PDStatus_Supported == True ? (connected 
        ///     devcies PD lengths + 1byte for system commands and PD status in each port) : (connected devcies PD lengths + 
        ///     1byte for system commands for ports 1-8 and 2bytes for system commands for ports 9-12) ). Refer to example 
        ///     settings in the table below.
        ///
        ///   - MANUAL MODE:
        ///
        ///     While in "manual" mode,  user defined "pd_in_stream_length"/"pd_out_stream_length" will be used to independently adjust 
        ///     the length of total process data stream towards the master. Note there is no relation between these parameters and 
        ///     what input/output to be plugged to each port but they are compared with (content of pd_in_length/pd_out_length + 
        ///     protocol specific data rules) + (content of pd_in_offset/pd_out_offset). These parameters, for instance, can be used 
        ///     to adjust the desired PD process data stream length in Siemens PLC (Through PNIO) as  Siemens master adjusts it dynamically by
        ///     the connected device (e.g. for 32 byte PD steam length there are 128, 132, 136, 140, 144, 148, 152 and 158 bytes of process 
        ///     date towards the Siemens master for the same situation). Note that "pd_in_stream_length"/"pd_out_stream_length" must be selected 
        ///     in a range big enough to entirely contain the biggest LabVIEW application process data. Refer to example settings in the 
        ///     table below.
        ///   
        ///   - READ FROM THE MASTER MODE:
        ///
        ///     While in "read from the master" mode, there is no need for user to define "pd_in_stream_length"/"pd_out_stream_length", 
        ///     "pd_in_length"/"pd_out_length" and "pd_in_offset"/"pd_out_offset" as LabVIEW framework will read them directly from the 
        ///     master IO-Link. This is more relevant in cases where for example PD Offsets are different than LabVIEW application, 
        ///     in which case instead of swapping all ports from value 25->0, only two ports can be swapped. For instance for a master
        ///     combination only swapping ports 10 and 25 values, if it is possible, would result in 128 bytes of PD stream length 
        ///     (= PD stream length = [AUTO MODE]: connected device PD lengths + 1bytes of IO-Link command for each port or [MANUAL MODE]: 
        ///     content of pd_in_length + 1bytes of (IO-Link command + PD status) as total) instead of 576 bytes (within the Master Port->Swap feature).
        ///     While in "read from the master", the process data stream length will be read-only in the master.
        /// </summary>
        /// <param name="process_data_configuration">process data configuration feature structure to be able to set the master process data configuration</param>
        /// <returns>Returns the result of PD_configuration_set function</returns>
        public E_SIW_RET PD_configuration_set(Process_data_configuration process_data_configuration)
        {
            if (process_data_configuration != null)
            {
                IOL_enumerations.E_PDSTREAMCONFIG_MODE pd_stream_config = process_data_configuration.e_pd_stream_config;
                E_PDSTREAMCONFIG_MODE_t e_PDStreamConfigMode_t;
                switch (pd_stream_config)
                {
                    case IOL_enumerations.E_PDSTREAMCONFIG_MODE.AUTOMATIC:
                        e_PDStreamConfigMode_t = E_PDSTREAMCONFIG_MODE_t.AUTOMATIC;
                        break;
                    case IOL_enumerations.E_PDSTREAMCONFIG_MODE.MANUAL:
                        e_PDStreamConfigMode_t = E_PDSTREAMCONFIG_MODE_t.MANUAL;
                        break;
                    case IOL_enumerations.E_PDSTREAMCONFIG_MODE.READ_FROM_MASTER:
                        e_PDStreamConfigMode_t = E_PDSTREAMCONFIG_MODE_t.READFROMTHEMASTER;
                        break;
                    default:
                        e_PDStreamConfigMode_t = E_PDSTREAMCONFIG_MODE_t.AUTOMATIC;
                        break;
                }
                SerialInterface.PDStream_ConfigMode_Set(e_PDStreamConfigMode_t,
                    process_data_configuration.pd_in_stream_length, process_data_configuration.pd_out_stream_length,
                    process_data_configuration.pd_in_length, process_data_configuration.pd_out_length,
                    process_data_configuration.pd_in_offset, process_data_configuration.pd_out_offset);
                return E_SIW_RET.OK;
            }
            else return E_SIW_RET.GENERAL_ERROR;
        }

        /// <summary>
        /// Gets process data configuration settings from the master.
        /// </summary>
        /// <param name="process_data_configuration">process data configuration feature structure</param>
        /// <returns>Returns the result of PD_configuration_get function</returns>
        public E_SIW_RET PD_configuration_get(ref Process_data_configuration process_data_configuration)
        {
            if(SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                E_PDSTREAMCONFIG_MODE_t e_PDStreamConfigMode_t = E_PDSTREAMCONFIG_MODE_t.AUTOMATIC;
                ushort pd_in_stream_length = 0, pd_out_stream_length = 0;
                byte[] pd_in_length = new  byte[SerialInterface.MasterInfo.numOfPorts], pd_out_length = new byte[SerialInterface.MasterInfo.numOfPorts];
                ushort[] pd_in_offset = new ushort[SerialInterface.MasterInfo.numOfPorts], pd_out_offset = new ushort[SerialInterface.MasterInfo.numOfPorts];
                SerialInterface.PDStream_ConfigMode_Get(ref e_PDStreamConfigMode_t, ref pd_in_stream_length, ref pd_out_stream_length, ref pd_in_length, ref pd_out_length, ref pd_in_offset, ref pd_out_offset);

                IOL_enumerations.E_PDSTREAMCONFIG_MODE pd_stream;
                switch (e_PDStreamConfigMode_t)
                {
                    case E_PDSTREAMCONFIG_MODE_t.AUTOMATIC:
                        pd_stream = IOL_enumerations.E_PDSTREAMCONFIG_MODE.AUTOMATIC;
                        break;
                    case E_PDSTREAMCONFIG_MODE_t.READFROMTHEMASTER:
                        pd_stream = IOL_enumerations.E_PDSTREAMCONFIG_MODE.READ_FROM_MASTER;
                        break;
                    case E_PDSTREAMCONFIG_MODE_t.MANUAL:
                        pd_stream = IOL_enumerations.E_PDSTREAMCONFIG_MODE.MANUAL;
                        break;
                    default:
                        pd_stream = IOL_enumerations.E_PDSTREAMCONFIG_MODE.AUTOMATIC;
                        break;
                }

                process_data_configuration.e_pd_stream_config = pd_stream;
                process_data_configuration.pd_in_stream_length = pd_in_stream_length;
                process_data_configuration.pd_out_stream_length = pd_out_stream_length;
                process_data_configuration.pd_in_length = pd_in_length;
                process_data_configuration.pd_out_length = pd_out_length;
                process_data_configuration.pd_in_offset = pd_in_offset;
                process_data_configuration.pd_out_offset = pd_out_offset;
                return E_SIW_RET.OK;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Reads process data from the IO-Link device process data cyclice channel. Delay: 1 cycletime.
        /// </summary>
        /// <param name="port">The port number that the process data will be read.</param>
        /// <param name="b_pd_in_validity">The validity of the process data.</param>
        /// <param name="pd_in">The process data value that has been read from the device process data channel.</param>
        /// <returns>Returns the result of PD_in_get function</returns>
        public E_SIW_RET PD_in_get(ushort port, ref bool b_pd_in_validity, ref byte[] pd_in)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    ushort pd_in_length = 0;
                    SerialInterface.PD_In_Get(port, ref pd_in, ref pd_in_length);

                    //Get the process data validity
                    byte[] status_bytes = new byte[2];
                    bool b_ds_updated = false;
                    SerialInterface.StatusBytes_Get(port, ref status_bytes, ref b_ds_updated);
                    // Bit 0x10 set means the input data is invalid, so validity is the inverse of
                    // the bit.
                    b_pd_in_validity = (byte)(status_bytes[0] & 0x10) == 0 ? true : false;
                    return E_SIW_RET.OK;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Gets the process data output value currently stored in the windows process data channel.
        /// </summary>
        /// <param name="port">The port number that the process data output will be fetched from.</param>
        /// <param name="pd_out">The process data output value stored in the windows process data channel.</param>
        /// <returns>Returns the result of PD_out_get function</returns>
        public E_SIW_RET PD_out_get(ushort port, ref byte[] pd_out)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    ushort pd_out_length = 0;
                    SerialInterface.PD_Out_Get(port, ref pd_out, ref pd_out_length);
                    return E_SIW_RET.OK;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Reads the IQ input data of the port.
        /// </summary>
        /// <param name="port">The port number that the IQ input data will be read from.</param>
        /// <param name="iqData">The IQ input data.</param>
        /// <param name="iqLength">Length of the IQ input data.</param>
        /// <returns>Returns the result of IQ_in_get function</returns>
        public E_SIW_RET IQ_in_get(ushort port, ref byte[] iqData, ref ushort iqLength)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    SerialInterface.IQ_In_Get(port, ref iqData, ref iqLength);
                    return E_SIW_RET.OK;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Sets the IQ output data of the port.
        /// </summary>
        /// <param name="port">The port number that the IQ output data will be set for.</param>
        /// <param name="iqData">The IQ output data.</param>
        /// <returns>Returns the result of IQ_out_set function</returns>
        public E_SIW_RET IQ_out_set(ushort port, byte[] iqData)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    SerialInterface.IQ_Out_Set(port, iqData);
                    return E_SIW_RET.OK;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Gets the IQ output data of the port.
        /// </summary>
        /// <param name="port">The port number that the IQ output data will be fetched from.</param>
        /// <param name="iqData">The IQ output data.</param>
        /// <returns>Returns the result of IQ_out_get function</returns>
        public E_SIW_RET IQ_out_get(ushort port, ref byte[] iqData)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    SerialInterface.IQ_Out_Get(port, ref iqData);
                    return E_SIW_RET.OK;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Stores the process data value in the windows process data channel and sets the process data output validity. 
        /// The process data value is transmitted to the IO-Link device with the next available cycle time.
        /// </summary>
        /// <param name="port">The port number that the process data will be stored to the windows process data channel.</param>
        /// <param name="b_pd_out_validity">The validity of the process data output.</param>
        /// <param name="pd_out">The process data value that will be stored to the windows process data channel. 
        /// This value will later be transmitted to the IO-Link device.</param>
        /// <returns>Returns the result of PD_out_set function</returns>
        public E_SIW_RET PD_out_set(ushort port, bool b_pd_out_validity, byte[] pd_out)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    if (pd_out != null)
                        SerialInterface.PD_Out_Set(port, pd_out);
                    if (!b_pd_out_validity)
                    {
                        if (SerialInterface.MasterInfo.productName == "LTC DC2228A")
                        {
                            byte[] master_command = new byte[1] { 0x99 };
                            IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS;
                            ushort error_code = 0;
                            _parameter_exchange(port, false, (ushort)IOL_helper_methods.E_IOL_PREDEFINED_INDICES.DIRECT_PARAMETER_PAGE, 1, ref master_command, ref e_param_request_state, ref error_code);
                        }
                        else
                            SerialInterface.PD_Out_Invalid(port);
                    }
                    else if (SerialInterface.MasterInfo.productName == "LTC DC2228A")
                    {
                        byte[] master_command = new byte[1] { 0x98 };
                        IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS;
                        ushort error_code = 0;
                        _parameter_exchange(port, false, (ushort)IOL_helper_methods.E_IOL_PREDEFINED_INDICES.DIRECT_PARAMETER_PAGE, 1, ref master_command, ref e_param_request_state, ref error_code);
                    }
                    else
                        SerialInterface.PD_Out_Valid(port);
                    return E_SIW_RET.OK;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// The labview developer MUST check new event by calling Status_get function when b_new_event equals to true.
        /// </summary>
        /// <param name="port">The port number that the IO-Link device events will be fetched from.</param>
        /// <param name="iol_event">An array of IO-Link devcie events</param>
        /// <returns>Returns the result of Events_get function</returns>
        public E_SIW_RET Events_get(ushort port, ref Event[] iol_event)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    // Reading drains the queue, so each event is returned once. An empty queue
                    // yields null, not an empty array.
                    lock (_iol_events[port])
                    {
                        if (_iol_events[port].Count > 0)
                        {
                            iol_event = _iol_events[port].ToArray();
                            _iol_events[port].Clear();
                        }
                        else iol_event = null;
                    }
                    return E_SIW_RET.OK;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Acknowledges that event has been read, also clears the flagged bit of DataStorage Change, if any.
        /// </summary>
        /// <param name="port">The port number that the IO-Link device events will be acknowdlaged.</param>
        /// <returns>Returns the result of Events_acknowledge function</returns>
        public E_SIW_RET Events_acknowledge(ushort port)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    SerialInterface.Event_Acknowledge(port);
                    return E_SIW_RET.OK;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Retrieves IO-Link device datastorage from the LabVIEW V3.0.0 version SerialInterface wrapper. Reads data 
        /// from the attached device into the labview data memory manager. Stores the data on the memory and 
        /// can therefore be used for parameter optimization in the simulation.
        /// </summary>
        /// <param name="port">The port number that the IO-Link device datastorage will be fetched.</param>
        /// <param name="datastorage_buffer">The device datastorage</param>
        /// <param name="datastorage_length">Length of the datastorage</param>
        /// <param name="b_validity">Validity of the datastorage</param>
        /// <returns>Returns the result of Datastorage_get function</returns>
        public E_SIW_RET Datastorage_get(ushort port, ref byte[] datastorage_buffer, ref ushort datastorage_length, ref bool b_validity)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    SerialInterface.DataStorage[port].GetDS(ref datastorage_length, ref datastorage_buffer, ref b_validity);
                    return E_SIW_RET.OK;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Writes IO-Link device datastorage to the LabVIEW V3.0.0 version SerialInterface wrapper. 
        /// Writes the data from LabVIEW data memory manager to the attached device. Useful for parameterizing 
        /// devices in the simulation.
        /// This function is not ready, do not use it if you don't know what you are doing.
        /// </summary>
        /// <param name="port">The port number that the IO-Link device datastorage will be uploaded.</param>
        /// <param name="datastorage_buffer">The device datastorage to be uploaded</param>
        /// <param name="datastorage_length">Length of the device datastorage to be uploaded</param>
        /// <returns>Returns the result of Datastorage_set function</returns>
        public E_SIW_RET Datastorage_set(ushort port, byte[] datastorage_buffer, ushort datastorage_length)
        {
            // This always returns GENERAL_ERROR without contacting the device.
            return E_SIW_RET.GENERAL_ERROR;
        }

        /// <summary>
        /// This function clears the data storage at the given port.
        /// </summary>
        /// <param name="port">The port number that the IO-Link device datastorage will be cleared</param>
        /// <returns>Returns the result of Datastorage_clear function</returns>
        public E_SIW_RET Datastorage_clear(ushort port)
        {
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    SerialInterface.DS_Clear(port);
                    return E_SIW_RET.OK;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Reads the requested blob from the attached IO-Link device.
        /// </summary>
        /// <param name="port">The port number that the IO-Link device BLOB will be fetched from.</param>
        /// <param name="blob_id">The device BLOB ID that will be fetched from the device, reserved ID=0 means iolfw 
        /// burn content. For read direction the blob_id must not be positive.</param>
        /// <param name="blob">The device BLOB</param>
        /// <param name="blob_ret">The blob transfer result</param>
        /// <returns>Returns the result of ReadBlob function</returns>
        public E_SIW_RET ReadBlob(ushort port, Int16 blob_id, ref List<byte> blob, ref E_BLOB_RET blob_ret)
        {
            E_SIW_RET ret_val = E_SIW_RET.OK;
            blob_ret = E_BLOB_RET.OK;
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    byte[] status_bytes = new byte[2];
                    bool b_ds_updated = false;
                    SerialInterface.StatusBytes_Get(port, ref status_bytes, ref b_ds_updated);
                    // Blob and firmware transfers require no recorded fault and the operating bit
                    // 0x40. Otherwise DEVICE_NOT_IN_IOLINK is returned without touching the
                    // device.
                    if (_e_last_portfault[port] == IOL_enumerations.E_PORTFAULT.NOFAULT && (byte)(status_bytes[0] & 0x40) != 0)
                    {
                        blob_ret = _readBlob(port, blob_id, ref blob);
                        if (blob_ret != E_BLOB_RET.OK)
                            ret_val = E_SIW_RET.GENERAL_ERROR;
                    }
                    else ret_val = E_SIW_RET.DEVICE_NOT_IN_IOLINK;
                }
                else ret_val = E_SIW_RET.INVALID_PORT;
            }
            else ret_val = E_SIW_RET.MASTER_NOT_CONNECTED;
            return ret_val;
        }

        /// <summary>
        /// Writes the requested blob to the attached IO-Link device.
        /// </summary>
        /// <param name="port">The port number that the IO-Link device BLOB will be uploaded to.</param>
        /// <param name="blob_id">The device BLOB ID that will be uploaded to the device, reserved ID=0 means iolfw burn content.
        /// For write direction the blob_id must not be negative.</param>
        /// <param name="blob">The device BLOB</param>
        /// <param name="blob_ret">The blob transfer result</param>
        /// <returns>Returns the result of WriteBlob function</returns>
        public E_SIW_RET WriteBlob(ushort port, Int16 blob_id, List<byte> blob, ref E_BLOB_RET blob_ret)
        {
            E_SIW_RET ret_val = E_SIW_RET.OK;
            blob_ret = E_BLOB_RET.OK;
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    byte[] status_bytes = new byte[2];
                    bool b_ds_updated = false;
                    SerialInterface.StatusBytes_Get(port, ref status_bytes, ref b_ds_updated);
                    if (_e_last_portfault[port] == IOL_enumerations.E_PORTFAULT.NOFAULT && (byte)(status_bytes[0] & 0x40) != 0)
                    {
                        blob_ret = _writeBlob(port, blob_id, blob);
                        if (blob_ret != E_BLOB_RET.OK)
                            ret_val = E_SIW_RET.GENERAL_ERROR;
                    }
                    else ret_val = E_SIW_RET.DEVICE_NOT_IN_IOLINK;
                }
                else ret_val = E_SIW_RET.INVALID_PORT;
            }
            else ret_val = E_SIW_RET.MASTER_NOT_CONNECTED;
            return ret_val;
        }

        /// <summary>
        /// Upgrade the device firmware with a firmware file with the extension IOLFW. 
        /// </summary>
        /// <param name="port">The port number of the connected device that the firmware will be upgraded to.</param>
        /// <param name="iolfw_file_path">The .iolfw file path that will be used to upgrade the firmware. 
        /// This file is iodd compatible and made for firmware update purposes.</param>
        /// <param name="e_dfu_ret">Device Firmware Upgrade transfer result</param>
        /// <param name="e_blob_ret">The blob transfer result</param>
        /// <param name="password">Password to be used for firmware upgrade if it is required</param>
        /// <returns>Returns the result of Device_Firmware_upgrade function</returns>
        public E_SIW_RET Device_Firmware_upgrade(ushort port, string iolfw_file_path, ref E_DFU_RET e_dfu_ret, ref E_BLOB_RET e_blob_ret, string password = null)
        {
            E_SIW_RET ret_val = E_SIW_RET.OK;
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    byte[] status_bytes = new byte[2];
                    bool b_ds_updated = false;
                    SerialInterface.StatusBytes_Get(port, ref status_bytes, ref b_ds_updated);
                    if (_e_last_portfault[port] == IOL_enumerations.E_PORTFAULT.NOFAULT && (byte)(status_bytes[0] & 0x40) != 0)
                    {
                        e_dfu_ret = _device_Firmware_upgrade(port, iolfw_file_path, ref e_blob_ret, password);
                        if (e_dfu_ret != E_DFU_RET.OK)
                            ret_val = E_SIW_RET.GENERAL_ERROR;
                    }
                    else ret_val = E_SIW_RET.DEVICE_NOT_IN_IOLINK;
                }
                else ret_val = E_SIW_RET.INVALID_PORT;
            }
            else ret_val = E_SIW_RET.MASTER_NOT_CONNECTED;
            return ret_val;
        }

        /// <summary>
        /// Sets or resets the PD loopback mode of the IO-Link master ports. When this function is called with e_pdloopback_mode = 1, 
        /// the master sends back to the device exactly the same data that it has received from the IO-Link device through its 
        /// process data channel without any modifications. Therefore PC is able to directly overwrite process data IN without 
        /// communicating with the device. This feature is especially useful for setting sensor process data since the sensor 
        /// can only update its process data every at least one cycle time.
        /// </summary>
        /// <param name="port">The port number that PD loopback mode will be set.</param>
        /// <param name="e_pdloopback_mode">e_pdloopback_mode = INACTIVE; PD loopback mode is DEACTIVATED; 
        /// e_pdloopback_mode = ACTIVE; PD loopback mode is ACTIVATED;</param>
        /// <returns>Returns the result of PD_LoopbackMode_Set function</returns>
        public E_SIW_RET PD_LoopbackMode_Set(ushort port, IOL_enumerations.E_PDLOOPBACK_MODE e_pdloopback_mode)
        {
            // This call requires the master to be operating, not just connected, as LPvoltage_on
            // does.
            if (SerialInterface.IsOperating && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    // Any value other than INACTIVE is treated as ACTIVE.
                    E_PDLOOPBACK_MODE e = (e_pdloopback_mode == IOL_enumerations.E_PDLOOPBACK_MODE.INACTIVE) ? E_PDLOOPBACK_MODE.INACTIVE : E_PDLOOPBACK_MODE.ACTIVE;
                    if (SerialInterface.PD_LoopbackMode_Set(port, e))
                    {
                        return E_SIW_RET.OK;
                    }
                    return E_SIW_RET.GENERAL_ERROR;
                }
                return E_SIW_RET.INVALID_PORT;
            }
            return E_SIW_RET.MASTER_NOT_CONNECTED;
        }

        /// <summary>
        /// Configures the port specific IO-Link Device Communication (CQ) and Serial Interface (IQ) line modes at runtime. 
        /// The serial communication quality requirement options for the both M-Sequence communication between IO-Link 
        /// master and IO-Link devices (C/Q line) and short pulse communication between the master and IO-Link devices or 
        /// multi-drop IO-Link masters and IO-Link devices (IQ line) are set on a port by port basis through the managed 
        /// bus interface hardware (MBIH) bus over the IO-Link SPI+ daisy chain interface using a customized bit pattern 
        /// as defined in IEC61131-9 Edition 1.0, ANNEX B.5.1.1 data link layer specification and defined for SIO and 
        /// SIO-AR operating modes. Currently this function is only supported by peak performance hardware series of the 
        /// IO-Link master. Refer to these peak sections 'ComIQ' for more information about the IO-Link device 
        /// communication quality and serial interface configuration settings.
        /// </summary>
        /// <param name="port">The port number that the SIO configuration is intended to be set.</param>
        /// <param name="portCQSIOConfiguration">The desired SIO configuration to be set for the cq line</param>
        /// <param name="portIQSIOConfiguration">The desired SIO configuration to be set for the iq line</param>
        /// <param name="cqSioConfigurationStatus">The status of the cq SIO configuration. </param>
        /// <param name="iqSioConfigurationStatus">The status of the iq SIO configuration. </param>
        /// <returns>Returns the result of SIOConfiguration_set function</returns>
        public E_SIW_RET SIOConfiguration_set(ushort port, PortSIOConfiguration_t portCQSIOConfiguration, PortSIOConfiguration_t portIQSIOConfiguration,
            out E_SIO_CONFIGURATION_STATUS_t cqSioConfigurationStatus,
            out E_SIO_CONFIGURATION_STATUS_t iqSioConfigurationStatus)
        {
            E_SIW_RET retval = E_SIW_RET.GENERAL_ERROR;
            cqSioConfigurationStatus = E_SIO_CONFIGURATION_STATUS_t.NONE;
            iqSioConfigurationStatus = E_SIO_CONFIGURATION_STATUS_t.NONE;
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    if (SerialInterface.SIOConfiguration_Set(port, portCQSIOConfiguration, portIQSIOConfiguration, out cqSioConfigurationStatus, out iqSioConfigurationStatus))
                        retval = E_SIW_RET.OK;
                    else retval = E_SIW_RET.GENERAL_ERROR;
                }
                else retval = E_SIW_RET.INVALID_PORT;
            }
            else retval = E_SIW_RET.MASTER_NOT_CONNECTED;
            return retval;
        }

        /// <summary>
        /// Gets port specific SIO configurations through the managed bus interface hardware (MBIH) bus.
        /// </summary>
        /// <param name="port">The port number that the SIO configuration options are intended to be fetched.</param>
        /// <param name="portCQSIOConfiguration">The CQ SIO configurations configured on the master port.</param>
        /// <param name="portIQSIOConfiguration">The IQ SIO configurations configured on the master port.</param>
        /// <returns>Returns the result of SIOConfiguration_get function</returns>
        public E_SIW_RET SIOConfiguration_get(ushort port, ref PortSIOConfiguration_t portCQSIOConfiguration, ref PortSIOConfiguration_t portIQSIOConfiguration)
        {
            E_SIW_RET retval = E_SIW_RET.GENERAL_ERROR;
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    if (SerialInterface.SIOConfiguration_Get(port, ref portCQSIOConfiguration, ref portIQSIOConfiguration))
                        retval = E_SIW_RET.OK;
                    else retval = E_SIW_RET.GENERAL_ERROR;
                }
                else retval = E_SIW_RET.INVALID_PORT;
            }
            else retval = E_SIW_RET.MASTER_NOT_CONNECTED;
            return retval;
        }

        /// <summary>
        /// Gets the port specific SIO configuration capabilities from the master through the managed bus interface hardware (MBIH) bus. 
        /// </summary>
        /// <param name="port">The port number that the SIO configuration capabilities will be fetched for</param>
        /// <param name="supportedCQSIOOptions">Supported SIO configuration options for the cq line</param>
        /// <param name="supportedIQSIOOptions">Supported SIO configuration options for the iq line</param>
        /// <returns>Returns the result of SupportedSIOConfigurations_get function</returns>
        public E_SIW_RET SupportedSIOConfigurations_get(ushort port,
            ref SupportedSIOOptions_t supportedCQSIOOptions,
            ref SupportedSIOOptions_t supportedIQSIOOptions)
        {
            E_SIW_RET retval = E_SIW_RET.GENERAL_ERROR;
            if (SerialInterface.IsConnected && !SerialInterface.Is_ConnectionDisconnected())
            {
                if (port < SerialInterface.MasterInfo.numOfPorts)
                {
                    if (SerialInterface.SupportedSIOConfigurations_Get(port, ref supportedCQSIOOptions, ref supportedIQSIOOptions))
                        retval = E_SIW_RET.OK;
                    else retval = E_SIW_RET.GENERAL_ERROR;
                }
                else retval = E_SIW_RET.INVALID_PORT;
            }
            else retval = E_SIW_RET.MASTER_NOT_CONNECTED;
            return retval;
        }
        #endregion public_functions
    }
}
