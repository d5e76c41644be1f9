using System;
using System.Data;
using System.Xml;
using Brareza.NS.ContextManagement;
using static ValmeVel.Barcode.Base.SharedData.Guids;
using ValmeVel.Barcode.SMPIntegration;

namespace ValmeVel.Barcode.Synchronization.Command
{
	/// <summary>
	/// Downloads the receivable PO and Invoice line items to
	/// HHT.
	/// </summary>
	public class GetProcurementManifest : DownloadSynchronization
	{
		#region overrides base

		protected override string CommandName
		{
			get { return "GetProcurementManifest"; }
		}

		protected override string CommandDescription
		{
			get { return "Get receivable PO or Invoice line items"; }
		}

		/// <summary>
		/// Execute the command - list the receivable line items by type
		/// </summary>
		protected override void ExecuteCommand()
		{
		    using (var dbContext = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
		    {
			    string responseXml;
			    try
			    {
				    BarcodeSyncProfile profile = RequestedProfile;
					
				    var doc = new XmlDocument();
				    //the format of the permissions node is going to look like
				    //<p>
                    //    <t guid="purchase guid">
                    //        <l guid="lineItem guid"/>
                    //        <l guid="lineItem guid"/>
                    //    </t>
                    //    <t guid="invoice guid">
                    //        <l guid="lineItem guid"/>
                    //        <l guid="lineItem guid"/>
                    //    </t>
				    //</p>
				    XmlElement permissionsNode = doc.CreateElement("p");
				    doc.AppendChild(permissionsNode);

					// When procurement is unavailable the response is an empty "p" element with no
					// type buckets.
					if(SMPEnvironment.IsProcurementFeatureAvailable())
					{
						XmlElement purchaseNode = doc.CreateElement("t");
						purchaseNode.SetAttribute("guid", ResourceType.Purchase.ToString());
						permissionsNode.AppendChild(purchaseNode);
						XmlElement invoiceNode = doc.CreateElement("t");
						invoiceNode.SetAttribute("guid", ResourceType.Invoice.ToString());
						permissionsNode.AppendChild(invoiceNode);
						
						//Load all receivable line items of both types in one go
						DataTable allLineItems = profile.GetReceivableLineItems(dbContext, true);

						foreach (DataRow drLineItem in allLineItems.Rows)
						{
							//Create the line item node
							XmlElement lineItemNode = doc.CreateElement("l");
							// LineItemId is written with ToString, so the device receives whatever
							// text the column holds.
							lineItemNode.SetAttribute("guid", drLineItem["LineItemId"].ToString());
							
							//Check if it's a PO or Invoice and move it to the correct bucket
							if((Guid)drLineItem["Type"] == ResourceType.Purchase)
							{
								purchaseNode.AppendChild(lineItemNode);
							}
							else
							{
								invoiceNode.AppendChild(lineItemNode);
							}
						}
				    }

				    responseXml = Chunk.Encode(doc.OuterXml);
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
	}
}
