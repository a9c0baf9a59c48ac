// Stand-in for the NModbus4 package (not served by the registry): the members the app's
// ModbusControl calls (SerialPortAdapter, ModbusSerialMaster.CreateAscii, ReadHoldingRegisters,
// ReadInputRegisters, ReadInputRegistersAsync, WriteMultipleRegisters), in the package's
// namespaces. It speaks Modbus ASCII over the SerialPort it is given: ':' , the frame's bytes as
// two hex digits each (slave address, function code, data, LRC), CR LF. An exception response
// raises SlaveException; a device that doesn't answer, a TimeoutException.
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading.Tasks;
using Modbus.Serial;

namespace Modbus
{
    /// <summary>
    /// An exception response of a slave: the function code with its top bit set, and a code.
    /// </summary>
    public class SlaveException : Exception
    {
        public SlaveException(byte functionCode, byte slaveExceptionCode)
            : base($"The slave answered function code {functionCode & 0x7F} with exception code {slaveExceptionCode}.")
        {
            FunctionCode = functionCode;
            SlaveExceptionCode = slaveExceptionCode;
        }

        public byte FunctionCode { get; }

        public byte SlaveExceptionCode { get; }
    }
}

namespace Modbus.Serial
{
    /// <summary>
    /// The serial port a master talks through. A port that would wait for ever is given a read
    /// timeout of a second.
    /// </summary>
    public class SerialPortAdapter
    {
        public SerialPortAdapter(SerialPort serialPort)
        {
            SerialPort = serialPort ?? throw new ArgumentNullException(nameof(serialPort));
            SerialPort.NewLine = "\r\n";
            if (SerialPort.ReadTimeout == SerialPort.InfiniteTimeout) SerialPort.ReadTimeout = 1000;
        }

        internal SerialPort SerialPort { get; }
    }
}

namespace Modbus.Device
{
    public interface IModbusSerialMaster
    {
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        Task<ushort[]> ReadInputRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    /// <summary>
    /// A Modbus ASCII master: each call sends one request and waits for its response.
    /// </summary>
    public class ModbusSerialMaster : IModbusSerialMaster
    {
        private const byte ReadHoldingRegistersFunction = 3;
        private const byte ReadInputRegistersFunction = 4;
        private const byte WriteMultipleRegistersFunction = 16;

        private readonly SerialPortAdapter _adapter;

        private ModbusSerialMaster(SerialPortAdapter adapter)
        {
            _adapter = adapter;
        }

        public static ModbusSerialMaster CreateAscii(SerialPortAdapter adapter)
        {
            return new ModbusSerialMaster(adapter ?? throw new ArgumentNullException(nameof(adapter)));
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(slaveAddress, ReadHoldingRegistersFunction, startAddress, numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(slaveAddress, ReadInputRegistersFunction, startAddress, numberOfPoints);
        }

        public Task<ushort[]> ReadInputRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return Task.Run(() => ReadInputRegisters(slaveAddress, startAddress, numberOfPoints));
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            var request = new byte[5 + data.Length * 2];
            WriteUInt16(request, 0, startAddress);
            WriteUInt16(request, 2, (ushort)data.Length);
            request[4] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++) WriteUInt16(request, 5 + i * 2, data[i]);

            // The response repeats the start address and the number of registers.
            var response = Transfer(slaveAddress, WriteMultipleRegistersFunction, request);
            if (response.Length != 4 || ReadUInt16(response, 0) != startAddress || ReadUInt16(response, 2) != data.Length)
                throw new IOException("The response to write multiple registers does not match the request.");
        }

        private ushort[] ReadRegisters(byte slaveAddress, byte functionCode, ushort startAddress, ushort numberOfPoints)
        {
            var request = new byte[4];
            WriteUInt16(request, 0, startAddress);
            WriteUInt16(request, 2, numberOfPoints);

            // The response is a byte count and the registers, high byte first.
            var response = Transfer(slaveAddress, functionCode, request);
            if (response.Length != 1 + numberOfPoints * 2 || response[0] != numberOfPoints * 2)
                throw new IOException("The response holds another number of registers than requested.");

            var registers = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++) registers[i] = ReadUInt16(response, 1 + i * 2);
            return registers;
        }

        /// <summary>
        /// Sends a request and gives the data of its response.
        /// </summary>
        private byte[] Transfer(byte slaveAddress, byte functionCode, byte[] data)
        {
            var frame = new byte[2 + data.Length];
            frame[0] = slaveAddress;
            frame[1] = functionCode;
            Array.Copy(data, 0, frame, 2, data.Length);

            var port = _adapter.SerialPort;
            port.DiscardInBuffer();
            port.Write(":" + ToHex(frame) + ToHex(new[] { Lrc(frame) }) + "\r\n");

            var response = ReadFrame(port.ReadLine());
            if (response[0] != slaveAddress) throw new IOException($"The response came from slave {response[0]}, not {slaveAddress}.");
            if (response[1] == (functionCode | 0x80)) throw new SlaveException(response[1], response.Length > 2 ? response[2] : (byte)0);
            if (response[1] != functionCode) throw new IOException($"The response has function code {response[1]}, not {functionCode}.");

            var responseData = new byte[response.Length - 2];
            Array.Copy(response, 2, responseData, 0, responseData.Length);
            return responseData;
        }

        /// <summary>
        /// The bytes of a received line (':' up to CR; ReadLine took the LF), its LRC checked and
        /// taken off.
        /// </summary>
        private static byte[] ReadFrame(string line)
        {
            line = line.TrimEnd('\r');
            int start = line.IndexOf(':');
            if (start < 0 || (line.Length - start - 1) % 2 != 0 || line.Length - start - 1 < 6)
                throw new IOException("The response is no Modbus ASCII frame.");

            var bytes = new byte[(line.Length - start - 1) / 2];
            for (int i = 0; i < bytes.Length; i++) bytes[i] = Convert.ToByte(line.Substring(start + 1 + i * 2, 2), 16);

            var frame = new byte[bytes.Length - 1];
            Array.Copy(bytes, frame, frame.Length);
            if (Lrc(frame) != bytes[bytes.Length - 1]) throw new IOException("The response's LRC is wrong.");
            return frame;
        }

        /// <summary>
        /// The longitudinal redundancy check: the two's complement of the bytes' sum.
        /// </summary>
        private static byte Lrc(byte[] bytes)
        {
            byte sum = 0;
            foreach (var b in bytes) sum += b;
            return (byte)-sum;
        }

        private static string ToHex(byte[] bytes)
        {
            var text = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes) text.Append(b.ToString("X2"));
            return text.ToString();
        }

        private static void WriteUInt16(byte[] buffer, int offset, ushort value)
        {
            buffer[offset] = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }

        private static ushort ReadUInt16(byte[] buffer, int offset)
        {
            return (ushort)((buffer[offset] << 8) | buffer[offset + 1]);
        }
    }
}
