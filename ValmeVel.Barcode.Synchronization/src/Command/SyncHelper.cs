using System;
using System.Data;
using System.Text;
using System.Xml;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.Resource;

using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.SMPIntegration.DAL;
using ValmeVel.Barcode.Base.CodeQuality;

namespace ValmeVel.Barcode.Synchronization.Command
{
    public static class SyncHelper
	{
        #region RBA - profile interaction

        /// <summary>
        /// Download a profile with ensuring that the instance is up to date with any changes to the profile in the DB
        /// </summary>
        /// <param name="profileGuid"></param>
        /// <param name="ensureDBVersion">true to query the db, false to use cache</param>
        /// <returns></returns>
        internal static BarcodeSyncProfile GetDownloadProfile(System.Guid profileGuid, bool ensureDBVersion)
        {
            // The profile is first filled from the cached item export; a database load follows
            // only when ensureDBVersion is true.
            BarcodeSyncProfile profile = new BarcodeSyncProfile();

            // Just call GetItem, it always returns the latest version, with our without tx
            // No need to call Begin... in the loop, or to reload profile if already in tx
            
            profile.Import(Item.GetItem(profileGuid).Export());
            // The profile was created with new just above, so this check never fires; a bad guid
            // fails inside GetItem or Export instead.
            if (profile == null)
            {
                throw new ApplicationException("Invalid profile guid [" + profileGuid + "]");
            }

            if (ensureDBVersion)
            {
                // Timing is logged only for the database load, not for the cached import.
                DateTime start = DateTime.Now;
                profile.Load(profileGuid);
                Logger.LogMessageToCustomFile("Load Profile: " + profileGuid + " in " + (DateTime.Now - start));
            }

            return profile;
        }
        #endregion

