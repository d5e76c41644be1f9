using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using System.Threading;
using System.Collections.Generic;
using ValmeVel.Barcode.SyncProfiles;

namespace ValmeVel.Barcode.SMPIntegration
{
    /// <summary>
    /// Represents the Barcode Synchronization Profile.
    /// </summary>
    [Serializable, Guid("fe55cae3-40c0-4ce6-aae0-4a9ae856cdd5")]
    public class BarcodeSyncProfile : ManagementItem, IItemPresentation
    {
        #region data extension properties & constructors
        /// <summary>
        /// Business object for working with profile properties
        /// </summary>
        public SyncProfileModel Model { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public BarcodeSyncProfile()
        {
            // Site configuration must be applied before the model is built, because the model and
            // later database calls rely on it.
            Common.CommonUtilities.ConfigureApplication(); //set the site configurations for the Barcode Essentials application
            InitModel();
        }

        /// <summary>
        /// Initializes a new SyncProfileModel object
        /// </summary>
        public void InitModel()
        {
            // The model is replaced, not reused, so calling this discards any profile settings
            // loaded earlier.
            Model = new SyncProfileModel();
        }

        /// <summary>
        /// Generate attribute objects from XML node
        /// </summary>
        /// <param name="itemNode">XML node for Item</param>
        protected override void OnFromXml(XmlNode itemNode)
        {
            // The base item attributes are read first; the model then reads its own profile
            // settings from the same node.
            base.OnFromXml(itemNode);

            // Model must be non-null here, which the constructor guarantees unless Model was set
            // to null afterwards.
            Model.FromXml(itemNode); //Inflate the CYDETOR SyncProfileModel
        }

        /// <summary>
        /// Serializes the Item object to the Builder
        /// </summary>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            // The model's settings are written after the base item XML, so OnFromXml must read
            // them from the same node in a matching way.
            base.OnToXml(xmlBuilder);

            Model.ToXml(xmlBuilder); // Serialize Barcode SyncProfile Model
        }

        /// <summary>
        /// Clears the item's references before saving it.
        /// </summary>
        /// <param name="bExistingItem">Indicates whether it is new or an existing item.</param>
        protected override void OnSave(bool bExistingItem)
        {
            // All references are cleared before every save, new or existing, so any references the
            // item held are not kept.
            References.ClearReferences(String.Empty);
            base.OnSave(bExistingItem);
        }
        #endregion privateMethods

        #region Start DB Procs & Functions
        /// <summary>
        /// Returns the number of resources in the profile, limited to the current user's trustee
        /// memberships. User-added resources are counted only when the caller asks for them and the
        /// profile allows them.
        /// </summary>
        public int GetCompleteResourceCount(Brareza.NS.ContextManagement.DatabaseContext context, bool includeUserSpecifiedResources)
        {
            try
            {
                using (SqlCommand sqlCmd = (SqlCommand)context.CreateCommand("spBCESGetProfileResourceCount"))
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    sqlCmd.Parameters.Add("@ProfileGuid", SqlDbType.UniqueIdentifier).Value = this.Guid;
                    sqlCmd.Parameters.Add("@AssociationLevel", SqlDbType.Int).Value = Model.LevelOfAssociation;
                    // Memberships are joined by commas, so two memberships A and B become "A,B";
                    // an empty list sends an empty string.
                    sqlCmd.Parameters.Add("@TrusteeScope", SqlDbType.NVarChar, -1).Value = string.Join(",", Common.CommonUtilities.GetUserTrusteeMemberships());
                    if (includeUserSpecifiedResources && Model.AllowUserToAddResources)
                    {
                        XmlElement userSpecifiedList = UserProfileManager.GetProfileXml(this.Guid);
                        // With no stored user list, the parameter is left out entirely and the
                        // procedure uses its default.
                        if (userSpecifiedList != null)
                        {
                            sqlCmd.Parameters.Add("@UserSpecifiedResources", SqlDbType.Xml).Value = userSpecifiedList.OuterXml;
                        }
                    }
                    // The cast throws if the procedure returns NULL or a non-int value. That
                    // error, like any other here, comes back wrapped in an ApplicationException.
                    return (int)sqlCmd.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to get resource count from Database", ex);
            }
        }

