/*
 * The stand-in's own memory of resource data (not a platform API): per resource, one table per
 * data class (columns named as the data class names them) and one child list per association type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.Resource
{
    internal static class ResourceStore
    {
        private static readonly Dictionary<Guid, Dictionary<Guid, DataTable>> tables = new Dictionary<Guid, Dictionary<Guid, DataTable>>();
        private static readonly Dictionary<Guid, Dictionary<Guid, GuidCollection>> children = new Dictionary<Guid, Dictionary<Guid, GuidCollection>>();

        /// <summary>
        /// With create, a resource without rows of the data class gets an empty table, made from
        /// the data class's columns; null when there is no such data class.
        /// </summary>
        public static DataTable GetTable(Guid resource, Guid dataClass, bool create)
        {
            lock (tables)
            {
                Dictionary<Guid, DataTable> resourceTables;
                if (!tables.TryGetValue(resource, out resourceTables))
                    tables[resource] = resourceTables = new Dictionary<Guid, DataTable>();
                DataTable table;
                if (resourceTables.TryGetValue(dataClass, out table) || !create)
                    return table;

                var definition = Item.GetItem(dataClass) as DataClass;
                if (definition == null)
                    return null;
                table = new DataTable(definition.Name);
                foreach (DataClassAttribute attribute in definition.Attributes)
                    table.Columns.Add(attribute.columnName, typeof(object));
                resourceTables[dataClass] = table;
                return table;
            }
        }

        public static IEnumerable<Guid> ResourcesWithData(Guid dataClass)
        {
            lock (tables)
            {
                return tables.Where(t => t.Value.ContainsKey(dataClass)).Select(t => t.Key).ToList();
            }
        }

        public static GuidCollection GetChildren(Guid resource, Guid associationType)
        {
            lock (children)
            {
                Dictionary<Guid, GuidCollection> lists;
                if (!children.TryGetValue(resource, out lists))
                    children[resource] = lists = new Dictionary<Guid, GuidCollection>();
                GuidCollection list;
                if (!lists.TryGetValue(associationType, out list))
                    lists[associationType] = list = new GuidCollection();
                return list;
            }
        }

        /// <summary>
        /// The source's tables replace the target's of the same data class, its children join
        /// the target's, and the source's data is gone.
        /// </summary>
        public static void Merge(Guid source, Guid target)
        {
            lock (tables)
            {
                Dictionary<Guid, DataTable> sourceTables;
                if (tables.TryGetValue(source, out sourceTables))
                {
                    GetTable(target, Guid.Empty, false);
                    foreach (KeyValuePair<Guid, DataTable> table in sourceTables)
                        tables[target][table.Key] = table.Value;
                    tables.Remove(source);
                }
            }
            lock (children)
            {
                Dictionary<Guid, GuidCollection> sourceLists;
                if (children.TryGetValue(source, out sourceLists))
                {
                    foreach (KeyValuePair<Guid, GuidCollection> list in sourceLists)
                    {
                        GuidCollection targetList = GetChildren(target, list.Key);
                        targetList.AddRange(list.Value.Where(g => !targetList.Contains(g)));
                    }
                    children.Remove(source);
                }
            }
        }
    }
}
