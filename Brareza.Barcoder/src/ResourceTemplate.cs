/*
 * Builds item templates with the same schema-plus-data parsing as Resource, but from a schema
 * whose root is t. It then limits the two owner associations to one item unless the user's profile
 * allows multiple owners. Templates are the source side of Resource.CopyValuesTo, whose Selected
 * flags decide what gets copied, and CreateClone carries the name and description selections
 * along.
 */
namespace Brareza.Barcoder {
    using System;
    using System.IO;
    using System.Xml;
    using FenriNor.Forms;
    using FenriNor.Data;

    class ResourceTemplate : Resource
    {
        #region Constructors -------------------------------------------------------------------------------------------

        /// <summary>
        /// Chains to Resource's field-setting constructor, which does not subscribe to name
        /// changes.
        /// </summary>
        protected ResourceTemplate(Guid id, string name, PersistenceState state, Guid typeId, string description) : base(id, name, state, typeId, description) {
            // no-op
        }

        public ResourceTemplate(Stream schema) : this(schema, (Stream) null) {
            // no-op
        }

        /// <summary>
        /// Chains implicitly to Resource's empty constructor, so only the field initializers run
        /// before parsing. Unlike Resource, no Name_ValueChanged handler is attached, so renaming a
        /// template changes neither its state nor IsModified.
        /// </summary>
        public ResourceTemplate(Stream schema, Stream data) {
            // Load the XML resource...
            XmlDocument xmlResource = null;
            if (data != null) {
                xmlResource = new XmlDocument();
                xmlResource.XmlResolver = null;
                xmlResource.Load(data);
            }

            // Parse the schema...
            using (XmlReader reader = XmlReader.Create(schema)) {
                // Default reader settings are used, so nothing is skipped and the first node read
                // must itself be the t element; a leading comment or whitespace fails the check.
                if (reader.Read() && reader.Name == "t") {
                    // Parse the data...
                    XmlElement xmlResourceElement = null;
                    if (xmlResource != null) {
                        xmlResourceElement = xmlResource.DocumentElement;
                        if (xmlResourceElement.Name == "r" && xmlResourceElement.HasAttribute("guid")) {
                            m_id = new Guid(xmlResourceElement.Attributes["guid"].Value);
                        } else {
                            throw new ApplicationException("Invalid resource template data format: \"guid\" attribute must be specified.");
                        }
                        m_state = GetStateValue(xmlResourceElement.GetAttribute("state"));
                    } else {
                        m_id = Guid.NewGuid();
                        m_state = PersistenceState.New;
                    }
                    m_typeId = new Guid(reader["guid"]);

                    // Name
                    if (reader.ReadToDescendant("name")) {
                        if (xmlResource != null) {
                            m_name.Value = xmlResourceElement["name"].InnerText;
                        } else {
                            // Without data the schema's name text is used as is, unlike Resource,
                            // which formats it.
                            m_name.Value = reader.ReadString();
                        }
                    }

                    // Description
                    if (reader.ReadToNextSibling("desc")) {
                        Description.Value = reader.ReadString();
                    }

                    // Data classes...
                    if (reader.ReadToNextSibling("dcs") && reader.ReadToDescendant("dc")) {
                        do {
                            XmlReader subtree = reader.ReadSubtree();
                            try {
                                // Same guid lookup as in Resource, pairing each schema dc with its
                                // saved element or with null.
                                XmlElement xmlDataClass = (xmlResource != null) ? (XmlElement) xmlResourceElement.SelectSingleNode(string.Format("dcs/dc[@guid='{0}']", reader["guid"])) : null;
                                new DataClass(this, subtree, xmlDataClass);
                            } finally {
                                if (subtree != null) ((IDisposable) subtree).Dispose();
                            }
                        } while (reader.ReadToNextSibling("dc"));
                    }

                    // Associations...
                    if (reader.ReadToNextSibling("as") && reader.ReadToDescendant("a")) {
                        do {
                            XmlReader subtree = reader.ReadSubtree();
                            try {
                                XmlElement xmlAssociation = (xmlResource != null) ? (XmlElement) xmlResourceElement.SelectSingleNode(string.Format("as/a[@guid='{0}']", reader["guid"])) : null;
                                new Association(this, subtree, xmlAssociation);
                            } finally {
                                if (subtree != null) ((IDisposable) subtree).Dispose();
                            }
                        } while (reader.ReadToNextSibling("a"));
                    }
                } else {
                    throw new FormatException("Unable to read resource template schema.");
                }
            }

            // Privilege restrictions...
            bool allowMultiOwners = Program.Profile.HasPermission(Profile.AllowMultiOwners);
            // Runs after parsing, so the limits apply whether the template came from the schema
            // alone or with data; MaxItems becomes -1 when the profile grants AllowMultiOwners,
            // otherwise 1.
            if (m_associations.TryGetValue(Association.UserOwners, out Association association)) {
                association.MaxItems = (allowMultiOwners) ? -1 : 1;
            }
            if (m_associations.TryGetValue(Association.DepartmentOwners, out association)) {
                association.MaxItems = (allowMultiOwners) ? -1 : 1;
            }
        }

        #endregion

        #region Methods ------------------------------------------------------------------------------------------

        /// <summary>
        /// Keeps the same id and state as this template; unlike Resource.Clone it copies the name
        /// and description Selected flags, but not TypeName or BaseTypeId.
        /// </summary>
        public ResourceTemplate CreateClone() {
            var resourceTemplate = new ResourceTemplate(Id, Name.Value, m_state, TypeId, Description.Value);

            // Make sure to copy the name and description selections...
            resourceTemplate.Name.Selected = Name.Selected;
            resourceTemplate.Description.Selected = Description.Selected;

            // Copy the data classes of the resource...
            foreach (var item in m_dataClasses) {
                item.Value.Copy(resourceTemplate);
            }

            // Copy the associations of the resource...
            foreach (var item in m_associations) {
                item.Value.Copy(resourceTemplate);
            }
            return resourceTemplate;
        }

        /// <summary>
        /// Adds nothing to Resource.ToXml, so templates save under the same r root the constructor
        /// expects in data.
        /// </summary>
        public override void ToXml(XmlWriter writer) {
            base.ToXml(writer);
        }

        #endregion
    }
}