        /// <summary>
        /// Returns the profile's resources with text in the current UI culture. Every result set of
        /// the procedure becomes its own table in the DataSet.
        /// </summary>
        public DataSet GetCompleteResources(Brareza.NS.ContextManagement.DatabaseContext context, bool includeUserSpecifiedResources)
        {
            DataSet resources = new DataSet();
            try
            {

                using (SqlCommand sqlCmd = (SqlCommand)context.CreateCommand("spBCESGetProfileResources"))
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    sqlCmd.Parameters.Add("@ProfileGuid", SqlDbType.UniqueIdentifier).Value = this.Guid;
                    sqlCmd.Parameters.Add("@AssociationLevel", SqlDbType.Int).Value = Model.LevelOfAssociation;
                    // The culture name is sent as varchar(10), so a longer culture name is cut to
                    // ten characters.
                    sqlCmd.Parameters.Add("@Culture", SqlDbType.VarChar, 10).Value = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                    sqlCmd.Parameters.Add("@TrusteeScope", SqlDbType.NVarChar, -1).Value = string.Join(",", Common.CommonUtilities.GetUserTrusteeMemberships());
                    if (includeUserSpecifiedResources && Model.AllowUserToAddResources)
                    {
                        XmlElement userSpecifiedList = UserProfileManager.GetProfileXml(this.Guid);
                        if (userSpecifiedList != null)
                        {
                            sqlCmd.Parameters.Add("@UserSpecifiedResources", SqlDbType.Xml).Value = userSpecifiedList.OuterXml;
                        }
                    }
                    using (SqlDataAdapter sqlDa = new SqlDataAdapter(sqlCmd))
                    {
                        sqlDa.Fill(resources);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to get complete resource list from Database", ex);
            }
            return resources;
        }

        /// <summary>
        /// Returns the profile's procurement manifest as one table. The parameters match the count
        /// query except that no culture is sent.
        /// </summary>
        public DataTable GetReceivableLineItems(Brareza.NS.ContextManagement.DatabaseContext context, bool includeUserSpecifiedResources)
        {
            DataTable lineItems = new DataTable();
            try
            {
                using (SqlCommand sqlCmd = (SqlCommand)context.CreateCommand("spBCESGetProfileProcurementManifest"))
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    sqlCmd.Parameters.Add("@ProfileGuid", SqlDbType.UniqueIdentifier).Value = this.Guid;
                    sqlCmd.Parameters.Add("@TrusteeScope", SqlDbType.NVarChar, -1).Value = string.Join(",", Common.CommonUtilities.GetUserTrusteeMemberships());
                    sqlCmd.Parameters.Add("@AssociationLevel", SqlDbType.Int).Value = Model.LevelOfAssociation;
                    if (includeUserSpecifiedResources && Model.AllowUserToAddResources)
                    {
                        XmlElement userSpecifiedList = UserProfileManager.GetProfileXml(this.Guid);
                        if (userSpecifiedList != null)
                        {
                            sqlCmd.Parameters.Add("@UserSpecifiedResources", SqlDbType.Xml).Value = userSpecifiedList.OuterXml;
                        }
                    }
                    using (SqlDataAdapter sqlDa = new SqlDataAdapter(sqlCmd))
                    {
                        // Fill loads only the first result set into a single DataTable.
                        sqlDa.Fill(lineItems);
                    }
                }

            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to get receivable line items from database", ex);
            }
            return lineItems;
        }

