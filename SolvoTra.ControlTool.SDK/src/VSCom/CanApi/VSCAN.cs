/*
 * Wraps one VSCAN device handle in an instance. Open has to run first, because it stores the
 * handle that every later call passes on. Each handle call goes through Check, which turns a
 * negative DLL status into a VSCANException naming the call. SetDebug and SetDebugMode take no
 * handle and are not checked.
 */
using System;
using System.Runtime.InteropServices;

namespace SolvoTra.VSCom.CanApi
{
    public static class Constants
    {
        public const byte VSCAN_FLAGS_STANDARD = 1;
    }

    /// <summary>
    /// Imports of the VSCAN driver DLL (vs_can_api.dll) with the calls SI makes; a failing call
    /// throws a VSCANException.
    /// </summary>
    public class VSCAN
    {
        private const string DllName = "vs_can_api.dll";

        private const int VSCAN_ERR_OK = 0;
        private const int VSCAN_IOCTL_SET_SPEED = 4;
        private const int VSCAN_IOCTL_SET_ACC_CODE_MASK = 7;
        private const int VSCAN_IOCTL_SET_BLOCKING_READ = 9;
        private const int VSCAN_IOCTL_SET_FILTER_MODE = 10;

        /// <summary>
        /// Stays 0 until Open runs. Open stores the DLL's return value before checking it, so after
        /// a failed Open this field holds the negative error code.
        /// </summary>
        private int _handle;

        [DllImport(DllName)] private static extern int VSCAN_Open(string SerialNr, uint Mode);
        [DllImport(DllName)] private static extern int VSCAN_Close(int Handle);
        [DllImport(DllName)] private static extern int VSCAN_Ioctl(int Handle, uint Ioctl, IntPtr Param);
        [DllImport(DllName)] private static extern int VSCAN_Ioctl(int Handle, uint Ioctl, ref VSCAN_CODE_MASK Param);
        [DllImport(DllName)] private static extern int VSCAN_Flush(int Handle);
        [DllImport(DllName)] private static extern int VSCAN_Write(int Handle, [In] VSCAN_MSG[] Buf, uint Size, ref uint Written);
        [DllImport(DllName)] private static extern int VSCAN_Read(int Handle, [In, Out] VSCAN_MSG[] Buf, uint Size, ref uint Read);
        [DllImport(DllName)] private static extern void VSCAN_SetDebug(int Level);
        [DllImport(DllName)] private static extern void VSCAN_SetDebugMode(int Mode);

        /// <summary>
        /// Only negative statuses count as failures, so 0 and positive values pass. For example, a
        /// status of -3 from Open throws "Open failed: -3".
        /// </summary>
        private static void Check(int status, string call)
        {
            if (status < VSCAN_ERR_OK)
                throw new VSCANException(call + " failed: " + status);
        }

        public void SetDebug(int level) { VSCAN_SetDebug(level); }

        public void SetDebugMode(int mode) { VSCAN_SetDebugMode(mode); }

        /// <summary>
        /// The open handle doubles as the status, which is why it is checked like any other return
        /// value.
        /// </summary>
        public void Open(string serialNr, uint mode)
        {
            _handle = VSCAN_Open(serialNr, mode);
            Check(_handle, "Open");
        }

        public void Close() { Check(VSCAN_Close(_handle), "Close"); }

        /// <summary>
        /// The number itself is carried in the pointer-sized parameter, and no memory is pointed
        /// to. The code-mask overload instead passes its struct by reference.
        /// </summary>
        public void SetSpeed(int speed) { Check(VSCAN_Ioctl(_handle, VSCAN_IOCTL_SET_SPEED, new IntPtr(speed)), "SetSpeed"); }

        public void SetACCCodeMask(VSCAN_CODE_MASK codeMask) { Check(VSCAN_Ioctl(_handle, VSCAN_IOCTL_SET_ACC_CODE_MASK, ref codeMask), "SetACCCodeMask"); }

        public void SetFilterMode(int mode) { Check(VSCAN_Ioctl(_handle, VSCAN_IOCTL_SET_FILTER_MODE, new IntPtr(mode)), "SetFilterMode"); }

        public void SetBlockingRead(int mode) { Check(VSCAN_Ioctl(_handle, VSCAN_IOCTL_SET_BLOCKING_READ, new IntPtr(mode)), "SetBlockingRead"); }

        /// <summary>
        /// count is how many entries of messages to send, and written receives how many the DLL
        /// actually sent.
        /// </summary>
        public void Write(VSCAN_MSG[] messages, uint count, ref uint written) { Check(VSCAN_Write(_handle, messages, count, ref written), "Write"); }

        public void Flush() { Check(VSCAN_Flush(_handle), "Flush"); }

        /// <summary>
        /// The [In, Out] marshalling fills the caller's array in place, and read receives how many
        /// entries hold received frames.
        /// </summary>
        public void Read(ref VSCAN_MSG[] messages, uint count, ref uint read) { Check(VSCAN_Read(_handle, messages, count, ref read), "Read"); }
    }
}
