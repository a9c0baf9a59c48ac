// Stand-in for an IO-Link master device. IO-Link masters are hardware and are not rebuilt; this
// simulated master listens on TCP and answers the telegrams SolvoTra.SerialInterface.SI sends over
// its TCPIP path, framed [function id, length, payload..., xor] (length counts the whole telegram;
// above 255 byte 1 is 0x01 and bytes 2-3 hold the length, high byte first; the last byte makes the
// XOR of all bytes zero). It simulates 4 ports with a SimulatedDevice_t on each and keeps its state
// from what it is sent. Run: dotnet run --project stubs/SimulatedMaster -- 127.0.0.1:PORT
// Tests start it in-process: new SimulatedMaster(port).Start(), the test hooks below, Stop().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SolvoTra.Simulation
{
    /// <summary>
    /// Each accepted TCP connection is served on its own background thread, which gathers received
    /// bytes until a whole telegram is buffered and silently drops any telegram whose XOR is not
    /// zero. It answers each remaining telegram under one lock, which the port-reading test hooks
    /// also take. Handle dispatches on the function id and changes per-port state. Apply derives a
    /// port's ready, operating and fault state from its configuration, power and device, and Cycle
    /// counts up a value as PD in while a port operates with PD running. Firmware telegrams must
    /// come in order: mode on (16), writes (17), a passing check (18), then restart (19), which
    /// closes the connection.
    /// </summary>
    public class SimulatedMaster : IDisposable
    {
        public const int NumberOfPorts = 4;
        public const ushort StiRevision = 2; // from revision 2 on, SI reads answer byte 2 == 0 as success
        public string VendorName = "Simulated Vendor";
        public string ProductName = "Simulated IO-Link Master";
        public string ProductId = "SIM-M4";
        public string SerialNumber = "SIMM00000001";
        public string SwRevision = "1.0.0";
        public string HwRevision = "A";
        public string Description = "Simulated 4 port IO-Link master";
        public ushort VendorId = 0x0286; // the vendor of the masters SerialTestInterface_t drives, so the master plugins are offered
        public uint MasterId = 0x000042;
        public int Port { get; private set; }

        static readonly byte[] SupportedFunctions = { 0, 1, 2, 3, 4, 5, 7, 9, 10, 11, 12, 13, 14, 16, 17, 18, 19, 25, 26, 32, 33, 34, 43, 44, 45 };
        // Supported SIO options as SI.SupportedSIOConfigurations_Get decodes them: CQ in, CQ out, IQ in, IQ out.
        static readonly byte[] SioOptions = { 0x5F, 0x0F, 0x4B, 0x09 };
        const byte ErrorFunctionId = 0x7E; // answered to unknown telegrams; SI stops retrying on [0x7E, len, 0x01]
        static readonly TimeSpan StartupTime = TimeSpan.FromMilliseconds(200); // a restarted port's startup

        class Event_t
        {
            public ushort Code;
            public byte Instance;
            public byte Mode;
            public byte Type;
            public byte Origin;
            public bool Read;
        }

        class Port_t
        {
            public byte[] Config = new byte[39]; // bytes 2..40 of the configuration telegram (4), as sent
            public bool Power = true;
            public bool Ready;
            public bool Operating;
            public bool OperateWanted;
            public bool PdRunning;
            public bool PdOutValid;
            public bool DataStorageChanged;
            public bool Restart;
            public DateTime RestartEnds;
            public byte Fault;
            public byte IsduState;
            public byte IqIn;
            public byte IqOut;
            public byte[] IsduAnswer;
            public byte[] PdInPinned;
            public byte[] PdOut = new byte[0];
            public byte[] DataStorage;
            public byte[] SioConfiguration = new byte[4];
            public uint Counter;
            public List<Event_t> Events = new List<Event_t>();
            public SimulatedDevice_t Device;
            public byte Mode => Config[1];
            public bool IoLink => Mode == 3 || Mode == 4; // FIXEDMODE, SCANMODE
            public bool Communicating => IoLink && Power && Fault == 0 && (Ready || Operating);
            public uint CycleTimeUs => Math.Max((uint)(Config[3] << 8 | Config[4]) * 100, Device.MinCycleTimeUs);
        }

        readonly object _sync = new object();
        readonly Port_t[] _ports = new Port_t[NumberOfPorts];
        readonly IPAddress _address;
        readonly List<Socket> _clients = new List<Socket>();
        readonly SortedDictionary<uint, byte> _flash = new SortedDictionary<uint, byte>();
        Socket _listener;
        Thread _acceptThread;
        ushort _pdInStream;
        ushort _pdOutStream;
        bool _firmwareMode;
        bool _firmwareChecked;

        public SimulatedMaster(int port) : this(IPAddress.Loopback, port) { }

        public SimulatedMaster(IPAddress address, int port)
        {
            _address = address;
            Port = port;
            for (int index = 0; index < NumberOfPorts; index++)
                _ports[index] = new Port_t { Device = new SimulatedDevice_t(index), Config = { [0] = (byte)index } };
        }

        public static int Main(string[] args)
        {
            var parts = args.Length == 1 ? args[0].Split(':') : new string[0];
            if (parts.Length != 2 || !IPAddress.TryParse(parts[0], out var address) || !int.TryParse(parts[1], out int port))
            {
                Console.Error.WriteLine("usage: SimulatedMaster ADDRESS:PORT");
                return 2;
            }
            using (var master = new SimulatedMaster(address, port))
            {
                master.Start();
                Console.WriteLine("Simulated IO-Link master listening on " + address + ":" + master.Port);
                var quit = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, eventArgs) =>
                {
                    eventArgs.Cancel = true;
                    quit.Set();
                };
                AppDomain.CurrentDomain.ProcessExit += (sender, eventArgs) => quit.Set();
                quit.WaitOne();
            }
            return 0;
        }

        public void Start()
        {
            _listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _listener.Bind(new IPEndPoint(_address, Port));
            _listener.Listen(4);
            Port = ((IPEndPoint)_listener.LocalEndPoint).Port;
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true };
            _acceptThread.Start();
        }

        public void Stop()
        {
            _listener?.Close();
            lock (_clients)
            {
                foreach (var client in _clients)
                    client.Close();
                _clients.Clear();
            }
            _acceptThread?.Join(2000);
        }

        public void Dispose() => Stop();

        #region test hooks
        public void RaiseEvent(int port, ushort code, byte type = 1, byte mode = 1, byte instance = 4, byte origin = 0)
        {
            lock (_sync)
            {
                _ports[port].Events.Add(new Event_t { Code = code, Type = type, Mode = mode, Instance = instance, Origin = origin });
            }
        }

        public int UnacknowledgedEvents(int port)
        {
            lock (_sync)
            {
                return _ports[port].Events.Count;
            }
        }

        /// <summary>Pins the port's PD in (C/Q input in DI mode); null lets the cycle counter run again.</summary>
        public void SetPdIn(int port, byte[] data)
        {
            lock (_sync)
            {
                _ports[port].PdInPinned = data;
            }
        }

        public void SetIqIn(int port, byte value)
        {
            lock (_sync)
            {
                _ports[port].IqIn = value;
            }
        }

        public byte[] PdOut(int port)
        {
            lock (_sync)
            {
                return (byte[])_ports[port].PdOut.Clone();
            }
        }

        public bool PdOutValid(int port)
        {
            lock (_sync)
            {
                return _ports[port].PdOutValid;
            }
        }

        public byte IqOut(int port)
        {
            lock (_sync)
            {
                return _ports[port].IqOut;
            }
        }

        public bool IsOperating(int port)
        {
            lock (_sync)
            {
                return _ports[port].Operating;
            }
        }

        public bool PortPower(int port)
        {
            lock (_sync)
            {
                return _ports[port].Power;
            }
        }

        public SimulatedDevice_t Device(int port) => _ports[port].Device;
        public byte[] FirmwareImage { get; private set; }
        public int Restarts { get; private set; }
        #endregion

        void AcceptLoop()
        {
            while (true)
            {
                Socket client;
                try
                {
                    client = _listener.Accept();
                }
                catch
                {
                    return;
                }
                client.NoDelay = true;
                lock (_clients)
                {
                    _clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(Socket client)
        {
            var buffer = new List<byte>();
            var received = new byte[4096];
            try
            {
                int receivedCount;
                while ((receivedCount = client.Receive(received)) > 0)
                {
                    buffer.AddRange(received.Take(receivedCount));
                    while (buffer.Count >= 3)
                    {
                        int length = buffer[1] > 2 ? buffer[1] : buffer.Count >= 4 ? buffer[2] << 8 | buffer[3] : -1;
                        if (length < 0 || buffer.Count < length)
                            break;
                        if (length < 3)
                        {
                            buffer.Clear();
                            break;
                        }
                        var telegram = buffer.GetRange(0, length).ToArray();
                        buffer.RemoveRange(0, length);
                        // SI resends after a timeout.
                        if (telegram.Aggregate(0, (checksum, value) => checksum ^ value) != 0)
                            continue;
                        bool reboot;
                        byte[] answer;
                        lock (_sync)
                        {
                            try
                            {
                                answer = Handle(telegram, out reboot);
                            }
                            catch (IndexOutOfRangeException) // too short
                            {
                                answer = Frame(ErrorFunctionId, Bytes(1));
                                reboot = false;
                            }
                        }
                        client.Send(answer);
                        if (reboot)
                        {
                            client.Shutdown(SocketShutdown.Both);
                            return;
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                client.Close();
                lock (_clients)
                {
                    _clients.Remove(client);
                }
            }
        }

        static byte[] Frame(byte functionId, IEnumerable<byte> payload)
        {
            var data = payload.ToArray();
            int length = data.Length + 3;
            if (length > 255)
                length += 2;
            var telegram = new byte[length];
            telegram[0] = functionId;
            int dataOffset = 2;
            if (length > 255)
            {
                telegram[1] = 0x01;
                telegram[2] = (byte)(length >> 8);
                telegram[3] = (byte)length;
                dataOffset = 4;
            }
            else
            {
                telegram[1] = (byte)length;
            }
            data.CopyTo(telegram, dataOffset);
            for (int i = 0; i < length - 1; i++)
                telegram[length - 1] ^= telegram[i];
            return telegram;
        }

        static byte[] Bytes(params int[] values) => values.Select(value => (byte)value).ToArray();

        byte[] Handle(byte[] telegram, out bool reboot)
        {
            reboot = false;
            byte functionId = telegram[0];
            int payloadOffset = telegram[1] <= 2 ? 4 : 2;
            var payload = telegram.Skip(payloadOffset).Take(telegram.Length - payloadOffset - 1).ToArray();
            var error = Frame(ErrorFunctionId, Bytes(1));
            bool portTelegram = functionId == 4 || functionId == 5 || functionId == 7 || functionId == 9 || (functionId >= 10 && functionId <= 14)
                || functionId == 25 || functionId == 26 || functionId == 32 || (functionId >= 43 && functionId <= 45);
            if (portTelegram && (payload.Length == 0 || payload[0] >= NumberOfPorts))
                return error;
            var port = portTelegram ? _ports[payload[0]] : null;
            switch (functionId)
            {
                case 0:
                    return Info(payload[0]) is byte[] info ? Frame(functionId, new[] { payload[0] }.Concat(info)) : error;
                case 1: // PD stream lengths: out, in
                    _pdOutStream = (ushort)(payload[0] << 8 | payload[1]);
                    _pdInStream = (ushort)(payload[2] << 8 | payload[3]);
                    return Frame(functionId, new byte[0]);
                case 2:
                    return Frame(functionId, Bytes(NumberOfPorts, _pdOutStream >> 8, _pdOutStream, _pdInStream >> 8, _pdInStream));
                case 3:
                    return Frame(functionId, Cycle(payload));
                case 4:
                    // An operating port given another configuration restarts. These bytes do not restart it:
                    // a new place of its PD in the streams (5..10); the serial number (17..32), which SI
                    // pads one way when it sets the configuration and another way when it sends it again;
                    // pin 2's I/Q behaviour (38), as pin 2 is not the IO-Link line.
                    port.Restart |= port.Operating
                        && payload.Where((value, index) => (index < 5 || index > 10) && (index < 17 || index > 32) && index < 38 && value != port.Config[index]).Any();
                    Array.Copy(payload, port.Config, Math.Min(payload.Length, port.Config.Length));
                    if (port.Restart)
                    {
                        port.RestartEnds = DateTime.UtcNow + StartupTime;
                        port.Ready = false;
                        port.Operating = false;
                    }
                    else
                    {
                        Apply(port);
                    }
                    return Frame(functionId, Bytes(payload[0]));
                case 5:
                    return Frame(functionId, port.Config);
                case 7:
                    return Frame(functionId, Bytes(payload[0]));
                case 9:
                    port.DataStorageChanged = false;
                    return Frame(functionId, new[] { payload[0] }.Concat(port.DataStorage ?? new byte[0]));
                case 10:
                    Isdu(port, payload);
                    return Frame(functionId, Bytes(payload[0]));
                case 11:
                    var isduAnswer = port.IsduAnswer ?? Bytes(0); // 0: no request
                    port.IsduAnswer = null;
                    port.IsduState = 0;
                    return Frame(functionId, new[] { payload[0] }.Concat(isduAnswer));
                case 12:
                    var unreadEvent = port.Events.FirstOrDefault(x => !x.Read);
                    if (unreadEvent == null)
                        return Frame(functionId, Bytes(payload[0], 1, 0, 0, 0, 0, 0, 0, 0));
                    unreadEvent.Read = true;
                    return Frame(functionId, Bytes(payload[0], 0, unreadEvent.Instance, unreadEvent.Mode, unreadEvent.Type, unreadEvent.Origin,
                        unreadEvent.Code >> 8, unreadEvent.Code, port.Events.Count(x => !x.Read)));
                case 13:
                case 14:
                    port.Power = functionId == 14;
                    Apply(port);
                    return Frame(functionId, Bytes(payload[0]));
                case 16: // firmware mode: erases the flash image
                    _firmwareMode = payload[0] != 0;
                    _firmwareChecked = false;
                    _flash.Clear();
                    return Frame(functionId, Bytes(_firmwareMode ? 0 : 1));
                case 17: // flash write: address (4 bytes), data
                    if (!_firmwareMode || payload.Length < 4)
                        return Frame(functionId, Bytes(1));
                    uint address = (uint)(payload[0] << 24 | payload[1] << 16 | payload[2] << 8 | payload[3]);
                    for (int i = 4; i < payload.Length; i++)
                        _flash[address + (uint)(i - 4)] = payload[i];
                    return Frame(functionId, Bytes(0));
                case 18: // check: image size (4 bytes) and XOR over it, unwritten bytes read as erased 0xFF
                    var image = FlashImage();
                    _firmwareChecked = _firmwareMode && image.Length > 0 && image.Length == (payload[0] << 24 | payload[1] << 16 | payload[2] << 8 | payload[3])
                        && image.Aggregate(0, (checksum, value) => checksum ^ value) == payload[4];
                    return Frame(functionId, Bytes(_firmwareChecked ? 0 : 1));
                case 19: // restart: takes the checked image and drops the connection like a reboot
                    if (!_firmwareChecked)
                        return Frame(functionId, Bytes(1));
                    FirmwareImage = FlashImage();
                    Restarts++;
                    _firmwareMode = false;
                    _firmwareChecked = false;
                    reboot = true;
                    return Frame(functionId, Bytes(0));
                case 25:
                    return Frame(functionId, DataStorageShort(port, payload));
                case 26:
                    var device = port.Device;
                    bool communicating = port.Communicating;
                    return Frame(functionId, Bytes(payload[0], 0, (port.IoLink && !communicating ? 1 : 0) | (port.Power ? 2 : 0),
                        communicating ? device.RevisionId : 0,
                        communicating ? 2 : 0,
                        communicating ? SimulatedDevice_t.EncodeCycleTime(port.CycleTimeUs) : 0,
                        communicating ? SimulatedDevice_t.EncodePdLength(device.PdInLength) : 0,
                        communicating ? SimulatedDevice_t.EncodePdLength(device.PdOutLength) : 0,
                        communicating ? device.VendorId >> 8 : 0,
                        communicating ? device.VendorId : 0,
                        communicating ? (int)(device.DeviceId >> 16) : 0,
                        communicating ? (int)(device.DeviceId >> 8) : 0,
                        communicating ? (int)device.DeviceId : 0,
                        communicating ? 1 : 0));
                case 32:
                    return Frame(functionId, port.Communicating ? CompleteInfo(port) : Bytes(payload[0], 0));
                case 33:
                    return Frame(functionId, Bytes(StiRevision >> 8, StiRevision));
                case 34:
                    return Frame(functionId, SupportedFunctions);
                case 43:
                    int cqStatus = SioCheck(payload[1], SioOptions[0], true) | SioCheck(payload[2], SioOptions[1], false);
                    int iqStatus = SioCheck(payload[3], SioOptions[2], true) | SioCheck(payload[4], SioOptions[3], false);
                    if (cqStatus == 0 && iqStatus == 0)
                        Array.Copy(payload, 1, port.SioConfiguration, 0, 4);
                    return Frame(functionId, Bytes(payload[0], 0, cqStatus, iqStatus));
                case 44:
                    return Frame(functionId, new byte[] { payload[0], 0 }.Concat(port.SioConfiguration));
                case 45:
                    return Frame(functionId, new byte[] { payload[0], 0 }.Concat(SioOptions));
                default:
                    return error;
            }
        }

        byte[] Info(byte id)
        {
            string[] texts = { VendorName, ProductName, ProductId, SerialNumber, SwRevision, HwRevision, Description };
            if (id < texts.Length)
                return Encoding.UTF8.GetBytes(texts[id]);
            if (id == 7)
                return Bytes(VendorId >> 8, VendorId);
            if (id == 8)
                return Bytes((int)(MasterId >> 16), (int)(MasterId >> 8), (int)MasterId);
            if (id == 9) // master revision 1.1 or newer
                return Bytes(2);
            if (id == 10) // class A with power switching
                return Enumerable.Repeat((byte)1, NumberOfPorts).ToArray();
            return null;
        }

        /// <summary>Cyclic telegram: control bytes and PD out in, status bytes and PD in out.</summary>
        byte[] Cycle(byte[] request)
        {
            var answer = new byte[2 * NumberOfPorts + _pdInStream];
            for (int portIndex = 0; portIndex < NumberOfPorts; portIndex++)
            {
                var port = _ports[portIndex];
                byte control0 = 2 * portIndex < request.Length ? request[2 * portIndex] : (byte)0;
                byte control1 = 2 * portIndex + 1 < request.Length ? request[2 * portIndex + 1] : (byte)0;
                if ((control0 & 0x80) != 0) // operate: (re)start the port
                    Apply(port);
                if ((control0 & 0x40) != 0 && port.Ready && port.Fault == 0) // start to operate
                {
                    port.Operating = true;
                    port.OperateWanted = true;
                }
                if ((control0 & 0x20) != 0 && port.DataStorage != null) // clear data storage
                {
                    port.DataStorage = null;
                    port.DataStorageChanged = true;
                }
                if ((control0 & 0x10) != 0) // event acknowledge
                    port.Events.RemoveAll(x => x.Read);
                if ((control0 & 0x08) != 0)
                    port.PdOutValid = true;
                if ((control0 & 0x04) != 0)
                    port.PdOutValid = false;
                if ((control1 & 0x08) != 0)
                    port.PdRunning = true;
                if ((control1 & 0x04) != 0)
                    port.PdRunning = false;
                int outPosition = 2 * NumberOfPorts + port.Config[9];
                int outLength = port.Config[8];
                if (outPosition + outLength <= request.Length)
                    port.PdOut = request.Skip(outPosition).Take(outLength).ToArray();
                if (port.Config[10] > 0 && outPosition + outLength < request.Length)
                    port.IqOut = request[outPosition + outLength];
                if (port.Operating && port.PdRunning)
                    port.Counter++;

                byte[] pdIn = port.PdInPinned ?? (port.Operating ? BitConverter.GetBytes(port.Counter).Reverse().ToArray() : new byte[0]);
                int inPosition = 2 * NumberOfPorts + port.Config[6];
                int inLength = port.Config[5];
                var slot = new byte[inLength];
                if (port.PdInPinned != null)
                {
                    Array.Copy(pdIn, slot, Math.Min(inLength, pdIn.Length));
                }
                else
                {
                    for (int i = 0; i < Math.Min(inLength, pdIn.Length); i++)
                        slot[inLength - 1 - i] = pdIn[pdIn.Length - 1 - i];
                }
                for (int i = 0; i < inLength && inPosition + i < answer.Length; i++)
                    answer[inPosition + i] = slot[i];
                if (port.Config[7] > 0 && inPosition + inLength < answer.Length)
                    answer[inPosition + inLength] = port.IqIn;

                bool pdValid = (port.Operating && port.PdRunning) || port.Mode == 2;
                answer[2 * portIndex] = (byte)((port.Ready && !port.Operating ? 0x80 : 0) | (port.Operating ? 0x40 : 0)
                    | (port.Events.Any(x => !x.Read) ? 0x20 : 0) | (pdValid ? 0 : 0x10) | (port.DataStorageChanged ? 0x01 : 0));
                answer[2 * portIndex + 1] = (byte)(port.Fault << 4 | port.IsduState);
                if (port.Restart && DateTime.UtcNow >= port.RestartEnds) // a restarted port is back after its startup
                {
                    port.Restart = false;
                    Apply(port);
                }
            }
            return answer;
        }

        /// <summary>Brings the port to the state its configuration, power and device call for.</summary>
        void Apply(Port_t port)
        {
            port.Device.MasterCycleTimeUs = port.CycleTimeUs;
            if (port.Config[34] == 2 && port.DataStorage != null) // data storage cleared
            {
                port.DataStorage = null;
                port.DataStorageChanged = true;
            }
            if (!port.IoLink)
            {
                port.Ready = false;
                port.Operating = false;
                port.OperateWanted = false;
                port.Fault = 0;
                return;
            }
            port.Fault = (byte)(!port.Power ? 1 : Inspect(port)); // COMLOST, COMPATIBILITY, SERIAL_NUMBER
            if (port.Fault != 0)
            {
                port.Ready = false;
                port.Operating = false;
                return;
            }
            if (!port.Ready && !port.Operating && port.Config[34] == 1) // startup with data storage enabled
            {
                if (port.DataStorage == null)
                    Upload(port);
                else if (port.Config[35] == 1)
                    port.Device.RestoreDataStorage(port.DataStorage);
            }
            port.Ready = true;
            port.Operating = port.OperateWanted;
        }

        static int Inspect(Port_t port)
        {
            var config = port.Config;
            if (port.Mode != 3 || config[33] == 0) // FIXEDMODE with TYPECOMP (1) or IDENTICAL (2)
                return 0;
            int vendorId = config[11] << 8 | config[12];
            uint deviceId = (uint)(config[13] << 24 | config[14] << 16 | config[15] << 8 | config[16]);
            if (vendorId != port.Device.VendorId || deviceId != port.Device.DeviceId)
                return 3;
            if (config[33] == 2 && Encoding.UTF8.GetString(config, 17, 16).TrimEnd('\0') != port.Device.SerialNumber)
                return 4;
            return 0;
        }

        void Upload(Port_t port)
        {
            port.DataStorage = port.Device.DataStorageContent();
            port.DataStorageChanged = true;
        }

        void Isdu(Port_t port, byte[] payload)
        {
            if (!port.Communicating || payload.Length < 5) // service not available
            {
                port.IsduAnswer = null;
                port.IsduState = 4;
                return;
            }
            bool read = payload[1] == 1;
            ushort index = (ushort)(payload[2] << 8 | payload[3]);
            byte subindex = payload[4];
            byte[] data = null;
            ushort errorCode = read ? port.Device.Read(index, subindex, out data) : port.Device.Write(index, subindex, payload.Skip(5).ToArray());
            // Short ISDU answer: answer kind, then data or error and additional code.
            if (errorCode != 0)
                port.IsduAnswer = Bytes(read ? 4 : 2, errorCode >> 8, errorCode);
            else if (read)
                port.IsduAnswer = new byte[] { 3 }.Concat(data).ToArray();
            else
                port.IsduAnswer = Bytes(1);
            port.IsduState = 2;
            // A stored parameter written, or the ParamDownloadStore system command (0x05), asks for an upload.
            bool store = port.Device.IsStored(index) || (index == SimulatedDevice_t.SystemCommandIndex && payload.Length > 5 && payload[5] == 0x05);
            if (errorCode == 0 && payload[1] == 0 && store && port.Config[34] == 1 && port.Config[36] == 1)
                Upload(port);
        }

        byte[] DataStorageShort(Port_t port, byte[] payload)
        {
            var content = port.DataStorage ?? new byte[0];
            switch (payload.Length > 1 ? payload[1] : 0)
            {
                case 3: // validity
                    port.DataStorageChanged = false;
                    return Bytes(payload[0], 0, port.DataStorage != null ? 1 : 0);
                case 1: // size
                    return Bytes(payload[0], 0, content.Length >> 8, content.Length);
                case 2: // data from offset
                    if (payload.Length < 6)
                        break;
                    int offset = Math.Min(payload[2] << 8 | payload[3], content.Length);
                    int count = Math.Min(payload[4] << 8 | payload[5], content.Length - offset);
                    return Bytes(payload[0], 0, offset >> 8, offset, count >> 8, count).Concat(content.Skip(offset).Take(count)).ToArray();
            }
            return Bytes(payload[0], 1);
        }

        byte[] CompleteInfo(Port_t port)
        {
            var device = port.Device;
            var page = device.DirectParameterPage();
            var info = new List<byte> { port.Config[0], 1 };
            info.AddRange(page.Skip(1).Take(13)); // cycle time .. function id
            info.AddRange(new byte[] { 0, 1 });   // byte 17 not read by SI; serial number present
            info.AddRange(Encoding.UTF8.GetBytes(device.SerialNumber.PadRight(16, '\0')).Take(16));
            foreach (ushort index in new ushort[] { 19, 16, 18 }) // product id, vendor name, product name
            {
                device.Read(index, 0, out var text);
                info.Add((byte)text.Length);
                info.AddRange(text);
            }
            return info.ToArray();
        }

        byte[] FlashImage()
        {
            if (_flash.Count == 0)
                return new byte[0];
            uint first = _flash.Keys.First();
            var image = new byte[_flash.Keys.Last() - first + 1];
            for (int i = 0; i < image.Length; i++)
                image[i] = _flash.TryGetValue(first + (uint)i, out var value) ? value : (byte)0xFF;
            return image;
        }

        /// <summary>SIO status bits: a value 0..2 of a field must have its option bit set; 3 is "not applicable".
        /// SI reads the input mode and current strength bits in reverse (bit 0 push-pull = 2, bit 3 2 mA = 2).</summary>
        static int SioCheck(byte configuration, byte options, bool input)
        {
            int mode = configuration & 3;
            int second = (configuration >> 4) & 3;
            int threshold = (configuration >> 6) & 3;
            int status = 0;
            if (mode != 3 && (options & 1 << (input ? 2 - mode : mode)) == 0)
                status |= input ? 0x01 : 0x10;
            if (second != 3 && (options & 1 << (3 + (input ? 2 - second : second))) == 0)
                status |= input ? 0x02 : 0x20;
            if (input && threshold != 3 && (options & 1 << (6 + threshold)) == 0)
                status |= 0x04;
            return status;
        }
    }
}
