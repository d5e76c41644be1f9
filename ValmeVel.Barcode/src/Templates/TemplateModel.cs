/*
 * Holds a scanning template's settings and maps them to and from XML under config/template. The
 * settings cover template type, scan field, option visibilities and defaults, menu actions and
 * data fields. OnFromXml overwrites the constructor defaults with what the XML holds and appends
 * the fields it finds. OnToXml writes every option, the action and each field in the attribute
 * layout OnFromXml reads. Enum values are written by name and read case-insensitively.
 */
using System;
using Brareza.NS.UI.Controls;
using System.Xml;
using System.Collections.Generic;

namespace ValmeVel.Barcode.Templates
{
    public class TemplateModel
    {
        #region Structure/Enrich

        /// <summary>
        /// These defaults remain when OnFromXml finds no config/template element. UpdateLastScan
        /// and IsNameVisible start true; the other options start hidden and off.
        /// </summary>
        public TemplateModel()
        {
            Fields = new List<TemplateDataField>();
            IsSystem = false;
            FieldSelection = false;
            IsFieldSelectionVisible = false;
            IsUpdateLastScanVisbile = false;
            IsCreateOnUnknownVisible = false;
            UpdateLastScan = true;
            ScanField = ScanningType.Barcode;
            CreateOnUnknown = false;
            IsNameVisible = true;
            Type = TemplateType.Update;
            ActionButton = MenuAction.None;
            MenuItemsVisibilityStatus = MenuAction.None;

        }

        #endregion

        #region Properties
        public List<TemplateDataField> Fields { get; set; }

        public ScanningType ScanField { get; set; }

        public TemplateType Type { get; set; }

        public bool CreateOnUnknown { get; set; }

        public bool UpdateLastScan { get; set; }

        public bool FieldSelection { get; set; }

        public bool IsSystem { get; set; }

        public MenuAction MenuItemsVisibilityStatus { get; set; }

        public MenuAction ActionButton { get; set; }

        public bool IsNameVisible { get; set; }

        public bool IsCreateOnUnknownVisible { get; set; }

        public bool IsUpdateLastScanVisbile { get; set; }

        public bool IsFieldSelectionVisible { get; set; }

        #endregion

        #region Interface

        /// <summary>
        /// Returns without changes when config/template is missing. Otherwise type, scanField and
        /// system must all be present: a missing attribute makes .Value throw
        /// NullReferenceException, and bool.Parse rejects anything other than true or false.
        /// </summary>
        public void OnFromXml(XmlNode itemNode)
        {
            XmlNode scannerInfo = itemNode.SelectSingleNode("config/template");
            if (scannerInfo == null)
            {
                return;
            }

            Type = (TemplateType)Enum.Parse(typeof(TemplateType), scannerInfo.Attributes["type"].Value, true);
            ScanField = (ScanningType)Enum.Parse(typeof(ScanningType), scannerInfo.Attributes["scanField"].Value, true);
            IsSystem = bool.Parse(scannerInfo.Attributes["system"].Value);

            #region Options
            scannerInfo = itemNode.SelectSingleNode("config/template/options");
            if (scannerInfo != null)
            {
                // Options are matched by name; unknown names are skipped and an absent option
                // keeps its value. ResourceName needs only visible, while the others also need
                // default.
                foreach (XmlNode childNode in scannerInfo.ChildNodes)
                {
                    switch (childNode.Attributes["name"].Value)
                    {
                        case "ResourceName":
                            IsNameVisible = bool.Parse(childNode.Attributes["visible"].Value);
                            break;
                        case "Selection":
                            IsFieldSelectionVisible = bool.Parse(childNode.Attributes["visible"].Value);
                            FieldSelection = bool.Parse(childNode.Attributes["default"].Value);
                            break;
                        case "CreateOnUnknown":
                            IsCreateOnUnknownVisible = bool.Parse(childNode.Attributes["visible"].Value);
                            CreateOnUnknown = bool.Parse(childNode.Attributes["default"].Value);
                            break;
                        case "UpdateLastScanDate":
                            IsUpdateLastScanVisbile = bool.Parse(childNode.Attributes["visible"].Value);
                            UpdateLastScan = bool.Parse(childNode.Attributes["default"].Value);
                            break;
                    }
                }
            }
            #endregion
            #region Action
            // Both attributes may list several flags separated by commas: 'New, Edit' parses to 6
            // and 'None, View' to 9, since None is 1 rather than 0.
            scannerInfo = itemNode.SelectSingleNode("config/template/action");
            if (scannerInfo != null)
            {
                MenuItemsVisibilityStatus = (MenuAction)Enum.Parse(typeof(MenuAction), scannerInfo.Attributes["values"].Value, true);
                ActionButton = (MenuAction)Enum.Parse(typeof(MenuAction), scannerInfo.Attributes["default"].Value, true);
            }
            #endregion

            #region Fields
            // Fields are appended, so reading twice into one model duplicates them. Each field
            // element needs all five attributes, including columnName even for association fields.
            scannerInfo = itemNode.SelectSingleNode("config/template/fields");
            if (scannerInfo != null)
            {
                foreach (XmlNode childNode in scannerInfo.ChildNodes)
                {
                    Fields.Add(new TemplateDataField(childNode.Attributes["type"].Value, childNode.Attributes["guid"].Value, childNode.Attributes["default"].Value, childNode.Attributes["visible"].Value, childNode.Attributes["columnName"].Value));
                }
            }
            #endregion
        }

