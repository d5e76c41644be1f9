/*
 * Keeps, per sync profile, a list of resource GUIDs inside one user-settings XML string stored
 * under a single settings key. Each public method loads the whole document from settings and
 * queries or edits it. The writers save the document back, so every call sees the latest saved
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValmeVel.Barcode.Base;
using Constants = ValmeVel.Barcode.SharedData.Constants;
using Brareza.NS.UI.Controls;
using System.Xml;
using ValmeVel.Barcode.Templates;
using Brareza.Common.Collections.Generic;

namespace ValmeVel.Barcode.SyncProfiles
{
    public static class UserProfileManager
    {
        /// <summary>
        /// Profile GUIDs are formatted into this XPath in Guid's default hyphenated form, the same
        /// form AddResources writes into the guid attribute, so lookups match what was stored.
        /// </summary>
        private const string USER_PROFILE_XPATH = "user/profile[@guid='{0}']";

        /// <summary>
        /// Replaces rather than appends: all profile elements with this GUID are removed first. A
        /// new one then gets one resource child per GUID, in enumeration order. An empty
        /// resourceSet leaves an empty profile element, and the method always returns true.
        /// </summary>
        public static bool AddResources(Guid profileId, IEnumerable<Guid> resourceSet)
        {
            //remove user preference
            var userDocument = LoadUserDocument();

            RemoveProfile(userDocument, profileId);

            var userNode = userDocument.SelectSingleNode("user");

            var profile = userDocument.CreateElement("profile");

            var guidAttribute = userDocument.CreateAttribute("guid");
            guidAttribute.Value = profileId.ToString();

            userNode.AppendChild(profile);

            profile.Attributes.Append(guidAttribute);

            foreach (Guid resourceId in resourceSet)
            {
                XmlElement resourceNode = userDocument.CreateElement("resource");
                resourceNode.InnerText = resourceId.ToString();
                profile.AppendChild(resourceNode);
            }

            SaveUserDocument(userDocument);

            return true;
        }


        public static bool RemoveResources(Guid profileId)
        {
            //remove user preference
            var userDocument = LoadUserDocument();

            RemoveProfile(userDocument, profileId);

            SaveUserDocument(userDocument);

            return true;
        }

        /// <summary>
        /// Returns an empty set when no profile matches; each child's text must be a GUID or new
        /// Guid throws.
        /// </summary>
        public static Set<Guid> GetResources(Guid profileId)
        {
            var resources = new Set<Guid>();

            XmlElement profile = GetProfileXml(profileId);

            if (profile != null)
            {
                foreach (XmlNode resourceNode in profile)
                {
                    resources.Add(new Guid(resourceNode.InnerText));
                }
            }

            return resources;
        }

        /// <summary>
        /// Loads a fresh document on each call, and that document is never saved, so edits to the
        /// returned element are not persisted. Returns the first match or null.
        /// </summary>
        public static XmlElement GetProfileXml(Guid profileId)
        {
            string xpath = string.Format(USER_PROFILE_XPATH, profileId);

            XmlElement profile = null;

            var userDocument = LoadUserDocument();

            if (userDocument != null)
            {
                profile = (XmlElement)userDocument.SelectSingleNode(xpath);
            }

            return profile;
        }

        /// <summary>
        /// Loads the user's cache settings xml document
        /// </summary>
        /// <returns></returns>
        private static XmlDocument LoadUserDocument()
        {
            // Null or empty settings give a new document with only a root user element. Otherwise
            // the text must be well-formed XML or LoadXml throws XmlException.
            string userCachedSettings = (string)UserSettings.LoadSettings(Constants.UserSettings.UserResourceExportListId);

            var document = new XmlDocument();

            if (string.IsNullOrEmpty(userCachedSettings))
            {
                XmlNode userNode = document.CreateElement("user");
                document.AppendChild(userNode);
            }
            else
            {
                document.LoadXml(userCachedSettings);
            }

            return document;
        }

        private static void SaveUserDocument(XmlNode userDocument)
        {
            UserSettings.SaveSettings(Constants.UserSettings.UserResourceExportListId, userDocument.OuterXml);
        }

        private static void RemoveProfile(XmlNode userDocument, Guid profileId)
        {
            // Removes every matching profile, not only the first, so duplicate entries are cleared
            // too.
            string xpath = string.Format(USER_PROFILE_XPATH, profileId.ToString());

            var allNodes = userDocument.SelectNodes(xpath);

            if (allNodes != null)
            {
                foreach (XmlNode node in allNodes)
                {
                    node.ParentNode.RemoveChild(node);
                }
            }
        }
    }
}
