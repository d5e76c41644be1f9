/*
 * Parses an uploaded audit chunk and passes it to a subclass one item at a time.
 * ExecuteChunkedCommand first checks that the root audit element's type attribute equals the
 * subclass's AuditType. For each item element it then validates the date and val attributes and
 * stores them, with the node itself, in the shared fields m_date, m_val and m_itemNode. Only after
 * that does it call ExecuteAuditCommand, which reads those fields and any further attributes of
 * the node.
 */
using System;
using System.Xml;

using ValmeVel.Barcode.Common;
using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.Base.Utilities;
using ValmeVel.Barcode.Base.CodeQuality;

namespace ValmeVel.Barcode.Synchronization.Command
{
    public abstract class UploadAuditSynchronization : ChunkedUploadCommand
    {
        protected DateTime m_date = DateTime.Now;
        protected string m_val = String.Empty;

        private XmlNode m_auditNode;
        private XmlNodeList m_itemsNodeList;

        protected XmlNode m_itemNode;

        /// <summary>
        /// Compared case-sensitively with the audit element's type attribute, for example "rfid" or
        /// "unknown".
        /// </summary>
        protected abstract string AuditType {get;}

        #region Command call

        protected override void ExecuteChunkedCommand()
        {
            m_auditNode = m_requestedXml.SelectSingleNode("audit");
            
            if (m_auditNode == null)
            {
                throw new ApplicationException("XmlNode [audit] not found");
            }

            string invalidAttribute = BarcodeXml.IsAttributeValid(m_auditNode, "type", BarcodeXmlAttributeType.String);
            if (!String.IsNullOrEmpty(invalidAttribute))
            {
                throw new ApplicationException("XmlNode [audit], " + invalidAttribute);
            }
            String sType = ((XmlElement)m_auditNode).GetAttribute("type");
            if(sType!=AuditType)
            {
                throw new ApplicationException("XmlAttribute [audit] audit type mismatch, expecting \""+AuditType+"\"" + invalidAttribute);
            }

            m_itemsNodeList = m_auditNode.SelectNodes("item");
            // Items are handled in document order. An invalid attribute throws at that item, after
            // the earlier items have already gone through ExecuteAuditCommand. If there are no
            // item elements, the hook is never called.
            foreach (XmlNode itemNode in m_itemsNodeList)
            {
                m_itemNode = itemNode;

                invalidAttribute = BarcodeXml.IsAttributeValid(itemNode, "date", BarcodeXmlAttributeType.Date);
                if (!String.IsNullOrEmpty(invalidAttribute))
                    throw new ApplicationException("XmlNode [audit], " + invalidAttribute);
                m_date = CommonUtilities.GetDateTime(((XmlElement)itemNode).GetAttribute("date"));

                invalidAttribute = BarcodeXml.IsAttributeValid(itemNode, "val", BarcodeXmlAttributeType.String);
                if (!String.IsNullOrEmpty(invalidAttribute))
                    throw new ApplicationException("XmlNode [audit], " + invalidAttribute);
                m_val = ((XmlElement)itemNode).GetAttribute("val");

                ExecuteAuditCommand();
            }
        }

        protected abstract void ExecuteAuditCommand();

        #endregion
    }
}
