using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using ValmeVel.Barcode.Common;

namespace ValmeVel.Barcode.Synchronization.Command
{
	/// <summary>
	/// Downloads the procurement line items details to HHT
	/// </summary>
	public class GetProcurementLineItems : DownloadSynchronization
	{
		#region overrides base

		protected override string CommandName
		{
			get { return "GetProcurementLineItems"; }
		}

		protected override string CommandDescription
		{
			get { return "Gets procurement line items details"; }
		}

		/// <summary>
		/// Execute the command - get the details of the requested line items
		/// </summary>
		protected override void ExecuteCommand()
		{
            // If the request has no "sync/data/ls" node, requestedNode is null and
            // GetResourceGuidsFromXml throws when it reads it.
            var requestedNode = (XmlElement)m_requestedXml.SelectSingleNode("sync/data/ls");
            IEnumerable<Guid> resourceGuids = GetResourceGuidsFromXml(requestedNode);

		    using (var dbContext = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
		    {
			    DataTable lineItems = CommonUtilities.GetProcurementLineItemDetails(dbContext, resourceGuids);
			    //Don't skip returning an empty table, so that client knows something was found
			    ResponseXml = SyncHelper.GenerateChunkedLineItemXML(lineItems);
				
				//Everything is read only, no commit is needed
		    }
		}

        private static IEnumerable<Guid> GetResourceGuidsFromXml(XmlNode resourcesNode)
        {
            var guidSet = new Set<Guid>();
                
            XmlNodeList rNodes = resourcesNode.SelectNodes("l");
            foreach (XmlElement rNode in rNodes)
            {
                // A missing or malformed guid attribute on any "l" element fails the whole
                // request; duplicate guids are collapsed by the set.
                guidSet.Add(ValidateGuidAttribute(rNode, "guid", "XmlNode [sync/data/ls/l]"));
            }

            return guidSet;
        }

		#endregion overrides base
	}
}
