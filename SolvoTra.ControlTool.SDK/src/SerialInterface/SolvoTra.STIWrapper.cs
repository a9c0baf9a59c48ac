/*
 * Holds the data that a serial master interface passes around: device and master descriptions,
 * per-port control flags, events, ISDU answers, port settings and awaitable requests.
 * DataStorage_t tracks one port's data-storage image as it is sized, filled chunk by chunk, marked
 * valid or invalid and read out, and each step moves its state. InterleaveRequestBuffer_t cuts a
 * request into fixed-length telegrams and rebuilds an answer from them, while callers drive its
 * counter and state. PDStreams_t keeps per-port process-data and IQ lengths, their offsets in the
 * packed stream and the output bytes per port. Request_t pairs a telegram with an optional handle
 * that one thread sets and another waits on.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace SolvoTra.SerialInterface
{ 

/// <summary>
/// Strings start as "-" and numbers as 0, so an instance that was never filled can be told apart
/// from one holding reported text.
/// </summary>
public class CompleteDeviceInfo_t
{
    public string productID = "-";
    public string serialNumber = "-";
    public UInt16 vendorID = 0;
    public UInt32 deviceID = 0;
    public string vendorName = "-";
    public string productName = "-";
    public byte cycleTime = 0;
    public byte minCycleTime = 0;
    public byte msequenceCapability = 0;
    public byte revisionID = 0;
    public byte processDataIn = 0;
    public byte processDataOut = 0;
    public UInt16 functionID = 0;

    public CompleteDeviceInfo_t() { }
    /// <summary>
    /// Copies every field one by one; the strings can be shared because .NET strings are immutable,
    /// so the new instance does not depend on later changes to devInfo.
    /// </summary>
    public CompleteDeviceInfo_t(CompleteDeviceInfo_t devInfo)
    {
        if (devInfo == null) throw new ArgumentNullException(nameof(devInfo));
        vendorID = devInfo.vendorID;
        deviceID = devInfo.deviceID;
        productID = devInfo.productID;
        serialNumber = devInfo.serialNumber;
        vendorName = devInfo.vendorName;
        productName = devInfo.productName;
        cycleTime = devInfo.cycleTime;
        minCycleTime = devInfo.minCycleTime;
        msequenceCapability = devInfo.msequenceCapability;
        revisionID = devInfo.revisionID;
        processDataIn = devInfo.processDataIn;
        processDataOut = devInfo.processDataOut;
        functionID = devInfo.functionID;
    }
}

/// <summary>
/// Keeps twelve flag arrays, each with one entry per port and indexed by port number, all of the
/// length given to the constructor.
/// </summary>
class ControlFlags_t
{
    private UInt16 _number_of_iolink_ports = 0;
    public bool[] operatePort;
    public bool[] startToOperatePort;
    public bool[] dsDeletePort;
    public bool[] odStartPort;
    public bool[] odStopPort;
    public bool[] duStartPort;
    public bool[] duStopPort;
    public bool[] pdStartPort;
    public bool[] pdStopPort;
    public bool[] eventAckPort;
    public bool[] pdOutValidPort;
    public bool[] pdOutInvalidPort;

    public ControlFlags_t(UInt16 number_of_iolink_ports)
    {
        _number_of_iolink_ports = number_of_iolink_ports;
        operatePort = new bool[_number_of_iolink_ports];
        startToOperatePort = new bool[_number_of_iolink_ports];
        dsDeletePort = new bool[_number_of_iolink_ports];
        odStartPort = new bool[_number_of_iolink_ports];
        odStopPort = new bool[_number_of_iolink_ports];
        duStartPort = new bool[_number_of_iolink_ports];
        duStopPort = new bool[_number_of_iolink_ports];
        pdStartPort = new bool[_number_of_iolink_ports];
        pdStopPort = new bool[_number_of_iolink_ports];
        eventAckPort = new bool[_number_of_iolink_ports];
        pdOutValidPort = new bool[_number_of_iolink_ports];
        pdOutInvalidPort = new bool[_number_of_iolink_ports];
        Clear();
    }

    /// <summary>
    /// Resets every flag of every port to false; an index at or beyond the port count would throw
    /// in any array.
    /// </summary>
    public void Clear()
    {
        for (short i = 0; i < _number_of_iolink_ports; i++)
        {
            operatePort[i] = false;
            startToOperatePort[i] = false;
            dsDeletePort[i] = false;
            odStartPort[i] = false;
            odStopPort[i] = false;
            duStartPort[i] = false;
            duStopPort[i] = false;
            pdStartPort[i] = false;
            pdStopPort[i] = false;
            eventAckPort[i] = false;
            pdOutValidPort[i] = false;
            pdOutInvalidPort[i] = false;
        }
    }
}

/// <summary>
/// State moves to DOWNLOADING when LastCommand is set, to REFRESHED when SetValidity(false) is
/// called, and back to NOTCHANGED when GetDS reads the image or Stop runs.
/// </summary>
public class DataStorage_t
{
    private UInt16 port = 0;
    private byte[] data = null;
    private UInt16 ds_size = 0;
    private UInt16 ds_offset = 0;
    private bool validity = false;
    private E_DS_STATE_t e_ds_state = E_DS_STATE_t.NOTCHANGED;
    private E_DS_DOWNLOAD_COMMAND_t e_ds_download_command = E_DS_DOWNLOAD_COMMAND_t.UNKNOWN;

    public bool IsRefreshed =>
        e_ds_state == E_DS_STATE_t.REFRESHED;

    public bool IsDownloading =>
        e_ds_state == E_DS_STATE_t.DOWNLOADING;

    public UInt16 DownloadedBytes => 
        ds_offset;

    /// <summary>
    /// SetDS clamps ds_offset to ds_size, so this never wraps below zero; size 100 with 40 bytes
    /// loaded gives 60.
    /// </summary>
    public UInt16 Missing_bytes =>
        (UInt16)(ds_size - ds_offset);

    public E_DS_DOWNLOAD_COMMAND_t LastCommand
    {
        get { return e_ds_download_command; }
        // Any assignment, UNKNOWN included, switches the state to DOWNLOADING, so IsDownloading
        // turns true as soon as a command is recorded.
        set {
            e_ds_download_command = value;
            e_ds_state = E_DS_STATE_t.DOWNLOADING;
        }
    }

    public void SetState(E_DS_STATE_t e_state)
    {
        e_ds_state = e_state;
    }

    /// <summary>
    /// Allocates a fresh zeroed buffer and restarts the offset, so bytes loaded before are dropped;
    /// call this before SetDS, because with size 0 SetDS writes nothing.
    /// </summary>
    public void SetSize(UInt16 s)
    {
        ds_size = s;
        data = new byte[ds_size];
        ds_offset = 0;
    }

    /// <summary>
    /// Copies data[0..] into the buffer starting at start_address and stops at ds_size; with size
    /// 10, start 8 and 4 bytes, only indices 8 and 9 are written and the offset becomes 12, clamped
    /// to 10. The offset comes from this chunk alone, so a chunk at a lower address moves it back.
    /// </summary>
    public void SetDS(UInt16 start_address, UInt16 num_of_bytes, byte[] data)
    {
        for (UInt16 i = 0; (i < num_of_bytes) && ((start_address + i) < ds_size); i++)
            this.data[i + start_address] = data[i];
        ds_offset = (UInt16)(start_address + num_of_bytes);
        if (ds_offset > ds_size) ds_offset = ds_size;
    }

    /// <summary>
    /// Only false changes the state, to REFRESHED; passing true keeps whatever state was there.
    /// </summary>
    public void SetValidity(bool v)
    {
        validity = v;
        if (!validity) e_ds_state = E_DS_STATE_t.REFRESHED;
    }

    /// <summary>
    /// Hands out a copy of the buffer sized to the stored size, so the caller cannot change the
    /// internal image. Reading also resets the state to NOTCHANGED, which clears IsRefreshed and
    /// IsDownloading.
    /// </summary>
    public void GetDS(ref UInt16 ds_size, ref byte[] data, ref bool validity)
    {
        ds_size = this.ds_size;
        data = new byte[ds_size];
        if ((this.data != null) && (ds_size > 0)) Array.Copy(this.data, data, ds_size);
        validity = this.validity;
        e_ds_state = E_DS_STATE_t.NOTCHANGED;
    }

    /// <summary>
    /// Resets size, offset, validity, command and state but keeps the old buffer; the next SetSize
    /// replaces it.
    /// </summary>
    public void Stop()
    {
        ds_size = 0;
        ds_offset = 0;
        validity = false;
        e_ds_download_command = E_DS_DOWNLOAD_COMMAND_t.UNKNOWN;
        e_ds_state = E_DS_STATE_t.NOTCHANGED;
    }

    public DataStorage_t(UInt16 p)
    {
        port = p;
        data = null;
        ds_size = 0;
        ds_offset = 0;
        validity = false;
        e_ds_state = E_DS_STATE_t.NOTCHANGED;
        e_ds_download_command = E_DS_DOWNLOAD_COMMAND_t.UNKNOWN;
    }
}

/// <summary>
/// When ne is false only port, eventsleft and newevent are taken; instance, mode, type, origin and
/// eventcode stay 0 whatever was passed.
/// </summary>
public class Event_t
{
    public UInt16 port;
    public byte instance = 0;
    public byte mode = 0;
    public byte type = 0;
    public byte origin = 0;
    public UInt16 eventcode = 0;
    public byte eventsleft = 0;
    public bool newevent = false;

    public Event_t(UInt16 p, byte i, byte m, byte t, byte o, UInt16 ec, byte el, bool ne)
    {
        port = p;
        eventsleft = el;
        newevent = ne;
        if(ne)
        {
            instance = i;
            mode = m;
            type = t;
            origin = o;
            eventcode = ec;
        }
    }
}

/// <summary>
/// Each telegram is request_length bytes long: one header byte carrying cnt, then a slice of
/// request_length - 1 payload bytes. Byte 0 of a request is held apart in e_fncid. This class never
/// advances cnt or switches to RECEIVING itself; whoever drives the exchange sets those public
/// fields.
/// </summary>
class InterleaveRequestBuffer_t
{
    public E_INTERLEAVE_BUFF_STATE_t e_interleave_buff_state = E_INTERLEAVE_BUFF_STATE_t.IDLE;
    public E_FNCID_t e_fncid = E_FNCID_t.E_FNCID_STAT;
    public byte cnt = 0;
    public UInt16 request_length = 0;
    public byte[][] dataBuff = null;

    public bool NewRequest(byte[] request)
    {
        // Null or shorter than 3 bytes is refused, and then state and buffers are left unchanged.
        if ((request == null) || (request.Length < 3)) return false;
        e_interleave_buff_state = E_INTERLEAVE_BUFF_STATE_t.SENDING;
        e_fncid = (E_FNCID_t)request[0];
        cnt = 0;
        // Rounds up the payload (all bytes after the function byte) to whole slices;
        // request_length must be at least 2 because request_length - 1 is the divisor. With
        // request_length 4 (slice 3) and an 8-byte request, 7 payload bytes give (7 + 2) / 3 = 3
        // slices, the last one padded with a zero.
        UInt16 stream_length = (UInt16)((request.Length - 1 + (request_length - 2)) / (request_length - 1));
        dataBuff = new byte[stream_length][];
        for (int x = 0; x < stream_length; x++)
        {
            dataBuff[x] = new byte[(request_length - 1)];
        }
        // Payload byte i goes to slice i / 3, position i % 3 for a slice of 3, so request[5] (i =
        // 4) lands in slice 1, position 1.
        for (int i = 0; i < (request.Length - 1); i++) dataBuff[i / (request_length - 1)][i % (request_length - 1)] = request[i + 1];
        return true;
    }

    /// <summary>
    /// In IDLE or any other state an empty array is returned, so callers can tell that nothing is
    /// pending.
    /// </summary>
    public byte[] GetNextTelegram() 
    {
        byte[] telegram = new byte[0];
        if (e_interleave_buff_state == E_INTERLEAVE_BUFF_STATE_t.SENDING)
        {
            telegram = new byte[request_length];
            // Bit 7 stays clear for sending telegrams, while receiving telegrams set it, as long
            // as cnt stays below 0x80.
            telegram[0] = (byte)(cnt | 0x00);
            for (int i = 1; i < request_length; i++) telegram[i] = dataBuff[cnt][i - 1];
        }
        else if (e_interleave_buff_state == E_INTERLEAVE_BUFF_STATE_t.RECEIVING)
        {
            telegram = new byte[request_length];
            telegram[0] = (byte)(cnt | 0x80);
            for (int i = 1; i < request_length; i++) telegram[i] = 0;
        }
        return telegram;
    }

    /// <summary>
    /// The first answer telegram (cnt 0) decides the buffer size from its byte 0, so it must arrive
    /// before any later ones; for cnt above 0 the buffer must already exist.
    /// </summary>
    public void PutAnswer(byte[] answer) 
    {
        if (cnt == 0)
        {
            // With request_length 4, answer[0] = 8 gives (8 - 1 + 3) / 3 = 3 slices.
            UInt16 stream_length = (UInt16)((answer[0] - 1 + (request_length - 1)) / (request_length - 1));
            dataBuff = new byte[stream_length][];
            for (int x = 0; x < stream_length; x++)
            {
                dataBuff[x] = new byte[(request_length - 1)];
            }
        }
        // Stores the first request_length - 1 bytes of the answer, its byte 0 included, in slice
        // cnt; a shorter answer throws.
        for(int i = 0; i < (request_length - 1); i++) dataBuff[cnt][i] = answer[i];
    }

    /// <summary>
    /// The length comes from the first stored byte, which must be at least 1 because byte 0 is
    /// always written. Byte 0 is the function id with bit 7 cleared, and byte i comes from flat
    /// stored byte i - 1; with slice 3, answer[4] is dataBuff[1][0].
    /// </summary>
    public byte[] GetReceivedAnswerTelegram()
    {
        byte[] answer = new byte[dataBuff[0][0]];
        answer[0] = (byte)((byte)e_fncid & 0x7F);
        for(int i = 1; i < answer.Length; i++)
        {
            answer[i] = dataBuff[((i - 1) / (request_length - 1))][(i - 1) %  (request_length - 1)];
        }
        return answer;
    }



    /// <summary>
    /// Fixes the telegram length for the life of the instance; nothing is buffered until NewRequest
    /// or PutAnswer.
    /// </summary>
    public InterleaveRequestBuffer_t(UInt16 req_length)
    {
        e_interleave_buff_state = E_INTERLEAVE_BUFF_STATE_t.IDLE;
        e_fncid = E_FNCID_t.E_FNCID_STAT;
        cnt = 0;
        request_length = req_length;
        dataBuff = null;
    }
}

public class ISDU_answer_t
{
    public UInt16 port;
    public E_ISDUANSWER_t e_isduanswer = 0;
    public byte errorcode = 0;
    public byte additionalcode = 0;
    public byte[] data;

    public ISDU_answer_t(UInt16 p, E_ISDUANSWER_t answer, byte ec, byte aec, byte[] d)
    {
        port = p;
        e_isduanswer = answer;
        errorcode = ec;
        additionalcode = aec;
        // The bytes are copied, so later changes to the caller's array do not show here; a null d
        // leaves data null.
        if (d != null)
        {
            data = new byte[d.Length];
            Array.Copy(d, data, d.Length);
        }
    }
}

/// <summary>
/// Nullable members stay null until assigned, so an unknown value can be told apart from zero.
/// </summary>
public class MasterInfo_t
{
    public string vendor = "-";
    public string productName = "-";
    public string productID = "-";
    public string serialNumber = "-";
    public string SWRev = "-";
    public string HWRev = "-";
    public string Description = "-";
    public UInt16 numOfPorts = 0;
    public UInt16 requestedNumOfPorts = 0;
    public bool wrongmaster = false;
    public bool mastermismatch = false;
    public bool interleave = false;
    public bool FWUpgradeFeature = false;
    public ushort? VendorId = null;
    public uint? MasterId = null;
    public ushort? STIRevision = null;
    public UInt16 PDSlicesLength = 6;
    public UInt16 InterleavedBlockLength = 4;
    public E_MASTER_TYPE_t? MasterType = null;
    public E_PORT_TYPE_t[] PortTypes = null; 
    internal List<E_FNCID_t> SupportedFunctions = null;
}

/// <summary>
/// Each row of PDOut holds one port's output: first its process-data bytes, then its IQ bytes, in
/// at most 36 columns. Stream lengths and positions are derived from the per-port length and
/// iq_length pairs.
/// </summary>
class PDStreams_t
{
    private UInt16 _number_of_iolink_ports = 0;
    private UInt16 _max_stream_length = 36;
    public UInt16 PDOutStreamLength = 0;
    public byte[] PDInStream = new byte[288];
    public byte[,] PDOut;
    public UInt16 PDInStreamLength = 0;

    public List<PDSettings_t> pdInsettings = new List<PDSettings_t>();
    public List<PDSettings_t> pdOutsettings = new List<PDSettings_t>();

    public class PDSettings_t
    {
        public byte length = 0;
        public UInt16 position = 0;
        public UInt16 iq_length = 0;
    }

    public PDStreams_t(UInt16 number_of_iolink_ports)
    {
        _number_of_iolink_ports = number_of_iolink_ports;
        PDOut = new byte[_number_of_iolink_ports, _max_stream_length];
        for (int i = 0; i < _number_of_iolink_ports; i++)
        {
            pdInsettings.Add(new PDSettings_t());
            pdOutsettings.Add(new PDSettings_t());
        }
    }

    public void SetPDStreamLength(UInt16 pdinstreamlength, UInt16 pdoutstreamlength)
    {
        PDInStreamLength = pdinstreamlength;
        PDOutStreamLength = pdoutstreamlength;
    }

    public void GetPDStreamLength(ref UInt16 pdinstreamlength, ref UInt16 pdoutstreamlength)
    {
        pdinstreamlength = PDInStreamLength;
        pdoutstreamlength = PDOutStreamLength;
    }

    /// <summary>
    /// With recalcStreamLength false several ports can be set first and the total fixed by the last
    /// call. The total is the sum of length plus iq_length over all ports, so ports with 2+0 and
    /// 4+1 give 7.
    /// </summary>
    public void SetPDInlength(UInt16 port, byte lenin, bool recalcStreamLength)
    {
        pdInsettings[port].length = lenin;
        if (recalcStreamLength)
        {
            UInt16 instream_length = 0;
            for (int i = 0; i < _number_of_iolink_ports; i++)
            {
                instream_length += (UInt16)(pdInsettings[i].length + pdInsettings[i].iq_length);
            }
            PDInStreamLength = instream_length;
        }
    }

    public void SetIqDigitalInputlength(UInt16 port, byte iqLength, bool recalcStreamLength)
    {
        pdInsettings[port].iq_length = iqLength;
        if (recalcStreamLength)
        {
            UInt16 instream_length = 0;
            for (int i = 0; i < _number_of_iolink_ports; i++)
            {
                instream_length += (UInt16)(pdInsettings[i].length + pdInsettings[i].iq_length);
            }
            PDInStreamLength = instream_length;
        }
    }

    /// <summary>
    /// Positions are running sums in port order, so sizes 2+0, 4+1 and 3+0 give 0, 2 and 7. The
    /// length setters do not touch positions, so call this after they change.
    /// </summary>
    public void SetPDInPositions()
    {
        UInt16 offset = 0;
        for (int i = 0; i < _number_of_iolink_ports; i++)
        {
            pdInsettings[i].position = offset;
            offset += (UInt16)(pdInsettings[i].length + pdInsettings[i].iq_length);
        }
    }

    /// <summary>
    /// Sets one offset as given, with no check against the other ports or the stream length.
    /// </summary>
    public void SetPDInPosition(UInt16 port, UInt16 offset)
    {
        pdInsettings[port].position = offset;
    }

    public UInt16 GetPDInPosition(UInt16 port)
    {
        return pdInsettings[port].position;
    }

    public void SetPDOutlength(UInt16 port, byte lenout, bool recalcStreamLength)
    {
        pdOutsettings[port].length = lenout;
        if (recalcStreamLength)
        {
            UInt16 outstream_length = 0;
            for (int i = 0; i < _number_of_iolink_ports; i++)
            {
                outstream_length += (UInt16)(pdOutsettings[i].length + pdOutsettings[i].iq_length);
            }
            PDOutStreamLength = outstream_length;
        }
    }

    public void SetIqDigitalOutputlength(UInt16 port, byte iqLength, bool recalcStreamLength)
    {
        pdOutsettings[port].iq_length = iqLength;
        if (recalcStreamLength)
        {
            UInt16 outstream_length = 0;
            for (int i = 0; i < _number_of_iolink_ports; i++)
            {
                outstream_length += (UInt16)(pdOutsettings[i].length + pdOutsettings[i].iq_length);
            }
            PDOutStreamLength = outstream_length;
        }
    }

    public void SetPDOutPositions()
    {
        UInt16 offset = 0;
        for (int i = 0; i < _number_of_iolink_ports; i++)
        {
            pdOutsettings[i].position = offset;
            offset += (UInt16)(pdOutsettings[i].length + pdOutsettings[i].iq_length);
        }
    }

    public void SetPDOutPosition(UInt16 port, UInt16 offset)
    {
        pdOutsettings[port].position = offset;
    }

    public UInt16 GetPDOutPosition(UInt16 port)
    {
        return pdOutsettings[port].position;
    }

    /// <summary>
    /// Returns a copy of the port's process-data bytes; length 0 gives an empty array, and a bad
    /// port or a length beyond the row gives null.
    /// </summary>
    public byte[] GetPDOut(UInt16 port)
    {
        byte[] pdout = null;
        try
        {
            pdout = new byte[pdOutsettings[port].length];
            if (pdout.Length != 0)
            {
                for (int i = 0; i < pdout.Length; i++)
                {
                    pdout[i] = PDOut[port, i];
                }
            }
        }
        catch
        {
            pdout = null;
        }
        return pdout;
    }

    /// <summary>
    /// A bad port or an array shorter than the port length throws inside the loop and is swallowed,
    /// and the bytes already copied stay written.
    /// </summary>
    public void SetPDOut(UInt16 port, byte[] pdout)
    {
        try
        {
            for (int i = 0; i < pdOutsettings[port].length; i++)
            {
                PDOut[port, i] = pdout[i];
            }
        }
        catch { }
    }

    /// <summary>
    /// Writes all of data right after the port's process-data bytes, but only when iq_length is
    /// nonzero; a write past the row stops at that point.
    /// </summary>
    public void SetIQOutData(UInt16 port, byte[] data)
    {
        try
        {
            if (pdOutsettings[port].iq_length > 0)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    PDOut[port, pdOutsettings[port].length + i] = data[i];
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Reads iq_length bytes starting at column length; with length 2 and iq_length 1 it returns
    /// PDOut[port, 2].
    /// </summary>
    public byte[] GetIQOutData(UInt16 port)
    {
        byte[] data = null;
        try
        {
            data = new byte[pdOutsettings[port].iq_length];
            if (pdOutsettings[port].iq_length > 0)
            {
                for (int i = 0; i < pdOutsettings[port].iq_length; i++)
                {
                    data[i] = PDOut[port, pdOutsettings[port].length + i];
                }
            }
        }
        catch { data = null; }
        return data;
    }

    public byte GetPDOutLength(UInt16 port)
    {
        return pdOutsettings[port].length;
    }

    public byte GetPDInLength(UInt16 port)
    {
        return pdInsettings[port].length;
    }

    /// <summary>
    /// Finds byte n of the packed output stream by walking the ports in order over their length
    /// plus iq_length bytes, without using the stored positions. With 2+0 and 1+1, n = 3 is port 1,
    /// byte 1, and a position past the end returns 0.
    /// </summary>
    public byte GetPDOutStream(UInt16 n)
    {
        try
        {
            UInt16 currentposition = 0;
            for (int port = 0; port < _number_of_iolink_ports; port++)
            {
                for (int portbyte = 0; portbyte < (pdOutsettings[port].length + pdOutsettings[port].iq_length); portbyte++)
                {
                    if(currentposition == n)
                    {
                        return PDOut[port, portbyte]; ;
                    }
                    currentposition++;
                }
            }
            return 0;
        }
        catch { return 0; }
    }
}

public class PHY_Event_t
{
    public byte asic = 0;
    public UInt16 phy_event = 0;

    public PHY_Event_t(byte a, UInt16 pe)
    {
        asic = a;
        phy_event = pe;
    }
}

public class PortSettings_t
{
    public E_OPERATINGMODE_t e_operatingmode = E_OPERATINGMODE_t.INACTIVE;
    public E_PORTCYCLE_t e_portcycle = E_PORTCYCLE_t.FREERUNNING;
    public E_INSPECTIONLEVEL_t e_inspectionlevel = E_INSPECTIONLEVEL_t.NOCHECK;
    public E_DSACTIVATIONSTATE_t e_dsactivationstate = E_DSACTIVATIONSTATE_t.DSDISABLED;
    public E_DSENABLE_t e_dsdownload = E_DSENABLE_t.DISABLE;
    public E_DSENABLE_t e_dsupload = E_DSENABLE_t.DISABLE;
    public UInt32 cycletime = 0;
    public byte revisionID = 0;
    public UInt16 vendorID = 0;
    public UInt32 deviceID = 0;
    public string serialnumber = "";
    public byte pd_in_length = 0;
    public byte pd_out_length = 0;
    public E_IQBEHAVIOR_t iqBehavior = E_IQBEHAVIOR_t.NOTSUPPORTED;
}

/// <summary>
/// Awaited requests get a manual-reset handle that Set signals; the thread that sent the request
/// blocks on it in Wait for up to waitTime milliseconds.
/// </summary>
[Serializable]
public sealed class Request_t
{
    private readonly byte[] _telegram;

    public byte[] Telegram => _telegram;

    private readonly EventWaitHandle _waitHandle;

    public EventWaitHandle WaitHandle => _waitHandle;

    private readonly Boolean _isAwaited;

    public Boolean IsAwaited => _isAwaited;

    private int _waitTime;

    public Request_t(byte[] telegram, Boolean isAwaited = false, int waitTime = 1000)
    {
        if (telegram == null) throw new ArgumentNullException(nameof(telegram));
        // Only the reference is kept, so later changes to the caller's array show in Telegram.
        _telegram = telegram;
        _waitHandle = null;
        _isAwaited = isAwaited;
        // Requests that are not awaited get no handle, so WaitHandle is null, Set does nothing and
        // Wait returns true at once.
        if (isAwaited)
        {
            _waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            _waitTime = waitTime;
        }
    }

    public void Set()
    {
        if (_isAwaited)
        {
            _waitHandle.Set();
        }
    }

    public Boolean Wait()
    {
        if (_isAwaited)
        {
            // The handle is cleared only after waiting, so a Set that came before Wait started is
            // kept and seen at once. Returns false on timeout.
            Boolean signalled = _waitHandle.WaitOne(_waitTime);
            _waitHandle.Reset();
            return signalled;
        }
        return true;
    }
}

}
