/*
 * Checks that a plug-in's loaded settings save back with every attribute intact and create the
 * processed folders, and that malformed settings raise distinct exceptions.
 */
using System;
using System.IO;
using System.Xml;
using Brarovo.Framework.Common;
using Xunit;

namespace Brarovo.Integration.Document.Tests
{
    public class SettingsTests : PluginTest
    {
        [Fact]
        public void LoadedSettingsSaveBackAndFoldersExist()
        {
            var saved = new XmlDocument();
            saved.LoadXml("<settings><documentImport /></settings>");
            // Save gets the root element, but the checks below read its documentImport child, so
            // the attributes must be written there.
            Plugin.Settings.Save(saved.DocumentElement);

            var loaded = new XmlDocument();
            loaded.LoadXml(SettingsXml(ImportPath));
            XmlNode savedNode = saved.DocumentElement.FirstChild;
            foreach (XmlAttribute attribute in loaded.DocumentElement.FirstChild.Attributes)
            {
                // A saved node lacking an attribute makes the indexer return null, failing the
                // test with an exception rather than an assertion.
                Assert.Equal(attribute.Value, savedNode.Attributes[attribute.Name].Value);
            }
            // Only the base constructor's LoadSettings can have created this folder, since nothing
            // in these tests does.
            Assert.True(Directory.Exists(Path.Combine(ImportPath, "Processed", "Duplicated")));
        }

        [Fact]
        public void BadSettingsThrow()
        {
            var plugin = new DocumentImportPlugin();
            Assert.Throws<BrarovoException>(() => plugin.LoadSettings("<settings />"));
            Assert.Throws<NotSupportedException>(() => plugin.LoadSettings("<settings><documentImport importPath=\"\" /></settings>"));
            // Only the process attribute holds "True", so only that value is replaced.
            Assert.Throws<FormatException>(() => plugin.LoadSettings(SettingsXml(ImportPath).Replace("\"True\"", "\"yes\"")));
        }
    }
}
