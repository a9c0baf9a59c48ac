/*
 * Holds one shared, process-wide table of standard master events keyed by event code, filled from
 * definition XML and queried by code. Parsing reads the document's English external texts and then
 * builds one event per child of the first EventCollection element. A node that fails to parse is
 * logged and skipped. Repeated parse calls add to the same table.
 */
namespace SolvoTra.IO_Link_Control_Tool.Classes
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using SolvoTra.IOLink.IODD.Helper;
	using SolvoTra.IOLink.IODD.Types;

	[Serializable]
	public sealed class StandardMasterEventCollection_t
	{
		private Dictionary<ushort, Event_t> _standardMasterEvents = new Dictionary<ushort, Event_t>();

		/// <summary>
		/// The default file lies under the machine's common application data folder. The field is
		/// public, so it can be changed before the parameterless parse runs.
		/// </summary>
		public string StandardMasterEventsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Miledor\IO-Link\Standards\IODD-MasterEventStandardDefinitions1.1.xml";

		private StandardMasterEventCollection_t()
		{ }

		public static readonly StandardMasterEventCollection_t Instance = new StandardMasterEventCollection_t();

		public void ParseStandardMasterEvents()
		{
			// Unlike the overload below, errors from loading the file or from building the text
			// collection are not caught here and reach the caller.
			XmlDocument doc = XmlHelper.LoadXml(StandardMasterEventsPath);
			ExternalTextCollection_t externalTextCollection = new ExternalTextCollection_t(GetElementByName("ExternalTextCollection", doc), Languages.English);

			XmlNode eventCollectionNode = GetElementByName("EventCollection", doc);
			if (eventCollectionNode != null)
			{
				foreach (XmlNode eventNode in eventCollectionNode.ChildNodes)
				{
					try
					{
						Event_t evt = new Event_t(eventNode, externalTextCollection);
						// A code that is already present makes Add throw. The catch then logs it
						// and keeps the first event.
						_standardMasterEvents.Add(evt.Code, evt);
					}
					catch (Exception ex)
					{
						MessageLogger.Instance.LogError($"Can't parse the master event xml node: {eventNode}. The error message: {ex}.");
					}
				}
			}
		}

		public void ParseStandardMasterEvents(XmlDocument document)
		{
			try
			{
				ExternalTextCollection_t externalTextCollection = new ExternalTextCollection_t(GetElementByName("ExternalTextCollection", document), Languages.English);

				XmlNode eventCollectionNode = GetElementByName("EventCollection", document);
				if (eventCollectionNode != null)
				{
					foreach (XmlNode eventNode in eventCollectionNode.ChildNodes)
					{
						try
						{
							Event_t evt = new Event_t(eventNode, externalTextCollection);
							_standardMasterEvents.Add(evt.Code, evt);
						}
						catch (Exception ex)
						{
							MessageLogger.Instance.LogError($"Can't parse the master event xml node: {eventNode}. The error message: {ex}.");
						}
					}
				}
			}
			catch (Exception ex)
			{
 				MessageLogger.Instance.LogError($"Can't parse the master events xml file. The error message: {ex}.");
				// A failure outside the per-node handling empties the whole table, including
				// events kept from earlier calls.
				_standardMasterEvents = new Dictionary<ushort, Event_t>();
			}
		}

		public bool TryGetStandardMasterEvent(ushort code, out Event_t masterEvent)
		{
			return _standardMasterEvents.TryGetValue(code, out masterEvent);
		}

		private static XmlNode GetElementByName(string name, XmlDocument doc)
		{
			// Returns the first element with this tag anywhere in the document, or null when none
			// exists.
			XmlNodeList elemList = doc.GetElementsByTagName(name);
			foreach (XmlNode node in elemList)
			{
				return node;
			}

			return null;
		}
	}
}
