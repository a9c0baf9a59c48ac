using System;
using System.Runtime.InteropServices;

namespace SolvoTra.Peak.Can.Basic
{
  /// <summary>
  /// Represents the type of a PCAN message
  /// </summary>
  [Flags]
  public enum TPCANMessageType : byte
  {
    PCAN_MESSAGE_STANDARD = 0x00,
    PCAN_MESSAGE_RTR = 0x01,
    PCAN_MESSAGE_EXTENDED = 0x02,
  }

  /// <summary>
  /// Represents a PCAN status/error code
  /// </summary>
  [Flags]
  public enum TPCANStatus : uint
  {
    PCAN_ERROR_OK = 0x00000,
    PCAN_ERROR_XMTFULL = 0x00001,
    PCAN_ERROR_OVERRUN = 0x00002,
    PCAN_ERROR_BUSLIGHT = 0x00004,
    PCAN_ERROR_BUSHEAVY = 0x00008,
    PCAN_ERROR_BUSOFF = 0x00010,
    PCAN_ERROR_QRCVEMPTY = 0x00020,
    PCAN_ERROR_QOVERRUN = 0x00040,
    PCAN_ERROR_QXMTFULL = 0x00080,
    PCAN_ERROR_INITIALIZE = 0x04000,
  }

  /// <summary>
  /// Imports of the PCAN-Basic driver DLL (PCANBasic.dll): the calls SI makes.
  /// </summary>
  public static class PCANBasic
  {
    private const string DllName = "PCANBasic.dll";

    [DllImport(DllName, EntryPoint = "CAN_Initialize")]
    public static extern TPCANStatus Initialize(
        [MarshalAs(UnmanagedType.U2)] UInt16 Channel,
        [MarshalAs(UnmanagedType.U2)] TPCANBaudrate Btr0Btr1,
        [MarshalAs(UnmanagedType.U1)] TPCANType HwType,
        UInt32 IOPort,
        UInt16 Interrupt);

    [DllImport(DllName, EntryPoint = "CAN_Uninitialize")]
    public static extern TPCANStatus Uninitialize([MarshalAs(UnmanagedType.U2)] UInt16 Channel);

    [DllImport(DllName, EntryPoint = "CAN_FilterMessages")]
    public static extern TPCANStatus FilterMessages(
        [MarshalAs(UnmanagedType.U2)] UInt16 Channel,
        UInt32 FromID,
        UInt32 ToID,
        [MarshalAs(UnmanagedType.U1)] TPCANMode Mode);

    [DllImport(DllName, EntryPoint = "CAN_Read")]
    public static extern TPCANStatus Read(
        [MarshalAs(UnmanagedType.U2)] UInt16 Channel,
        out TPCANMsg MessageBuffer,
        out TPCANTimestamp TimestampBuffer);

    [DllImport(DllName, EntryPoint = "CAN_Write")]
    public static extern TPCANStatus Write(
        [MarshalAs(UnmanagedType.U2)] UInt16 Channel,
        ref TPCANMsg MessageBuffer);
  }
}
