namespace SolvoTra.IOLink.IODD.Helper
{
    using System.Xml;

    public static class XmlHelper
    {
        /// <summary>
        /// Loads an XML file without resolving DTDs or external entities. A missing file or a
        /// malformed document throws (FileNotFoundException, XmlException) to the caller.
        /// </summary>
        public static XmlDocument LoadXml(string path)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            var document = new XmlDocument { XmlResolver = null };
            using (var reader = XmlReader.Create(path, settings))
            {
                document.Load(reader);
            }
            return document;
        }
    }
}
