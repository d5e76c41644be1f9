/*
 * Holds a sync profile's settings: sets of GUIDs for users, departments, cost centres, locations,
 * purchase orders, invoices, stock rooms, targets, resource types, data classes, associations and
 * templates, plus a few flags. FromXml reads them from the config child of a given node, and ToXml
 * writes them back as one config element whose child names match the paths FromXml reads. Most
 * sets are only added to while reading, so loading into a populated model merges rather than
 * replaces. The DataClasses and Associations getters merge helper entries into their backing sets
 * on every read, so those sets grow as they are read, and what ToXml writes depends on earlier
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Brareza.Common.Collections.Generic;

using ValmeVel.Barcode.SharedData;
using ValmeVel.Barcode.Base;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.Templates;
using ValmeVel.Barcode.Common;

namespace ValmeVel.Barcode.SyncProfiles
{
    public class SyncProfileModel
    {
        /// <summary>
        ///     Constant guid for the system search view
        /// </summary>
        private const string SYSTEM_TEMPLATE_SEARCH = "b40ee27d-7b25-4960-bc9e-4e44ac0965bb";

        /// <summary>
        /// Every set starts empty except SelectedStandardTemplates, which gets every key of the
        /// helper's standard-template dictionary. A model built here without FromXml therefore
        /// selects all standard templates.
        /// </summary>
        public SyncProfileModel()
        {
            SelectedCustomTemplates = new Set<Guid>();
            SelectedStandardTemplates = new Set<Guid>();
            SelectedStandardTemplates.AddRange(SyncProfileHelper.GetAllStandardTemplates().Keys);
            ResourceTypes = new Set<Guid>();
            Targets = new Set<Guid>();
            Departments = new Set<Guid>();
            CostCenters = new Set<Guid>();
            Locations = new Set<Guid>();
            StockRooms = new Set<Guid>();
            Invoices = new Set<Guid>();
            PurchaseOrders = new Set<Guid>();
            Users = new Set<Guid>();
            UserSpecificResources = new Set<Guid>();
            // FromXml assigns AllowUserToAddResources, AutoUpdateResourceTargets and
            // LevelOfAssociation from the helper results even when the node is absent, so these
            // defaults last only until then. AutoPopulateSystemNumber keeps its value when the
            // AutoPopulate node is missing.
            AutoPopulateSystemNumber = AutoPopulate.None;
            AllowUserToAddResources = true;
            AutoUpdateResourceTargets = true;
            LevelOfAssociation = 1;
        }

        public bool AutoUpload { get; set; }
        public bool AllowUserToAddResources { get; set; }
        public bool AutoUpdateResourceTargets { get; set; }
        public int LevelOfAssociation { get; set; }
        public AutoPopulate AutoPopulateSystemNumber { get; set; }
        public Set<Guid> Users { get; set; }
        public Set<Guid> PurchaseOrders { get; set; }
        public Set<Guid> Invoices { get; set; }
        public Set<Guid> StockRooms { get; set; }
        public Set<Guid> Locations { get; set; }
        public Set<Guid> CostCenters { get; set; }
        public Set<Guid> Departments { get; set; }
        public Set<Guid> Targets { get; set; }
        public Set<Guid> ResourceTypes { get; set; }
        public Set<Guid> SelectedStandardTemplates { get; set; }
        public Set<Guid> SelectedCustomTemplates { get; set; }
        public Set<Guid> UserSpecificResources { get; set; }

        /// <summary>
        /// Saved by member name and read back with a case-sensitive Enum.Parse, so XML holding a
        /// renamed member's old name falls back to None.
        /// </summary>
        public enum AutoPopulate
        {
            None,
            BarcodeToSystemNumber,
            BarcodeHideSystemNumber,
            SystemNumberToBarcode,
        }

        /// <summary>
        /// Backing set shared by the getter, FromXml and ToXml; FromXml adds to it and ToXml writes
        /// it directly, neither going through the getter's merge.
        /// </summary>
        public Set<Guid> m_dataClasses = new Set<Guid>();

        public Set<Guid> DataClasses
        {
            // Each read mutates and returns the same set: it adds the always-downloaded classes,
            // adds the purchase-order-receiving extras when that template is selected, then
            // removes excluded classes. Additions are never undone, so the extras stay after the
            // template is deselected.
            get
            {
                //these are ones we always download.
                m_dataClasses.AddRange(SyncProfileHelper.GetAlwaysDownloadableDataClasses());

                if (SelectedStandardTemplates.Contains(SyncProfileHelper.PURCHASE_ORDER_RECEIVING_TEMPLATE))
                    m_dataClasses.AddRange(SyncProfileHelper.GetAlwaysDownloadableDataClassesForPOReceiving());

                //these are ones we shouldnt download
                m_dataClasses.RemoveRange(SyncProfileHelper.GetExcludedDataClasses());

                return m_dataClasses;
            }
            // The caller's set becomes the backing set, so the next read merges helper entries
            // into that same object.
            set { m_dataClasses = value; }
        }

        public Set<Guid> m_associations = new Set<Guid>();

        public Set<Guid> Associations
        {
            // Same merge as DataClasses but with no exclusion step, so every association added
            // from XML or the helper stays in the set.
            get
            {
                //this are ones we always download.
                m_associations.AddRange(SyncProfileHelper.GetAlwaysDownloadableAssociations());

                if (SelectedStandardTemplates.Contains(SyncProfileHelper.PURCHASE_ORDER_RECEIVING_TEMPLATE))
                    m_associations.AddRange(SyncProfileHelper.GetAlwaysDownloadableAssociationsForPOReceiving());
                return m_associations;
            }
            set
            {
                m_associations = value;
            }
        }

   

        /// <summary>
        /// Reads paths relative to itemNode. SelectedStandardTemplates is the one set cleared
        /// before reading; all other sets are added to.
        /// </summary>
        public void FromXml(XmlNode itemNode)
        {
ICollection<Guid> colGuid = null;

            // A null result means no users block; only then are users derived from the
            // usersDepartments list.
            colGuid = BarcodeXml.DeserializeGuidsFromXml(itemNode, "config/users");
            if (colGuid != null)
            {
                Users.AddRange(colGuid);
            }
            else
            {
                //another datasource may be setting the users property so we skip deseralizing that property when the node does not exist
                var usersDepartmentsPair = new Set<Guid>();
                // Each child's text must be a department GUID or new Guid throws FormatException.
                // The collected departments are expanded to their users by CommonUtilities.
                XmlNode usersDepartments = itemNode.SelectSingleNode("config/usersDepartments");
                if (usersDepartments != null)
                {
                    foreach (XmlNode userDepart in usersDepartments.ChildNodes)
                    {
                        usersDepartmentsPair.Add(new Guid(userDepart.InnerText));
                    }

                    Users.AddRange(CommonUtilities.GetUsersFromDepartments(usersDepartmentsPair));
                }
            }

            colGuid = BarcodeXml.DeserializeGuidsFromXml(itemNode, "config/departments");
            if (colGuid != null)
            {
                Departments.AddRange(colGuid);
            }

            colGuid = BarcodeXml.DeserializeGuidsFromXml(itemNode, "config/costcenters");
            if (colGuid != null)
            {
                CostCenters.AddRange(colGuid);
            }

            colGuid = BarcodeXml.DeserializeGuidsFromXml(itemNode, "config/locations");
            if (colGuid != null)
            {
                Locations.AddRange(colGuid);
            }

            colGuid = BarcodeXml.DeserializeGuidsFromXml(itemNode, "config/purchaseorders");
            if (colGuid != null)
            {
                PurchaseOrders.AddRange(colGuid);
            }

            colGuid = BarcodeXml.DeserializeGuidsFromXml(itemNode, "config/invoices");
            if (colGuid != null)
            {
                Invoices.AddRange(colGuid);
            }

            colGuid = BarcodeXml.DeserializeGuidsFromXml(itemNode, "config/stockrooms");
            if (colGuid != null)
            {
                StockRooms.AddRange(colGuid);
            }

            colGuid = BarcodeXml.DeserializeGuidsFromXml(itemNode, "config/resourceTargets");
            if (colGuid != null)
            {
                Targets.AddRange(colGuid);
            }

            colGuid = BarcodeXml.DeserializeGuidsFromXml(itemNode, "config/dataclasses");
            if (colGuid != null)
            {
                m_dataClasses.AddRange(colGuid);
            }

            // Barcode data class is added whether or not the XML lists it.
            if (!m_dataClasses.Contains(ValmeVel.Barcode.Base.SharedData.Guids.DataClass.Barcode))
            {
                m_dataClasses.Add(ValmeVel.Barcode.Base.SharedData.Guids.DataClass.Barcode);
            }

            colGuid = BarcodeXml.DeserializeGuidsFromXml(itemNode, "config/associations");
            if (colGuid != null)
            {
                m_associations.AddRange(colGuid);
            }

            colGuid = BarcodeXml.DeserializeGuidsFromXml(itemNode, "config/resourceTypes");
            if (colGuid != null)
            {
                ResourceTypes.AddRange(colGuid);
            }

            // Cleared so the constructor's all-templates default does not survive; a missing
            // availableTemplates node leaves no selection. IDs not in the helper's
            // standard-template dictionary are dropped: three listed IDs with one unknown give
            // two.
            SelectedStandardTemplates.Clear();
            XmlNode templates = itemNode.SelectSingleNode("config/availableTemplates");
            if (templates != null)
            {
                foreach (var template in templates.ChildNodes.Cast<XmlNode>().Select(node => new Guid(node.InnerText)).Where(templateId => SyncProfileHelper.GetAllStandardTemplates().ContainsKey(templateId)))
                {
                    SelectedStandardTemplates.Add(template);
                }
            }

            colGuid = BarcodeXml.DeserializeGuidsFromXml(itemNode, "config/customTemplates");
            if (colGuid != null)
            {
                SelectedCustomTemplates.AddRange(colGuid);
            }

            AllowUserToAddResources = BarcodeXml.DeserializeBoolValueFromXml(itemNode, "config/AllowUserAddResources");

            LevelOfAssociation = BarcodeXml.DeserializeIntValueFromXml(itemNode, "config/SynchronizeAssociatedResourcesLevel");

            AutoUpload = BarcodeXml.DeserializeBoolValueFromXml(itemNode, "config/AutoUpload");

            AutoUpdateResourceTargets = BarcodeXml.DeserializeBoolValueFromXml(itemNode, "config/AutoUpdateResourceTargets");

            // Enum.Parse is case-sensitive here: 'SystemNumberToBarcode' gives that member, while
            // 'systemnumbertobarcode' or empty text throws ArgumentException and becomes None.
            // Numeric text such as '2' parses to BarcodeHideSystemNumber.
            XmlNode autoPopulateSystemNumberNode = itemNode.SelectSingleNode("config/AutoPopulate");

            if (autoPopulateSystemNumberNode != null)
            {
                try
                {
                    AutoPopulateSystemNumber = (AutoPopulate)Enum.Parse(typeof(AutoPopulate), autoPopulateSystemNumberNode.InnerText);
                }
                catch (ArgumentException)
                {
                    AutoPopulateSystemNumber = AutoPopulate.None;
                }
            }
        }

        /// <summary>
        /// Writes one config element and closes it, so the caller needs an open document or parent.
        /// Users are always written as a plain users block with no usersDepartments block, so a
        /// round trip keeps the resolved users. Bools are written as True or False.
        /// </summary>
        public void ToXml(XmlWriter xmlBuilder)
        {
            xmlBuilder.WriteStartElement("config");

            BarcodeXml.WriteItemXmlBlockFromSet(xmlBuilder, Users, "users", "user");
            BarcodeXml.WriteItemXmlBlockFromSet(xmlBuilder, CostCenters, "costcenters", "costcenter");
            BarcodeXml.WriteItemXmlBlockFromSet(xmlBuilder, Locations, "locations", "location");
            BarcodeXml.WriteItemXmlBlockFromSet(xmlBuilder, Departments, "departments", "department");
            BarcodeXml.WriteItemXmlBlockFromSet(xmlBuilder, PurchaseOrders, "purchaseorders", "purchaseorder");
            BarcodeXml.WriteItemXmlBlockFromSet(xmlBuilder, Invoices, "invoices", "invoice");
            BarcodeXml.WriteItemXmlBlockFromSet(xmlBuilder, StockRooms, "stockrooms", "stockroom");
            BarcodeXml.WriteItemXmlBlockFromSet(xmlBuilder, Targets, "resourceTargets", "target");

            // Backing fields are written as they stand, so helper entries appear only if the
            // getter was read before this call.
            BarcodeXml.WriteItemXmlBlockFromSet(xmlBuilder, m_dataClasses, "dataclasses", "dataclass");
            BarcodeXml.WriteItemXmlBlockFromSet(xmlBuilder, m_associations, "associations", "association");

            BarcodeXml.WriteItemXmlBlockFromSet(xmlBuilder, ResourceTypes, "resourceTypes", "resourceType");

            BarcodeXml.WriteItemXmlBlockFromSet(xmlBuilder, SelectedStandardTemplates, "availableTemplates", "template");
            BarcodeXml.WriteItemXmlBlockFromSet(xmlBuilder, SelectedCustomTemplates, "customTemplates", "template");

            xmlBuilder.WriteElementString("SynchronizeAssociatedResourcesLevel", LevelOfAssociation.ToString());
            xmlBuilder.WriteElementString("AllowUserAddResources", AllowUserToAddResources.ToString());
            xmlBuilder.WriteElementString("AutoUpload", AutoUpload.ToString());
            xmlBuilder.WriteElementString("AutoUpdateResourceTargets", AutoUpdateResourceTargets.ToString());
            xmlBuilder.WriteElementString("AutoPopulate", AutoPopulateSystemNumber.ToString());
            xmlBuilder.WriteEndElement();
        }
    }
}
