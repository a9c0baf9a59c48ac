using SolvoTra.ControlTool.SDK.Types;

namespace SolvoTra.ControlTool.SDK.Interfaces
{
    /// <summary>
    /// The parameter services of one port as the ISDU handler calls them; each call goes to the
    /// master with this port's number.
    /// </summary>
    public interface IPortHandler
    {
        Result_t ReadParameter(ushort index, byte subindex, out byte[] data, out ushort errorCode);

        Result_t WriteParameter(ushort index, byte subindex, byte[] data, out ushort errorCode);
    }

    /// <summary>
    /// An ISDU read or write of one parameter.
    /// </summary>
    public interface IIsduRequest
    {
        ushort Index { get; }

        byte Subindex { get; }

        /// <summary>
        /// The element of the view the request was made for, if any.
        /// </summary>
        object OriginalElement { get; }
    }

    /// <summary>
    /// The answer to an ISDU request. ErrorCode and AdditionalErrorCode hold a negative answer
    /// of the device.
    /// </summary>
    public interface IIsduResponse
    {
        IIsduRequest IsduRequest { get; }

        bool IsRequestFinished { get; }

        bool IsSuccess { get; }

        byte[] Data { get; }

        byte ErrorCode { get; }

        byte AdditionalErrorCode { get; }

        string ErrorMessage { get; }
    }

    /// <summary>
    /// Issues ISDU requests to the device of a port. Callers issue them through IsduHandler_t
    /// itself, so the interface names no member.
    /// </summary>
    public interface IIsduHandler
    {
    }

    /// <summary>
    /// A port as the app shows it (MasterPortUserControl). No caller reads a port through it, so
    /// it names no member.
    /// </summary>
    public interface IPortDescriptor
    {
    }

    /// <summary>
    /// The masters a master plugin is for; a null MasterId means every master of the vendor.
    /// </summary>
    public interface IMasterPluginType
    {
        ushort VendorId { get; }

        uint? MasterId { get; }
    }

    /// <summary>
    /// The app's log as plugins write to it.
    /// </summary>
    public interface ILogger
    {
        void LogError(string message);
    }
}
