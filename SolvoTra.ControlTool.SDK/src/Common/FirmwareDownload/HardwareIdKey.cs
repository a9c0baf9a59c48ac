namespace SolvoTra.Common.FirmwareDownload
{
	using System;
	using System.Linq;
	using System.Xml;

	public sealed class HardwareIdKey
	{
		private string _idPattern;
		private string _productId;
		private string _productName;

		public string ProductName
		{
			get { return this._productName; }
			set { this._productName = value; }
		}

		public string ProductId
		{
			get { return this._productId; }
			set { this._productId = value; }
		}

		public string IdPattern
		{
			get { return this._idPattern; }
			// Setting null is silently ignored, so the pattern set by a constructor is never
			// cleared.
			set
			{
				if (value != null)
				{
					this._idPattern = value;
				}
			}
		}

		//Kept here to maintain Serialization structure.
		public XmlNode ToXmlNode()
		{
			XmlNode x = null;
			return x;
		}

		/// <summary>
		/// Creates a HardwareIdKey with the Hardware Pattern.
		/// IdPattern should be provided
		/// </summary>
		/// <param name="idPattern"></param>
		public HardwareIdKey(String idPattern)
		{
			if (idPattern == null)
			{
				throw new ArgumentNullException("idPattern");
			}
			this._idPattern = idPattern;
		}

		public HardwareIdKey(String idPattern, String productName, String productId)
			: this(idPattern)
		{
			this._productName = productName;
			this._productId = productId;
		}

		/// <summary>
		/// Creates a HardwareIdKey using an XML node that represents the HardwareIdKey element.
		/// </summary>
		/// <param name="hardwareIdKeyNode">
		/// <HardwareIdKey idPattern="Pattern" productName="Test" productId="1"/>
		/// </param>
		public HardwareIdKey(XmlNode hardwareIdKeyNode)
		{
			//Extracts the prefix from the xml.
			string prefix = hardwareIdKeyNode.Prefix + ":";
			if (prefix.Equals(":"))
			{
				prefix = String.Empty;
			}

			//Deserialize IdPattern
			if (hardwareIdKeyNode.Attributes[prefix + "idPattern"] != null)
			{
				this._idPattern = hardwareIdKeyNode.Attributes[prefix + "idPattern"].Value;
			}
			else
			{
				throw new MissingFieldException("The idPattern attribute is missing from the xml file.");
			}

			//Deserialize ProductName
			if (hardwareIdKeyNode.Attributes[prefix + "productName"] != null)
			{
				this._productName = hardwareIdKeyNode.Attributes[prefix + "productName"].Value;
			}
			else
			{
				this._productName = "-";
			}

			//Deserialize ProductId
			if (hardwareIdKeyNode.Attributes[prefix + "productId"] != null)
			{
				this._productId = hardwareIdKeyNode.Attributes[prefix + "productId"].Value;
			}
			else
			{
				this._productId = "-";
			}
		}
	}
}
