namespace SolvoTra.Common.FirmwareDownload
{
	using System;
	using System.Linq;
	using System.Xml;

	/// <summary>
	/// Represents a resource.
	/// eg- <resource id="BootLoader" filename="App1_ProductionBuild_ParityCheck_STM32F103VC_2_0_0_5_Mar_2013.bin"/>
	/// </summary>
	public sealed class FWResource
	{
		private string _id;
		private string _fileName;

		/// <summary>
		/// eg- App1_ProductionBuild_ParityCheck_STM32F103VC_2_0_0_5_Mar_2013.bin
		/// </summary>
		public string FileName
		{
			get { return this._fileName; }
			set { this._fileName = value; }
		}
		/// <summary>
		/// eg- BootLoader, App1, App2 etc
		/// </summary>
		public string ResourceID
		{
			get { return this._id; }
			set { this._id = value; }
		}

		public XmlNode ToXmlNode()
		{
			XmlNode x = null;
			return x;
		}

		public FWResource()
		{
		}

		/// <summary>
		/// Creates a resource using an XmlNode provided.
		/// </summary>
		/// <param name="resourceNode">Xml Node that represents a resource element. 
		/// eg- <resource id="BootLoader" filename="App1_ProductionBuild_ParityCheck_STM32F103VC_2_0_0_5_Mar_2013.bin"/>
		/// </param>
		public FWResource(XmlNode resourceNode)
		{
			string prefix = resourceNode.Prefix + ":";
			if (prefix.Equals(":"))
			{
				prefix = String.Empty;
			}

			//Deserialize Id.
			if (resourceNode.Attributes[prefix + "id"] != null)
			{
				this._id = resourceNode.Attributes[prefix + "id"].Value;
			}

			else
			{
				throw new MissingFieldException("The id attribute is missing from the resource node.");
			}

			//Desrialize FileName.
			XmlAttribute fileNameAttribute = resourceNode.Attributes[prefix + "fileName"] ?? resourceNode.Attributes[prefix + "filename"];
			if (fileNameAttribute != null)
			{
				this._fileName = fileNameAttribute.Value;
			}

			else
			{
				throw new MissingFieldException("The file name attribute is missing from the resource node.");
			}
		}
	}
}