        /// <summary>
        /// Template attributes are written before the options child because an XmlWriter cannot add
        /// attributes once element content has started.
        /// </summary>
        public void OnToXml(XmlTextWriter xmlBuilder)
        {
            xmlBuilder.WriteStartElement("config");

            xmlBuilder.WriteStartElement("template");
            xmlBuilder.WriteAttributeString("type", Type.ToString());
            xmlBuilder.WriteAttributeString("scanField", ScanField.ToString());
            xmlBuilder.WriteAttributeString("system", IsSystem.ToString());

            #region Options
            xmlBuilder.WriteStartElement("options");

            // ResourceName gets no default attribute, matching what OnFromXml reads for it.
            xmlBuilder.WriteStartElement("option");
            xmlBuilder.WriteAttributeString("name", "ResourceName");
            xmlBuilder.WriteAttributeString("visible", IsNameVisible.ToString());
            xmlBuilder.WriteEndElement();


            xmlBuilder.WriteStartElement("option");
            xmlBuilder.WriteAttributeString("name", "Selection");
            xmlBuilder.WriteAttributeString("visible", IsFieldSelectionVisible.ToString());
            xmlBuilder.WriteAttributeString("default", FieldSelection.ToString());
            xmlBuilder.WriteEndElement();

            xmlBuilder.WriteStartElement("option");
            xmlBuilder.WriteAttributeString("name", "CreateOnUnknown");
            xmlBuilder.WriteAttributeString("visible", IsCreateOnUnknownVisible.ToString());
            xmlBuilder.WriteAttributeString("default", CreateOnUnknown.ToString());
            xmlBuilder.WriteEndElement();

            xmlBuilder.WriteStartElement("option");
            xmlBuilder.WriteAttributeString("name", "UpdateLastScanDate");
            xmlBuilder.WriteAttributeString("visible", IsUpdateLastScanVisbile.ToString());
            xmlBuilder.WriteAttributeString("default", UpdateLastScan.ToString());
            xmlBuilder.WriteEndElement();

            xmlBuilder.WriteEndElement();
            #endregion
            #region Action
            xmlBuilder.WriteStartElement("action");
            xmlBuilder.WriteAttributeString("values", MenuItemsVisibilityStatus.ToString());
            xmlBuilder.WriteAttributeString("default", ActionButton.ToString());
            xmlBuilder.WriteEndElement();
            #endregion
            #region Fields
            // External Fields
            xmlBuilder.WriteStartElement("fields");

            // DefaultValue is written through ToString, so it must not be null. ColumnName yields
            // an empty string for association fields, which reads back as an empty name.
            List<TemplateDataField>.Enumerator templateDataFieldIter = Fields.GetEnumerator();
            while (templateDataFieldIter.MoveNext())
            {
                TemplateDataField templateDataField = templateDataFieldIter.Current;
                xmlBuilder.WriteStartElement("field");
                xmlBuilder.WriteAttributeString("type", templateDataField.Type.ToString());
                xmlBuilder.WriteAttributeString("guid", templateDataField.Id.ToString());
                xmlBuilder.WriteAttributeString("default", templateDataField.DefaultValue.ToString());
                xmlBuilder.WriteAttributeString("visible", templateDataField.Visible.ToString());
                xmlBuilder.WriteAttributeString("columnName", templateDataField.ColumnName);
                xmlBuilder.WriteEndElement();
            }
            templateDataFieldIter.Dispose();

            xmlBuilder.WriteEndElement();
            #endregion

            // Closes template and then config, giving the nesting OnFromXml expects.
            xmlBuilder.WriteEndElement();

            xmlBuilder.WriteEndElement();
        }

        #endregion

        #region Nested Types
        /// <summary>
        /// None is 1, so it combines like any other bit. ToString of 6 gives 'New, Edit', which
        /// Enum.Parse reads back.
        /// </summary>
        [Flags]
        public enum MenuAction : int
        {
            None = 1,
            New = 2,
            Edit = 4,
            View = 8
        }

        /// <summary>
        /// Saved by member name, so a renamed member makes Enum.Parse throw ArgumentException for
        /// XML holding the old name.
        /// </summary>
        public enum ScanningType : int
        {
            Barcode,
            Serial,
            BarcodeOrSerialWithAlternateField,
            BarcodeOrSerialWithoutAlternateField
        }

        public enum TemplateType : int
        {
            Receive,
            Update,
            View
        }
        #endregion
    }
}
