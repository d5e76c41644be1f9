/*
 * Sends the device an alphabetical list of synchronization profiles as plain XML without chunk
 * encoding. GetProfileDB copies each profile item's name and guid into a two-column DataTable.
 * ExecuteCommand turns each row into a "profile" element under a "profiles" root and then commits.
 * ResponseXml is assigned only after the commit succeeds; on any failure the context is rolled
 * back and the exception is rethrown.
 */
using System;
using System.Data;
using System.Xml;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using System.Linq;
using ValmeVel.Barcode.SyncProfiles;

namespace ValmeVel.Barcode.Synchronization.Command
{
	/// <summary>
	/// Downloads the list of the profiles to the device
	/// </summary>
	public class GetProfileList : SynchronizationCommandBase
	{
		protected override string CommandName
		{
			get { return "GetProfileList"; }
		}
		
		protected override string CommandDescription
		{
			get { return "Get profile list"; }
		}


		#region overrides base
		/// <summary>
		/// Get the profile list and save it in responseXML
		/// </summary>
		protected override void ExecuteCommand()
		{
		    using (var dbContext = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
		    {
			    string responseXml;
			    try
			    {
				    //Build up the Profile XML structure
				    var profilesDoc = new XmlDocument();
				    XmlElement xProfiles = profilesDoc.CreateElement("profiles");
				    profilesDoc.AppendChild(xProfiles);

				    DataTable dtProfiles = GetProfileDB();

				    // With zero profiles the root stays empty, and an empty profiles element is
				    // still returned.
				    if (dtProfiles.Rows.Count > 0)
				    {
					    // The empty filter selects every row, sorted by name; for profiles Zeta
					    // and Alpha, Alpha's element is appended first.
					    foreach (DataRow drProfile in dtProfiles.Select("", "Name ASC"))
					    {
						    var xProfile = profilesDoc.CreateElement("profile");
						    xProfile.AppendChild(profilesDoc.CreateCDataSection(drProfile ["Name"].ToString()));
						    xProfiles.AppendChild(xProfile);

						    var attGuid = profilesDoc.CreateAttribute("guid");
						    // The column is typed Guid, so the attribute holds the standard
						    // hyphenated guid text.
						    attGuid.Value = drProfile ["ChildItemGuid"].ToString();
						    xProfile.Attributes.Append(attGuid);
					    }
				    }

				    responseXml = profilesDoc.OuterXml;
				    dbContext.Commit();
			    }
			    catch
			    {
				    dbContext.Rollback();
				    throw;
			    }
			    ResponseXml = responseXml;
		    }
		}

		#endregion overrides base

		#region Private methods

		private DataTable GetProfileDB()
        {
            try
            {
                DataTable profilesDT = new DataTable();
                profilesDT.Columns.Add("Name", typeof (String));
                profilesDT.Columns.Add("ChildItemGuid",typeof(Guid));

                foreach (Item profile in SyncProfileManager.GetProfileList())
                {
					profilesDT.Rows.Add(profile.Name, profile.Guid);
                }
                return profilesDT;
            }
            catch (Exception ex)
            {
                // Wraps any failure from the profile manager or from building the table;
                // ExecuteCommand then rolls back and rethrows this ApplicationException.
                throw new ApplicationException("Failed to get list of Synchronization Profiles from database.", ex);
            }
        }
		#endregion Private methods
	}
}
