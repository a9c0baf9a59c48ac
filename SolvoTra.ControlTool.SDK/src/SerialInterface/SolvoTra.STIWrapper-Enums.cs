using System.Management;

namespace SolvoTra.SerialInterface
{
    #region Enums
    /// <summary>
    /// The 3 sensor types available on the digital inputs (screw terminals)
    /// </summary>
    public enum E_SIO_DI_SENSORTYPE_t : int
    {
        /// <summary>
        /// This property indicates, that all digital inputs (screw terminals) are configured as PNP switch type 1
        /// </summary>
        PNP_TYPE1 = 0x00,

        /// <summary>
        /// This property indicates, that all digital inputs (screw terminals) are configured as PNP switch type 3
        /// </summary>
        PNP_TYPE3 = 0x01,

        /// <summary>
        /// This property indicates, that all digital inputs (screw terminals) are configured as NPN switch
        /// </summary>
        NPN = 0x02,
    }

    /// <summary>
    /// The 2 sensor types available on the digital outputs (electromagnetic relays)
    /// </summary>
    public enum E_SIO_DO_SENSORTYPE_t : int
    {
        /// <summary>
        /// This property indicates, that all digital outputs are configured as PNP electromagnetic relays
        /// </summary>
        PNP = 0x00,

        /// <summary>
        /// This property indicates, that all digital outputs are configured as NPN electromagnetic relays
        /// </summary>
        NPN = 0x01,
    }
    #endregion
    /// <summary>
    /// Internal status codes stored as a byte, numbered implicitly from zero. OK is 0, ERROR is 1
    /// and INVALID_PORT_NUMBER is 2, so adding or reordering members changes the values of those
    /// that follow.
    /// </summary>
    enum E_STI_STATUS_CODE_t : byte
    {
        /// <summary>
        /// Zero means success, and so does a default-initialised value of this enum.
        /// </summary>
        OK,
        ERROR,
        INVALID_PORT_NUMBER,
    };
}
