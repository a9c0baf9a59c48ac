/*
 * Defines byte-sized serializable enums for the digital input and output settings of a port in SIO
 * mode, plus a flags enum that reports which settings were rejected. Most enums give second names
 * to existing numbers, so PULLUP equals NPN, both being 1.
 */
using System;
using System.CodeDom;

namespace SolvoTra.SerialInterface
{
    #region IOSC classes
    [Serializable]
    public enum E_DI_MODE_t: byte
    {
        PNP=0,NPN,FLOATING,NOT_APPLICABLE,
        PULLDOWN=PNP,PULLUP=NPN,PUSHPULL=FLOATING
    }
    [Serializable]
    public enum E_DI_THRESHOLD_t : byte
    {
        /// <summary>
        /// NOT_APPLICABLE is set to 3 explicitly, so the value 2 has no name.
        /// </summary>
        TYPE_1=0,TYPE_2_3,NOT_APPLICABLE=3,
        FIX=TYPE_1,FLEX=TYPE_2_3
    }
    [Serializable]
    public enum E_DI_CURRENT_STRENGTH_t : byte
    {
        HIGH=0,SMALL,VERY_SMALL,NOT_APPLICABLE,
        MILLAMPERE_20=HIGH,MILLAMPERE_15=SMALL,MILLAMPERE_2=VERY_SMALL
    }
    [Serializable]
    public enum E_DO_MODE_t : byte
    {
        PUSHPULL=0,PNP,NPN,NOT_APPLICABLE,
        HIGHSIDE=PNP,LOWSIDE=NPN
    }
    [Serializable]
    public enum E_DO_SLOPE_t : byte
    {
        SLOW=0,FAST,NOT_APPLICABLE=3,
        STANDARD=SLOW,STEEP=FAST
    }
    /// <summary>
    /// Bits combine: 0x05 means both DI mode and DI threshold were invalid, and 0x80 marks success.
    /// </summary>
    [Serializable]
    [FlagsAttribute]
    public enum E_SIO_CONFIGURATION_STATUS_t : byte
    {
        NONE = 0x00,
        CLEARED = NONE,
        DI_MODE_INVALID = 0x01,
        DI_CURRENT_STRENGTH_INVALID = 0x02, 
        DI_THRESHOLD_INVALID = 0x04,
        DO_MODE_INVALID = 0x10,
        DO_SLOPE_INVALID = 0x20,
        SUCCESS = 0x80,
    }
    #endregion
}
