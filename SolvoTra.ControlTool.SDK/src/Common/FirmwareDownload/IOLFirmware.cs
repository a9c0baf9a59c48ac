using System;
using System.Collections.Generic;
using System.Xml;
using SolvoTra.Common.Zip;

namespace SolvoTra.Common.FirmwareDownload
{
    #region public classes

    /// <summary>
    /// Info message.
    /// </summary>
    public sealed class InfoMessage
    {
        #region private fields
        /// <summary>Message language.</summary>
        private String _language;
        /// <summary>Message description.</summary>
        private String _description;
        #endregion

        #region public properties
        /// <summary>Message description.</summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>Message language.</summary>
        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }
        #endregion

        #region constructor
        /// <summary>
        /// The default constructor.
        /// </summary>
        public InfoMessage()
        {
        }

        /// <summary>
        /// Will parse the given node into an InfoMessage type.
        /// If the parsing of this node fails a System.Xml.XmlException should be thrown.
        /// </summary>
        /// <param name="infoMessageNode">The XML node to parse.</param>
        public InfoMessage(XmlNode infoMessageNode)
        {
            // A node without prefix gives ":" here, which is turned into an empty prefix so
            // attribute names match.
            String prefix = infoMessageNode.Prefix + ":";
            if (prefix.Equals(":"))
            {
               prefix = string.Empty;
            }

            // Missing attributes leave the fields null rather than throwing.
            if (infoMessageNode.Attributes[prefix+"lang"] != null)
            {
                _language = infoMessageNode.Attributes[prefix+"lang"].Value;
            }
            if (infoMessageNode.Attributes[prefix+"description"] != null)
            {
                _description = infoMessageNode.Attributes[prefix+"description"].Value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Defines information about the IOLFIRMWARE document.
    /// </summary>
    public sealed class IOLDocumentInfo
    {
        #region private fields
        /// <summary>
        /// Document release date.
        /// </summary>
        private String _releaseData;
        /// <summary>
        /// Document version.
        /// </summary>
        private String _version;
        /// <summary>
        /// Document copyright.
        /// </summary>
        private String _copyRight;
        #endregion

        #region public properties
        /// <summary>Document copyright.</summary>
        public string CopyRight
        {
            get { return _copyRight; }
        }

        /// <summary>Document version.</summary>
        public string Version
        {
            get { return _version; }
        }

        /// <summary>Document release date.</summary>
        public string ReleaseDate
        {
            get { return _releaseData; }
        }
        #endregion

        #region constructor
        /// <summary>
        /// Creates a new instance of the IOLDocumentInfo class.
        /// </summary>
        public IOLDocumentInfo()
        {
        }

        /// <summary>
        /// Creates a new instance of the IOLDocumentInfo class.
        /// Initializes the IOLDocumentInfo by a document info node.
        /// </summary>
        /// <param name="documentInfoNode">Document info Xml data node.</param>
        public IOLDocumentInfo(XmlNode documentInfoNode)
        {
            String prefix = documentInfoNode.Prefix + ":";

            if (prefix.Equals(":"))
            {
                prefix = string.Empty;
            }

            // Any missing attribute makes the indexer return null and the .Value access throw,
            // which is reported as one missing-member error.
            try
            {
                _version = documentInfoNode.Attributes[prefix+"version"].Value;
                _copyRight = documentInfoNode.Attributes[prefix+"copyright"].Value;
                _releaseData = documentInfoNode.Attributes[prefix+"releaseDate"].Value;
            }
            catch
            {
                throw new System.MissingMemberException("An attribute is missing from the document info node.");
            }
        }
        #endregion
    }

    /// <summary>
    /// Represents an IOLFIRMWARE document.
    /// </summary>
    public sealed class IOLFirmware
    {
        #region private fields
        private IOLDocumentInfo _documentInfo;
        private IOLMetaInfo _metaInfo;
        private BlobT _blob;
        private uint _crc;
        /// <summary>
        /// Contains all data of hexfile.
        /// </summary>
        private List<HEXData> _data;
        private List<byte> _dataBytes = new List<byte>();
        private static IonicZipLib _ionicZipLib = new IonicZipLib();
        #endregion

        #region public properties
        /// <summary>
        /// The CCITT CRC32 of the entire contents of the element. This includes all child elements within the blob.
        /// </summary>
        public uint CRC
        {
            get { return _crc; }
            set { _crc = value; }
        }

        /// <summary>
        /// The meta info of the IOLFW document.
        /// </summary>
        public IOLMetaInfo MetaInfo
        {
            get { return _metaInfo; }
            set { _metaInfo = value; }
        }

        /// <summary>
        /// Contains the CDATA of the IOLFW and additional meta data like the hardware type.
        /// </summary>
        public BlobT Blob
        {
            get { return _blob; }
            set { _blob = value; }
        }

        /// <summary>
        /// The document information.
        /// </summary>
        public IOLDocumentInfo DocumentInfo
        {
            get { return _documentInfo; }
            set { _documentInfo = value; }
        }

        /// <summary>
        /// Contains all data of hexfile.
        /// </summary>
        public List<HEXData> Data
        {
            get { return _data; }
        }

        /// <summary>
        /// Contains all bytes of data.
        /// </summary>
        public List<byte> DataBytes
        {
            get { return _dataBytes; }
        }

        /// <summary>
        /// Extraction folder for the iolink firmware file.
        /// </summary>
        public static String ExtractFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\SolvoTra GmbH\extract";
        #endregion

        #region constructor
        /// <summary>
        /// Creates a new instance of the IOLFirmware class.
        /// This version works with an *.iolfw file (new file type introduced by TE).
        /// </summary>
        /// <param name="firmwareFilepath">A string pointing to the firmware file on the drive.</param>
        /// <param name="temporaryExtractPath">A path to extract temporary files - cannot be null.</param>
        public IOLFirmware(string firmwareFilepath, string temporaryExtractPath)
        {
            var extractFolder = temporaryExtractPath;
            var xmlDoc = new XmlDocument();
            var settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            _data = new List<HEXData>();

            try
            {
                // An existing extraction folder is deleted with all its contents first, so old
                // files cannot mix with the new package.
                if (System.IO.Directory.Exists(extractFolder))
                {
                    System.IO.Directory.Delete(extractFolder, true);
                }

                // The zip library is reached by reflection through the loaded type, so
                // InitializeZipLib must have succeeded before this constructor runs.
                System.Reflection.MethodInfo readMethod = _ionicZipLib.ZipFile.GetMethod("Read", new Type[] { typeof(string) });
                dynamic zip = readMethod.Invoke(null, new object[] { firmwareFilepath });

                var overwriteSilently = Enum.Parse(_ionicZipLib.ExtractExistingFileActionEnum, "OverwriteSilently");
                foreach (dynamic entry in zip)
                {
                    string entryName = (string)entry.FileName;
                    // Every entry is checked before extraction so names with ".." or rooted paths
                    // cannot write outside the extraction folder.
                    if (!IsInsideFolder(extractFolder, entryName))
                    {
                        throw new System.IO.IOException("The archive entry '" + entryName + "' points outside of the extraction folder.");
                    }
                    entry.Extract(extractFolder, overwriteSilently);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Extracting the IOLFW file failed.", ex);
            }

            //NOTE: using statements are important here, the xml document is locked by the reader and cannot be closed
            var xmlFile = System.IO.Path.Combine(extractFolder, System.IO.Path.GetFileNameWithoutExtension(firmwareFilepath) + ".xml");
            using (XmlReader reader = XmlReader.Create(xmlFile, settings))
            {
                    xmlDoc.Load(reader);
                    String prefix = xmlDoc.DocumentElement.Prefix + ":";
                    if (prefix.Equals(":"))
                    {
                       prefix = string.Empty;
                    }

                    // The root element must carry a decimal crc attribute; a missing one throws.
                    _crc = Convert.ToUInt32(xmlDoc.DocumentElement.Attributes[prefix + "crc"].Value);
                    // Unknown child elements are ignored; a missing Blob leaves _blob null and the
                    // ParseData call below throws.
                    foreach (XmlNode node in xmlDoc.DocumentElement)
                    {
                        if (node.Name == prefix + "DocumentInfo")
                            _documentInfo = new IOLDocumentInfo(node);
                        else if (node.Name == prefix + "MetaInfo")
                            _metaInfo = new IOLMetaInfo(node);
                        else if (node.Name == prefix + "Blob")
                            _blob = new BlobT(node);
                    }
                    reader.Close();
            }
            // Blob data is read from the extracted files, so this has to run before the folder is
            // deleted.
            _blob.ParseData(extractFolder);

            try
            {
                // Cleanup failures are ignored since the firmware is already fully loaded.
                System.IO.Directory.Delete(extractFolder, true);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Creates a new instance of the IOLFirmware class, using the given XML document and extract path.
        /// </summary>
        /// <param name="xmlDocument">An xml documents.</param>
        /// <param name="extractPath">A string containing the extract path.</param>
        public IOLFirmware(XmlDocument xmlDocument, String extractPath)
        {
            String prefix = xmlDocument.DocumentElement.Prefix + ":";
            if (prefix.Equals(":"))
            {
               prefix = string.Empty;
            }

            _crc = Convert.ToUInt32(xmlDocument.DocumentElement.Attributes[prefix+"crc"].Value);

            foreach (XmlNode node in xmlDocument.DocumentElement)
            {
                if (node.Name == prefix + "DocumentInfo")
                    _documentInfo = new IOLDocumentInfo(node);
                else if (node.Name == prefix + "MetaInfo")
                    _metaInfo = new IOLMetaInfo(node);
                else if (node.Name == prefix + "Blob")
                    _blob = new BlobT(node);
            }

            // The blob's files must already exist under extractPath; nothing is extracted or
            // deleted here.
            _blob.ParseData(extractPath);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Will make sure the ZIP DLL is present.
        /// </summary>
        /// <returns>Returns true if the DLL is present.</returns>
        public static bool InitializeZipLib()
        {
            var status = _ionicZipLib.Initialize();
            return status;
        }

        /// <summary>
        /// Checks that an archive entry resolves to a location inside the given folder.
        /// </summary>
        private static bool IsInsideFolder(string folder, string entryName)
        {
            // An empty folder means the current directory; the trailing separator keeps a sibling
            // such as "extract2" from passing the prefix test for "extract".
            var basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                basePath += System.IO.Path.DirectorySeparatorChar;
            }
            var target = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, entryName));
            // Compared case-insensitively, as Windows paths are.
            return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
    #endregion
}
