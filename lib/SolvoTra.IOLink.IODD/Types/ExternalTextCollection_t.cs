namespace SolvoTra.IOLink.IODD.Types
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using SolvoTra.IOLink.IODD.Extensions;

    /// <summary>
    /// The texts of one language, keyed by text id.
    /// </summary>
    [Serializable]
    public sealed class Language_t
    {
        public string Lang { get; }
        public Dictionary<string, string> TextCollection { get; } = new Dictionary<string, string>();

        public Language_t(string lang)
        {
            Lang = lang ?? string.Empty;
        }

        internal Language_t(XmlNode node) : this(node.Attributes?["xml:lang"]?.Value)
        {
            foreach (var text in node.Children("Text"))
            {
                var id = text.Attr("id");
                // A repeated id keeps its first text.
                if (id != null && !TextCollection.ContainsKey(id)) TextCollection.Add(id, text.GetAttribute("value"));
            }
        }
    }

    /// <summary>
    /// The ExternalTextCollection of an IODD or standard file: the primary language and the
    /// other languages. Texts resolve in the asked-for language first, then in the primary one.
    /// </summary>
    [Serializable]
    public sealed class ExternalTextCollection_t
    {
        readonly List<Language_t> _otherLanguages = new List<Language_t>();

        public Language_t PrimaryLanguage { get; private set; } = new Language_t("en");

        /// <summary>
        /// The language texts are taken from; the primary language when the asked-for one is
        /// not in the file.
        /// </summary>
        public Language_t SelectedLanguage { get; private set; }

        public ExternalTextCollection_t()
        {
            SelectedLanguage = PrimaryLanguage;
        }

        /// <summary>
        /// Reads the ExternalTextCollection element; a null node gives an empty collection.
        /// </summary>
        public ExternalTextCollection_t(XmlNode node, Languages language) : this()
        {
            if (node == null) return;
            var primary = node.Child("PrimaryLanguage");
            if (primary != null) PrimaryLanguage = new Language_t(primary);
            foreach (var other in node.Children("Language")) _otherLanguages.Add(new Language_t(other));

            string code = LanguageCode(language);
            SelectedLanguage = PrimaryLanguage.Lang.StartsWith(code, StringComparison.OrdinalIgnoreCase)
                ? PrimaryLanguage
                : _otherLanguages.Find(l => l.Lang.StartsWith(code, StringComparison.OrdinalIgnoreCase)) ?? PrimaryLanguage;
        }

        static string LanguageCode(Languages language) => language == Languages.en ? "en" : language.ToString();

        /// <summary>
        /// The text of the id, or null when neither language holds it.
        /// </summary>
        public string GetText(string textId)
        {
            if (textId == null) return null;
            if (SelectedLanguage.TextCollection.TryGetValue(textId, out var text)) return text;
            return PrimaryLanguage.TextCollection.TryGetValue(textId, out text) ? text : null;
        }
    }

    /// <summary>
    /// A text of the description: the text id and its resolved value. Built from a literal
    /// text, Value is that text.
    /// </summary>
    [Serializable]
    public sealed class TextRef_t
    {
        public string TextId { get; }
        public string Value { get; }

        public TextRef_t(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Resolves the textId; an id missing from the texts shows as the id itself.
        /// </summary>
        public TextRef_t(string textId, ExternalTextCollection_t texts)
        {
            TextId = textId;
            Value = texts?.GetText(textId) ?? textId;
        }

        /// <summary>
        /// The text reference held by the named child element (e.g. Name), or null.
        /// </summary>
        internal static TextRef_t FromChild(XmlNode parent, string childName, ExternalTextCollection_t texts)
        {
            var child = parent?.Child(childName);
            var id = child?.Attr("textId");
            return id == null ? null : new TextRef_t(id, texts);
        }

        public override string ToString() => Value ?? string.Empty;
    }
}
