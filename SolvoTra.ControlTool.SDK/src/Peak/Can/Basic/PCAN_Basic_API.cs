using System;
using System.Runtime.InteropServices;

namespace SolvoTra.Peak.Can.Basic
{
  #region Structures and Enum's

  #region Enumerations
  /// <summary>
  /// Represents a PCAN message
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct TPCANMsg
  {
    /// <summary>
    /// 11/29 bit code
    /// </summary>
    public uint ID;                    

    /// <summary>
    /// Type of the message
    /// </summary>
    [MarshalAs(UnmanagedType.U1)]
    public TPCANMessageType MSGTYPE;   

    /// <summary>
    /// Data Length Code of the message (0..8)
    /// </summary>
    public byte LEN;

    /// <summary>
    /// Data of the message (DATA[0]..DATA[7])
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public byte[] DATA;                
  }

  /// <summary>
  /// Represents a timestamp of a received PCAN message
  /// Total Microseconds = micros + 1000 * millis + 0x100000000 * 1000 * millis_overflow
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct TPCANTimestamp
  {
    /// <summary>
    /// Base-value: milliseconds: 0.. 2^32-1
    /// </summary>
    public uint millis;
    /// <summary>
    /// Roll-arounds of millis
    /// </summary>
    public ushort millis_overflow;
    /// <summary>
    /// Microseconds: 0..999
    /// </summary>
    public ushort micros;
  }

  /// <summary>
  /// Represents a PCAN message from a FD capable hardware
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct TPCANMsgFD
  {
    /// <summary>
    /// 11/29 bit code
    /// </summary>
    public uint ID;                    

    /// <summary>
    /// Type of the message
    /// </summary>
    [MarshalAs(UnmanagedType.U1)]
    public TPCANMessageType MSGTYPE;   

    /// <summary>
    /// Data Length Code of the message (0..15)
    /// </summary>
    public byte DLC;

    /// <summary>
    /// Data of the message (DATA[0]..DATA[63])
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] DATA;                
  }

  /// <summary>
  /// Represents the type of a non plug-and-play PCAN hardware
  /// </summary>
  public enum TPCANType : byte
  {
    /// <summary>
    /// PCAN-ISA 82C200
    /// </summary>
    PCAN_TYPE_ISA = 0x01,

    /// <summary>
    /// PCAN-ISA SJA1000
    /// </summary>
    PCAN_TYPE_ISA_SJA = 0x09,

    /// <summary>
    /// PCAN-ISA PHYTEC
    /// </summary>
    PCAN_TYPE_ISA_PHYTEC = 0x04,

    /// <summary>
    /// PCAN-Dongle 82C200
    /// </summary>
    PCAN_TYPE_DNG = 0x02,

    /// <summary>
    /// PCAN-Dongle EPP 82C200
    /// </summary>
    PCAN_TYPE_DNG_EPP = 0x03,

    /// <summary>
    /// PCAN-Dongle SJA1000
    /// </summary>
    PCAN_TYPE_DNG_SJA = 0x05,

    /// <summary>
    /// PCAN-Dongle EPP SJA1000
    /// </summary>
    PCAN_TYPE_DNG_SJA_EPP = 0x06
  }

  /// <summary>
  /// Represents the message filter modes of a PCAN channel
  /// </summary>
  public enum TPCANMode : byte
  {
    /// <summary>
    /// Standard
    /// </summary>
    PCAN_MODE_STANDARD = 0x00,

    /// <summary>
    /// Extended
    /// </summary>
    PCAN_MODE_EXTENDED = 0x02
  }

  /// <summary>
  /// Represents PCAN baudrates
  /// </summary>
  public enum TPCANBaudrate : ushort
  {
    /// <summary>
    /// 1 MBit/sec
    /// </summary>
    PCAN_BAUD_1M = 0x0014,

    /// <summary>
    /// 800 kBit/sec
    /// </summary>
    PCAN_BAUD_800K = 0x0016,

    /// <summary>
    /// 500 kBit/sec
    /// </summary>
    PCAN_BAUD_500K = 0x001C,

    /// <summary>
    /// 250 kBit/sec
    /// </summary>
    PCAN_BAUD_250K = 0x011C,

    /// <summary>
    /// 125 kBit/sec
    /// </summary>
    PCAN_BAUD_125K = 0x031C,

    /// <summary>
    /// 100 kBit/sec
    /// </summary>
    PCAN_BAUD_100K = 0x432F,

    /// <summary>
    /// 95,238 kBit/sec
    /// </summary>
    PCAN_BAUD_95K = 0xC34E,

    /// <summary>
    /// 83,333 kBit/sec
    /// </summary>
    PCAN_BAUD_83K = 0x852B,

    /// <summary>
    /// 50 kBit/sec
    /// </summary>
    PCAN_BAUD_50K = 0x472F,

    /// <summary>
    /// 47,619 kBit/sec
    /// </summary>
    PCAN_BAUD_47K = 0x1414,

    /// <summary>
    /// 33,333 Kbit/sec
    /// </summary>
    PCAN_BAUD_33K = 0x8B2F,

    /// <summary>
    /// 20 kBit/sec
    /// </summary>
    PCAN_BAUD_20K = 0x532F,

    /// <summary>
    /// 10 kBit/sec
    /// </summary>
    PCAN_BAUD_10K = 0x672F,

    /// <summary>
    /// 5 kBit/sec
    /// </summary>
    PCAN_BAUD_5K = 0x7F7F,
  }
  #endregion

  #endregion
}
