/*
 * Maps instruction names to 32-bit unsigned codes for SIO configuration and firmware update.
 */
namespace SolvoTra.STIWrapper.Models
{
    internal enum Instruction : uint
    {
          SupportedSIOConfigurationsGet = 0x00008001,
          SIOConfigurationGet = 0x00008002,
          SIOConfigurationSet = 0x00008003,
          FirmwareUpdate = 0xFFFF0000,
    }
}
