/*
 * The conflict resolution log: a resource's data class rows and association children, as the
 * conflict procedure returns them, are written grouped by data class and by association type,
 * each row's columns as attributes.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text;
using System.Xml;
using ValmeVel.Barcode.SyncConflicts;
using Xunit;

namespace Server.Integration.Tests
{
    /// <summary>
    /// Calls ConflictedResourcesLogWriter's private writers directly and compares the exact XML
    /// they produce for one batch and resource.
    /// </summary>
    public class ConflictLogTests
    {
        /// <summary>
        /// Fixed batch and resource Guids. Write's filter selects only rows holding both, so rows
        /// under any other batch must stay out of the output.
        /// </summary>
        private static readonly Guid Batch = new Guid("11111111-0000-0000-0000-000000000001");
        private static readonly Guid Resource = new Guid("22222222-0000-0000-0000-000000000002");

        /// <summary>
        /// Invokes the named non-public static method by reflection with the DataSet, a row filter
        /// expression and the writer. Fragment conformance lets the writer take whatever top-level
        /// content the method writes.
        /// </summary>
        private static string Write(string method, DataSet conflicts)
        {
            var text = new StringBuilder();
            using (XmlWriter xml = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                typeof(ConflictedResourcesLogWriter).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { conflicts, string.Format("BatchGuid = '{0}' and ResourceGuid = '{1}'", Batch, Resource), xml });
            }
            return text.ToString();
        }

        /// <summary>
        /// Columns ending in "Guid" are typed Guid, RowId is long, and all others are strings, so
        /// that the Guid comparisons in the filter match.
        /// </summary>
        private static DataTable Table(DataSet set, string name, params string[] columns)
        {
            DataTable table = set.Tables.Add(name);
            foreach (string column in columns)
                table.Columns.Add(column, column.EndsWith("Guid") ? typeof(Guid) : column == "RowId" ? typeof(long) : typeof(string));
            return table;
        }

        [Fact]
        public void RowsAreGroupedByDataClassAndAssociation()
        {
            Guid identity = new Guid("33333333-0000-0000-0000-000000000003"), location = new Guid("44444444-0000-0000-0000-000000000004");
            Guid child = new Guid("55555555-0000-0000-0000-000000000005");
            var conflicts = new DataSet();
            DataTable dataClass = Table(conflicts, "DataClass", "BatchGuid", "ResourceGuid", "DataClassGuid", "RowId");
            DataTable values = Table(conflicts, "DataClassColumnValue", "BatchGuid", "ResourceGuid", "DataClassGuid", "RowId", "ShortName", "Value");
            DataTable associations = Table(conflicts, "AssociationValue", "BatchGuid", "ResourceGuid", "AssociationGuid", "ChildResourceGuid");
            dataClass.Rows.Add(Batch, Resource, identity, 1L);
            dataClass.Rows.Add(Batch, Resource, identity, 2L);
            // Same resource and data class, but another batch: it must add no third row.
            dataClass.Rows.Add(Guid.NewGuid(), Resource, identity, 1L);
            values.Rows.Add(Batch, Resource, identity, 1L, "c1", "TAG-1");
            values.Rows.Add(Batch, Resource, identity, 1L, "c2", "SN-1");
            // Row 2 has only c1, so its row element carries only c1. Attributes are gathered per
            // RowId from the column value rows, one attribute per ShortName.
            values.Rows.Add(Batch, Resource, identity, 2L, "c1", "TAG-2");
            associations.Rows.Add(Batch, Resource, location, child);
            // An association with a null child still gets an association element, but with no
            // childResource inside.
            associations.Rows.Add(Batch, Resource, identity, DBNull.Value);

            // There is one dataclass element for the identity class, with its rows in RowId order;
            // row 1 has both columns.
            Assert.Equal("<dataclasses><dataclass guid=\"" + identity + "\"><row c1=\"TAG-1\" c2=\"SN-1\" /><row c1=\"TAG-2\" /></dataclass></dataclasses>",
                Write("WriteDataClasses", conflicts));
            // Associations appear in row order. The one without a child is written with an
            // explicit end tag, not as an empty element.
            Assert.Equal("<associations><association guid=\"" + location + "\"><childResource guid=\"" + child + "\" /></association>" +
                "<association guid=\"" + identity + "\"></association></associations>",
                Write("WriteAssociations", conflicts));
        }
    }
}
