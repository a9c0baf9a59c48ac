namespace SolvoTra.IOLink.IODD.Extensions
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;

    /// <summary>
    /// Namespace-agnostic reading of IODD elements: V1.0.1 and V1.1 files use different XML
    /// namespaces for the same element names.
    /// </summary>
    public static class XmlNodeExtensions
    {
        public const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// The attribute's value, or null when it is missing or empty.
        /// </summary>
        public static string Attr(this XmlNode node, string name)
        {
            var value = (node as XmlElement)?.GetAttribute(name);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public static bool AttrBool(this XmlNode node, string name, bool fallback = false)
        {
            var value = node.Attr(name);
            return value == null ? fallback : value == "true" || value == "1";
        }

        public static long AttrLong(this XmlNode node, string name, long fallback = 0)
        {
            var value = node.Attr(name);
            return value != null && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : fallback;
        }

        /// <summary>
        /// The xsi:type of the element without a namespace prefix, e.g. "UIntegerT".
        /// </summary>
        public static string XsiType(this XmlNode node)
        {
            var value = (node as XmlElement)?.GetAttribute("type", XsiNamespace);
            if (string.IsNullOrEmpty(value)) return null;
            int colon = value.IndexOf(':');
            return colon >= 0 ? value.Substring(colon + 1) : value;
        }

        public static IEnumerable<XmlElement> Children(this XmlNode node, string localName = null)
        {
            if (node == null) yield break;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child is XmlElement element && (localName == null || element.LocalName == localName))
                    yield return element;
            }
        }

        public static XmlElement Child(this XmlNode node, string localName)
        {
            foreach (var element in node.Children(localName)) return element;
            return null;
        }

        /// <summary>
        /// The first descendant with the given local name, in document order.
        /// </summary>
        public static XmlElement Descendant(this XmlNode node, string localName)
        {
            if (node == null) return null;
            foreach (var element in node.Children())
            {
                if (element.LocalName == localName) return element;
                var found = element.Descendant(localName);
                if (found != null) return found;
            }
            return null;
        }
    }
}
