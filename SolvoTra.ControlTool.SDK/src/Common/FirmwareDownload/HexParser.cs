using System;
using System.Collections.Generic;
using System.IO;

namespace SolvoTra.Common.FirmwareDownload
{
   /// <summary>
   /// Parser for HEX files. The hex file must have a special format with
   /// additional info at the beginning. Otherwise the hex file is not considered as
   /// a STI firmware image.
   /// Another limitation is that only non 16 bit hexfiles (ie INHX32) are supported,
   /// </summary>
   [Serializable]
   public class HexParser
   {
      /// <summary>
      /// Persistant storage for basic dataunit used in hex files.
      /// </summary>
      [Serializable]       // to enable dll for isolated storage
      public class DataRow_t
      {
         #region private fields
         private uint _address;
         private ushort _length;
         private byte[] _databytes;
         
         #endregion

         #region public properties

         /// <summary>
         /// Get / set address
         /// </summary>
         public uint Address
         {
            get { return _address; }
            set { _address = value; }
         }

         /// <summary>
         /// Get / set length of data array
         /// </summary>
         public ushort Length
         {
            get { return _length; }
            set { _length = value; }
         }

         /// <summary>
         /// Get / set data array
         /// </summary>
         public byte[] Databytes
         {
            get { return _databytes; }
            set { _databytes = value; }
         }
         #endregion

         #region constructor

         /// <summary>
         /// Classconstructor 
         /// </summary>
         /// <param name="address"></param>
         /// <param name="length"></param>
         /// <param name="databytes"></param>
         public DataRow_t(uint address, ushort length, byte[] databytes)
         {
            _address = address;
            _length = length;
            _databytes = databytes;
         }
         #endregion
      }

      #region types

      /// <summary>
      /// Firmware type
      /// </summary>
      public enum E_FIRMWARETYPE_t
      {
         /// <summary>
         /// Not valid
         /// </summary>
         E_NOTVALID = 0,

         /// <summary>
         /// Devicetester
         /// </summary>
         E_DEVICETESTER = 1,

         /// <summary>
         /// IO-Link Rev 1.0 master
         /// </summary>
         E_IOL1PMASTER = 2,


         /// <summary>
         /// IO-Link Rev 1.1 master
         /// </summary>
         E_IOL4PMASTER = 3,
         


         /// <summary>
         /// IO-Link Rev 1.0 SONDEV master
         /// </summary>
         E_SONDEV1PMASTER = 4,


         /// <summary>
         /// Maxrefdes79 kit
         /// </summary>
         E_MAXREFDES79 = 5,


         /// <summary>
         /// EMC tester
         /// </summary>
         E_EMCTESTER = 6,

         /// <summary>
         /// Freescale master
         /// </summary>
         E_FREESCALE4PMASTER = 7,
         
         /// <summary>
         /// TEC 4 port master module for LTC PHY
         /// </summary>
         E_TEC4PMASTERMODULE_LTPHY = 8,


         /// <summary>
         /// MaximIntegrated 145
         /// </summary>
         E_MAXREFDES145P1 = 9,



         /// <summary>
         /// IOLinkBone
         /// </summary>
         E_IOLINKBONE = 10,



         /// <summary>
         /// TEC 1 port master module 
         /// </summary>
         E_TEC1PMASTERMODULE = 11,




         /// <summary>
         /// X Nucleo Master
         /// </summary>
         E_XNUCLEOMASTER = 12,





         /// <summary>
         /// Diagnostic Tool
         /// </summary>
         E_DIAGTOOL = 13,




         /// <summary>
         /// 4 Port LTC Mica
         /// </summary>
         E_4PMLTCMICA = 14,


         /// <summary>
         /// STI ArrowChip
         /// </summary>
         E_ARROWCHIP = 15,



         /// <summary>
         /// STI Demokit
         /// </summary>
         E_STIDP004 = 16,



         /// <summary>
         /// Unknown firmware type
         /// </summary>
         E_UNKNOWN = 17,

      }

