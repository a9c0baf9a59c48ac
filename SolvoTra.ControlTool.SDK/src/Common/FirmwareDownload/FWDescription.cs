/*
 * Holds a firmware description text and its language, optionally read from an XML element's lang
 * and description attributes.
 */
namespace SolvoTra.Common.FirmwareDownload
{
	using System;
	using System.Xml;

	public sealed class FWDescription
	{
		private string _language;
		private string _description;

		public string Description
		{
			get { return this._description; }
			set { this._description = value; }
		}
		public string Language
		{
			get { return this._language; }
			set { this._language = value; }
		}

		public FWDescription()
		{
		}

		public FWDescription(XmlNode fwdescriptionNode)
		{
			// A node with prefix x has its attributes looked up as x:lang and x:description; with
			// no prefix the concatenation gives only ":", which is reset to empty so the plain
			// names are used.
			string prefix = fwdescriptionNode.Prefix + ":";
			if (prefix.Equals(":"))
			{
				prefix = String.Empty;
			}
			// A missing attribute leaves that field null instead of throwing.
			if (fwdescriptionNode.Attributes[prefix + "lang"] != null)
			{
				this._language = fwdescriptionNode.Attributes[prefix + "lang"].Value;
			}

			if (fwdescriptionNode.Attributes[prefix + "description"] != null)
			{
				this._description = fwdescriptionNode.Attributes[prefix + "description"].Value;
			}
		}
	}
}
