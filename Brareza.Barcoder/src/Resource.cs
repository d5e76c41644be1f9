/*
 * Builds an inventory item from an XML schema stream, optionally filled in from a saved data
 * stream, and writes it back as XML. The constructor walks the schema forward-only. For each dc
 * and a element it looks up the matching element in the data document by guid and passes both,
 * with this resource as owner, to the DataClass or Association constructor. Change tracking runs
 * through m_state: name edits and modified children promote Unchanged to Modified, and ToXml calls
 * UpdateResourceState before writing the state attribute. The CopyValuesTo overloads push template
 * values onto another resource, and the ownership methods keep owner associations, ownership rows
 * and their percentages in step.
 */
namespace Brareza.Barcoder {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using FenriNor.Forms;
    using FenriNor.Data;
    using Brareza.Barcoder.Properties;

    public class Resource
    {
        #region Constants

        public static readonly Guid STATUS_RETIRED = new Guid("492c463b-afa2-4dd6-ae73-6fd2c7b0e489");

        public static readonly Guid STATUS_ACTIVE = new Guid("0a0203a5-d2b6-49f1-a53b-5ec31a89437c");

        public static readonly Guid STATUS_INSTOCK = new Guid("1c139f6c-f210-4002-90d0-4dfaf98d5fa4");

        #endregion

        #region Fields

        /// <summary>
        /// Root element name the schema stream must start with; the constructor rejects any other
        /// first node with a FormatException.
        /// </summary>
        protected const string SCHEMA_ELEMENT_NAME = "rt";

        /// <summary>
        /// Root element name of saved data, required by the constructor and written by ToXml, so
        /// saved output can be loaded back.
        /// </summary>
        protected const string DATA_ELEMENT_NAME = "r";

        protected Guid m_id = Guid.Empty;

        protected Guid m_typeId = Guid.Empty;

        /// <summary>
        /// Neither this nor m_typeName is set by the XML constructors; both come only through their
        /// setters and are carried over by Clone.
        /// </summary>
        protected Guid m_baseTypeId = Guid.Empty;

        protected string m_typeName = string.Empty;

        protected Selectable<string> m_name = new Selectable<string>();

        protected Selectable<string> m_description = new Selectable<string>();

        protected BindableDictionary<Guid, DataClass> m_dataClasses = new BindableDictionary<Guid, DataClass>();

        protected BindableDictionary<Guid, Association> m_associations = new BindableDictionary<Guid, Association>();

        /// <summary>
        /// Set by Name_ValueChanged even for New resources, whose m_state is left as New.
        /// </summary>
        public bool IsModified = false;

        /// <summary>
        /// Holds New, Modified, Unchanged or Deleted; ToXml writes it as a one-letter state
        /// attribute via GetStateString.
        /// </summary>
        protected PersistenceState m_state;

        /// <summary>
        /// Created lazily by the Owners getter.
        /// </summary>
        protected OwnerReferences m_owners;


        #endregion

        /// <summary>
        /// The quoted text is literal, so names read RecSlip followed by two-digit year, month,
        /// day, hour and minute, a hyphen and seconds; the constructor uses it for new receiving
        /// slips created without data.
        /// </summary>
        public const string ReceivingSlipNameFormat = @"'RecSlip'yyMMddHHmm-ss";

        /// <summary>
        /// Converts to UTC first (values of Unspecified kind are treated as local) and formats with
        /// the universal sortable pattern, which ends in Z.
        /// </summary>
        public static string FormatDateTimeToUTC(DateTime value) {
            return value.ToUniversalTime().ToString("u");
        }

        #region Constructors -------------------------------------------------------------------------------------------

        protected Resource() {
            // no-op
        }

        /// <summary>
        /// Sets the name directly with no ValueChanged subscription, so this assignment never marks
        /// the resource modified; callers that want tracking subscribe afterwards, as Clone does.
        /// </summary>
        protected Resource(Guid id, string name, PersistenceState state, Guid typeId, string description) {
            m_id = id;
            m_name.Value = name;
            m_typeId = typeId;
            m_description.Value = description;
            m_state = state;
        }

        public Resource(Stream schema) : this(schema, null) {
            // no-op
        }

