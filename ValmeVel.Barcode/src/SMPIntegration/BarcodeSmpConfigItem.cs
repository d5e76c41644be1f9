/*
 * Config item holding the resource type keys used to auto-merge duplicate barcode uploads.
 * GetItemFromSMP loads it by a fixed guid. Serialization writes each key as a key element inside a
 * keys element. Loading clears the set and reads the keys back, using the default barcode key only
 * when the keys element is missing entirely. An empty keys element therefore gives an empty set,
 * and MergeDuplicates then merges nothing.
 */
using System;
using System.Xml;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using static ValmeVel.Barcode.Base.SharedData.Guids;
using ValmeVel.Barcode.Common;

namespace ValmeVel.Barcode.SMPIntegration
{
    [Serializable]
    [System.Runtime.InteropServices.Guid("9D5A8119-8EC0-4198-9584-581627F473C1")]
    public class BarcodeSmpConfigItem : Item
    {
        public static BarcodeSmpConfigItem GetItemFromSMP(ItemLoadFlags flags)
        {
            // The as-cast yields null when the loaded item is not of this type.
            return GetItem(Asstd.ConfigItemGuid, flags) as BarcodeSmpConfigItem;
        }

        Set<Guid> m_selectedRTAutoMergeKeys = new Set<Guid>();
        public Set<Guid> SelectedRTAutoMergeKeys
        {
            get
            {
                return m_selectedRTAutoMergeKeys;
            }
            // The setter copies into the existing set instead of replacing it, so a reference
            // taken earlier from the getter sees the new contents.
            set
            {
                m_selectedRTAutoMergeKeys.Clear();
                m_selectedRTAutoMergeKeys.AddRange(value);
            }
        }

        public BarcodeSmpConfigItem() : base()
        {
            CommonUtilities.ConfigureApplication();
        }

        protected override void OnToXml(XmlTextWriter itemXmlBuilder)
        {
            base.OnToXml(itemXmlBuilder);
            WriteRTMergeKeysTo(itemXmlBuilder);
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);
            SetRTMergeKeysFrom(itemNode);
        }

        private void WriteRTMergeKeysTo(XmlTextWriter itemXmlBuilder)
        {
            // The keys element is always written, even when empty, so a reload keeps an empty
            // selection instead of falling back to the default.
            itemXmlBuilder.WriteStartElement("keys");
            if (SelectedRTAutoMergeKeys.Count > 0)
            {
                foreach (var key in SelectedRTAutoMergeKeys)
                {
                    itemXmlBuilder.WriteElementString("key", key.ToString());
                }
            }
            itemXmlBuilder.WriteEndElement();
        }


        private void SetRTMergeKeysFrom(XmlNode itemNode)
        {
            SelectedRTAutoMergeKeys.Clear();

            XmlNode keys = itemNode.SelectSingleNode("keys");
            bool noValue = keys == null;
            if (noValue == false)
            {
                XmlNodeList keyList = keys.SelectNodes("key");
                foreach (XmlNode selectedKey in keyList)
                {
                    // Each key's text must parse as a guid; otherwise new Guid throws
                    // FormatException.
                    SelectedRTAutoMergeKeys.Add(new Guid(selectedKey.InnerText));
                }
            }

            else
            {
                SetToDefaultMergeByBarcode();
            }
        }

        void SetToDefaultMergeByBarcode()
        {

            SelectedRTAutoMergeKeys.Add(BarcodeSolution.BarcodeResourceTypeKey);//Default for Barcode
        }

    }  
}