      private enum E_RECORDTYPE_t{
         DR = 0,//0x00,
         EOFR = 1,//0x01,
         ESAR = 2,//0x02,
         SSAR = 3,//0x03,
         ELAR = 4,//0x04,
         SLAR = 5 //0x05,
      }
      #endregion

      #region private fields

      private List<DataRow_t> _dataRows = null;
      private uint _executionaddress = 0;
      private uint _size = 0;
      private byte _crc = 0;
      private bool _eofvalid = false;
      private bool _executionaddressvalid = false;
      private bool _firmwarevalid = false;
      private ushort _firmwarerevision = 0;
      private string _firmwareMasterrevision = "";
      private E_FIRMWARETYPE_t _firmwaretype = E_FIRMWARETYPE_t.E_NOTVALID;
      private uint PARAMETER_ADDRESSES = 0;


      #endregion
      #region public properties
      /// <summary>
      /// Get the parsed datarows
      /// </summary>
      public List<DataRow_t> DataRows
      {
         get { return _dataRows; }
      }

      /// <summary>
      /// Get execution address
      /// </summary>
      public uint ExecutionAddress
      {
         get { return _executionaddress; }
      }

      /// <summary>
      /// Get firmware revision
      /// </summary>
      public ushort FirmwareRevision
      {
         get { return _firmwarerevision; }
      }

      /// <summary>
      /// Get Master firmware revision
      /// </summary>
      public string FirmwareMasterRevision
      {
         get { return _firmwareMasterrevision; }
      }

      /// <summary>
      /// Get / Set firmware type
      /// </summary>
      public E_FIRMWARETYPE_t FirmwareType
      {
         get { return _firmwaretype; }
         set { _firmwaretype = value; }
      }

      /// <summary>
      /// Get size
      /// </summary>
      public uint Size
      {
         get { return _size; }
      }

      /// <summary>
      /// Get CRC
      /// </summary>
      public byte Crc
      {
         get { return _crc; }
      }

      /// <summary>
      /// Get valid flag
      /// </summary>
      public bool Valid
      {
         get { return _eofvalid && _executionaddressvalid && _firmwarevalid; }
      }
      #endregion
      #region constructor
      /// <summary>
      /// Class constructor
      /// </summary>
      public HexParser()
      {
         _dataRows = new List<DataRow_t>();
      }
      #endregion

