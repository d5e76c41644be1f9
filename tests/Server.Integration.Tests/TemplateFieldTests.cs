/*
 * Template data fields and definitions: how a field's raw XML attributes are read, the field table
 * a template builds from the platform's data classes and association types (reporting fields whose
 * data class is gone), the template groups, and the standard templates a profile can offer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brareza.Resource;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SyncProfiles;
using ValmeVel.Barcode.Templates;
using Xunit;

namespace Server.Integration.Tests
{
    /// <summary>
    /// Covers TemplateDataField parsing, the field table that BarcoderWorkflowTemplate builds from
    /// platform items, the template groups, and the standard template list.
    /// </summary>
    public class TemplateFieldTests
    {
        [Fact]
        public void FieldAttributesAreParsedAndOnlyDataClassFieldsKeepAColumn()
        {
            // The type name is matched regardless of case, and "True" is read as visible.
            var field = new TemplateDataField("DATACLASS", "0f8fad5b-d9cb-469f-a165-70867728950e", "", "True", "c3");
            Assert.Equal(TemplateDataField.FieldType.DataClass, field.Type);
            Assert.Equal("c3", field.ColumnName);

            // Once the type is Association, the column setter is ignored and ColumnName reads "".
            field.Type = TemplateDataField.FieldType.Association;
            field.ColumnName = "c4";
            Assert.Equal("", field.ColumnName);

            // An unknown type name throws ArgumentException, and a visibility other than a boolean
            // word, such as "yes", throws FormatException.
            Assert.Throws<ArgumentException>(() => new TemplateDataField("Column", Guid.NewGuid().ToString(), "", "true", "c1"));
            Assert.Throws<FormatException>(() => new TemplateDataField("DataClass", Guid.NewGuid().ToString(), "", "yes", "c1"));
        }

        [Fact]
        public void FieldTableComesFromThePlatformItemsAndReportsMissingDataClasses()
        {
            var dataClass = new EditableResourceDataClass { Guid = Guid.NewGuid(), Name = "Identity" };
            // The display name differs from the column name, so the row below shows which of the
            // two the table uses.
            dataClass.Attributes.Add(new DataClassAttribute { columnName = "Asset Tag", shortName = "c1", sqlType = "nvarchar(255)", isNullable = true, displayName = "Asset tag" });
            dataClass.Save();
            var association = new ResourceAssociationType { Guid = Guid.NewGuid(), Name = "Location" };
            association.Save();
            Guid missing = Guid.NewGuid();

            var template = new BarcoderWorkflowTemplate();
            template.DataModel.Fields.Add(new TemplateDataField("DataClass", dataClass.Guid.ToString(), "", "true", "c1"));
            // This field names a data class that was never saved, so it counts as missing.
            template.DataModel.Fields.Add(new TemplateDataField("DataClass", missing.ToString(), "", "true", "c1"));
            template.DataModel.Fields.Add(new TemplateDataField("Association", association.Guid.ToString(), "", "true", ""));
            List<Guid> missingFields;
            // Missing data classes are reported through the out list and left out of the table, so
            // 3 fields give 2 rows.
            DataTable fields = template.GetFields(null, out missingFields);

            Assert.Equal(new[] { missing }, missingFields);
            Assert.Equal(2, fields.Rows.Count);
            // A data class row holds the Guid and short name joined as its id, then the Guid, the
            // short name, the display name, the class name, and the SQL type without its length.
            Assert.Equal(new object[] { dataClass.Guid + "c1", dataClass.Guid.ToString(), "c1", "Asset tag", "Identity", "nvarchar" }, fields.Rows[0].ItemArray);
            // An association row uses the bare Guid as its id, has an empty column, uses the
            // type's name for both name fields, and "N/A" as its type.
            Assert.Equal(new object[] { association.Guid.ToString(), association.Guid.ToString(), "", "Location", "Location", "N/A" }, fields.Rows[1].ItemArray);
        }

        [Fact]
        public void TemplateTypesFallIntoTheDefinitionGroups()
        {
            var template = new BarcoderWorkflowTemplate();
            template.DataModel.Type = TemplateModel.TemplateType.View;
            Assert.Equal(TemplateDefinition.Group.View, template.TemplateGroup);
            template.DataModel.Type = TemplateModel.TemplateType.Update;
            Assert.Equal(TemplateDefinition.Group.Update, template.TemplateGroup);
            template.DataModel.Type = TemplateModel.TemplateType.Receive;
            // Receive counts as a Create template, while View and Update keep groups of their own
            // name.
            Assert.Equal(TemplateDefinition.Group.Create, template.TemplateGroup);
        }

        [Fact]
        public void StandardTemplatesLeaveOutPurchaseOrderReceivingWithoutProcurement()
        {
            Dictionary<Guid, TemplateDefinition> templates = SyncProfileHelper.GetAllStandardTemplates();

            // Procurement is not available here, so Purchase Order Receiving is left out and 12
            // standard templates remain.
            Assert.False(SMPEnvironment.IsProcurementFeatureAvailable());
            Assert.Equal(12, templates.Count);
            Assert.DoesNotContain(SyncProfileHelper.PURCHASE_ORDER_RECEIVING_TEMPLATE, templates.Keys);
            // Each definition's Id equals its dictionary key, and three of the templates are in
            // the Audit group.
            Assert.All(templates, t => Assert.Equal(t.Key, t.Value.Id));
            Assert.Equal(3, templates.Values.Count(t => t.GroupId == TemplateDefinition.Group.Audit));
            // The new asset template names its definition through Xpd and leaves Xml empty.
            Assert.Equal("#Brareza.Barcoder.States.NewState.xpd", templates[SyncProfileHelper.NEW_ASSET_TEMPLATE].Xpd);
            Assert.Equal("", templates[SyncProfileHelper.NEW_ASSET_TEMPLATE].Xml);
        }
    }
}
