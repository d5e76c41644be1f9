/*
 * Stands in for the platform's item helper (Brareza.NS.ItemManagement.ItemHelper): imports the SQL
 * objects a product lists in its installation item. Each sqlObject node holds its SQL text, or
 * names a file of it (attribute file, relative to the item XML's own file, or to the platform's
 * install folder for XML that came from no file); each is run as one batch, all in one transaction
 * on the platform database.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using Brareza.NS.ContextManagement;
using Brareza.NS.Installation;

namespace Brareza.NS.ItemManagement
{
    public static class ItemHelper
    {
        public static void ImportSqlObjectNodes(XmlNodeList sqlObjectNodes)
        {
            using (DatabaseContext context = DatabaseContext.GetContext(true))
            {
                foreach (XmlElement sqlObject in sqlObjectNodes)
                {
                    string sql = sqlObject.HasAttribute("file")
                        ? File.ReadAllText(ResolveFile(sqlObject))
                        : sqlObject.InnerText;
                    using (IDbCommand command = context.CreateCommand(sql))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                context.Commit();
            }
        }

        private static string ResolveFile(XmlElement sqlObject)
        {
            string file = sqlObject.GetAttribute("file");
            if (string.IsNullOrEmpty(sqlObject.BaseURI))
                return Path.Combine(InstallationHelper.InstallPath, file);
            return new Uri(new Uri(sqlObject.BaseURI), file).LocalPath;
        }
    }
}
