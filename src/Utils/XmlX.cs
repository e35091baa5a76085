using System.Globalization;
using System.Xml;

namespace VelneDex
{
    /// <summary>
    /// Helpers the LoadXml/StoreXml pairs share: a tag is a child element, an attribute or a value
    /// (a child element's text) holds one field, written in the invariant culture. A missing
    /// attribute or value leaves the caller's field as it was.
    /// </summary>
    internal static class XmlX
    {
        internal static XmlElement InsTag(this XmlNode node, string tag)
        {
            XmlDocument doc = node as XmlDocument ?? node.OwnerDocument;
            return (XmlElement)node.AppendChild(doc.CreateElement(tag));
        }

        internal static void SetAttr(XmlElement elem, string name, object val)
        {
            if (val != null)
                elem.SetAttribute(name, Convert.ToString(val, CultureInfo.InvariantCulture));
        }

        internal static void GetAttr(XmlElement elem, string name, ref string val)
        {
            if (elem.HasAttribute(name))
                val = elem.GetAttribute(name);
        }

        internal static void GetAttr(XmlElement elem, string name, ref bool val)
        {
            if (elem.HasAttribute(name))
                val = bool.Parse(elem.GetAttribute(name));
        }

        internal static void GetAttr(XmlElement elem, string name, ref double val)
        {
            if (elem.HasAttribute(name))
                val = double.Parse(elem.GetAttribute(name), CultureInfo.InvariantCulture);
        }

        internal static XmlElement InsVal(XmlNode node, string name, object val)
        {
            XmlElement elem = InsTag(node, name);
            elem.InnerText = Convert.ToString(val, CultureInfo.InvariantCulture) ?? "";
            return elem;
        }

        internal static void GetVal(XmlNode node, string name, ref string val)
        {
            XmlElement elem = node[name];
            if (elem != null)
                val = elem.InnerText;
        }

        internal static void GetVal(XmlNode node, string name, ref int val)
        {
            XmlElement elem = node[name];
            if (elem != null)
                val = int.Parse(elem.InnerText, CultureInfo.InvariantCulture);
        }

        internal static void GetVal(XmlNode node, string name, ref bool val)
        {
            XmlElement elem = node[name];
            if (elem != null)
                val = bool.Parse(elem.InnerText);
        }
    }

    /// <summary>Lenient number parsing: text that is not a number gives 0.</summary>
    internal static class StrX
    {
        internal static int GetInt(string s)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : 0;
        }

        internal static double GetDbl(string s)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
        }
    }
}
