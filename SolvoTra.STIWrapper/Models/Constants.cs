/*
 * Holds shared numeric constants: a vendor ID and the default master ID.
 */
namespace SolvoTra.STIWrapper.Models
{
    internal static class Constants
    {
        public const ushort SolvoTraVendorId = 0x286;
        public const ushort DefaultMasterId = 0;
    }
}
