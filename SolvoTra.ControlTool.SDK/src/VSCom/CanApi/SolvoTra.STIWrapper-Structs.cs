using System;

namespace SolvoTra.VSCom.CanApi
{
    #region Structure definitions
    /// <summary>
    /// Defines the structure of the CAN-API version.
    /// </summary>
    public struct VSCAN_API_VERSION
    {
        /// <summary>
        /// The fields are read in declaration order, so with Major 1, Minor 2 and SubMinor 3 the
        /// version is 1.2.3.
        /// </summary>
        public byte Major;
        public byte Minor;
        public byte SubMinor;
    }
    /// <summary>
    /// Defines the CAN baudrate register structure.
    /// </summary>
    public struct VSCAN_BTR
    {
        public byte Btr0;
        public byte Btr1;
    }
    /// <summary>
    /// Acceptance filter built from a code value and a mask, both 32 bits wide.
    /// </summary>
    public struct VSCAN_CODE_MASK
    {
        public uint Code;
        public uint Mask;
    }
    /// <summary>
    /// Defines the hardware info structure.
    /// </summary>
    public struct VSCAN_HWPARAM
    {
        public UInt32 SerialNr;
        public byte HwVersion;
        public byte SwVersion;
        public byte HwType;
    }
    /// <summary>
    /// Defines the CAN message structure.
    /// </summary>
    public struct VSCAN_MSG
    {
        public UInt32 Id;
        public byte Size;
        /// <summary>
        /// The array is marshalled as exactly 8 inline bytes. Data must be allocated with length 8
        /// before marshalling, and Size gives how many of those bytes are valid.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray,
            SizeConst = 8)]
        public byte[] Data;
        public byte Flags;
        public UInt16 TimeStamp;
    }
    #endregion
}
