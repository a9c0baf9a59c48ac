/*
 * Loads an XML file of IO-Link profile definitions into static state and resolves a numeric
 * profile ID to its display name. ParseIOLinkProfiles reads the text collection and the pid/textId
 * pairs into two private static fields. TryGetProfileId later reads those fields, so a parse must
 * run first or every lookup returns false. ProfileId_t carries a resolved ID and name back to
 * callers, and MenuRoleModel_t pairs a user role with its description text.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Xml;

using SolvoTra.IOLink.IODD.Helper;
using SolvoTra.IOLink.IODD.Types;
using SolvoTra.ControlTool.Shared.Classes;
using System.Windows;

#endregion Using Directives

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    [Serializable]
    public sealed class ProfileId_t
    {
        #region Properties

        public ushort Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Formats Id as four uppercase hex digits with a 0x prefix, e.g. 10 gives "0x000A" and
        /// 16384 gives "0x4000".
        /// </summary>
        public string Pid { get { return string.Format("0x{0}", Id.ToString("X4")); } }

        #endregion Properties

        #region Constructor

        public ProfileId_t(ushort id, string name)
        {
            Id = id;
            Name = name;
        }

        #endregion Constructor
    }

    public static class ProfileCharacteristicCollection_t
    {
        #region Properties

        /// <summary>
        /// Fixed file location under the machine-wide application data folder; only the
        /// parameterless ParseIOLinkProfiles reads it.
        /// </summary>
        public static readonly string IOLinkProfilesPath = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\Miledor\\IO-Link\\Standards\\" + "IOLinkProfiles.xml";
        /// <summary>
        /// Filled by either parse overload and searched by TryGetProfileId; an outer parse failure
        /// replaces it with an empty list.
        /// </summary>
        private static List<ProfileNode_t> _profiles = new List<ProfileNode_t>();
        private static ExternalTextCollection_t _textResources = new ExternalTextCollection_t();

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// A failure loading the file or building the text collection leaves both fields empty,
        /// while a bad profile node is skipped on its own. Successful calls append without
        /// clearing, so repeated parses keep earlier entries and Find returns the earliest one for
        /// a pid.
        /// </summary>
        public static void ParseIOLinkProfiles()
        {
            try
            {
                var document = XmlHelper.LoadXml(IOLinkProfilesPath);

                _textResources = new ExternalTextCollection_t(GetElementByName("ExternalTextCollection", document), Languages.en);

                var profiles = GetElementByName("Profiles", document);
                if (profiles != null)
                {
                    foreach (XmlNode node in profiles.ChildNodes)
                    {
                        try
                        {
                            // Strips "0x" and parses the rest as hex, so pid="0x4000" becomes
                            // 16384; a missing attribute or invalid number throws and only this
                            // node is dropped.
                            _profiles.Add(new ProfileNode_t(ushort.Parse(node.Attributes["pid"].Value.Replace("0x", string.Empty), System.Globalization.NumberStyles.HexNumber), node.Attributes["textId"].Value));
                        }
                        catch { }
                    }
                }
            }
            catch
            {
                _textResources = new ExternalTextCollection_t();
                _profiles = new List<ProfileNode_t>();
            }
        }

        /// <summary>
        /// Same steps as the overload above, but on a document the caller has already loaded.
        /// </summary>
        public static void ParseIOLinkProfiles(XmlDocument document)
        {
            try
            {
                _textResources = new ExternalTextCollection_t(GetElementByName("ExternalTextCollection", document), Languages.en);

                var profiles = GetElementByName("Profiles", document);
                if (profiles != null)
                {
                    foreach (XmlNode node in profiles.ChildNodes)
                    {
                        try
                        {
                            _profiles.Add(new ProfileNode_t(ushort.Parse(node.Attributes["pid"].Value.Replace("0x", string.Empty), System.Globalization.NumberStyles.HexNumber), node.Attributes["textId"].Value));
                        }
                        catch { }
                    }
                }
            }
            catch
            {
                _textResources = new ExternalTextCollection_t();
                _profiles = new List<ProfileNode_t>();
            }
        }

        /// <summary>
        /// Returns false with a null profileId when the pid was never parsed or its textId has no
        /// text in the chosen language.
        /// </summary>
        public static bool TryGetProfileId(ushort pid, UILanguages lang, out ProfileId_t profileId)
        {
            profileId = null;

            Language_t language = null;

            var pidNode = _profiles.Find(x => x.Pid == pid);

            if (pidNode != null)
            {
                // Every branch ends with PrimaryLanguage, so the result does not vary with lang.
                switch (lang)
                {
                    case UILanguages.korean:
                        language = _textResources.PrimaryLanguage;
                        break;
                    default:
                        if (language == null) language = _textResources.PrimaryLanguage;
                        break;
                }

                string name = null;

                if (language.TextCollection.TryGetValue(pidNode.TextId, out name))
                {
                    profileId = new ProfileId_t(pidNode.Pid, name);
                    return true;
                }
                else return false;
            }
            else return false;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns the first element with the given tag in document order, or null when there is
        /// none.
        /// </summary>
        private static XmlNode GetElementByName(string name, XmlDocument doc)
        {
            var nodeList = doc.GetElementsByTagName(name);
            foreach (XmlNode node in nodeList)
            {
                return node;
            }
            return null;
        }

        #endregion Private Methods

        #region Structures

        /// <summary>
        /// Raw parsed pair; TextId is the key looked up in a language's TextCollection, resolved
        /// only when TryGetProfileId runs.
        /// </summary>
        [Serializable]
        private sealed class ProfileNode_t
        {
            #region Properties

            public ushort Pid { get; set; }
            public string TextId { get; set; }

            #endregion Properties

            #region Constructor

            public ProfileNode_t(ushort pid, string textId)
            {
                Pid = pid;
                TextId = textId;
            }

            #endregion Constructor
        }

        #endregion Structures
    }

    [Serializable]
    public sealed class MenuRoleModel_t
    {
        #region Properties

        public UserRole Role { get; set; }

        public string Description { get; set; }

        #endregion Properties

        /// <summary>
        /// Description is computed once from the role here and is not updated if Role is set later.
        /// </summary>
        public MenuRoleModel_t(UserRole userRole)
        {
            Role = userRole;

            Description = Utility.GetDescriptionFromRole(userRole);
        }
    }
}