      #region public methods
      /// <summary>
      /// Parses a txt file containing hexadecimal values of the +firmware image
      /// </summary>
      /// <param name="shex"></param>
      /// <param name="withoutchecking">If true, parser don't check for SolvoTra HEX files.</param>
      /// <exception cref="ArgumentException">Hexfile not valid.</exception>
      /// <exception cref="ArgumentException">File format error</exception>
      /// <exception cref="ArgumentException">CRC error</exception>
      public void ParseHexFile(StreamReader shex, bool withoutchecking)
      {
         string line = null;
         int numline = 0;
         uint upperaddress = 0;

         // Each line is checked before the next is read, so the first malformed, mis-sized or
         // bad-checksum line aborts the parse and data rows already added stay in the list.
         while ((line = shex.ReadLine()) != null)
         {
            // Any line after an end-of-file record is an error; the flag is cleared before
            // throwing so Valid reports false for this parse.
            if (_eofvalid)
            {
               _eofvalid = false;
               throw new ArgumentException("EOF row. Line [" + numline.ToString() + "0]");
            }
            if (line[0] != ':')
            {
               throw new ArgumentException("Row format error. Line [" + numline.ToString() + "1]");
            }
            int rowlength = line.Length - 1;
            // A record is the colon, then count, 4 address digits, 2 type digits, 2 digits per
            // data byte and 2 checksum digits; a count of 0x10 must give 16 * 2 + 10 = 42
            // characters after the colon.
            if (rowlength != (Convert.ToUInt32(line.Substring(1, 2), 16) * 2 + 10))
            {
               throw new ArgumentException("Row format error. Line [" + numline.ToString() + "1]");
            }

            int crc = 0;
            // Sums every byte pair after the colon except the checksum itself; rowlength / 2 - 1
            // is the number of such pairs.
            for (int i = 0; i < (rowlength / 2 - 1); i++)
            {
               crc += Convert.ToInt32(line.Substring(1 + 2 * i, 2), 16);
            }
            crc = crc & 0xFF;

            // Two's complement of the low byte; the second mask turns a sum of 0x100 into a
            // checksum of 0 rather than 256.
            crc = 256 - crc;
            crc = crc & 0xFF;

            int rowcrc = Convert.ToInt32( line.Substring(line.Length - 2, 2), 16 );
            if (crc != rowcrc)
            {
               throw new ArgumentException("CRC error. Line [" + numline.ToString() + "1]");
            }

            // An extended linear address record sets the top 16 bits used by every later data
            // record until the next such record.
            if (GetRecordType(line) == E_RECORDTYPE_t.ELAR)
            {
               upperaddress = GetHigherAddress(line);
            }
            else
            {
               if (GetRecordType(line) == E_RECORDTYPE_t.DR)
               {
                  // The 16-bit record address is added to the upper address, so data rows hold
                  // full 32-bit addresses.
                  uint address = upperaddress;
                  address += GetAddress(line);
                  ushort length = GetLength(line);
                  byte[] data = GetData(line, length);
                  _dataRows.Add(new DataRow_t(address, length, data));
               }
               else
               {
                  // Start linear address records give the execution address; without one Valid
                  // stays false.
                  if (GetRecordType(line) == E_RECORDTYPE_t.SLAR)
                  {
                     _executionaddress = GetExecutionAddress(line);
                     _executionaddressvalid = true;
                  }
                  else
                  {
                     if (GetRecordType(line) == E_RECORDTYPE_t.EOFR)
                     {
                        _eofvalid = true;
                     }
                  }
               }
            }
            numline++;
         }
         // Checking requires at least one data row; an empty list throws on indexing.
         if (!withoutchecking)  // parse master data
         {
            uint hexstart = _dataRows[0].Address;
            // hexend is 4 bytes before the end of the last row, not the end itself; both bounds
            // assume rows are in ascending address order.
            uint hexend = _dataRows[_dataRows.Count - 1].Address + _dataRows[_dataRows.Count - 1].Length - 4;
            bool fwvalid = false;

            for (int i = 0; i < _dataRows.Count; i++)
            {
               // The header is searched only in rows starting on a 64-byte boundary, and the row
               // after it must exist because its first 8 bytes are read.
               if ((_dataRows[i].Address % 64 == 0) && (i + 3 <= _dataRows.Count))
               {
                  if (_dataRows[i].Databytes.Length >= 12)
                  {
                     // Bytes 8 to 11 must hold the marker 0xEF 0xBE 0xAD 0xDE, then the next row
                     // must repeat the image start and end addresses as little-endian words.
                     if ((_dataRows[i].Databytes[8] == 0xef) &&
                         (_dataRows[i].Databytes[9] == 0xbe) &&
                         (_dataRows[i].Databytes[10] == 0xad) &&
                         (_dataRows[i].Databytes[11] == 0xde))
                     {
                        uint hex_start = _dataRows[i + 1].Databytes[0] + (((uint)_dataRows[i + 1].Databytes[1]) << 8) + (((uint)_dataRows[i + 1].Databytes[2]) << 16) + (((uint)_dataRows[i + 1].Databytes[3]) << 24);
                        uint hex_end = _dataRows[i + 1].Databytes[4] + (((uint)_dataRows[i + 1].Databytes[5]) << 8) + (((uint)_dataRows[i + 1].Databytes[6]) << 16) + (((uint)_dataRows[i + 1].Databytes[7]) << 24);
                        if ((hex_start == hexstart) && (hex_end == hexend))
                        {
                           // The first matching row fixes the header address that all later field
                           // reads are relative to.
                           PARAMETER_ADDRESSES = _dataRows[i].Address;
                           fwvalid = true;
                           break;
                        }
                     }
                  }
               }
            }
            if (fwvalid)
            {
               //crc check for hexfile
               uint newtestCRC = 0;
               // XORs every full little-endian 32-bit word of every row; a correct image gives
               // 0xFFFFFFFF.
               for (int i = 0; i < _dataRows.Count; i++)
               {
                  for (int j = 0; j < 4; j++)    // 4 steps needed for uint32_t
                  {
                     // Trailing bytes that do not make a full word are left out of the XOR.
                     if (_dataRows[i].Databytes.Length > (j * 4 + 3))
                     {
                        uint buf = 0;
                        buf |= _dataRows[i].Databytes[j * 4 + 3];
                        buf <<= 8;
                        buf |= _dataRows[i].Databytes[j * 4 + 2];
                        buf <<= 8;
                        buf |= _dataRows[i].Databytes[j * 4 + 1];
                        buf <<= 8;
                        buf |= _dataRows[i].Databytes[j * 4];

                        // The third and fourth words of the row 16 bytes after the header are left
                        // out of the XOR.
                        if (_dataRows[i].Address == (PARAMETER_ADDRESSES + 16) && j > 2)
                           newtestCRC ^= 0;
                        else
                           newtestCRC ^= buf;
                     }
                  }
               }
               if (newtestCRC != 0xffffffff)
                  throw new ArgumentException("HEX CRC error.");

               // These reads all look up rows by the header address found above.
               _firmwarevalid = CheckFirmwareValid();
               _firmwarerevision = GetFirmwareRevision();
               _firmwaretype = GetFirmwareType();
               _size = GetSize();
               _crc = GetCrc();
            }
            else
            {
               throw new ArgumentException("HEX is not a valid IO-Link Master FW.");
            }
         }
         else
         {
            // Without checking, no header is looked up, so type is reported as unknown and
            // revision as 0.
            _firmwarevalid = true;
            _firmwarerevision = 0;
            _firmwaretype = E_FIRMWARETYPE_t.E_UNKNOWN;
            _size = GetSize();
            _crc = GetCrc();
         }

         // Only these types have a master revision string; for others it stays as before.
         if (_firmwaretype == E_FIRMWARETYPE_t.E_IOL1PMASTER ||
            _firmwaretype == E_FIRMWARETYPE_t.E_IOL4PMASTER ||
            _firmwaretype == E_FIRMWARETYPE_t.E_TEC4PMASTERMODULE_LTPHY ||
            _firmwaretype == E_FIRMWARETYPE_t.E_MAXREFDES145P1 ||
            _firmwaretype == E_FIRMWARETYPE_t.E_DIAGTOOL ||
            _firmwaretype == E_FIRMWARETYPE_t.E_XNUCLEOMASTER ||
            _firmwaretype == E_FIRMWARETYPE_t.E_IOLINKBONE ||
            _firmwaretype == E_FIRMWARETYPE_t.E_4PMLTCMICA ||
            _firmwaretype == E_FIRMWARETYPE_t.E_TEC1PMASTERMODULE ||
            _firmwaretype == E_FIRMWARETYPE_t.E_STIDP004)
         {
            _firmwareMasterrevision = GetFirmwareMasterRevision();
         }
      }

