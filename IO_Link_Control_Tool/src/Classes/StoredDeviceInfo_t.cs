using System;
using SolvoTra.ControlTool.SDK.Enumerations;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// MThis class defines the information of an IODD to be stored in the connection manager.
    /// </summary>
    [Serializable]
    public sealed class StoredDeviceInfo_t
    {
        #region Public Properties

        /// <summary>
        /// Vendor Id
        /// </summary>
        /// <remarks>
        /// Vendor ID of the current device.
        /// </remarks>
        public ushort VendorId { get; set; }

        /// <summary>
        /// Device Id
        /// </summary>
        /// <remarks>
        /// Device ID of the current device.
        /// </remarks>
        public uint DeviceId { get; set; }

        /// <summary>
        /// Product Id
        /// </summary>
        /// <remarks>
        /// Product ID of the current device.
        /// </remarks>
        public string ProductId { get; set; }

        /// <summary>
        /// IO-Link revision
        /// </summary>
        /// <remarks>
        /// The IO-Link revision currently in use.
        /// </remarks>
        public IOLinkRevision Revision { get; set; }

        #endregion
    }
}
