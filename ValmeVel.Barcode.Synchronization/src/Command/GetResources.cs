using System;
using System.Xml;
using System.Linq;
using Brareza.NS.ContextManagement;
using Brareza.Common.Collections.Generic;
using System.Data;
using System.Collections.Generic;
using ValmeVel.Barcode.Synchronization.Command.Helpers;

namespace ValmeVel.Barcode.Synchronization.Command
{
	/// <summary>
	/// Downloads resource details to client
	/// </summary>
	public class GetResources : DownloadSynchronization
	{
		protected override string CommandName
		{
			get { return "GetResources"; }
		}

		protected override string CommandDescription
		{
			get { return "Get resources"; }
		}

		/// <summary>
		/// Start the DB, build a list of resource guids from the client request,
		/// run the proc that gets the resource details based on the
		/// list of guids, and add the data as XML to the
		/// response to the client.
		/// </summary>
		protected override void ExecuteCommand()
		{
		    using (var dbContext = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
		    {
			    string xmlResourceDetails;
			    try
			    {
				    //get the guids of the resources we're after from the client request
				    var resourcesNode = (XmlElement) m_requestedXml.SelectSingleNode("sync/data/rs");

				    // The "type" attribute is required; a missing "sync/data/rs" node or an
				    // invalid guid ends the command through the rollback path.
				    var resourceType = ValidateGuidAttribute(resourcesNode, "type", "XmlNode [sync/data/rs]");
				    IEnumerable<Guid> resourceGuids = GetResourceGuidsFromXml(resourcesNode);

					//Generate Asset XML
				    xmlResourceDetails = GenerateResourceXMLHelper.GenerateResourceXML(RequestedProfile, resourceType, dbContext, resourceGuids, false, "", new System.Text.StringBuilder(), m_commandContext.SessionValues, Language);
						
				    dbContext.Commit();
			    }
			    catch
			    {
				    dbContext.Rollback();
				    throw;
			    }
			    ResponseXml = xmlResourceDetails;
		    }
		}


		/// <summary>
		/// Build a list of resource guids from xml
		/// </summary>
		/// <param name="resourcesNode">Node holding the requested resource elements</param>
		private static IEnumerable<Guid> GetResourceGuidsFromXml(XmlNode resourcesNode)
        {
            var guidSet = new Set<Guid>();
            XmlNodeList rNodes = resourcesNode.SelectNodes("r");

            // Each "r" element must carry a valid guid attribute or the whole request fails; the
            // set removes repeated guids, and order is not kept.
            foreach(var guid in (from XmlElement rNode in rNodes select ValidateGuidAttribute(rNode, "guid", "XmlNode [sync/data/rs/r]")))
            {
                guidSet.Add(guid);
            }

            return guidSet;
        }
	}
}