      #endregion

      #region private methods
      /// <summary>
      /// Get size from parsed datarows
      /// </summary>
      /// <returns></returns>
      private uint GetSize()
      {
         // Size spans from the first row start to the last row end, gaps between rows included;
         // rows at 0x00 (16 bytes) and 0x20 (16 bytes) give 16 + 16 + 16 = 48.
         uint size = 0;
         for (int i = 0; i < _dataRows.Count; i++)
         {
            if (i != 0)
            {
               // Unsigned subtraction: rows out of address order wrap to a large value and are
               // counted as a gap.
               if ((_dataRows[i].Address - _dataRows[i - 1].Address) > (_dataRows[i - 1].Length))
               {
                  size += ((_dataRows[i].Address) - (_dataRows[i - 1].Address + _dataRows[i - 1].Length));
               }
            }

            size += _dataRows[i].Length;
         }
         return size;
      }

      /// <summary>
      /// Get crc from parsed datarows
      /// </summary>
      /// <returns></returns>
      private byte GetCrc()
      {
         // Byte-wise XOR of all data; a gap of odd length flips all bits once, as if one 0xFF
         // filler byte were included, while even gaps of 0xFF cancel out.
         byte crc = 0;
         for (int i = 0; i < _dataRows.Count; i++)
         {
            if (i != 0)
            {
               if ((_dataRows[i].Address - _dataRows[i - 1].Address) > (_dataRows[i - 1].Length))
               {
                  if ((_dataRows[i].Address - (_dataRows[i - 1].Address + _dataRows[i - 1].Length)) % 2 == 1)   // unpaired additional byte
                  {
                     crc ^= 0xff;
                  }
               }
            }
            for (int j = 0; j < _dataRows[i].Databytes.Length; j++)
            {
               crc ^= _dataRows[i].Databytes[j];
            }
         }
         return crc;
      }