        /// <summary>
        /// Opens its own context and never includes user-added resources, so the count can be lower
        /// than one taken with them included.
        /// </summary>
        public int CompleteResourceCount
        {
            get
            {
                // GetContext(false) is called on every read, so each access runs the query again.
                using (Brareza.NS.ContextManagement.DatabaseContext context = Brareza.NS.ContextManagement.DatabaseContext.GetContext(false))
                {
                    return GetCompleteResourceCount(context, false);
                }
            }
        }

        /// <summary>
        /// Gets a list of resources that are new to the profile
        /// </summary>
        /// <param name="context">Database context to work from</param>
        /// <param name="includeUserSpecifiedResources">Flag indicates whether to include user specified resources from sync profile spec</param>
        /// <returns>List of all &quot;new&quot; resources from Brareza for the associated sync profile</returns>
        public DataSet GetCompleteDeltaResources(Brareza.NS.ContextManagement.DatabaseContext context, Guid processId, bool includeUserSpecifiedResources)
        {
            DataSet deltaResources = new DataSet();
            try
            {
                using (SqlCommand sqlCmd = (SqlCommand)context.CreateCommand("spBCESGetProfileResourceDeltaManifest"))
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    sqlCmd.Parameters.Add("@ProcessGuid", SqlDbType.UniqueIdentifier).Value = processId;
                    sqlCmd.Parameters.Add("@ProfileGuid", SqlDbType.UniqueIdentifier).Value = this.Guid;
                    sqlCmd.Parameters.Add("@AssociationLevel", SqlDbType.Int).Value = Model.LevelOfAssociation;
                    // Unlike the other queries, culture and trustee scope are added here without
                    // explicit sizes, so ADO.NET infers each size from the value.
                    sqlCmd.Parameters.Add("@Culture", SqlDbType.VarChar).Value = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                    sqlCmd.Parameters.Add("@TrusteeScope", SqlDbType.NVarChar).Value = string.Join(",", Common.CommonUtilities.GetUserTrusteeMemberships());
                    if (includeUserSpecifiedResources && Model.AllowUserToAddResources)
                    {
                        XmlElement userSpecifiedList = UserProfileManager.GetProfileXml(this.Guid);
                        if (userSpecifiedList != null)
                        {
                            sqlCmd.Parameters.Add("@UserSpecifiedResources", SqlDbType.Xml).Value = userSpecifiedList.OuterXml;
                        }
                    }
                    using (SqlDataAdapter sqlDa = new SqlDataAdapter(sqlCmd))
                    {
                        sqlDa.Fill(deltaResources);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to get resource manifest from database for delta synchronization", ex);
            }
            return deltaResources;
        }
        #endregion SQL queriesDbAccessProcedures

        #region SearchProvider

        /// <summary>
        /// Returns the base URL that will be used for URL's associated with this item, for example
        /// if this method returns: 'localhost/whatever' then the links to the base properties page would
        /// be (e.g.): 'localhost/whatever?entity=xxx.
        /// </summary>
        /// <param name="args">An empty hashtable, dictionary.</param>
        /// <returns>String location of the URL to redirect to when editing the profile.</returns>
        protected override string OnGetBaseUrl(Hashtable args)
        {
            // The base result is thrown away; the profile always edits through this fixed page.
            base.OnGetBaseUrl(args);

            return "/Brareza/BarcodeEssentials/Barcode/SyncProfile.aspx";
        }
        #endregion SearchProvider

        #region IItemPresentation Members
        
        /// <summary>
        /// Returns the file path of the node's image shown in the Treeview.
        /// </summary>
        /// <param name="image">This our image (Normal or Highlighted).</param>
        /// <returns>File path of the node's image.</returns>
        /// <seealso cref="Brareza.NS.ItemManagement.ManagementItem.GetTreeNodeImage(Brareza.NS.ItemManagement.TreeNodeImage)"/>
        public override string GetTreeNodeImage(TreeNodeImage image)
        {
            return "/Brareza/Images/icn20Item.gif";
        }
        #endregion IItemPresentation Members
    }
}
