// Stand-in for the integration server's framework (Brarovo.Framework.Xml), which is not to be had.
using System.Xml;

namespace Brarovo.Framework.Xml
{
    /// <summary>
    /// Reads and writes attributes of settings nodes.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Returns the attribute's value, or the default when the node has no such attribute.
        /// </summary>
        public static string GetAttrValue(XmlNode node, string name, string defaultValue)
        {
            XmlAttribute attribute = node.Attributes[name];
            return attribute != null ? attribute.Value : defaultValue;
        }

        /// <summary>
        /// Sets the attribute's value, adding the attribute when it is missing.
        /// </summary>
        public static void SetAttribute(XmlNode node, string name, string value)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute == null)
            {
                attribute = node.OwnerDocument.CreateAttribute(name);
                node.Attributes.Append(attribute);
            }
            attribute.Value = value;
        }
    }
}