      /// <summary>
      /// Extract Firmwaretype from parsed _datRows
      /// </summary>
      /// <returns></returns>
      private E_FIRMWARETYPE_t GetFirmwareType()
      {
         byte firmwaretype = 0;
         for (int i = 0; i < _dataRows.Count; i++)
         {
            // Type is byte 4 of the header row; with no such row it stays 0, which is E_NOTVALID.
            if (_dataRows[i].Address == PARAMETER_ADDRESSES)
            {
               int offset = 0x04;
               firmwaretype += _dataRows[i].Databytes[offset];
            }
         }
         return (E_FIRMWARETYPE_t)firmwaretype;
      }

      /// <summary>
      /// Extract Firmware revision from parsed _datRows
      /// </summary>
      /// <returns></returns>
      private ushort GetFirmwareRevision()
      {
         ushort firmwarerevision = 0;
         for (int i = 0; i < _dataRows.Count; i++)
         {
            if (_dataRows[i].Address == PARAMETER_ADDRESSES)
            {
               int offset = 0x00;
               firmwarerevision = 0;
               // The first three header bytes are ASCII digits; "123" becomes 1 * 100 + 2 * 10 + 3
               // = 123.
               firmwarerevision += (ushort)((_dataRows[i].Databytes[offset] - 48) * 100);
               firmwarerevision += (ushort)((_dataRows[i].Databytes[offset + 1] - 48) * 10);
               firmwarerevision += (ushort)((_dataRows[i].Databytes[offset + 2] - 48));
            }
         }
         return firmwarerevision;
      }

      /// <summary>
      /// Extract Master Firmware revision from parsed _datRows
      /// </summary>
      /// <returns></returns>
      private string GetFirmwareMasterRevision()
      {
         string firmwareRev = "";
         for (int i = 0; i < _dataRows.Count; i++)
         {
            // The string is read from the 32 bytes of the row 32 bytes after the header and the
            // row after it, both needing at least 16 bytes.
            if (_dataRows[i].Address == PARAMETER_ADDRESSES + 32)
            {
               byte[] firmwareRevi = new byte[32];

               for (int j = 0; j < 16; j++)
               {
                  firmwareRevi[j] = _dataRows[i].Databytes[j];
               }
               for (int j = 0; j < 16; j++)
               {
                  firmwareRevi[j + 16] = _dataRows[i + 1].Databytes[j];
               }

               int len;
               // Stops at the first zero byte or at 32 bytes; after len--, "V1" followed by 0
               // gives len 2.
               for (len = 0; (firmwareRevi[len++] != 0) && len < 32;) ;
               len--;

               byte[] tempbyte = new byte[len];

               for (int j = 0; j < len; j++)
               {
                  tempbyte[j] = firmwareRevi[j];
               }
               // Decoded with the system's default code page, so non-ASCII bytes can read
               // differently on other machines.
               firmwareRev = System.Text.Encoding.Default.GetString(tempbyte);
            }
         }
         return firmwareRev;
      }

