// Stand-in for the integration server's framework (Brarovo.IntegrationPlugin), which is not to be
// had: the settings base classes.
using System;
using System.Xml;

namespace Brarovo.IntegrationPlugin
{
    /// <summary>
    /// Settings of a plug-in, kept as XML.
    /// </summary>
    [Serializable]
    public abstract class BasePluginSettings
    {
        /// <summary>
        /// Parses the XML and loads the settings from its root element.
        /// </summary>
        public void Load(string settingsXml)
        {
            var document = new XmlDocument();
            document.LoadXml(settingsXml);
            Load(document.DocumentElement);
        }

        /// <summary>
        /// Loads the settings from the node.
        /// </summary>
        public abstract void Load(XmlNode settingsNode);

        /// <summary>
        /// Saves the settings into the node.
        /// </summary>
        public abstract void Save(XmlNode settingsNode);
    }

    /// <summary>
    /// Settings of an integration plug-in; it has no settings of its own.
    /// </summary>
    [Serializable]
    public class IntegrationSettings : BasePluginSettings
    {
        /// <summary>
        /// Loads nothing of its own.
        /// </summary>
        public override void Load(XmlNode settingsNode)
        {
        }

        /// <summary>
        /// Saves nothing of its own.
        /// </summary>
        public override void Save(XmlNode settingsNode)
        {
        }
    }
}
