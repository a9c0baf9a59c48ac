using System;
using SolvoTra.ControlTool.SDK.Interfaces;

namespace SolvoTra.Plugins.SIOConfiguration.Models
{
    /// <summary>
    /// The masters the SIO configuration plugin serves: every master of the SolvoTra vendor id.
    /// </summary>
    [Serializable]
    internal class PluginDescriptor_t : IMasterPluginType
    {
        public const ushort SolvotraVendorId = 0x0286;

        public ushort VendorId { get { return SolvotraVendorId; } }

        /// <summary>
        /// Null MasterId, while VendorId is set.
        /// </summary>
        public uint? MasterId { get { return null; } }
    }
}
