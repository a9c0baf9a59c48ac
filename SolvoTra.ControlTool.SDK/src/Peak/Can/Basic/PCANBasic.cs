/*
 * Declares P/Invoke entry points into PCANBasic.dll for opening and closing a channel, setting its
 * acceptance filter, and reading and writing single CAN frames. Nothing here throws: each call
 * returns a TPCANStatus, which the caller has to check itself.
 */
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
  }

  /// <summary>
  /// Represents a PCAN status/error code
  /// </summary>
  [Flags]
  public enum TPCANStatus : uint
  {
    PCAN_ERROR_OK = 0x00000,
    /// <summary>
    /// CAN_Read returns this code when no frame is waiting, so a poll that gets it found an empty
    /// queue rather than a fault.
    /// </summary>
    PCAN_ERROR_QRCVEMPTY = 0x00020,
  }

  /// <summary>
  /// Imports of the PCAN-Basic driver DLL (PCANBasic.dll): the calls SI makes.
  /// </summary>
  public static class PCANBasic
  {
    private const string DllName = "PCANBasic.dll";

    /// <summary>
    /// The marshalling sizes match the C signature: the baud-rate value is passed as 16 bits and
    /// the hardware type as one byte.
    /// </summary>
    [DllImport(DllName, EntryPoint = "CAN_Initialize")]
    public static extern TPCANStatus Initialize(
        [MarshalAs(UnmanagedType.U2)] UInt16 Channel,
        [MarshalAs(UnmanagedType.U2)] TPCANBaudrate Btr0Btr1,
        [MarshalAs(UnmanagedType.U1)] TPCANType HwType,
        UInt32 IOPort,
        UInt16 Interrupt);

    [DllImport(DllName, EntryPoint = "CAN_Uninitialize")]
    public static extern TPCANStatus Uninitialize([MarshalAs(UnmanagedType.U2)] UInt16 Channel);

    /// <summary>
    /// Frames with ids from FromID through ToID pass the filter, and Mode says whether those ids
    /// are standard or extended.
    /// </summary>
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