        /// <summary>
        /// Get the string value by using datatype
        /// </summary>
        /// <param name="columnValue">the content of value</param>
        /// <param name="dataType">the dataType</param>
        /// <returns></returns>
        private static string GetStringValueByDataType(object columnValue, Type dataType)
        {
            // Any value that fails to convert is logged and returned as an empty string, so one
            // bad cell never aborts the whole export.
            string stringValue = "";

            try
            {
                // DateTime values become universal sortable text, for example "2010-03-05
                // 14:20:00Z"; null or DBNull dates give an empty string.
                if (dataType == typeof(DateTime))
                {
                    if (columnValue != null && columnValue != DBNull.Value)
                    {
                        stringValue = ((DateTime)columnValue).ToUniversalTime().ToString("u");
                    }
                }
                else
                {
                    // Non-date columns are written in the invariant culture, which the device
                    // reads them in; DBNull and null give an empty string.
                    stringValue = Convert.ToString(columnValue, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                Logger.LogExceptionToBrarezaLog("Failed to get value for data type " + dataType, ex);
            }

            return stringValue;
        }

        /// <summary>
        /// Writes rows as &lt;l c0=".." c1=".."/&gt; inside &lt;ls&gt; groups of at most 10 rows,
        /// each group encoded as its own chunk and joined with '|'. For example 25 rows give three
        /// chunks of 10, 10 and 5.
        /// </summary>
        internal static string GenerateChunkedLineItemXML(System.Data.DataTable dtLineItems)
        {
            // add some xml outer wrapper nodes...needed
            int chunkCount = 0;
            StringBuilder items = new StringBuilder();
            StringBuilder itemsOut = new StringBuilder();
            XmlWriterSettings xmlSettings = new XmlWriterSettings 
			{ 
				Encoding = BarcodeSchema.UTF8NoPreamble,
				ConformanceLevel = ConformanceLevel.Fragment
			};

            using (XmlWriter xmlOut = XmlWriter.Create(items, xmlSettings))
            {
                xmlOut.WriteStartElement("ls");

                foreach (DataRow row in dtLineItems.Rows)
                {
                    xmlOut.WriteStartElement("l");

                    for (int j = 0; j < dtLineItems.Columns.Count; j++)
                    {
                        xmlOut.WriteAttributeString("c" + j,
                            GetStringValueByDataType(row[j], dtLineItems.Columns[j].DataType));
                    }
                    xmlOut.WriteEndElement();

                    chunkCount++;

                    // After ten rows the group is closed, flushed and encoded, then the buffer is
                    // cleared and a new <ls> is opened.
                    if (chunkCount == 10)
                    {
                        xmlOut.WriteEndElement();
                        xmlOut.Flush();
                        AppendChunk(items, itemsOut, false);
                        chunkCount = 0;
                        xmlOut.WriteStartElement("ls");
                    }
                }
                xmlOut.WriteEndElement();

                // When the row count is an exact multiple of ten, the empty <ls> opened last is
                // closed but never appended, so no empty chunk is produced. With no rows at all
                // the result is an empty string.
                if (chunkCount > 0)
                {
                    xmlOut.Flush();
                    AppendChunk(items, itemsOut, false);
                }
                xmlOut.Close();
            }

            return itemsOut.ToString();
        }

        /// <summary>
        /// Wraps the buffer in &lt;rs&gt;...&lt;/rs&gt; before encoding it.
        /// </summary>
        internal static void AppendChunk(StringBuilder rssString, StringBuilder rss64String)
        {
            AppendChunk(rssString, rss64String, true);
        }
        internal static void AppendChunk(StringBuilder rssString, StringBuilder rss64String, bool createRoot)
        {
			// The '|' goes between chunks only, never at the start, so the receiver can split on
			// it.
			if (rss64String.Length > 0)
				rss64String.Append(CommandConstants.ChunkDelimiter);
			if (createRoot)
				rssString.Insert(0, "<rs>").Append("</rs>");
			rss64String.Append(Chunk.Encode(rssString.ToString()));
			// The source buffer is cleared so the next chunk starts empty; the XmlWriter keeps
			// writing into it.
			rssString.Length = 0;
		}

        #region Retrieving data classes/assocaitions

        /// <summary>
        /// Returns the data classes editable for the resource type and user settings, filtered to
        /// the set the security cache grants DataClassWrite for.
        /// </summary>
        internal static Set<Guid> GetEditableResourceDataClasses(Guid resourceTypeGuid, Set<Guid> userSettingDataClasses)
        {
            ISet<Guid> editableDataClasses = ResourceTypeDAL.GetEditableDataClasses(resourceTypeGuid, userSettingDataClasses);

            // A demand is made for write permission only.
            ISet<Guid> forDemand = new Set<Guid>();
            forDemand.Add(SecurityPermissionConstant.DataClassWrite);
            ISet<Guid> demandedDataClass = SecurityCache.Demand(editableDataClasses, forDemand);
            ISet<Guid> permittedDataClasses = new Set<Guid>();

            //Only add getable DataClass into the return result permittedDataClasses
            foreach (Guid guid in demandedDataClass)
            {
               permittedDataClasses.Add(guid);
            }

            return (Set<Guid>)permittedDataClasses;
        }

        /// <summary>
        /// Same pattern as for data classes, using the ResourceAssociationWrite permission.
        /// </summary>
        internal static Set<Guid> GetEditableResourceAssociations(Guid resourceTypeGuid, Set<Guid> userSettingAssociations)
        {
            ISet<Guid> editableAssociations = new Set<Guid>();
            
            //if the user has read permissions for the resource type
            //    Get the resource type associations which the user has edit rights
            //
            //This assumes that the user already has read rights to the resource, if this is not 
            //the case this code will leak information
            
            editableAssociations = ResourceTypeDAL.GetEditableResourceAssociations(resourceTypeGuid, userSettingAssociations);

            ISet<Guid> forDemand = new Set<Guid>();
            forDemand.Add(SecurityPermissionConstant.ResourceAssociationWrite);
            ISet<Guid> demandedAssociations = SecurityCache.Demand(editableAssociations, forDemand);
            ISet<Guid> permittedAssociations = new Set<Guid>();

            //Only add getable Association into the return result permittedAssociations
            foreach (Guid guid in demandedAssociations)
            {
                permittedAssociations.Add(guid);
            }

            return (Set<Guid>)permittedAssociations;
        }
        #endregion
    }
}
