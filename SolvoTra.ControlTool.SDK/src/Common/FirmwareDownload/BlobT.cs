namespace SolvoTra.Common.FirmwareDownload
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Xml;
	using System.IO;
	
	/// <summary>
	/// Represents a binary blob of firmware data. Only the functionalities required for the download are maintained here.
	/// </summary>
	public sealed class BlobT
	{

		#region Protected Members
		/// <summary>
		/// Refers to the name of the binary file refered by the BLOB element in the XML file.
		/// </summary>
		private string _fileName;

		/// <summary>
		/// Refers to the ASCII Intel Hex file that is generated from the binary file.( Ex testFile.hex)
		/// </summary>
		private List<HEXData> _rawHexData;

		/// <summary>
		/// Refers to the data within the blob.
		/// </summary>
		private List<byte> _blobData;

		/// <summary>
		/// Refers to the backup data within the blob.
		/// </summary>
		private List<byte> _origonalblobData;
		#endregion

		#region Public Memebers
		public string FileName
		{
			get { return this._fileName; }
			set { this._fileName = value; }
		}

		public List<HEXData> HexDataRaw
		{
			get { return this._rawHexData; }
			set { this._rawHexData = value; }
		}

		public List<byte> BlobData
		{
			get { return this._blobData; }
			set { this._blobData = value; }
		}

		public List<byte> OrigonalblobData
		{
			get { return this._origonalblobData; }
		}
		#endregion

		public BlobT()
		{
		}

		/// <summary>
		/// Creates a blob using an XmlNode that represents a BLOB element.
		/// </summary>
		/// <param name="blobNode">Xml Node that holds the fileName attribute of the blob.</param>
		public BlobT(XmlNode blobNode)
		{
			foreach (XmlAttribute attribute in blobNode.Attributes)
			{
				if (attribute.LocalName == "fileName")
				{
					this._fileName = attribute.Value;
				}
			}
		}

		/// <summary>
		/// Returns the size of the blob.
		/// </summary>
		/// <returns></returns>
		public int GetBlobSize()
		{
			int blobSize = this._blobData.Count;
			return blobSize;
		}

		/// <summary>
		/// Returns a string description of the blob.
		/// </summary>
		/// <returns>A string that represents the data in the specific blob.</returns>
		public string GetBlobDescription()
		{
			StringBuilder blobStringBuilder = new StringBuilder();

			for (int i = 0; i < this._rawHexData.Count; ++i)
			{
				blobStringBuilder.AppendLine(this._rawHexData[i].ToString());
			}
			string blobDescription = blobStringBuilder.ToString();
			return blobDescription;
		}

		/// <summary>
		/// Returns a string description of the blob.
		/// This method does not print all the data of the blob but only starting from the startAddress specified.
		/// </summary>
		/// <param name="startAddress">This is used to restrict the lowest address that is used to print the data.</param>
		/// <returns>A string that represens the data in the specific blob.</returns>
		public string GetBlobDescription(int startAddress)
		{
			StringBuilder blobStringBuilder = new StringBuilder();
			for (int i = 0; i < this._rawHexData.Count; ++i)
			{
				if (this._rawHexData[i].StartDataAddress >= startAddress)
				{
					blobStringBuilder.AppendLine(this._rawHexData[i].ToString());
				}
			}
			string blobDescription = blobStringBuilder.ToString();
			return blobDescription;
		}

		/// <summary>
		/// This method parses the binary file. It reads the data and converts it into an intel hex record and stores it in the class BlobRecord.
		/// </summary>
		public void ParseData(string sourceDirectory)
		{
			this._rawHexData = new List<HEXData>();
			this._blobData = new List<byte>();
			this._origonalblobData = new List<byte>();
			string filePath = Path.Combine(sourceDirectory, this.FileName);
			StreamReader streamReader = null;
			FileStream fileStream = null;
			try
			{
				fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
				int fileLength = (int)fileStream.Length;
				byte[] fileData = new byte[fileLength];
				// A single Read call is assumed to fill the whole buffer.
				fileStream.Read(fileData, 0, fileLength);

				//Starts at Address 0x00000000
				int recordAddress = 0;
				int bytesWritten = 0;
				while (bytesWritten != fileLength && fileData != null && fileData.Length != 0)
				{
					byte[] recordData;
					if (bytesWritten + MAX_CHUNK_SIZE <= fileLength)
					{
						recordData = new byte[MAX_CHUNK_SIZE];
						Array.Copy(fileData, bytesWritten, recordData, 0, recordData.Length);
						bytesWritten += recordData.Length;
					}
					else//Last Record in the file.
					{
						recordData = new byte[(fileLength - bytesWritten)];
						Array.Copy(fileData, bytesWritten, recordData, 0, recordData.Length);
						bytesWritten += recordData.Length;
					}

					//will combine the data and create a record.
					this._rawHexData.Add(new HEXData(recordAddress, recordData));
					recordAddress += recordData.Length;
				}

				// Only type 0 records carry payload. Both lists get the same bytes, so the second
				// keeps a copy of the data as first read.
				for (int i = 0; i < this._rawHexData.Count; i++)
				{
					if (this._rawHexData[i].TypeOfRecord == 0)
					{
						foreach (byte b in this._rawHexData[i].Data)
						{
							this._blobData.Add(b);
							this._origonalblobData.Add(b);
						}
					}
				}

			}
			catch (Exception ex)
			{
				// Any failure is rethrown as a plain Exception that keeps only the message text.
				throw new Exception("FileStream exception when reading the binary file. Error message: " + ex.Message);
			}
			finally
			{
				if (streamReader != null)
					streamReader.Close();

				if (fileStream != null)
					fileStream.Close();
			}
		}

		public const string START_STR = ":";
		public const int MAX_CHUNK_SIZE = 16;
		/// <summary>
		/// Saves the BLOB data in the Hex file format
		/// </summary>
		/// <param name="saveFilePath">Path of the file where the blob data should be written into</param>
		public void SaveBLOBData(String saveFilePath)
		{
			Int16 Address = 0;
			Boolean shouldLoop = true;
			int dataWritten = 0;

			List<Byte> recordBytes = new List<byte>();
			byte type = 00;
			byte length = 00;

			StringBuilder hexText = new StringBuilder();

			while (shouldLoop)
			{
				length = 0; type = 0;

				if (Address == 0 && dataWritten > 0)
				{
					List<byte> upper = new List<byte> { (byte)(dataWritten >> 24), (byte)(dataWritten >> 16) };
					hexText.Append(START_STR);
					hexText.Append("02000004");
					hexText.Append(upper[0].ToString("X2"));
					hexText.Append(upper[1].ToString("X2"));
					hexText.Append(Checksum(2, 4, 0, upper).ToString("X2"));
					hexText.AppendLine();
				}

				if (this._blobData.Count - dataWritten >= MAX_CHUNK_SIZE)
				{
					recordBytes = this._blobData.GetRange(dataWritten, MAX_CHUNK_SIZE);
					dataWritten += MAX_CHUNK_SIZE;
					// When the data ends exactly on a chunk boundary this stops the loop, so no
					// trailing empty record is written.
					shouldLoop = this._blobData.Count - dataWritten != 0;
				}
				else
				{
					recordBytes = this._blobData.GetRange(dataWritten, this._blobData.Count - dataWritten);
					shouldLoop = false;
				}

				//a line in HexFile 
				length = (byte)recordBytes.Count;
				hexText.Append(START_STR);
				hexText.Append(length.ToString("X2"));
				hexText.Append(Address.ToString("X4"));
				hexText.Append(type.ToString("X2"));

				for (int i = 0; i < recordBytes.Count; i++)
				{
					//writing out data in Hex words
					hexText.Append(recordBytes[i].ToString("X2"));
				}

				byte checksum = Checksum(length, type, Address, recordBytes);
				hexText.Append(checksum.ToString("X2"));

				hexText.AppendLine();
				// Address is a 16-bit signed value. It wraps after 64 KB, where an extended linear
				// address record carries the upper address bits.
				Address += MAX_CHUNK_SIZE;
			}
			File.WriteAllText(saveFilePath, hexText.ToString());
		}

		/// <summary>
		/// Intel HEX checksum: the two's complement of the byte sum of length, type, both address
		/// bytes and the data. For example, bytes that add up to 0x2C give 0xD4. All additions wrap
		/// modulo 256.
		/// </summary>
		private byte Checksum(byte length, byte type, Int16 address, List<byte> data)
		{
			byte csum = length;
			csum += type;
			csum += (byte)(address);
			csum += (byte)((address & 0xFF00) >> 8);
			for (int i = 0; i < data.Count; i++)
			{
				csum += data[i];
			}

			//Generates two's complementry
			csum = (byte)(~csum + 1);
			return csum;
		}
	}
}
