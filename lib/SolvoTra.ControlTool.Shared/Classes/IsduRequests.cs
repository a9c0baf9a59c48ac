using System;
using SolvoTra.ControlTool.SDK.Interfaces;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IOLink.IODD.Types;

namespace SolvoTra.ControlTool.Shared.Classes
{
    /// <summary>
    /// An ISDU read of a parameter, of an element of the view or of an index and subindex typed
    /// by hand (subindex 0 reads the whole variable).
    /// </summary>
    public class ReadRequest_t : IIsduRequest
    {
        public ReadRequest_t(ushort index, byte subindex = 0)
        {
            Index = index;
            Subindex = subindex;
        }

        /// <summary>
        /// An item the device reads only as part of its record or array is read with the whole
        /// variable.
        /// </summary>
        public ReadRequest_t(ElementBase_t element)
            : this(element?.GetIndex() ?? throw new ArgumentNullException(nameof(element)), RequestSubindex(element))
        {
            OriginalElement = element;
        }

        public ushort Index { get; }

        public byte Subindex { get; }

        public object OriginalElement { get; }

        internal static byte RequestSubindex(ElementBase_t element)
        {
            return element is ParameterElement_t parameter && parameter.SubindexAccessDenied ? (byte)0 : element.GetSubindex();
        }

        public override string ToString() => $"Read index 0x{Index:X4}, subindex 0x{Subindex:X2}";
    }

    /// <summary>
    /// An ISDU write: the value an element holds, or octets typed by hand. The data is taken
    /// when the request is made.
    /// </summary>
    public class WriteRequest_t : IIsduRequest
    {
        public WriteRequest_t(ushort index, byte subindex, byte[] data)
        {
            Index = index;
            Subindex = subindex;
            Data = data;
        }

        /// <summary>
        /// An item the device writes only as part of its record or array writes the whole
        /// record or array it belongs to; null data means the value is not known.
        /// </summary>
        public WriteRequest_t(ElementBase_t element)
            : this(element?.GetIndex() ?? throw new ArgumentNullException(nameof(element)), ReadRequest_t.RequestSubindex(element), ElementData(element))
        {
            OriginalElement = element;
        }

        public ushort Index { get; }

        public byte Subindex { get; }

        public byte[] Data { get; }

        public object OriginalElement { get; }

        private static byte[] ElementData(ElementBase_t element)
        {
            if (element is ParameterElement_t parameter && parameter.SubindexAccessDenied)
                return parameter.ParameterBase?.Variable?.GetRawData();
            return element.GetData();
        }

        public override string ToString()
        {
            var data = Data == null ? "none" : BitConverter.ToString(Data).Replace('-', ' ');
            return $"Write index 0x{Index:X4}, subindex 0x{Subindex:X2}, data: {data}";
        }
    }

    /// <summary>
    /// A system command written to the device's system command variable (index 2).
    /// </summary>
    public class SystemCommandWriteRequest_t : WriteRequest_t
    {
        public const ushort SystemCommandIndex = 0x0002;

        public SystemCommandWriteRequest_t(StandardSystemCommands command)
            : base(SystemCommandIndex, 0, new[] { (byte)command })
        {
            _command = command;
        }

        private readonly StandardSystemCommands _command;

        public override string ToString() => $"System command {_command} (0x{(byte)_command:X2})";
    }

    /// <summary>
    /// The read or write of an element of the view: a button writes its value, every other
    /// element its parameter.
    /// </summary>
    public static class RequestFactory
    {
        public static IIsduRequest CreateReadRequest(ElementBase_t element) => new ReadRequest_t(element);

        public static IIsduRequest CreateWriteRequest(ElementBase_t element) => new WriteRequest_t(element);
    }
}