      /// <summary>
      /// Check parsed _dataRows for firmware valid flag
      /// </summary>
      /// <returns></returns>
      private bool CheckFirmwareValid()
      {
         bool valid = false;
         for (int i = 0; i < _dataRows.Count; i++)
         {
            if (_dataRows[i].Address == PARAMETER_ADDRESSES)
            {
               int offset = 0x08;

               // The header row found during parsing always carries the marker at bytes 8 to 11.
               if (_dataRows[i].Databytes[offset] == 0xef &&
                  _dataRows[i].Databytes[offset + 1] == 0xbe &&
                  _dataRows[i].Databytes[offset + 2] == 0xad &&
                  _dataRows[i].Databytes[offset + 3] == 0xde)
               {
                  valid = true;
               }
            }
         }
         return valid;
      }

      /// <summary>
      /// Extract record type from parsed hexfile line
      /// </summary>
      /// <param name="line"></param>
      /// <returns></returns>
      private E_RECORDTYPE_t GetRecordType(string line)
      {
         // The type is the two hex digits after the colon, count and address; the enum only names
         // values 0 to 5.
         E_RECORDTYPE_t type = (E_RECORDTYPE_t)Convert.ToInt32(line.Substring(7, 2), 16);
         return type;
      }

      /// <summary>
      /// Extract higher address from parsed hexfile line
      /// </summary>
      /// <param name="line"></param>
      /// <returns></returns>
      private uint GetHigherAddress(string line)
      {
         uint address = 0;
         // An extended linear address holds the upper 16 bits; data 0x0800 gives 0x08000000.
         address = (Convert.ToUInt32(line.Substring(9, 2), 16) << 24);
         address |= (Convert.ToUInt32(line.Substring(11, 2), 16) << 16);
         return address;
      }

      /// <summary>
      /// Extract address from parsed hexfile line
      /// </summary>
      /// <param name="line"></param>
      /// <returns></returns>
      private uint GetAddress(string line)
      {
         uint address = 0;
         address = Convert.ToUInt32(line.Substring(3, 2), 16) << 8;
         address |= Convert.ToUInt32(line.Substring(5, 2), 16);
         return address;
      }

      /// <summary>
      /// Extract length from parsed hexfile line
      /// </summary>
      /// <param name="line"></param>
      /// <returns></returns>
      private ushort GetLength(string line)
      {
         ushort length = 0;
         length = Convert.ToUInt16(line.Substring(1, 2), 16);
         return length;
      }

      /// <summary>
      /// Extract data bytes from given parsed hexfile line
      /// </summary>
      /// <param name="line"></param>
      /// <param name="datalength"></param>
      /// <returns></returns>
      private byte[] GetData(string line, ushort datalength)
      {
         byte[] data = new byte[datalength];
         for (int i = 0; i < datalength; i++)
         {
            data[i] = Convert.ToByte(line.Substring(9 + 2 * i, 2), 16);
         }
         return data;
      }

      /// <summary>
      /// Extract execution address from parsed hexfile line
      /// </summary>
      /// <param name="line"></param>
      /// <returns></returns>
      private uint GetExecutionAddress(string line)
      {
         uint address = 0;
         address |= (Convert.ToUInt32(line.Substring(9, 2), 16) << 24);
         address |= (Convert.ToUInt32(line.Substring(11, 2), 16) << 16);
         address |= (Convert.ToUInt32(line.Substring(13, 2), 16) << 8);
         address |= Convert.ToUInt32(line.Substring(15, 2), 16);
         return address;
      }
      #endregion
   }
}
