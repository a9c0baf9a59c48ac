/*
 * Reads a binary image from disk into 16-byte HEXData records with running addresses, flattens the
 * data records into a byte list, and writes a byte list back out as Intel HEX text. ParseData must
 * run before GetBlobSize, GetBlobDescription or SaveBLOBData, because it creates the record and
 * byte lists those methods read, unless BlobData and HexDataRaw are assigned directly. ParseData
 * fills BlobData and OrigonalblobData with the same bytes but in separate lists, so replacing or
 * editing BlobData leaves OrigonalblobData as parsed. SaveBLOBData emits 16-byte type-00 records
 * from BlobData and inserts an extended linear address record each time the 16-bit record address
 * wraps.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace SolvoTra.Common.FirmwareDownload
{
  public sealed class BlobT
  {
    #region Constants
    /// <summary>
    /// Prefixed to every record line that SaveBLOBData writes.
    /// </summary>
    public const string START_STR = ":";
    /// <summary>
    /// Bounds both the chunks ParseData builds and the records SaveBLOBData writes; SaveBLOBData
    /// also advances its record address by this value, so the two must stay in step.
    /// </summary>
    public const int MAX_CHUNK_SIZE = 16;
    #endregion

    #region Constructors

    public BlobT()
    {
      return;
    }

    /// <summary>
    /// Matches the attribute by local name only, ignoring its namespace; without such an attribute
    /// FileName stays null, and if several namespaced ones match, the last one wins.
    /// </summary>
    public BlobT(XmlNode blobNode)
    {
      foreach (XmlAttribute attribute in blobNode.Attributes)
      {
        if (attribute.LocalName == "fileName")
        {
          _fileName = attribute.Value;
        }
      }

      return;
    }
    #endregion

    #region Properties
    public string FileName
    {
      get { return _fileName; }
      set { _fileName = value; }
    }
    public List<HEXData> HexDataRaw
    {
      get { return _rawHexData; }
      set { _rawHexData = value; }
    }
    public List<byte> BlobData
    {
      get { return _blobData; }
      set { _blobData = value; }
    }
    /// <summary>
    /// Has no setter, so only ParseData replaces this list, and it stays null until ParseData runs.
    /// </summary>
    public List<byte> OrigonalblobData
    {
      get { return _origonalblobData; }      
    }
    #endregion

    #region Methods
    /// <summary>
    /// Counts BlobData, so it reflects edits made after parsing; it throws if neither ParseData nor
    /// the BlobData setter has supplied a list.
    /// </summary>
    public int GetBlobSize()
    {
      return _blobData.Count;
    }

    /// <summary>
    /// Emits the ToString form of each record in HexDataRaw, one per line, in list order.
    /// </summary>
    public string GetBlobDescription()
    {
      StringBuilder description = new StringBuilder();

      for (int i = 0; i < _rawHexData.Count; i++)
      {
        description.AppendLine(_rawHexData[i].ToString());
      }

      return description.ToString();
    }

    /// <summary>
    /// Filters on each record's StartDataAddress, keeping those at or above startAddress: with
    /// records starting at 0, 16 and 32 and startAddress 20, only the record at 32 is listed, even
    /// though the one at 16 covers byte 20.
    /// </summary>
    public string GetBlobDescription(int startAddress)
    {
      StringBuilder description = new StringBuilder();

      for (int i = 0; i < _rawHexData.Count; i++)
      {
        if (_rawHexData[i].StartDataAddress >= startAddress)
          description.AppendLine(_rawHexData[i].ToString());
      }

      return description.ToString();
    }
    /// <summary>
    /// All three lists are replaced before reading, so a failed parse leaves them empty or partly
    /// filled rather than holding the previous file.
    /// </summary>
    public void ParseData(string sourceDirectory)
    {
      _rawHexData = new List<HEXData>();
      _blobData = new List<byte>();
      _origonalblobData = new List<byte>();
      // FileName is resolved relative to sourceDirectory; a null FileName makes Path.Combine
      // throw, and the catch below rewraps that.
      string fileName          = Path.Combine(sourceDirectory, FileName);
      StreamReader streamReader = null;
      FileStream fs = null;

      try
      {
        fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);

        int fileLength           = (int)fs.Length;
        byte[] fileContent       = new byte[fileLength];
        fs.Read(fileContent, 0, fileLength);

        int currentAddress       = 0;
        int currentPosition      = 0;
        byte[] chunk;
        // Cuts the buffer into 16-byte chunks plus a shorter tail, each tagged with its byte
        // offset: a 40-byte file gives chunks of 16, 16 and 8 bytes at addresses 0, 16 and 32.
        // Because the test comes after the body, an empty file still yields one zero-length chunk
        // at address 0.
        do 
        {
          if ( (currentPosition + MAX_CHUNK_SIZE) <= fileLength )
          {
            chunk = new byte[MAX_CHUNK_SIZE];
            Array.Copy(fileContent, currentPosition, chunk, 0, chunk.Length);
            currentPosition += chunk.Length;
          }
          else
          {
            chunk = new byte[(fileLength - currentPosition)];
            Array.Copy(fileContent, currentPosition, chunk, 0, chunk.Length);
            currentPosition += chunk.Length;
          }

          _rawHexData.Add(new HEXData(currentAddress, chunk));
          currentAddress += chunk.Length;

        } while ((currentPosition != fileLength) && (fileContent != null) && (fileContent.Length != 0) );

        // Only records that report the data record type contribute bytes, and both byte lists
        // receive every such byte in record order.
        for (int i=0; i < _rawHexData.Count; i++)
        {
          if (_rawHexData[i].TypeOfRecord == (int)HEXData.HEXType.DataRecord)
          {
            foreach (byte dataByte in _rawHexData[i].Data)
            {
                _blobData.Add(dataByte);
                _origonalblobData.Add(dataByte);
            }
          }
        }
      }
      catch (Exception exception)
      {
        // Any failure, including a missing file, surfaces as a plain Exception carrying only the
        // original message text, not the original exception.
        throw new Exception("FileStream exception when reading the binary file. Error message: " + exception.Message);
      }
      finally
      {
        if (streamReader != null)
          streamReader.Close();
        // The stream is closed on both the success and the failure path.
        if (fs != null)
          fs.Close();
      }            
    }    
    /// <summary>
    /// Writes the content of the binary file _blobData to the
    /// file indicated in saveFilePath.
    /// </summary>
    /// <param name="saveFilePath">Path of the file to which to save _blobData.</param>
    public void SaveBLOBData(string saveFilePath)
    {
      // Held as a short, so adding 16 to 0xFFF0 (stored as -16) wraps it to 0 in the default
      // unchecked context; X4 formatting prints the negative values from 0x8000 upward in their
      // 16-bit hex form.
      short currentAddress = 0x0000;
      bool canContinue = true;
      int currentPosition = 0;
      List<byte> dataBuffer = new List<byte>();
      byte numberOfDatabytes = 0x00;
      byte typeOfRecord = 0x00;
      StringBuilder newFileContent = new StringBuilder();

      do
      {
        // After 64 KB the address wraps to zero, so an extended linear address record carries the
        // upper address bits.
        if (currentAddress == 0 && currentPosition > 0)
        {
          // The record carries bits 31..16 of the byte offset: at currentPosition 0x10000 it
          // writes :020000040001F9, whose checksum is the negation of 2+4+0+1 = 7.
          List<byte> upperAddress = new List<byte> { (byte)(currentPosition >> 24), (byte)(currentPosition >> 16) };
          newFileContent.Append(START_STR);
          newFileContent.Append("02000004");
          newFileContent.Append(upperAddress[0].ToString("X2"));
          newFileContent.Append(upperAddress[1].ToString("X2"));
          newFileContent.Append(this.Checksum(2, 4, 0, upperAddress).ToString("X2"));
          newFileContent.AppendLine();
        }

        // A full chunk is taken when 16 or more bytes remain, and canContinue turns false when
        // that chunk ends exactly at the end of the data. So a length that is a multiple of 16
        // gets no empty trailing record, while an empty BlobData produces the single record
        // :0000000000.
        if ((_blobData.Count - currentPosition) >= MAX_CHUNK_SIZE)
        {
          dataBuffer = _blobData.GetRange(currentPosition, MAX_CHUNK_SIZE);
          currentPosition += MAX_CHUNK_SIZE;
          canContinue = ((_blobData.Count - currentPosition) != 0);
        }
        else
        {
          dataBuffer = _blobData.GetRange(currentPosition, (_blobData.Count - currentPosition));
          canContinue = false;
        }

        
        // At most 16 bytes are taken per record, so the count always fits in a byte.
        numberOfDatabytes = Convert.ToByte(dataBuffer.Count);
        newFileContent.Append(START_STR);
        newFileContent.Append(numberOfDatabytes.ToString("X2"));
        newFileContent.Append(currentAddress.ToString("X4"));
        newFileContent.Append(typeOfRecord.ToString("X2"));

        for (int i = 0; i < dataBuffer.Count; i++)
        {
          newFileContent.Append(dataBuffer[i].ToString("X2"));
        }

        byte checkSumByte = this.Checksum(numberOfDatabytes, typeOfRecord, currentAddress, dataBuffer);
        newFileContent.Append(checkSumByte.ToString("X2"));
        newFileContent.AppendLine();
        currentAddress += MAX_CHUNK_SIZE;

      } while (canContinue);

      // File.WriteAllText replaces any existing file at saveFilePath with the full text.
      File.WriteAllText(saveFilePath, newFileContent.ToString());  
    }
    /// <summary>
    /// Sums length, type, both address bytes and every data byte modulo 256, then takes the two's
    /// complement, so all bytes of the record including the checksum add to zero. For data bytes 01
    /// 02 at address 0x0010 with type 0, the sum is 0x15 and the result is 0xEB.
    /// </summary>
    private byte Checksum(byte length, byte type, Int16 address, List<byte> data)
    {
      byte checkSumByte = length;
      checkSumByte += type;
      checkSumByte += (byte)(address);                   // LOW Byte
      // The mask drops the sign-extended bits of a negative short, so this always yields 0..255.
      checkSumByte += (byte)((address & 0xFF00) >> 8);   // HIGH Byte

      for (int i=0; i<data.Count; i++)
        checkSumByte += data[i];

      // When the sum is 0, ~0 + 1 is 256, which the byte cast turns back into 0.
      checkSumByte = (byte)((~checkSumByte) + 1);

      return checkSumByte;
    }
    #endregion

    #region Fields
    string                _fileName;
    List<HEXData>         _rawHexData;
    List<byte>            _blobData;
    List<byte>            _origonalblobData;
    #endregion
  }
}
