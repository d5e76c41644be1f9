using System;
using System.Xml;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.Resource;
using Association = ValmeVel.Barcode.Base.SharedData.Guids.Association;
using DataClass = ValmeVel.Barcode.Base.SharedData.Guids.DataClass;
using SyncProfilePermission = ValmeVel.Barcode.Base.SharedData.Guids.SyncProfilePermission;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SyncProfiles;
using System.Data;
using Brareza.NS;

namespace ValmeVel.Barcode.Synchronization.Command
{
	/// <summary>
	/// Downloads the permission list to client
	/// </summary>
	public class GetPermissions : DownloadSynchronization
	{

	    #region overrides base

		protected override string CommandName
		{
			get { return "GetPermissions"; }
		}

		protected override string CommandDescription
		{
			get { return "Get permisssion list"; }
		}

        /// <summary>
        /// Execute the command - get's the permission list and saves it to the response.
        /// </summary>
        protected override void ExecuteCommand()
        {
            using (var dbContext = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
            {
                string responseXml;
                try
                {
                    // RequestedProfile is read once and reused for every permission check below.
                    BarcodeSyncProfile profile = RequestedProfile;

                    XmlDocument doc = new XmlDocument();
                    //the format of the permissions node is going to look like
                    //<permissions>
                    //    <allow guid="guidstring1"/>
                    //    <allow guid="guidstring2"/>
                    //    <autopopulate field="SystemNumber" value="..."/>
                    //</permissions>
                    XmlElement permissionsNode = doc.CreateElement("permissions");
                    doc.AppendChild(permissionsNode);

                    //if the new asset template is selected, we'll allow the hand-held device to use
                    //that feature
                    if (profile.Model.SelectedStandardTemplates.Contains(SyncProfileHelper.NEW_ASSET_TEMPLATE))
                    {
                        XmlElement guidNode = doc.CreateElement("allow");
                        guidNode.SetAttribute("guid", SyncProfileHelper.NEW_ASSET_TEMPLATE.ToString());
                        permissionsNode.AppendChild(guidNode);
                    }
                    if (profile.Model.DataClasses.Contains(DataClass.CostCenterOwnership))
                    {
                        XmlElement guidNode = doc.CreateElement("allow");
                        guidNode.SetAttribute("guid", DataClass.CostCenterOwnership.ToString());
                        permissionsNode.AppendChild(guidNode);
                    }
                    if (profile.Model.DataClasses.Contains(DataClass.OwnershipDetails))
                    {
                        XmlElement guidNode = doc.CreateElement("allow");
                        guidNode.SetAttribute("guid", DataClass.OwnershipDetails.ToString());
                        permissionsNode.AppendChild(guidNode);
                    }
                    //Check if we can use multiselect on User Owner
                    //we want to allow multiselect only if the maximum cardinality is unlimited (-1)
                    if (
                        ((ResourceAssociationType) Item.GetItem(Association.AssetUserOwner)).MaximumCardinality == -1)
                    {
                        XmlElement guidNode = doc.CreateElement("allow");
                        guidNode.SetAttribute("guid", SyncProfilePermission.AssetUserOwnerMultiSelect.ToString());
                        permissionsNode.AppendChild(guidNode);
                    }

                    // The autopopulate element is always written, carrying the profile's flag as a
                    // Boolean string such as "True" or "False".
                    XmlElement autoPopSerial = doc.CreateElement("autopopulate");
                    autoPopSerial.SetAttribute("field", "SystemNumber");
                    autoPopSerial.SetAttribute("value", profile.Model.AutoPopulateSystemNumber.ToString());
                    permissionsNode.AppendChild(autoPopSerial);

                    responseXml = doc.OuterXml;
                    // Nothing is written here, but the context is still committed so it is closed
                    // explicitly on success.
                    dbContext.Commit();
                }
                catch
                {
                    dbContext.Rollback();
                    throw;
                }
                // ResponseXml is assigned only after a successful commit, so a failure never
                // leaves a partial response.
                ResponseXml = responseXml;
            }
        }

	    #endregion overrides base
    }
}
