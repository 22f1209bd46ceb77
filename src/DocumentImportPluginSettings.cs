/*
 * Holds the plugin's configuration and reads and writes it as attributes of a documentImport child
 * element of the settings node, after the base class has handled its own part. Load and Save both
 * require that child element and throw when it is missing; Save does not create it. The plugin
 * also passes this same object as IImportDocument when it prepares documents before import, and
 * the import path and masks decide which files the plugin loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Brarovo.IntegrationPlugin;
using Brarovo.Export;
using Brarovo.Transfer;
using System.Xml;
using Brarovo.Framework.Common;
using Brarovo.Framework.Xml;

namespace Brarovo.Integration.Document
{
    [Serializable]
    class DocumentImportPluginSettings: IntegrationSettings, IImportDocument
    {
        #region Settings
        /// <summary>
        /// Shared category name, so that these properties appear together as one group in a
        /// property grid.
        /// </summary>
        private const string CaptionCategory = "Загрузка документов из csv-файлов";

        /// <summary>
        /// Must not be empty, or the plugin rejects the settings. The folder is created if missing,
        /// with Processed and Processed/Duplicated inside it.
        /// </summary>
        [Category(CaptionCategory), DisplayName("Путь к документам"), Description("Путь к папке откуда будут загружаться документы")]
        public string ImportPath { get; set; }

        [Category(CaptionCategory), DisplayName("Склад"), Description("Код склада")]
        public string StoreCode { get; set; }

        [Category(CaptionCategory), DisplayName("Счет выручки"), Description("Код счета выручки")]
        public string RevenueAccountCode { get; set; }

        [Category(CaptionCategory), DisplayName("Расходный счет"), Description("Код расходного счета")]
        public string WriteoffAccountCode { get; set; }

        [Category(CaptionCategory), DisplayName("Концепция"), Description("Код концепции")]
        public string ConceptionCode { get; set; }

        /// <summary>
        /// Masks are file search patterns such as *.csv, applied only to the top level of the
        /// import folder.
        /// </summary>
        [Category(CaptionCategory), DisplayName("Маска расходных накладных"), Description("Маска файлов с расходными накладными")]
        public string OutgoingInvoicesMask { get; set; }

        [Category(CaptionCategory), DisplayName("Маска приходных накладных"), Description("Маска файлов с приходными накладными")]
        public string IncomingInvoicesMask { get; set; }

        [Category(CaptionCategory), DisplayName("Маска операций расходных накладных"), Description("Маска файлов операций расходных накладных")]
        public string OutgoingInvoiceOperationMask { get; set; }

        /// <summary>
        /// Nullable so that a missing setting stays distinct from false.
        /// </summary>
        [Category(CaptionCategory), DisplayName("Проводить документы"), Description("Проводить документы")]
        public bool? Process { get; set; }

        /// <summary>
        /// Sent with both the document import call and the status update call.
        /// </summary>
        [Category(CaptionCategory), DisplayName("Концепция ключей"), Description("Код концепции ключей")]
        public string MappingConceptionCode { get; set; }

        public List<MeasureUnitItemMapping> MeasureUnitItemMapping { get; set; }

        #endregion

        #region IntegrationSettings

        /// <summary>
        /// Attribute and element names as they appear in the XML; renaming one means existing
        /// settings lose that value on the next Load.
        /// </summary>
        private static class SettingsXmlAlias
        {
            public const string DocumentImportSettings = "documentImport";
            public const string ImportPath = "importPath";
            public const string StoreCode = "storeCode";
            public const string RevenueAccountCode = "revenueAccountCode";
            public const string WriteoffAccountCode = "writeoffAccountCode";
            public const string ConceptionCode = "conceptionCode";
            public const string OutgoingInvoicesMask = "outgoingInvoicesMask";
            public const string IncomingInvoicesMask = "incomingInvoicesMask";
            public const string MeasureUnitItemMapping = "measureUnitItemMapping";
            public const string Process = "process";
            public const string MappingConceptionCode = "mappingConceptionCode";
            public const string OutgoingInvoiceOperationMask = "outgoingInvoiceOperationMask";
        }
        #endregion

        /// <summary>
        /// Attributes that are absent come back as empty strings, not null, so the plugin's
        /// IsNullOrEmpty checks treat them as not set.
        /// </summary>
        public override void Load(XmlNode settingsNode)
        {
            base.Load(settingsNode);
            var documentImportSettingsNode = settingsNode.SelectSingleNode(SettingsXmlAlias.DocumentImportSettings);
            if (documentImportSettingsNode == null)
            {
                throw new BrarovoException(string.Format("'{0}' must be defined for {1}", SettingsXmlAlias.DocumentImportSettings, GetType()));
            }
            ImportPath = XmlHelper.GetAttrValue(documentImportSettingsNode, SettingsXmlAlias.ImportPath, string.Empty);
            StoreCode = XmlHelper.GetAttrValue(documentImportSettingsNode, SettingsXmlAlias.StoreCode, string.Empty);
            RevenueAccountCode = XmlHelper.GetAttrValue(documentImportSettingsNode, SettingsXmlAlias.RevenueAccountCode, string.Empty);
            WriteoffAccountCode = XmlHelper.GetAttrValue(documentImportSettingsNode, SettingsXmlAlias.WriteoffAccountCode, string.Empty);
            ConceptionCode = XmlHelper.GetAttrValue(documentImportSettingsNode, SettingsXmlAlias.ConceptionCode, string.Empty);
            MappingConceptionCode = XmlHelper.GetAttrValue(documentImportSettingsNode, SettingsXmlAlias.MappingConceptionCode, string.Empty);

            OutgoingInvoicesMask = XmlHelper.GetAttrValue(documentImportSettingsNode, SettingsXmlAlias.OutgoingInvoicesMask, string.Empty);
            IncomingInvoicesMask = XmlHelper.GetAttrValue(documentImportSettingsNode, SettingsXmlAlias.IncomingInvoicesMask, string.Empty);
            // Convert.ToBoolean accepts True or False in any letter case and throws
            // FormatException for other text such as 1 or yes, which aborts the load. When the
            // attribute is empty, Process keeps its current value instead of being reset to null.
            string process = XmlHelper.GetAttrValue(documentImportSettingsNode, SettingsXmlAlias.Process, string.Empty);
            if (!string.IsNullOrEmpty(process))
            {
                Process = Convert.ToBoolean(process);
            }
            OutgoingInvoiceOperationMask = XmlHelper.GetAttrValue(documentImportSettingsNode, SettingsXmlAlias.OutgoingInvoiceOperationMask, string.Empty);
        }

        /// <summary>
        /// Writes exactly the attributes that Load reads, so a node saved here loads back to the
        /// same values.
        /// </summary>
        public override void Save(XmlNode settingsNode)
        {
            base.Save(settingsNode);
            var documentImportSettingsNode = settingsNode.SelectSingleNode(SettingsXmlAlias.DocumentImportSettings);
            if (documentImportSettingsNode == null)
            {
                throw new BrarovoException(string.Format("'{0}' must be defined for {1}", SettingsXmlAlias.DocumentImportSettings, GetType()));
            }

            XmlHelper.SetAttribute(documentImportSettingsNode, SettingsXmlAlias.ImportPath, ImportPath);
            XmlHelper.SetAttribute(documentImportSettingsNode, SettingsXmlAlias.StoreCode, StoreCode);
            XmlHelper.SetAttribute(documentImportSettingsNode, SettingsXmlAlias.RevenueAccountCode, RevenueAccountCode);
            XmlHelper.SetAttribute(documentImportSettingsNode, SettingsXmlAlias.WriteoffAccountCode, WriteoffAccountCode);
            XmlHelper.SetAttribute(documentImportSettingsNode, SettingsXmlAlias.ConceptionCode, ConceptionCode);
            XmlHelper.SetAttribute(documentImportSettingsNode, SettingsXmlAlias.MappingConceptionCode, MappingConceptionCode);

            XmlHelper.SetAttribute(documentImportSettingsNode, SettingsXmlAlias.OutgoingInvoicesMask, OutgoingInvoicesMask);
            XmlHelper.SetAttribute(documentImportSettingsNode, SettingsXmlAlias.IncomingInvoicesMask, IncomingInvoicesMask);
            // bool.ToString gives True or False, which Load parses back; null is written as an
            // empty attribute, which Load then skips.
            XmlHelper.SetAttribute(documentImportSettingsNode, SettingsXmlAlias.Process, Process != null ? Process.ToString() : string.Empty);
            XmlHelper.SetAttribute(documentImportSettingsNode, SettingsXmlAlias.OutgoingInvoiceOperationMask, OutgoingInvoiceOperationMask);
        }
    }
}
