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
    public class SimulatedMaster : IDisposable
    {
        public const int NumberOfPorts = 4;
        public const ushort StiRevision = 2; // from revision 2 on, SI reads answer byte 2 == 0 as success
        public string VendorName = "Simulated Vendor", ProductName = "Simulated IO-Link Master", ProductId = "SIM-M4",
            SerialNumber = "SIMM00000001", SwRevision = "1.0.0", HwRevision = "A", Description = "Simulated 4 port IO-Link master";
        public ushort VendorId = 0x0286; // the vendor of the masters SerialTestInterface_t drives, so the master plugins are offered
        public uint MasterId = 0x000042;
        public int Port { get; private set; }

        static readonly byte[] SupportedFunctions = { 0, 1, 2, 3, 4, 5, 7, 9, 10, 11, 12, 13, 14, 16, 17, 18, 19, 25, 26, 32, 33, 34, 43, 44, 45 };
        // Supported SIO options as SI.SupportedSIOConfigurations_Get decodes them: CQ in, CQ out, IQ in, IQ out.
        static readonly byte[] SioOptions = { 0x5F, 0x0F, 0x4B, 0x09 };
        const byte ErrorFunctionId = 0x7E; // answered to unknown telegrams; SI stops retrying on [0x7E, len, 0x01]

        class Event_t { public ushort Code; public byte Instance, Mode, Type, Origin; public bool Read; }

        class Port_t
        {
            public byte[] Config = new byte[39]; // bytes 2..40 of the configuration telegram (4), as sent
            public bool Power = true, Ready, Operating, OperateWanted, PdRunning, PdOutValid, DsChanged, Restart;
            public byte Fault, IsduState, IqIn, IqOut;
            public byte[] IsduAnswer, PdInPinned, PdOut = new byte[0], Ds, Sio = new byte[4];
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
        ushort _pdInStream, _pdOutStream;
        bool _firmwareMode, _firmwareChecked;

        public SimulatedMaster(int port) : this(IPAddress.Loopback, port) { }

        public SimulatedMaster(IPAddress address, int port)
        {
            _address = address;
            Port = port;
            for (int i = 0; i < NumberOfPorts; i++)
                _ports[i] = new Port_t { Device = new SimulatedDevice_t(i), Config = { [0] = (byte)i } };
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
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => quit.Set();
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
            lock (_clients) { foreach (var c in _clients) c.Close(); _clients.Clear(); }
            _acceptThread?.Join(2000);
        }

        public void Dispose() => Stop();

        #region test hooks
        public void RaiseEvent(int port, ushort code, byte type = 1, byte mode = 1, byte instance = 4, byte origin = 0)
        {
            lock (_sync) _ports[port].Events.Add(new Event_t { Code = code, Type = type, Mode = mode, Instance = instance, Origin = origin });
        }
        public int UnacknowledgedEvents(int port) { lock (_sync) return _ports[port].Events.Count; }
        /// <summary>Pins the port's PD in (C/Q input in DI mode); null lets the cycle counter run again.</summary>
        public void SetPdIn(int port, byte[] data) { lock (_sync) _ports[port].PdInPinned = data; }
        public void SetIqIn(int port, byte value) { lock (_sync) _ports[port].IqIn = value; }
        public byte[] PdOut(int port) { lock (_sync) return (byte[])_ports[port].PdOut.Clone(); }
        public bool PdOutValid(int port) { lock (_sync) return _ports[port].PdOutValid; }
        public byte IqOut(int port) { lock (_sync) return _ports[port].IqOut; }
        public bool IsOperating(int port) { lock (_sync) return _ports[port].Operating; }
        public bool PortPower(int port) { lock (_sync) return _ports[port].Power; }
        public SimulatedDevice_t Device(int port) => _ports[port].Device;
        public byte[] FirmwareImage { get; private set; }
        public int Restarts { get; private set; }
        #endregion

        void AcceptLoop()
        {
            while (true)
            {
                Socket client;
                try { client = _listener.Accept(); } catch { return; }
                client.NoDelay = true;
                lock (_clients) _clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(Socket client)
        {
            var buffer = new List<byte>();
            var rx = new byte[4096];
            try
            {
                for (int n; (n = client.Receive(rx)) > 0;)
                {
                    buffer.AddRange(rx.Take(n));
                    while (buffer.Count >= 3)
                    {
                        int length = buffer[1] > 2 ? buffer[1] : buffer.Count >= 4 ? buffer[2] << 8 | buffer[3] : -1;
                        if (length < 0 || buffer.Count < length) break;
                        if (length < 3) { buffer.Clear(); break; }
                        var telegram = buffer.GetRange(0, length).ToArray();
                        buffer.RemoveRange(0, length);
                        if (telegram.Aggregate(0, (x, b) => x ^ b) != 0) continue; // SI resends after a timeout
                        bool restart;
                        byte[] answer;
                        lock (_sync)
                        {
                            try { answer = Handle(telegram, out restart); }
                            catch (IndexOutOfRangeException) { answer = Frame(ErrorFunctionId, Bytes(1)); restart = false; } // too short
                        }
                        client.Send(answer);
                        if (restart) { client.Shutdown(SocketShutdown.Both); return; }
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                client.Close();
                lock (_clients) _clients.Remove(client);
            }
        }

        static byte[] Frame(byte functionId, IEnumerable<byte> payload)
        {
            var p = payload.ToArray();
            int length = p.Length + 3;
            if (length > 255) length += 2;
            var t = new byte[length];
            t[0] = functionId;
            int o = 2;
            if (length > 255) { t[1] = 0x01; t[2] = (byte)(length >> 8); t[3] = (byte)length; o = 4; }
            else t[1] = (byte)length;
            p.CopyTo(t, o);
            for (int i = 0; i < length - 1; i++) t[length - 1] ^= t[i];
            return t;
        }

        static byte[] Bytes(params int[] values) => values.Select(v => (byte)v).ToArray();

        byte[] Handle(byte[] t, out bool restart)
        {
            restart = false;
            byte f = t[0];
            var b = t.Skip(t[1] <= 2 ? 4 : 2).Take(t.Length - (t[1] <= 2 ? 5 : 3)).ToArray(); // payload
            var error = Frame(ErrorFunctionId, Bytes(1));
            bool portTelegram = f == 4 || f == 5 || f == 7 || f == 9 || (f >= 10 && f <= 14) || f == 25 || f == 26 || f == 32 || (f >= 43 && f <= 45);
            if (portTelegram && (b.Length == 0 || b[0] >= NumberOfPorts)) return error;
            var p = portTelegram ? _ports[b[0]] : null;
            switch (f)
            {
                case 0: return Info(b[0]) is byte[] info ? Frame(f, new[] { b[0] }.Concat(info)) : error;
                case 1: // PD stream lengths: out, in
                    _pdOutStream = (ushort)(b[0] << 8 | b[1]); _pdInStream = (ushort)(b[2] << 8 | b[3]);
                    return Frame(f, new byte[0]);
                case 2: return Frame(f, Bytes(NumberOfPorts, _pdOutStream >> 8, _pdOutStream, _pdInStream >> 8, _pdInStream));
                case 3: return Frame(f, Cycle(b));
                case 4: // an operating port given another configuration restarts; a new place of its PD in the streams (bytes 5..10) does not restart it
                    p.Restart |= p.Operating && b.Where((v, k) => (k < 5 || k > 10) && k < p.Config.Length && v != p.Config[k]).Any();
                    Array.Copy(b, p.Config, Math.Min(b.Length, p.Config.Length));
                    if (p.Restart) p.Ready = p.Operating = false;
                    else Apply(p);
                    return Frame(f, Bytes(b[0]));
                case 5: return Frame(f, p.Config);
                case 7: return Frame(f, Bytes(b[0]));
                case 9: p.DsChanged = false; return Frame(f, new[] { b[0] }.Concat(p.Ds ?? new byte[0]));
                case 10: Isdu(p, b); return Frame(f, Bytes(b[0]));
                case 11:
                    var isdu = p.IsduAnswer ?? Bytes(0); // 0: no request
                    p.IsduAnswer = null; p.IsduState = 0;
                    return Frame(f, new[] { b[0] }.Concat(isdu));
                case 12:
                    var e = p.Events.FirstOrDefault(x => !x.Read);
                    if (e == null) return Frame(f, Bytes(b[0], 1, 0, 0, 0, 0, 0, 0, 0));
                    e.Read = true;
                    return Frame(f, Bytes(b[0], 0, e.Instance, e.Mode, e.Type, e.Origin, e.Code >> 8, e.Code, p.Events.Count(x => !x.Read)));
                case 13:
                case 14: p.Power = f == 14; Apply(p); return Frame(f, Bytes(b[0]));
                case 16: // firmware mode: erases the flash image
                    _firmwareMode = b[0] != 0; _firmwareChecked = false; _flash.Clear();
                    return Frame(f, Bytes(_firmwareMode ? 0 : 1));
                case 17: // flash write: address (4 bytes), data
                    if (!_firmwareMode || b.Length < 4) return Frame(f, Bytes(1));
                    uint address = (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
                    for (int i = 4; i < b.Length; i++) _flash[address + (uint)(i - 4)] = b[i];
                    return Frame(f, Bytes(0));
                case 18: // check: image size (4 bytes) and XOR over it, unwritten bytes read as erased 0xFF
                    var image = FlashImage();
                    _firmwareChecked = _firmwareMode && image.Length > 0 && image.Length == (b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3])
                        && image.Aggregate(0, (x, v) => x ^ v) == b[4];
                    return Frame(f, Bytes(_firmwareChecked ? 0 : 1));
                case 19: // restart: takes the checked image and drops the connection like a reboot
                    if (!_firmwareChecked) return Frame(f, Bytes(1));
                    FirmwareImage = FlashImage(); Restarts++; _firmwareMode = _firmwareChecked = false; restart = true;
                    return Frame(f, Bytes(0));
                case 25: return Frame(f, DataStorageShort(p, b));
                case 26:
                    var d = p.Device;
                    bool c = p.Communicating;
                    return Frame(f, Bytes(b[0], 0, (p.IoLink && !c ? 1 : 0) | (p.Power ? 2 : 0), c ? d.RevisionId : 0, c ? 2 : 0,
                        c ? SimulatedDevice_t.EncodeCycleTime(p.CycleTimeUs) : 0, c ? SimulatedDevice_t.EncodePdLength(d.PdInLength) : 0,
                        c ? SimulatedDevice_t.EncodePdLength(d.PdOutLength) : 0, c ? d.VendorId >> 8 : 0, c ? d.VendorId : 0,
                        c ? (int)(d.DeviceId >> 16) : 0, c ? (int)(d.DeviceId >> 8) : 0, c ? (int)d.DeviceId : 0, c ? 1 : 0));
                case 32: return Frame(f, p.Communicating ? CompleteInfo(p) : Bytes(b[0], 0));
                case 33: return Frame(f, Bytes(StiRevision >> 8, StiRevision));
                case 34: return Frame(f, SupportedFunctions);
                case 43:
                    int cq = SioCheck(b[1], SioOptions[0], true) | SioCheck(b[2], SioOptions[1], false);
                    int iq = SioCheck(b[3], SioOptions[2], true) | SioCheck(b[4], SioOptions[3], false);
                    if (cq == 0 && iq == 0) Array.Copy(b, 1, p.Sio, 0, 4);
                    return Frame(f, Bytes(b[0], 0, cq, iq));
                case 44: return Frame(f, new byte[] { b[0], 0 }.Concat(p.Sio));
                case 45: return Frame(f, new byte[] { b[0], 0 }.Concat(SioOptions));
                default: return error;
            }
        }

        byte[] Info(byte id)
        {
            string[] texts = { VendorName, ProductName, ProductId, SerialNumber, SwRevision, HwRevision, Description };
            if (id < texts.Length) return Encoding.UTF8.GetBytes(texts[id]);
            if (id == 7) return Bytes(VendorId >> 8, VendorId);
            if (id == 8) return Bytes((int)(MasterId >> 16), (int)(MasterId >> 8), (int)MasterId);
            if (id == 9) return Bytes(2); // master revision 1.1 or newer
            if (id == 10) return Enumerable.Repeat((byte)1, NumberOfPorts).ToArray(); // class A with power switching
            return null;
        }

        /// <summary>Cyclic telegram: control bytes and PD out in, status bytes and PD in out.</summary>
        byte[] Cycle(byte[] b)
        {
            var answer = new byte[2 * NumberOfPorts + _pdInStream];
            for (int i = 0; i < NumberOfPorts; i++)
            {
                var p = _ports[i];
                byte c0 = 2 * i < b.Length ? b[2 * i] : (byte)0, c1 = 2 * i + 1 < b.Length ? b[2 * i + 1] : (byte)0;
                if ((c0 & 0x80) != 0) Apply(p);                                   // operate: (re)start the port
                if ((c0 & 0x40) != 0 && p.Ready && p.Fault == 0) p.Operating = p.OperateWanted = true; // start to operate
                if ((c0 & 0x20) != 0 && p.Ds != null) { p.Ds = null; p.DsChanged = true; } // clear data storage
                if ((c0 & 0x10) != 0) p.Events.RemoveAll(x => x.Read);             // event acknowledge
                if ((c0 & 0x08) != 0) p.PdOutValid = true;
                if ((c0 & 0x04) != 0) p.PdOutValid = false;
                if ((c1 & 0x08) != 0) p.PdRunning = true;
                if ((c1 & 0x04) != 0) p.PdRunning = false;
                int outPos = 2 * NumberOfPorts + p.Config[9], outLen = p.Config[8];
                if (outPos + outLen <= b.Length) p.PdOut = b.Skip(outPos).Take(outLen).ToArray();
                if (p.Config[10] > 0 && outPos + outLen < b.Length) p.IqOut = b[outPos + outLen];
                if (p.Operating && p.PdRunning) p.Counter++;

                byte[] pdIn = p.PdInPinned ?? (p.Operating ? BitConverter.GetBytes(p.Counter).Reverse().ToArray() : new byte[0]);
                int inPos = 2 * NumberOfPorts + p.Config[6], inLen = p.Config[5];
                var slot = new byte[inLen];
                if (p.PdInPinned != null) Array.Copy(pdIn, slot, Math.Min(inLen, pdIn.Length));
                else for (int k = 0; k < Math.Min(inLen, pdIn.Length); k++) slot[inLen - 1 - k] = pdIn[pdIn.Length - 1 - k];
                for (int k = 0; k < inLen && inPos + k < answer.Length; k++) answer[inPos + k] = slot[k];
                if (p.Config[7] > 0 && inPos + inLen < answer.Length) answer[inPos + inLen] = p.IqIn;

                bool pdValid = (p.Operating && p.PdRunning) || p.Mode == 2;
                answer[2 * i] = (byte)((p.Ready && !p.Operating ? 0x80 : 0) | (p.Operating ? 0x40 : 0) | (p.Events.Any(x => !x.Read) ? 0x20 : 0)
                    | (pdValid ? 0 : 0x10) | (p.DsChanged ? 0x01 : 0));
                answer[2 * i + 1] = (byte)(p.Fault << 4 | p.IsduState);
                if (p.Restart) { p.Restart = false; Apply(p); } // a restarted port is not operating for one status read
            }
            return answer;
        }

        /// <summary>Brings the port to the state its configuration, power and device call for.</summary>
        void Apply(Port_t p)
        {
            p.Device.MasterCycleTimeUs = p.CycleTimeUs;
            if (p.Config[34] == 2 && p.Ds != null) { p.Ds = null; p.DsChanged = true; } // data storage cleared
            if (!p.IoLink) { p.Ready = p.Operating = p.OperateWanted = false; p.Fault = 0; return; }
            p.Fault = (byte)(!p.Power ? 1 : Inspect(p)); // COMLOST, COMPATIBILITY, SERIAL_NUMBER
            if (p.Fault != 0) { p.Ready = p.Operating = false; return; }
            if (!p.Ready && !p.Operating && p.Config[34] == 1) // startup with data storage enabled
            {
                if (p.Ds == null) Upload(p);
                else if (p.Config[35] == 1) p.Device.RestoreDataStorage(p.Ds);
            }
            p.Ready = true;
            p.Operating = p.OperateWanted;
        }

        static int Inspect(Port_t p)
        {
            var c = p.Config;
            if (p.Mode != 3 || c[33] == 0) return 0; // FIXEDMODE with TYPECOMP (1) or IDENTICAL (2)
            if ((c[11] << 8 | c[12]) != p.Device.VendorId || (uint)(c[13] << 24 | c[14] << 16 | c[15] << 8 | c[16]) != p.Device.DeviceId) return 3;
            if (c[33] == 2 && Encoding.UTF8.GetString(c, 17, 16).TrimEnd('\0') != p.Device.SerialNumber) return 4;
            return 0;
        }

        void Upload(Port_t p) { p.Ds = p.Device.DataStorageContent(); p.DsChanged = true; }

        void Isdu(Port_t p, byte[] b)
        {
            if (!p.Communicating || b.Length < 5) { p.IsduAnswer = null; p.IsduState = 4; return; } // service not available
            ushort index = (ushort)(b[2] << 8 | b[3]);
            byte[] data = null;
            ushort err = b[1] == 1 ? p.Device.Read(index, b[4], out data) : p.Device.Write(index, b[4], b.Skip(5).ToArray());
            // Short ISDU answer: answer kind, then data or error and additional code.
            p.IsduAnswer = err != 0 ? Bytes(b[1] == 1 ? 4 : 2, err >> 8, err) : b[1] == 1 ? new byte[] { 3 }.Concat(data).ToArray() : Bytes(1);
            p.IsduState = 2;
            // A stored parameter written, or the ParamDownloadStore system command (0x05), asks for an upload.
            bool store = p.Device.IsStored(index) || (index == SimulatedDevice_t.SystemCommandIndex && b.Length > 5 && b[5] == 0x05);
            if (err == 0 && b[1] == 0 && store && p.Config[34] == 1 && p.Config[36] == 1) Upload(p);
        }

        byte[] DataStorageShort(Port_t p, byte[] b)
        {
            var ds = p.Ds ?? new byte[0];
            switch (b.Length > 1 ? b[1] : 0)
            {
                case 3: p.DsChanged = false; return Bytes(b[0], 0, p.Ds != null ? 1 : 0); // validity
                case 1: return Bytes(b[0], 0, ds.Length >> 8, ds.Length);                   // size
                case 2:                                                                      // data from offset
                    if (b.Length < 6) break;
                    int offset = Math.Min(b[2] << 8 | b[3], ds.Length), n = Math.Min(b[4] << 8 | b[5], ds.Length - offset);
                    return Bytes(b[0], 0, offset >> 8, offset, n >> 8, n).Concat(ds.Skip(offset).Take(n)).ToArray();
            }
            return Bytes(b[0], 1);
        }

        byte[] CompleteInfo(Port_t p)
        {
            var d = p.Device;
            var page = d.DirectParameterPage();
            var info = new List<byte> { p.Config[0], 1 };
            info.AddRange(page.Skip(1).Take(13)); // cycle time .. function id
            info.AddRange(new byte[] { 0, 1 });   // byte 17 not read by SI; serial number present
            info.AddRange(Encoding.UTF8.GetBytes(d.SerialNumber.PadRight(16, '\0')).Take(16));
            foreach (ushort index in new ushort[] { 19, 16, 18 }) // product id, vendor name, product name
            {
                d.Read(index, 0, out var text);
                info.Add((byte)text.Length);
                info.AddRange(text);
            }
            return info.ToArray();
        }

        byte[] FlashImage()
        {
            if (_flash.Count == 0) return new byte[0];
            uint first = _flash.Keys.First();
            var image = new byte[_flash.Keys.Last() - first + 1];
            for (int i = 0; i < image.Length; i++) image[i] = _flash.TryGetValue(first + (uint)i, out var v) ? v : (byte)0xFF;
            return image;
        }

        /// <summary>SIO status bits: a value 0..2 of a field must have its option bit set; 3 is "not applicable".
        /// SI reads the input mode and current strength bits in reverse (bit 0 push-pull = 2, bit 3 2 mA = 2).</summary>
        static int SioCheck(byte v, byte options, bool input)
        {
            int mode = v & 3, second = (v >> 4) & 3, threshold = (v >> 6) & 3, status = 0;
            if (mode != 3 && (options & 1 << (input ? 2 - mode : mode)) == 0) status |= input ? 0x01 : 0x10;
            if (second != 3 && (options & 1 << (3 + (input ? 2 - second : second))) == 0) status |= input ? 0x02 : 0x20;
            if (input && threshold != 3 && (options & 1 << (6 + threshold)) == 0) status |= 0x04;
            return status;
        }
    }
}
