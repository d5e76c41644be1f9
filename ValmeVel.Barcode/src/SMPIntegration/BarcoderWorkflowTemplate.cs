/*
 * Management item wrapping a TemplateModel that describes a barcode workflow template. Its XML
 * round trip writes or reads the base item data first, then the model. GetFields turns the model's
 * field list into a six-column table, resolving each field to either a data class column or a
 * resource association type and collecting the ids that no longer resolve. TemplateGroup and the
 * tree image path both depend on the model's template type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Utilities;
using Brareza.Resource;
using ValmeVel.Barcode.Common;
using ValmeVel.Barcode.Templates;

namespace ValmeVel.Barcode.SMPIntegration
{
   [Serializable]
   [Guid("6c3d5c3e-7c86-4864-bffc-9d9bb1682002")]
   public class BarcoderWorkflowTemplate : ManagementItem, IItemPresentation
    {
        public TemplateModel DataModel
        {
            get; set;
        }

        public BarcoderWorkflowTemplate() : base()
        {
            CommonUtilities.ConfigureApplication();
            DataModel = new TemplateModel();            
        }

        public DataTable GetFields()
        {
            return GetFields(null);
        }

        /// <summary>
        /// A null resource manager leaves data type names unlocalized. The list of missing field
        /// ids is discarded.
        /// </summary>
        public DataTable GetFields(BrarezaResourceManager resMgr)
        {
            var missingFields = new List<Guid>();
            return GetFields(resMgr, out missingFields);
        }

        /// <summary>
        /// Returns one row per field that still resolves; unresolved field ids go into
        /// missingFields instead. Data class fields draw their display name from localized strings
        /// keyed by "column." plus the column name. All other fields are looked up as resource
        /// association types, which get the data type "N/A".
        /// </summary>
        public DataTable GetFields(BrarezaResourceManager resMgr, out List<Guid> missingFields)
        {
            missingFields = new List<Guid>();
            DataTable fieldsTable = new DataTable();
            fieldsTable.Columns.Add("_Id");
            fieldsTable.Columns.Add("TypeId");
            fieldsTable.Columns.Add("ShortName");
            fieldsTable.Columns.Add("FieldName");
            fieldsTable.Columns.Add("DataClassAssociationName");
            fieldsTable.Columns.Add("DataType");

            foreach (TemplateDataField field in DataModel.Fields)
            {
                // String lookups try the data class's own strings and fall back to the
                // localization fallback source.
                var stringSourceGuids = new GuidCollection { Brareza.NS.Configuration.Core.NSLocalizationFallbackGuid };
                string shortName = "";
                string fieldName = "";
                string dataClassAssocName = "";
                string dataType = "";
                bool fieldMissing = false;

                if (field.Type == TemplateDataField.FieldType.DataClass)
                {
                    IItem fieldItem = Item.GetItem(field.Id);
                    if (fieldItem != null)
                    {
                        ResourceDataClass dataClass = fieldItem as ResourceDataClass;
                        stringSourceGuids.Add(dataClass.Guid);
                        // The field's ColumnName is resolved as a short name to find the attribute
                        // position.
                        DataClassAttribute dca = dataClass.Attributes[dataClass.GetColumnPosFromShortName(field.ColumnName)];
                        fieldName = StringManager.GetString(stringSourceGuids, "column." + dca.columnName);
                        shortName = dca.shortName;
                        dataClassAssocName = dataClass.Name;
                        dataType = SMPEnvironment.GetTypeNameFromDataClass(dataClass as EditableResourceDataClass, dca.columnName, dca.shortName);
                        if (resMgr != null) dataType = SMPEnvironment.GetLocalizedSQLTypeName(dataType, resMgr);
                    }
                    else
                    {
                        fieldMissing = true;
                        missingFields.Add(field.Id);
                    }
                }
                else
                {
                    Brareza.Resource.ResourceAssociationType dataClassAssociation = Brareza.NS.ItemManagement.Item.GetItem(field.Id) as Brareza.Resource.ResourceAssociationType;
                    fieldMissing = dataClassAssociation == null;
                    if (fieldMissing) missingFields.Add(field.Id);
                    else dataClassAssocName = dataClassAssociation.Name;
                    // For association fields, the display name is the association name; it stays
                    // empty when the association is missing, but that row is skipped anyway.
                    fieldName = dataClassAssocName;
                    dataType = "N/A";
                    if (resMgr != null) dataType = SMPEnvironment.GetLocalizedSQLTypeName(dataType, resMgr);
                }

                if (!fieldMissing)
                {
                    // For a data class field, _Id is the field guid followed by the short name, so
                    // two columns of one data class get distinct ids. For an association field,
                    // the short name is empty and _Id equals the guid text.
                    fieldsTable.Rows.Add(field.Id.ToString() + shortName, field.Id.ToString(), shortName, fieldName, dataClassAssocName, dataType);
                }
            }
            return fieldsTable;
        }

        public Guid TemplateGroup
        {
            get
            {
                // Receive and any unlisted template type share the last guid.
                switch (DataModel.Type)
                {
                    case TemplateModel.TemplateType.View:
                        return new Guid("08870c44-1785-421b-892c-0169132002c3");

                    case TemplateModel.TemplateType.Update:
                        return new Guid("eb4ab1bf-251f-4963-8fa1-ab59709a4bbd");

                    case TemplateModel.TemplateType.Receive:
                    default:
                        return new Guid("5eec5f5c-bf2e-4e51-a6b0-fee436d2f731");

                }
            }
        }

        /// <summary>
        /// The base data is read before the model's, in the same order OnToXml writes them.
        /// </summary>
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);
            DataModel.OnFromXml(itemNode);
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
            DataModel.OnToXml(xmlBuilder);
        }

        protected override string OnGetBaseUrl(Hashtable args)
        {
            // The base result is ignored; every template opens the same page.
            base.OnGetBaseUrl(args);
            return "/Brareza/BarcodeEssentials/Barcode/Template.aspx";
        }

        public override string GetTreeNodeImage(TreeNodeImage image)
        {
            // The image name comes from the enum name, so type View gives ".../icn20View.gif".
            return "/Brareza/BarcodeEssentials/Images/icn20" + DataModel.Type.ToString() + ".gif";
        }        
    }

}
