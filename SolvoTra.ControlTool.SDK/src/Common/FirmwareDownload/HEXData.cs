namespace SolvoTra.Common.FirmwareDownload
{
	using System;
	using System.Linq;
	using System.Text;

	/// <summary>
	/// Class to represent Intel Hex Format Files.
	/// </summary>
	public sealed class HEXData
	{
		private byte numberOfBytes;
		public byte NumberOfBytes
		{
			get { return numberOfBytes; }
		}
		
		private byte typeOfRecord;
		public byte TypeOfRecord
		{
			get { return typeOfRecord; }
		}
		
		private byte checkSUM;
		public byte CheckSUM
		{
			get { return checkSUM; }
		}

		private int startDataAddress;
		public int StartDataAddress
		{
			get { return startDataAddress; }
		}

		private byte[] data;
		public byte[] Data
		{
			get { return data; }
		}

		/// <summary>
		/// Static and shared by every instance. A type 4 record changes it, and it then offsets the
		/// addresses of every later parsed record, including those in other files, until another
		/// type 4 record is read.
		/// </summary>
		public static int StartAddress = 0x00000000;

		public HEXData(int address, byte[] dataBytes)
		{
			this.typeOfRecord = 0;

			this.startDataAddress = address;
			this.data = dataBytes;
			this.numberOfBytes = (byte)dataBytes.Length;
		}

		/// <summary>
		/// Parses one text record of the form ":LLAAAATT&lt;data&gt;CC". Parse failures, a
		/// checksum that does not match included, are written to the console and rethrown.
		/// </summary>
		public HEXData(string record)
		{
			char[] c = record.ToCharArray(0, 1);
			try
			{
				if (c[0] != ':')
				{
					throw new Exception();
				}

				c = record.ToCharArray(1, record.Length - 1);
				byte[] parsedBytes = StringToByteArray(new String(c));

				this.numberOfBytes = parsedBytes[0];
				// The 16-bit record address is added to the current upper address. For example,
				// upper 0x08000000 plus 0x1234 gives 0x08001234.
				this.startDataAddress = StartAddress + Convert.ToUInt16((parsedBytes[1]) * 256 + parsedBytes[2]);
				this.typeOfRecord = parsedBytes[3];

				if (this.typeOfRecord == 0)
				{
					this.data = new byte[this.numberOfBytes];
					for (int i = 0; i < this.numberOfBytes; ++i)
					{
						this.data[i] = parsedBytes[i + 4];
					}
				}
				else
				{
					if (this.typeOfRecord == 4)//If record is Extended Linear Address.
					{
						byte[] HighAddress = new byte[this.numberOfBytes];
						for (int i = 0; i < this.numberOfBytes; ++i)
						{
							HighAddress[i] = parsedBytes[i + 4];
						}

						// The two data bytes form the top 16 bits of the address. For example, 08
						// 00 sets StartAddress to 0x08000000.
						StartAddress = (HighAddress[0] << 24 | HighAddress[1] << 16);
					}

					this.data = new byte[0];
				}

				// The checksum is read and verified against the sum of the preceding bytes.
				this.checkSUM = parsedBytes[4 + this.numberOfBytes];
				byte sum = this.checkSUM;
				for (int i = 0; i < 4 + this.numberOfBytes; ++i)
				{
					sum = (byte)(sum + parsedBytes[i]);
				}
				if (sum != 0)
				{
					this.data = null;
					throw new Exception("Record checksum does not match.");
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("The selected firmware is damaged or it's Intel HEX file is incorrect. " + ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Converts pairs of hex digits into bytes. An odd-length string throws on the last single
		/// digit.
		/// </summary>
		public static byte[] StringToByteArray(String hex)
		{
			byte[] response = Enumerable.Range(0, hex.Length)
							 .Where(x => x % 2 == 0)
							 .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
							 .ToArray();
			return response;
		}

		public override string ToString()
		{
			// Only data records are shown. Other types, or a record without data, give an empty
			// string, which still adds a blank line in the blob description.
			if (this.typeOfRecord != 0 || this.data == null)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("0x{0}:", this.startDataAddress.ToString("X8"));
			for (int i = 0; i < this.data.Length; ++i)
			{
				sb.AppendFormat("\t{0}", this.data[i].ToString("X2"));
			}

			string retStr = sb.ToString();
			return retStr;
		}
	}
}