        public Resource(Stream schema, Stream data) {
            // Load the XML resource...
            XmlDocument xmlResource = null;
            if (data != null) {
                xmlResource = new XmlDocument();
                // With no resolver, external resources referenced by the data document are not
                // fetched while loading.
                xmlResource.XmlResolver = null;
                xmlResource.Load(data);
            }
            // Parse the schema...
            var xmlSettings = new XmlReaderSettings();
            // These settings keep comments, whitespace and processing instructions from being read
            // as the first node, which must be the rt element for the check below.
            xmlSettings.IgnoreComments = true;
            xmlSettings.IgnoreWhitespace = true;
            xmlSettings.IgnoreProcessingInstructions = true;
            using (XmlReader reader = XmlReader.Create(schema, xmlSettings)) {
                // The reader only moves forward, so the schema must list name, desc, dcs and as
                // under the root in that order.
                if (reader.Read() && (reader.Name == SCHEMA_ELEMENT_NAME)) {
                    // Parse the data...
                    XmlElement xmlResourceElement = null;
                    if (xmlResource != null) {
                        xmlResourceElement = xmlResource.DocumentElement;
                        // Data must have an r root with a guid attribute; using that id means
                        // reloading saved XML keeps the same identity.
                        if ((xmlResourceElement.Name == DATA_ELEMENT_NAME) && xmlResourceElement.HasAttribute("guid")) {
                            m_id = new Guid(xmlResourceElement.Attributes["guid"].Value);
                        } else {
                            throw new ApplicationException("Invalid resource data format: \"guid\" attribute must be specified.");
                        }
                        // A missing state attribute yields an empty string, which GetStateValue
                        // maps to Unchanged.
                        m_state = GetStateValue(xmlResourceElement.GetAttribute("state"));
                    } else {
                        // Without data this is a brand-new item: a fresh id and New state, so
                        // ToXml later writes state n.
                        m_id = Guid.NewGuid();
                        m_state = PersistenceState.New;
                    }
                    // Read while the reader is still on the root element; a missing guid attribute
                    // passes null to the Guid constructor, which throws.
                    m_typeId = new Guid(reader["guid"]);

                    // Name
                    if (reader.ReadToDescendant("name")) {
                        // Saved data wins over the schema's name, and the name is assigned before
                        // the ValueChanged subscription so loading never marks the item modified.
                        if (xmlResource != null) {
                            m_name.Value = xmlResourceElement["name"].InnerText;
                        } else if (m_typeId == ResourceType.ReceivingSlip) {
                          m_name.Value = DateTime.Now.ToString(ReceivingSlipNameFormat);
                        } else {
                            // Otherwise the schema's name text is inserted into the new-asset name
                            // format.
                            m_name.Value = string.Format(Resources.Resource_NewAssetResourceName, reader.ReadString());
                        }
                        m_name.ValueChanged += Name_ValueChanged;
                    }

                    // Description
                    if (reader.ReadToNextSibling("desc")) {
                        // Description always comes from the schema, even when data is given,
                        // because ToXml never writes it; no change handler is attached to it.
                        Description.Value = reader.ReadString();
                    }

                    // Data classes...
                    XmlReader subTree;
                    XmlElement xmlDataClass;
                    if (reader.ReadToNextSibling("dcs") && reader.ReadToDescendant("dc")) {
                        do {
                            subTree = reader.ReadSubtree();
                            try {
                                // ReadSubtree leaves the outer reader on the dc element until the
                                // subtree is disposed, so its guid attribute is still readable
                                // here; when the data has no matching element, null is passed and
                                // the DataClass is built from the schema alone.
                                xmlDataClass = (xmlResource != null) ? (XmlElement) xmlResourceElement.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "dcs/dc[@guid='{0}']", reader["guid"])) : null;
                                new DataClass(this, subTree, xmlDataClass);
                            } finally {
                                // Disposing the subtree moves the outer reader past this dc
                                // element, which the ReadToNextSibling loop relies on.
                                if (subTree != null) ((IDisposable) subTree).Dispose();
                            }
                        } while (reader.ReadToNextSibling("dc"));
                    }

                    // Associations...
                    XmlElement xmlAssociation;
                    XmlReader subTreeReader;
                    if (reader.ReadToNextSibling("as") && reader.ReadToDescendant("a")) {
                        do {
                            subTreeReader = reader.ReadSubtree();
                            try {
                                // Same pairing as for data classes, matching a elements under as
                                // by guid.
                                xmlAssociation = (xmlResource != null) ? (XmlElement) xmlResourceElement.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "as/a[@guid='{0}']", reader["guid"])) : null;
                                new Association(this, subTreeReader, xmlAssociation);
                            } finally {
                                if (subTreeReader != null) ((IDisposable) subTreeReader).Dispose();
                            }
                        } while (reader.ReadToNextSibling("a"));
                    }
                } else {
                    throw new FormatException("Unable to read resource schema.");
                }
            }
        }

        #endregion

        #region Properties -----------------------------------------------------------------------------------------

        public PersistenceState State {
            get {
                return m_state;
            }
        }

        public Guid Id {
            get {
                return m_id;
            }
        }

        public Guid TypeId {
            get {
                return m_typeId;
            }
        }

        public Selectable<string> Name {
            get {
                return m_name;
            }
        }

        public Selectable<string> Description {
            get {
                return m_description;
            }
        }

        public BindableDictionary<Guid, DataClass> DataClasses {
            get {
                return m_dataClasses;
            }
        }

        public BindableDictionary<Guid, Association> Associations {
            get {
                return m_associations;
            }
        }

        public OwnerReferences Owners {
            get {
                // Created on first use with this resource as owner, then reused.
                if (m_owners == null) m_owners = new OwnerReferences(this);
                return m_owners;
            }
        }

        public string TypeName {
            get {
                return m_typeName;
            }
            set {
                m_typeName = value;
            }
        }

        public Guid BaseTypeId {
            get {
                return m_baseTypeId;
            }
            set {
                m_baseTypeId = value;
            }
        }
        #endregion

        #region Methods ------------------------------------------------------------------------------------------

        /// <summary>
        /// Builds a new Resource with the same id and state, so the copy saves as the same item.
        /// Name and description selections are not carried over; data classes and associations copy
        /// themselves onto the new owner through Copy.
        /// </summary>
        public Resource Clone() {
            var resource = new Resource(Id, Name.Value, m_state, TypeId, Description.Value);

            // Copy the properties of the resource...
            resource.m_typeName   = m_typeName;
            resource.m_baseTypeId = m_baseTypeId;
            // Subscribed after construction, so setting the name in the constructor did not mark
            // the clone modified while later edits do.
            resource.m_name.ValueChanged += resource.Name_ValueChanged;

            // Copy the data classes of the resource...
            foreach (var item in m_dataClasses) {
                item.Value.Copy(resource);
            }

            // Copy the associations of the resource...
            foreach (var item in m_associations) {
                item.Value.Copy(resource);
            }
            return resource;
        }

        /// <summary>
        /// Replace alone: targets are cleared before copying, empty template values are copied too,
        /// and missing destinations are skipped.
        /// </summary>
        public void CopyValuesTo(Resource resource) {
            CopyValuesTo(resource, ResourceCopyValueFlags.Replace);
        }

        /// <summary>
        /// Copies whatever is marked Selected on this resource into target. Flags combine bitwise:
        /// Replace clears target collections first, IgnoreEmpty skips empty values so existing
        /// entries survive, and Strict throws KeyNotFoundException when target lacks a selected
        /// data class or association.
        /// </summary>
        public void CopyValuesTo(Resource target, ResourceCopyValueFlags flags) {
            // Copy the name and description...
            if (m_name.Selected) {
                // With IgnoreEmpty, a name that is blank after trimming leaves target's name
                // unchanged.
                if ((flags & ResourceCopyValueFlags.IgnoreEmpty) == ResourceCopyValueFlags.IgnoreEmpty) {
                    if (!string.IsNullOrEmpty(m_name.Value.Trim())) {
                        target.Name.Value = m_name.Value;
                    }
                } else  {
                    target.Name.Value = m_name.Value;
                }
            }
            // The description is copied whenever it is selected, regardless of flags.
            if (m_description.Selected) {
                target.Description.Value = m_description.Value;
            }

            // Copy selected dataclasses into this resource...
            DataClass destinationDataClass;
        foreach (var sourceDataClass in DataClasses.Values) {
            if (!sourceDataClass.Selected) continue;
            // A destination entry that is missing or null is skipped unless Strict is set.
            if (!target.DataClasses.TryGetValue(sourceDataClass.Id, out destinationDataClass) || destinationDataClass == null) {
                if ((flags & ResourceCopyValueFlags.Strict) == ResourceCopyValueFlags.Strict) {
                    throw new KeyNotFoundException(String.Format("Dataclass {0} does not exist in destination resource.", sourceDataClass.Id));
                }
                continue;
            }

            // ----- Copy multi-row data class entries into this resource...
            if (sourceDataClass.IsMultiRow) {
                // Should we save this...
                if ((flags & ResourceCopyValueFlags.IgnoreEmpty) == ResourceCopyValueFlags.IgnoreEmpty && sourceDataClass.Rows.Count == 0) {
                    // Under IgnoreEmpty an empty multi-row source leaves the destination rows in
                    // place, even when Replace is also set.
                    continue;
                }
                // Should we clear the destination before copying the data over...
                if ((flags & ResourceCopyValueFlags.Replace) == ResourceCopyValueFlags.Replace) {
                    // Without Replace, Merge adds the source rows to those already there.
                    destinationDataClass.Clear();
                }
                destinationDataClass.Merge(sourceDataClass, false);
            }
            //... Copy single row data class entries into this resource...
            else {
                // Ensure the destination data class has an item to save the data to...
                if (destinationDataClass.Rows.Count == 0 && destinationDataClass.CanAddNewRow) destinationDataClass.AddRow(destinationDataClass.NewRow()); 
                // AddRow runs only when CanAddNewRow allows it; if the destination still has no
                // row, nothing is copied for this class.
                if (destinationDataClass.Rows.Count > 0) {
                    // Copy all of the columns in this dataClass that are selected. If we're using data from a template, we need to
                    // pay attention to what is in the template. If the field has the Default value, we don't copy it over since we
                    // don't want to wipe out any values that the user may have entered in the field, even if it may exist in the
                      // baseline data class.
                      bool ignoreEmpty = false;
                      // Under IgnoreEmpty a source class with no row is skipped entirely, though a
                      // row may already have been added to the destination above.
                      if ((flags & ResourceCopyValueFlags.IgnoreEmpty) == ResourceCopyValueFlags.IgnoreEmpty) {
                          ignoreEmpty = true;
                          if (sourceDataClass.Rows.Count == 0) continue;
                      }
                    if (sourceDataClass.Rows.Count > 0) {
                        DataRow templateDataClassValues = sourceDataClass.Rows[0];
                        DataRow actualDataClassValues = destinationDataClass.Rows[0];
                        foreach (DataClassColumn column in sourceDataClass.Columns) {
                            if (column.Selected) {
                                // Only row 0 of each side is used. Under IgnoreEmpty a template
                                // cell is copied only when its string form differs from the column
                                // default's: a DBNull cell with a DBNull default both print as an
                                // empty string and are skipped, while a cell holding 5 with
                                // default 0 is copied.
                                if (!ignoreEmpty || (ignoreEmpty && templateDataClassValues[column.ColumnName].ToString() != column.DefaultValue.ToString())) {
                                    //template not empty
                                    destinationDataClass.State = PersistenceState.Modified;
                                    actualDataClassValues[column.ColumnName] = templateDataClassValues[column.ColumnName];
                                }
                                
                            }
                        }
                    }
                }
            }
        }

            // ------ Copy Associations ------

            bool isReplacingOwners = false;
            // When this resource has both owner associations, they are handled as one unit. If
            // both are empty, isReplacingOwners is true and the ordinary empty rules below apply.
            // Otherwise, selecting either one selects both on this resource, so users and
            // departments are replaced together.
            if (m_associations.TryGetValue(Association.UserOwners, out Association userOwners) && 
                m_associations.TryGetValue(Association.DepartmentOwners, out Association deptOwners)) 
            {
                isReplacingOwners = userOwners.Count == 0 && deptOwners.Count == 0;
                if (!isReplacingOwners) {
                    if (userOwners.Selected || deptOwners.Selected) {
                        userOwners.Selected = deptOwners.Selected = true;
                    }
                }
            }
            {
                foreach (var sourceAssociation in m_associations.Values) {
                    if (!sourceAssociation.Selected) continue;
                    if (!target.Associations.TryGetValue(sourceAssociation.Id, out Association destinationAssociation) || destinationAssociation == null) {
                        if ((flags & ResourceCopyValueFlags.Strict) == ResourceCopyValueFlags.Strict) {
                            throw new KeyNotFoundException(string.Format("Association {0} does not exist in destination resource.", sourceAssociation.Id));
                        }
                        continue;
                    }
                    if ((flags & ResourceCopyValueFlags.Replace) == ResourceCopyValueFlags.Replace) {
                        // Under Replace the destination is cleared and refilled when the source
                        // has items, when IgnoreEmpty is off, or for an ownership association
                        // while owners are handled as a unit. Example: with two department owners
                        // and no user owners on the source, the empty user owners list still
                        // clears the target's user owners.
                        if ((sourceAssociation.IsOwnershipAssociation && !isReplacingOwners) || (sourceAssociation.Count > 0 || (flags & ResourceCopyValueFlags.IgnoreEmpty) != ResourceCopyValueFlags.IgnoreEmpty)) {
                            destinationAssociation.Clear();
                            foreach (var assignedItem in sourceAssociation) {
                                destinationAssociation.Add(assignedItem);
                            }
                        }
                    } else {
                        // Without Replace the items are merged, and Contains keeps duplicates out.
                        foreach (var assignedItem in sourceAssociation) {
                            if (!destinationAssociation.Contains(assignedItem)) {
                                destinationAssociation.Add(assignedItem);
                            }
                        }
                    }
                    // Called for every association copied here, ownership or not, in both Replace
                    // and merge modes.
                    destinationAssociation.CalculateOwnership();
                }
            }
        }

        /// <summary>
        /// Copies by explicit id lists instead of the Selected flags on data classes and
        /// associations; a null list skips that part. Strict also throws when an id is missing from
        /// this resource, and single-row columns are still filtered by column.Selected.
        /// </summary>
        public void CopyValuesTo(Resource target, ResourceCopyValueFlags flags, List<Guid> dataClassesToCopy, List<Guid> associationsToCopy, bool includeName, bool includeDescription) {
            // Copy the name and description....
            if (includeName) {
                // Copied even when empty; IgnoreEmpty does not apply to the name or description
                // here.
                target.Name.Value = m_name.Value;
            }
            if (includeDescription) {
                target.Description.Value = m_description.Value;
            }

            // Copy selected dataclasses into this resource...
            if (dataClassesToCopy != null) {
                DataClass destinationDataClass;
                foreach (var dataClassId in dataClassesToCopy) {
                    if (DataClasses.TryGetValue(dataClassId, out DataClass sourceDataClass) && sourceDataClass != null) {
                        if (!target.DataClasses.TryGetValue(dataClassId, out destinationDataClass) || destinationDataClass == null) {
                            if ((flags & ResourceCopyValueFlags.Strict) == ResourceCopyValueFlags.Strict) {
                                throw new KeyNotFoundException(string.Format("Dataclass {0} does not exist in destination resource.", sourceDataClass.Id));
                            }
                            continue;
                        }

                        // Copy multi row data class entries into this resource...
                        if (sourceDataClass.IsMultiRow) {
                            // Should we replace any existing entries...
                            if ((flags & ResourceCopyValueFlags.Replace) == ResourceCopyValueFlags.Replace) {
                                // Unlike the selection-based overload, IgnoreEmpty is not checked
                                // for multi-row classes, so with Replace an empty source clears
                                // the destination.
                                destinationDataClass.Clear();
                            }
                            destinationDataClass.Merge(sourceDataClass, false);
                        } else {
                            // Ensure the destination data class has an item to save the data to...
                            if (destinationDataClass.Rows.Count == 0 && destinationDataClass.CanAddNewRow) destinationDataClass.AddRow(destinationDataClass.NewRow());
                            if (destinationDataClass.Rows.Count > 0) {
                                // Copy all of the columns in this dataClass that are selected...
                                bool ignoreEmpty = false;
                                if ((flags & ResourceCopyValueFlags.IgnoreEmpty) == ResourceCopyValueFlags.IgnoreEmpty) {
                                    ignoreEmpty = true;
                                    if (sourceDataClass.Rows.Count == 0) continue;
                                }
                                if (sourceDataClass.Rows.Count > 0) {
                                    DataRow templateDataClassValues = sourceDataClass.Rows[0];
                                    DataRow actualDataClassValues = destinationDataClass.Rows[0];
                                    foreach (DataClassColumn column in sourceDataClass.Columns) {
                                        if (column.Selected) {
                                            // Same default-value comparison as in the
                                            // selection-based overload.
                                            if (!ignoreEmpty || (ignoreEmpty && templateDataClassValues[column.ColumnName].ToString() != column.DefaultValue.ToString())) {
                                                destinationDataClass.State = PersistenceState.Modified;
                                                actualDataClassValues[column.ColumnName] = templateDataClassValues[column.ColumnName];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    } else {
                        // Without Strict an id unknown to this resource is ignored.
                        if ((flags & ResourceCopyValueFlags.Strict) == ResourceCopyValueFlags.Strict) {
                            throw new KeyNotFoundException(string.Format("Dataclass {0} does not exist in source resource.", dataClassId));
                        }
                    }
                }
            }

            // Copy associations...
            Association destinationAssociation, sourceAssociation;
            if (associationsToCopy != null) {
                foreach (var associatonId in associationsToCopy) {
                    if (Associations.TryGetValue(associatonId, out sourceAssociation) && sourceAssociation != null) {
                        if (!target.Associations.TryGetValue(associatonId, out destinationAssociation) || destinationAssociation == null) {
                            if ((flags & ResourceCopyValueFlags.Strict) == ResourceCopyValueFlags.Strict) {
                                throw new KeyNotFoundException(string.Format("Association {0} does not exist in destination resource.", sourceAssociation.Id));
                            }
                            continue;
                        }
                        if ((flags & ResourceCopyValueFlags.Replace) == ResourceCopyValueFlags.Replace) {
                            // Ownership associations get no grouping here, and CalculateOwnership
                            // is not called on the destination.
                            if (sourceAssociation.Count > 0 || (flags & ResourceCopyValueFlags.IgnoreEmpty) != ResourceCopyValueFlags.IgnoreEmpty) {
                                destinationAssociation.Clear();
                                foreach (var assignedItem in sourceAssociation) {
                                    destinationAssociation.Add(assignedItem);
                                }
                            }
                        } else {
                            foreach (var assignedItem in sourceAssociation) {
                                if (!destinationAssociation.Contains(assignedItem)) {
                                    destinationAssociation.Add(assignedItem);
                                }
                            }
                        }
                    } else {
                        if ((flags & ResourceCopyValueFlags.Strict) == ResourceCopyValueFlags.Strict) {
                            throw new KeyNotFoundException(string.Format("Association {0} does not exist in source resource.", associatonId));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the name, the description, every multi-row class and every association as
        /// selected. For single-row classes only their columns are marked; the class's own Selected
        /// is not set here.
        /// </summary>
        public void SelectAllDataClassesAndAssociations() {
            m_name.Selected = true;
            m_description.Selected = true;
            foreach (var item in DataClasses.Values) {
                if (item.IsMultiRow) {
                    item.Selected = true;
                } else {
                    // Single row data class: select all columns...
                    foreach (DataClassColumn dataColumn in item.Columns) {
                        dataColumn.Selected = true;
                    }
                }
            }
            foreach (var item in Associations.Values) {
                item.Selected = true;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the column is not a DataClassColumn.
        /// </summary>
        public void SelectDataClassField(Guid dataClassId, string fieldId, bool value) {
            ((DataClassColumn) DataClasses[dataClassId].Columns[fieldId]).Selected = value;
        }

        public void SelectAssociation(Guid associationId, bool value) {
            Associations[associationId].Selected = value;
        }

        /// <summary>
        /// Stamps local time into the barcode class's scanned-date field; returns false when that
        /// class is absent or has no row.
        /// </summary>
        public bool UpdateLastScannedDate() {
            return SetDataClassValue<DateTime>(DataClass.ID_BARCODE, DataClass.ID_BARCODE_FIELD_SCANNEDDATE, DateTime.Now);
        }

        /// <summary>
        /// Syncs owners between an ownership data class and its association in the direction chosen
        /// by precedence, leaving percentages untouched; throws ArgumentException for any other
        /// data class.
        /// </summary>
        public void UpdateOwnershipWithoutRecalculatingPercentages(MultiStoragePropertyMasterField precedence, DataClass dataClass) {
            if (!dataClass.IsOwnershipDataClass) throw new ArgumentException("Supplied Data Class is not an ownership Data Class");

            // Determine which set of owners to base our calculations on
            Association ownersAssociation;
            // The cost-center class pairs with the CostCenter association; any other ownership
            // class uses department owners, falling back to user owners when there are no
            // departments.
            if (dataClass.Id == DataClass.ID_OWNERSHIP_COSTCENTER) {
                ownersAssociation = m_associations[Association.CostCenter];
            }
            else {
                ownersAssociation = m_associations[Association.DepartmentOwners];
                if (0 == ownersAssociation.Count) {
                    ownersAssociation = m_associations[Association.UserOwners];
                }
            }

            // If Association takes precedence, clear out the DataClass rows and fill up with the assocated items
            // NOTE: We do NO percentage calculations in this method.
            if (precedence == MultiStoragePropertyMasterField.Association) {
                // Rows are rebuilt one per associated item, each with percentage 0.0 until
                // recalculated.
                dataClass.Rows.Clear();

                DataRow row;
                foreach (ItemProxy item in ownersAssociation) {
                    row = dataClass.NewRow();
                    row[DataClass.ID_OWNERSHIP_FIELD_OWNER] = item;
                    row[DataClass.ID_OWNERSHIP_FIELD_PERCENTAGE] = 0.0;
                    dataClass.Rows.Add(row);
                }
            }
            // If the Data Class takes precedence, clear out the Association and fill up with the dataclass values
            // NOTE: We do NO percentage calculations in this method.
            else {
                ownersAssociation.Clear();
                // Reads through DefaultView, so any filter or sort on that view decides which
                // owners enter the association and in what order.
                foreach (DataRowView row in dataClass.DefaultView) {
                    ownersAssociation.Add((ItemProxy)row[DataClass.ID_OWNERSHIP_FIELD_OWNER]);
                }
            }
        }

        /// <summary>
        /// Syncs owners first, then overwrites every percentage with an even split, including
        /// percentages that came from the data class.
        /// </summary>
        public void CalculateOwnership(MultiStoragePropertyMasterField precedence, DataClass dataClass) {
            UpdateOwnershipWithoutRecalculatingPercentages(precedence, dataClass);
            SetOwnershipPercentageEvenlyBetweenOwners(dataClass);
        }

        /// <summary>
        /// Gives each row 100 divided by the row count, rounded to four places, and gives the last
        /// row whatever makes the total exactly 100. With 3 rows: 33.3333, 33.3333, then round(100
        /// - 66.6666, 4) = 33.3334. With no rows the loop does not run.
        /// </summary>
        private void SetOwnershipPercentageEvenlyBetweenOwners(DataClass dataClass) {
            // Calculate the equal percentages
            double evenPercentage = 100.0 / dataClass.Rows.Count;
            double total = 0.0;

            DataRow row;
            double percentage;
            for (int i = 0; i < dataClass.Rows.Count; i++) {
                row = dataClass.Rows[i];
                // Calculate percentage and round off to 4 decimal places
                percentage = Math.Round(evenPercentage, 4);
                // Calculate the Percentage to ensure that the sum of percentages is 100, this accounts for rounding issues
                if (i == dataClass.Rows.Count - 1) {
                    percentage = Math.Round(100.0 - total, 4);
                } else {
                    total += percentage;
                }
                row[DataClass.ID_OWNERSHIP_FIELD_PERCENTAGE] = percentage;
            }
        }

        #region Getters / Setters for well-known properties

        public string GetBarcode() {
            return GetDataClassValue<string>(DataClass.ID_BARCODE, DataClass.ID_BARCODE_FIELD_BARCODE);
        }

        public bool SetBarcode(string value) {
            // The && short-circuits: the scanned date is stamped only after the barcode was
            // stored, and true means both writes succeeded.
            return SetDataClassValue<string>(DataClass.ID_BARCODE, DataClass.ID_BARCODE_FIELD_BARCODE, value) && UpdateLastScannedDate();
        }

        public string GetSystemNumber() {
            return GetDataClassValue<string>(DataClass.ID_IDENTITY, DataClass.ID_IDENTITY_FIELD_SYSTEMNUMBER);
        }

        public bool SetSystemNumber(string value) {
            return SetDataClassValue<string>(DataClass.ID_IDENTITY, DataClass.ID_IDENTITY_FIELD_SYSTEMNUMBER, value);
        }

        public string GetSerialNumber() {
            return GetDataClassValue<string>(DataClass.ID_SERIALNUMBER, DataClass.ID_SERIALNUMBER_FIELD_SERIALNUMBER);
        }

        public bool SetSerialNumber(string value) {
            return SetDataClassValue<string>(DataClass.ID_SERIALNUMBER, DataClass.ID_SERIALNUMBER_FIELD_SERIALNUMBER, value);
        }

        /// <summary>
        /// Reads row 0 only. Returns default(T) when the class is missing, has no rows or holds
        /// DBNull; otherwise the cell is unboxed, so T must match the stored type exactly (an int
        /// cell read as long throws InvalidCastException).
        /// </summary>
        public T GetDataClassValue<T>(Guid dataClassId, string fieldName) {
            T returnValue = default(T);
            if (DataClasses.ContainsKey(dataClassId)) {
                DataClass dataClass = DataClasses[dataClassId];
                if (dataClass.Rows.Count > 0 && dataClass.Rows[0][fieldName] != DBNull.Value) {
                    returnValue = (T) dataClass.Rows[0][fieldName];
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Writes row 0 only and never adds a row, so it returns false for a class with no rows; it
        /// does not change the class's State.
        /// </summary>
        public bool SetDataClassValue<T>(Guid dataClassId, string fieldName, T value) {
            bool setDataClassValue = false;
            if (DataClasses.TryGetValue(dataClassId, out DataClass dataClass) && dataClass.Rows.Count > 0) {
                dataClass.Rows[0][fieldName] = value;
                setDataClassValue = true;
            }
            return setDataClassValue;
        }

        public Guid GetLocation() {
            return GetAssociation(Association.Location);
        }

        public Guid GetAssetStatus() {
            return GetAssociation(Association.Status);
        }

        /// <summary>
        /// Returns the Id of the association's first item, or Guid.Empty when the association is
        /// missing or empty.
        /// </summary>
        private Guid GetAssociation(Guid associationType) {
            Guid association = Guid.Empty;
            if (Associations.TryGetValue(associationType, out Association list) && list.Count > 0) {
                association = list[0].Id;
            }
            return association;
        }

        #endregion

        public static ResourceProxy GetReferencedItem(Guid id) {
            // Delegates to the application's data manager.
            return Program.DataManager.GetResource(id);
        }

        /// <summary>
        /// Calls UpdateResourceState first so the state attribute reflects modified children.
        /// Writes the same r, name, dcs and as layout the constructor reads; the name goes into
        /// CDATA and the description is not written.
        /// </summary>
        public virtual void ToXml(XmlWriter writer) {
            UpdateResourceState();

            writer.WriteStartElement(DATA_ELEMENT_NAME);
            writer.WriteAttributeString("guid", Id.ToString());
            writer.WriteAttributeString("state", GetStateString(m_state));
            writer.WriteAttributeString("type", TypeId.ToString());

            // Write name...
            writer.WriteStartElement("name");
            writer.WriteCData(Name.Value);
            writer.WriteEndElement();

            // Write data classes...
            writer.WriteStartElement("dcs");
            foreach (var item in m_dataClasses) {
                item.Value.ToXml(writer);
            }
            writer.WriteEndElement();

            // Write associations...
            writer.WriteStartElement("as");
            foreach (var item in m_associations) {
                item.Value.ToXml(writer);
            }
            writer.WriteEndElement();

            // Close resource element...
            writer.WriteEndElement();
        }

        /// <summary>
        /// Unchanged and any other value become an empty attribute.
        /// </summary>
        protected string GetStateString(PersistenceState value) {
            switch (value) {
                case PersistenceState.New:
                    return "n";
                case PersistenceState.Modified:
                    return "m";
                case PersistenceState.Deleted:
                    return "d";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Inverse of GetStateString; an empty string and unknown values read back as Unchanged.
        /// </summary>
        protected PersistenceState GetStateValue(string state) {
            switch (state) {
                case "n":
                    return PersistenceState.New;
                case "m":
                    return PersistenceState.Modified;
                case "d":
                    return PersistenceState.Deleted;
                default:
                    return PersistenceState.Unchanged;
            }
        }

        /// <summary>
        /// Only promotes Unchanged to Modified; New and Deleted are never altered. The first
        /// modified data class ends the search, and associations are checked only if no data class
        /// was modified.
        /// </summary>
        protected void UpdateResourceState() {
            // Update the resource state only if unchanged...
            if (m_state == PersistenceState.Unchanged) {
                foreach (var item in m_dataClasses) if (item.Value.State == PersistenceState.Modified) {
                        m_state = PersistenceState.Modified;
                        break;
                    }
                if (m_state == PersistenceState.Unchanged) {
                    foreach (var item in m_associations) if (item.Value.State == PersistenceState.Modified) {
                            m_state = PersistenceState.Modified;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// A New item stays New so it is still saved as new; IsModified is set in every case.
        /// </summary>
        private void Name_ValueChanged(object sender, EventArgs e) {
            if (m_state != PersistenceState.New) 
                m_state = PersistenceState.Modified;

            IsModified = true;
        }

        #endregion
    }
}
