/*
 * Turns the server's XML description of one data class (its GUID, row limit, name, description and
 * column list) plus optional row data into a DataTable, and writes the device's changes back as a
 * "dc" element of "r" rows and "c" cells. The schema constructor does the work in a fixed order:
 * it parses the columns, then loads rows or adds one default row, then accepts all rows, and only
 * then attaches change handlers, so loading never counts as an edit. After that, any row or cell
 * edit goes through SetModified, which sets this class's state and also flags the owning Resource
 * as modified. ToXml chooses the "state" attribute from that state, or from the resource's
 * ownership associations for the two ownership classes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Xml;
using FenriNor;
using FenriNor.Data;
using System.Collections.Generic;

namespace Brareza.Barcoder
{
	// Class representing a data class for a Service Now resource
	// Based on the DataTable class - contains rows as well as columns
	public class DataClass : DataTable, INotifyPropertyChanged
	{
		/// <summary>
		/// Maps the lowercase SQL type names found in a column's "type" attribute to CLR types.
		/// Only columns without a StaticList or ForeignKey control use it, and a name missing from
		/// the map makes the lookup in ParsePresentation throw KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<string, Type> s_typeMapping = new Dictionary<string, Type>();
		private Resource m_resource;
		/// <summary>
		/// Stays Guid.Empty until the schema constructor or Copy sets it, and the schema
		/// constructor also uses the same GUID string as TableName.
		/// </summary>
		private Guid m_id = Guid.Empty;
		private string m_caption = "";
		private string m_description = "";
		/// <summary>
		/// Holds the raw "max" attribute, or -1 when it is absent; MaxRows treats every value below
		/// 1 as unlimited.
		/// </summary>
		private int m_maxRows;
		/// <summary>
		/// Set from the data's "state" attribute when loading, switched to Modified by SetModified,
		/// and read by ToXml to choose the dc state.
		/// </summary>
		private PersistenceState m_state;
		/// <summary>
		/// Only read by Selected for multi-row classes.
		/// </summary>
		private bool m_selected;

		#region Data Class GUIDs

		// Hardcoded data class GUIDS
		// (to be used in the web service and maybe the UI)

		// Common-Info
		public static readonly Guid ID_IDENTITY = new Guid("cfbb6c2e-5240-4cf5-a764-868a44df708b");
		public static readonly Guid ID_BARCODE = new Guid("304d685b-9f1a-47c8-bc94-ea9dd69634b3");
		public static readonly Guid ID_MANUFACTURER = new Guid("b9d54fd2-0863-4aa9-9909-ad2fab9bdaec");
		public static readonly Guid ID_SERIALNUMBER = new Guid("b33eb7e3-611f-406d-a7b5-897ec470048d");
		public static readonly Guid ID_COMMENT = new Guid("3cf98cb3-07b7-4ea8-aa4c-175205d921d5");

		// Installation
		public static readonly Guid ID_OWNERSHIP_COSTCENTER = new Guid("4aafad02-4ef3-48ef-82e6-6822a82f8da5");
		public static readonly Guid ID_OWNERSHIP_DETAILS = new Guid("0cd0318b-ad51-4d38-8ea3-2612d12189de");

		// Financial
		public static readonly Guid ID_LINE_ITEMS = new Guid("f4f83fb4-cf1d-4eda-a91a-c24ac20b2c19");
		public static readonly Guid ID_CREATABLE_CATALOG_ITEM_DETAILS = new Guid("8f34d272-eb3c-4d1c-abe7-d349032b6905");
		public static readonly Guid ID_RECEIVING_SLIP_DETAILS = new Guid("d546ed5b-9dce-4cfa-a865-806ae839f3e8");
		public static readonly Guid ID_RECEIVED_LINE_ITEMS = new Guid("e8a94b54-e2a5-4c88-be78-d1d750c031a5");
		public static readonly Guid ID_PARENT_LINES = new Guid("5a191d19-538f-4ae0-8805-9595e7b0fd76");
		public static readonly Guid ID_COST_ITEMS = new Guid("60b43197-35f3-45a3-a8a7-999370cbd1b9");
		public static readonly Guid ID_CI_TYPE_DEFAULTVALUE = new Guid("c540682f-eaae-4b7f-b188-d61757cb931f");
		public static readonly Guid ID_CI_ACCOUNTING_CODE_DEFAULTVALUE = new Guid("c0e13580-6866-401f-805b-42b9eae423b2");
		/// <summary>
		/// A literal status value rather than a GUID, grouped with the cost-item identifiers.
		/// </summary>
		public static readonly String ID_CI_STATUS_DEFAULTVALUE = "Incurred";
		
		#endregion

		#region Field Identifiers

		// Common-Info:

		public static readonly String ID_IDENTITY_FIELD_SYSTEMNUMBER = "c1";

		/// <summary>
		/// The same column names recur across data classes (for example "c1"), so a field is
		/// identified by its data class GUID plus this name. The name is compared with ColumnName,
		/// which ParsePresentation takes from the schema's "sname" attribute and which is the "id"
		/// of a "c" element in both directions.
		/// </summary>
		public static readonly String ID_BARCODE_FIELD_BARCODE = "c1";
		public static readonly String ID_BARCODE_FIELD_SCANNEDDATE = "c2";

		public static readonly String ID_MANUFACTURER_FIELD_MANUFACTURER = "c1";
		public static readonly String ID_MANUFACTURER_FIELD_MODEL = "c2";

		public static readonly String ID_SERIALNUMBER_FIELD_SERIALNUMBER = "c1";

		public static readonly String ID_COMMENT_FIELD_COMMENT = "c1";

		// Installation:

		public static readonly String ID_OWNERSHIP_FIELD_OWNER = "c1";
		public static readonly String ID_OWNERSHIP_FIELD_PERCENTAGE = "c2";

		// Financial:

		public static readonly String ID_LI_CATALOG_ITEM = "c1";
		public static readonly String ID_LI_DISPLAY_NAME = "c2";
		public static readonly String ID_LI_DESC = "c3";
		public static readonly String ID_LI_UNIT_COST = "c5";
		public static readonly String ID_LI_TAX_AMOUNT = "c6";
		public static readonly String ID_LI_LINE_ITEM_ID = "c7";
		public static readonly String ID_LI_OWNER = "c8";
		public static readonly String ID_LI_CURRENCY = "c9";
		public static readonly String ID_LI_EXRATE = "c10";

		public static readonly String ID_CCID_RESOURCE_TYPE = "c1";

		public static readonly String ID_RSD_RECEIVING_SLIP_NUMBER = "c1";

		public static readonly String ID_RLI_CATALOG_ITEM = "c1";
		public static readonly String ID_RLI_DISPLAY_NAME = "c2";
		public static readonly String ID_RLI_DESCRIPTION = "c3";
		public static readonly String ID_RLI_QUANTITY = "c4";
		public static readonly String ID_RLI_UNIT_COST = "c5";
		public static readonly String ID_RLI_TAX_AMOUNT = "c6";
		public static readonly String ID_RLI_LINE_ITEM_ID = "c7";
		public static readonly String ID_RLI_OWNER = "c8";
		public static readonly String ID_RLI_ASSOCIATED_RESOURCE = "c9";
		public static readonly String ID_RLI_CURRENCYGUID = "c10";
		public static readonly String ID_RLI_EXCHANGERATE = "c11";

		public static readonly String ID_PL_PARENT_LINE_ITEM_ID = "c1";
		public static readonly String ID_PL_CHILD_LINE_ITEM_ID = "c2";

		public static readonly String ID_CI_TYPE = "c1";
		public static readonly String ID_CI_ACCOUNTING_CODE = "c2";
		public static readonly String ID_CI_DATE = "c3";
		public static readonly String ID_CI_AMOUNT = "c4";
		public static readonly String ID_CI_STATUS = "c5";
		public static readonly String ID_CI_DESCRIPTION = "c6";
		public static readonly String ID_CI_PURCHASE_ORDER = "c7";
		public static readonly String ID_CI_CURRENCYGUID = "c8";
		public static readonly String ID_CI_EXCHANGERATE = "c9";

		#endregion

		/// <summary>
		/// Name of the extra bool column placed first in ownership classes; FormatDataClassRow
		/// skips it, so it never appears in the XML sent to the server.
		/// </summary>
		public static readonly string SELECTION_COLUMN_NAME = "_";

		/// <summary>
		/// Runs once before any DataClass is used, so the mapping is always filled before
		/// ParsePresentation looks up a type.
		/// </summary>
		static DataClass()
		{
			s_typeMapping.Add("bigint", typeof(long));
			s_typeMapping.Add("varbinary", typeof(byte[]));
			s_typeMapping.Add("bit", typeof(bool));
			s_typeMapping.Add("char", typeof(string));
			s_typeMapping.Add("date", typeof(DateTime));                // not used
			s_typeMapping.Add("datetime", typeof(DateTime));
			s_typeMapping.Add("decimal", typeof(decimal));
			s_typeMapping.Add("float", typeof(double));
			s_typeMapping.Add("int", typeof(int));
			s_typeMapping.Add("money", typeof(decimal));
			s_typeMapping.Add("nchar", typeof(string));
			s_typeMapping.Add("ntext", typeof(string));
			s_typeMapping.Add("nvarchar", typeof(string));
			s_typeMapping.Add("real", typeof(float));
			s_typeMapping.Add("timestamp", typeof(byte[]));     // not used
			s_typeMapping.Add("tinyint", typeof(byte));
			s_typeMapping.Add("uniqueidentifier", typeof(Guid));
			s_typeMapping.Add("varchar", typeof(string));
		}

		/// <summary>
		/// Leaves Id empty and Resource null; base.Copy in Copy creates the new table of the
		/// derived type through a parameterless constructor, and Copy fills in the fields
		/// afterwards.
		/// </summary>
		public DataClass()
		{
		}

		/// <summary>
		/// With no data, a single-row, non-ownership class gets one default row and every other
		/// class starts with no rows.
		/// </summary>
		public DataClass(Resource resource, XmlReader schema)
            : this(resource, schema, null)
		{
		}

		/// <summary>
		/// The reader must be just before a "dc" element. If Read returns false, nothing is set and
		/// the table stays empty with an empty Id.
		/// </summary>
		public DataClass(Resource resource, XmlReader schema, XmlElement data)
		{
			if (schema.Read())
			{
				m_resource = resource;
				// The "guid" attribute is required; if it is missing or malformed, new Guid throws
				// before the class is named or registered with the resource.
				m_id = new Guid(schema["guid"]);
				// For example, max="1" makes the class single-row, a missing max gives -1
				// (unlimited), and max="5" allows five rows.
				m_maxRows = string.IsNullOrEmpty(schema["max"]) ? -1 : Convert.ToInt32(schema["max"]);

				// we need to name the table according to its GUID
				this.TableName = schema["guid"];

				// also we register the data class with the resource
				m_resource.DataClasses.Add(this.Id, this);			

				// The name, desc and cs children are found by forward sibling moves, so they must
				// appear in that order. A search that fails leaves the reader past those siblings,
				// and the later searches cannot go back to find them.
				if (schema.ReadToDescendant("name"))
				{
					m_caption = schema.ReadString();
				}

				if (schema.ReadToNextSibling("desc"))
				{
					m_description = schema.ReadString();
				}

				if (schema.ReadToNextSibling("cs"))
				{				
					// rows that require selection (e.g. ownership) should have a selection column at the beginning
					if (IsOwnershipDataClass)
					{
						// Added before ParsePresentation runs, so the selection column always has
						// ordinal 0 and the schema's columns follow it.
						DataClassColumn colSelection = new DataClassColumn();

						colSelection.ColumnName = SELECTION_COLUMN_NAME;
						colSelection.DataType = typeof(bool);
						colSelection.AllowDBNull = false;
						colSelection.DefaultValue = 0;

						Columns.Add(colSelection);
					}

                    // ReadSubtree limits ParsePresentation to the cs element, and disposing the
                    // subtree reader leaves the outer reader on the end of cs, ready for the next
                    // step.
                    using (XmlReader cols = schema.ReadSubtree())
                        ParsePresentation(cols);
				}

				// Rows are loaded only when the data element has at least one "r" child; otherwise
				// a single-row class gets a default row as below.
				if (data != null && data.SelectNodes("r").Count > 0)
				{
					// A data state of "n" or "m" makes the class Modified, so ToXml writes it with
					// state "m"; any other or missing value gives Unchanged. The AcceptChanges
					// call below resets row states only, not this field.
					switch (data.GetAttribute("state"))
					{
                        case "n":
                        case "m":
							State = PersistenceState.Modified;
							break;
						default:
							State = PersistenceState.Unchanged;
							break;
					}

					foreach (XmlNode node in data.SelectNodes("r"))
					{
						DataRow row = ParseDataRow((XmlElement)node);
						this.AddRow(row);
					}
				}
				else if (!IsOwnershipDataClass && !IsMultiRow) // in this case we need to generate an empty row
				{
					// NewRow fills each cell from its column default, so a single-row class always
					// has Rows[0], which ToXml reads for such classes.
					DataRow row = NewRow();
					this.AddRow(row);
				}

				// Marks all loaded rows Unchanged before the handlers are attached, so neither
				// loading nor accepting calls SetModified.
				AcceptChanges();
				
				// Add handlers for change events after all rows are accepted
				EnableChangeEvents();

				// Moves the shared reader on to the next "dc" element, or to the end of the input
				// if there is none.
				schema.ReadToFollowing("dc");
			}

		}

		public Guid Id
		{
			get { return m_id; }
			protected set { m_id = value; }
		}

		public string Caption
		{
			get { return m_caption; }
			set { m_caption = value; }
		}

		public Resource Resource
		{
			get { return m_resource; }
		}

		public int MaxRows
		{
			// Example: a missing max (-1) or max="0" gives Int32.MaxValue, while max="3" gives 3.
			get { return m_maxRows >= 1 ? m_maxRows : Int32.MaxValue; }
			set { m_maxRows = value; }
		}

		public bool IsMultiRow
		{
			// Only a stored value of exactly 1 is single-row; -1 (unlimited) and 0 both count as
			// multi-row.
			get { return m_maxRows != 1; }
		}

		public string Description
		{
			get { return m_description; }
			set { m_description = value; }
		}

		public PersistenceState State
		{
			get { return m_state; }
			set { m_state = value; }
		}

		public bool CanAddNewRow
		{
			// Example: with MaxRows 1 and one row present, this gives false.
			get { return (Rows.Count < MaxRows); }
		}

		public bool HasRows
		{
			get { return (Rows.Count > 0); }
		}

        // all data classes have one invisible column that is used for multiselection 
        // we define select row as a row which has this column set to true in case of multirow.
		// in case of single valued data classes we want to accept true if any of the hidden column has been selected.
		public bool Selected
		{
			get {
				if ( this.IsMultiRow ) {
					return m_selected;
				}
			
				foreach (DataClassColumn column in this.Columns ) {
					if ( column.Selected ) {
						return true;
					}
				}
				
				return false;
			}
			// Only stores the flag; single-row classes ignore it and take their answer from the
			// columns instead.
			set { m_selected = value; }
		}

		// copies all properties and column presentation information to the given data class
		// does not copy the values of the items
		public DataClass Copy(Resource resource)
		{
			DataClass dataClass = (DataClass)base.Copy(); // DataTable.Copy() handles copying of all storage columns of all rows

			// Cloned columns have the same types and order as the originals, so each one is cast
			// to DataClassColumn and paired with the original by ordinal to copy its presentation
			// settings.
			foreach (DataClassColumn column in dataClass.Columns)
			{
				((DataClassColumn) this.Columns[column.Ordinal]).CopyTo(column);
			}

			dataClass.m_id = m_id;
			dataClass.m_caption = m_caption;
			// The copy belongs to the given resource and is registered there under the same Id.
			dataClass.m_resource = resource;
			dataClass.m_maxRows = m_maxRows;
			dataClass.m_description = m_description;
			dataClass.m_state = m_state;

			resource.DataClasses.Add(dataClass.Id, dataClass);

			// Handlers are attached only after every field is set, so the copying itself never
			// calls SetModified; the copied m_state keeps the original's state.
			dataClass.EnableChangeEvents();

			return dataClass;
		}
		
		// chain of events while saving:
		// 1st assoc.ToXml() then -> class.ToXml() then -> resource.ToXml()
        // if you provide partial multistorage object ysu need to update ownership first. it will not automatically understand percentages
        public void UpdateOwnership()
        {
            // Sends this class to the resource with MultiStoragePropertyMasterField.DataClass; the
            // resource does the ownership work.
            m_resource.UpdateOwnershipWithoutRecalculatingPercentages(MultiStoragePropertyMasterField.DataClass, this);
        }

        // if you do not provide partial multistorage object as parameter it will automatically understand percentages
        public void CalculateOwnership()
        {
            m_resource.CalculateOwnership(MultiStoragePropertyMasterField.DataClass, this);
        }
		
		public void AddRow(DataRow row)
		{
			this.Rows.Add(row);
		}

		public void DeleteRow(DataRow row)
		{
			// Rows.Remove deletes the row and accepts the change in one step, so the row leaves
			// the table completely and ToXml never writes it.
			this.Rows.Remove(row);
		}

		public bool IsOwnershipDataClass
		{
			// These two GUIDs get special handling: a leading selection column, no automatic
			// default row, and a ToXml state taken from associations.
			get{ return ( this.Id == ID_OWNERSHIP_COSTCENTER ||  this.Id == ID_OWNERSHIP_DETAILS );}	
		}

		#region Event Handlers

		#region Serialization -  Device->Server data format is fixed by the server!!

		// Device -> Server ( Diff data )
		public void ToXml(XmlWriter writer)
		{
			// Row states are accepted before writing. The dc state below comes from m_state or
			// association states, never from row states.
			AcceptChanges();

			writer.WriteStartElement("dc");

			String strDCState = "";					// dc state n: new m:modified unchanged: ""

            // ownership dataclassses are linked to associations - so we use those states
			if ( this.Id==ID_OWNERSHIP_DETAILS )
			{
                // Ownership details counts as modified when either the department-owner or the
                // user-owner association is modified; the class's own m_state is not checked.
                Association departmentOwners = Resource.Associations[Association.DepartmentOwners];
                Association userOwners = Resource.Associations[Association.UserOwners];
                if (departmentOwners.State == PersistenceState.Modified || userOwners.State == PersistenceState.Modified)
                    strDCState = "m";
			}
			else if ( this.Id==ID_OWNERSHIP_COSTCENTER)
			{
				Association costCenter = Resource.Associations[Association.CostCenter];
				if (costCenter.State == PersistenceState.Modified)
					strDCState = "m";
			}
			else if ( this.State == PersistenceState.Modified || this.State == PersistenceState.New )
			{
				strDCState = "m";

				// in this special case we overwrite the state to empty, since we don't change anything		
				if ( !IsMultiRow && Resource.State == PersistenceState.New && IsEmptyRow(Rows[0]) )
				{
					// Example: a single-row class on a new resource whose only row still equals
					// the column defaults is written with state "", so it is not reported as
					// changed.
					strDCState = "";
				}
			}

			// XmlWriter needs attributes before any child content, so the state and guid
			// attributes are written just before the first row is written, or after the loop when
			// no row was written.
			bool bDataClassOpened = false;
			foreach (DataRow row in Rows)
			{
				// For example, an untouched class on a new resource writes no "r" elements and
				// ends up as an empty dc with state "".
				if ( strDCState != "m" && Resource.State == PersistenceState.New && this.IsEmptyRow(row) )
				    continue;

                if (bDataClassOpened == false)
                {
                    writer.WriteAttributeString("state", strDCState);
                    writer.WriteAttributeString("guid", Id.ToString());
                    bDataClassOpened = true;
                }

				this.FormatDataClassRow(writer, row);
			}

			// open a data class if there were no rows at all
			if ( bDataClassOpened == false )
			{
				writer.WriteAttributeString("state", strDCState);
				writer.WriteAttributeString("guid", Id.ToString());
				bDataClassOpened = true;
			}
			
			writer.WriteEndElement();
		}

		bool IsEmptyRow(DataRow row)
		{
			// A fresh detached row supplies the column defaults to compare against. Cells count as
			// equal when they are the same object or have the same string form, so a 0 matches the
			// default 0 and a DBNull matches an empty-string default. A cell of 5 against a
			// default of 0 makes the row non-empty.
			object[] items = row.ItemArray;
			object[] empty = this.NewRow().ItemArray;

			if ( items.Length != empty.Length )
				return false;

			for ( int i=0; i<items.Length ; i++ )
			{
				if ( items[i] != empty[i] && items[i].ToString() != empty[i].ToString() ) 
					return false;
			}
			
			return true;
		}

		/// <summary>
		/// Writes one "r" element with an empty id, and inside it one "c" element per column
		/// (except the selection column) whose "id" is the column name.
		/// </summary>
		private void FormatDataClassRow(XmlWriter writer, DataRow dataRow)
		{
			writer.WriteStartElement("r");
			writer.WriteAttributeString("id", "");// we are using the local row id as unsaved rows don't have IDs
			writer.WriteAttributeString("state", "m"); // who cares...

			DataColumn dataColumn = null;

			for (int j = 0; j < Columns.Count; j++)
			{
				dataColumn = Columns[j];

				if (dataColumn.ColumnName.Equals(SELECTION_COLUMN_NAME, StringComparison.Ordinal))
					continue;

				writer.WriteStartElement("c");
				writer.WriteAttributeString("id", dataColumn.ColumnName);
				writer.WriteAttributeString("state", "m");	// who cares...

				if (dataRow[dataColumn.ColumnName] != null)
				{
					string value = dataRow[dataColumn.ColumnName].ToString();
					// DBNull and empty strings both give an empty string here, so the "c" element
					// is written with no content.
					if ( value.Length > 0 )
					{
						// These types are written with plain ToString, so a bool cell becomes
						// "True" or "False".
						if (dataColumn.DataType == typeof(bool) || dataColumn.DataType == typeof(char) ||
							dataColumn.DataType == typeof(Guid))
						{
							// x_<columnname> == <value>
							writer.WriteString(value);
						}
						else if (dataColumn.DataType == typeof(double))
						{
							// The invariant culture fixes the decimal separator, so 1.5 is always
							// written as "1.5" whatever the device culture.
							writer.WriteString(Convert.ToDouble(dataRow[dataColumn.ColumnName])
								.ToString("g", CultureInfo.InvariantCulture));
						}
						else if (dataColumn.DataType.IsPrimitive  ||
							dataColumn.DataType == typeof(decimal))
						{
							// x_<columnname> == <value>
							writer.WriteString(Convert.ToDecimal(dataRow[dataColumn.ColumnName])
								.ToString("g", CultureInfo.InvariantCulture));
						}
						else if (dataColumn.DataType == typeof(DateTime))
						{
							// x_<columnname> == <value>
							writer.WriteString(Resource.FormatDateTimeToUTC((DateTime)dataRow[dataColumn.ColumnName]));
						}
						else if (dataColumn.DataType == typeof (ItemProxy))
						{
							// x_<columnname> == <value>
							writer.WriteString(((ItemProxy) dataRow[dataColumn.ColumnName]).Id.ToString());
						}
						else
						{
							// cdata for string
							writer.WriteCData(value);
						}
					}
				}
				
				// Always writes an explicit end tag, so an empty cell gives <c ...></c> rather
				// than a self-closing element.
				writer.WriteFullEndElement();
			}

			writer.WriteEndElement();
		}
		#endregion

		#region De-serialization  (Server -> Device) from schema & data for custom client classes
		/// <summary>
		/// Receives the subtree of "cs". Read moves onto cs, and each "c" child becomes one column
		/// in document order. Every "c" needs "type" and "req" attributes, because both are read
		/// unconditionally.
		/// </summary>
		private void ParsePresentation(XmlReader reader)
		{
			if (reader.Read() && reader.ReadToDescendant("c"))
			{
				DataClassColumn column = null;
				int iSize = 0;
				bool bRequired = false;
				string strName = null, strStoredName = null, strLabel = null, strType = null;
				string strDefaultValue = null, strControl = null;

				int depth = 0;
				do
				{
					// Depth of this "c" element, used at the end of the loop to drain any nested
					// "item" or "ref" elements before moving to the next sibling.
					depth = reader.Depth;

					strName = reader["name"];
					strStoredName = reader["sname"];
					strLabel = reader["label"];
					strType = reader["type"].ToLower();
					// A missing size, or one that is no length (a decimal's "10,3"), gives -1, which
					// DataColumn treats as no length limit.
					iSize = int.TryParse(reader["size"], out iSize) ? iSize : -1;
					bRequired = reader["req"].Equals("true", StringComparison.InvariantCultureIgnoreCase);
					strDefaultValue = reader["def"];
					strControl = reader["ctrl"];

					switch (strControl)
					{
						case "StaticList":
							StaticListDataColumn staticCol = new StaticListDataColumn();

							if (!bRequired)
							{
								// Optional lists get an empty first option, so the user can choose
								// no value.
								staticCol.Options.Add("");
							}

							for (Boolean bHasNext = reader.ReadToDescendant("item"); bHasNext; bHasNext = reader.ReadToNextSibling("item"))
							{
								String strSerializedValue = reader.ReadString();
								// When translation gives nothing, the value as sent by the server
								// is shown instead.
								String strUITranslatedValue = StringResourceTranslationUtil.TranslateToCurrentLangString(strSerializedValue);
								if (String.IsNullOrEmpty(strUITranslatedValue))
									strUITranslatedValue = strSerializedValue;

								staticCol.Options.Add(strUITranslatedValue);
							}

							column = staticCol;

							column.DataType = typeof(string);
							break;
						case "ForeignKey":
							ForeignKeyDataColumn refCol = new ForeignKeyDataColumn();

							// The "ref" child supplies the referenced type GUID and the strict
							// flag; when it has a ref, the "strict" attribute is required. Without
							// a ref, the column keeps ForeignKeyDataColumn's own settings.
							if (reader.ReadToDescendant("ref"))
							{
								refCol.ReferencedTypeId = new Guid(reader["guid"]);
								refCol.Strict = reader["strict"].Equals("true", StringComparison.OrdinalIgnoreCase);
							}

							column = refCol;

							column.DataType = typeof(ItemProxy);
							bRequired = true; // we force them to select a valid reference and discourage the empty item
							break;
						default:
							column = new DataClassColumn();
							// Example: type="NVARCHAR" was lowercased above, so it maps to string.
							column.DataType = s_typeMapping[strType];
							break;
					}

					// Forcing bool columns to required gives them a false default and disallows
					// DBNull.
					if (column.DataType == typeof(bool)) bRequired = true; // we force a false default on all checkboxes

					column.Caption = string.IsNullOrEmpty(strLabel) ? strName : strLabel;
					// sname must be unique within the class, and must not be "_" in ownership
					// classes, because Columns.Add rejects duplicate names.
					column.ColumnName = strStoredName;
					column.MaxLength = iSize;
					SetDefaultValue(column, strDefaultValue, bRequired);
					column.AllowDBNull = !bRequired;
					Columns.Add(column);

					// This loop is here only to prepare data needed for full calculation of multistorage property fields.
					// The data needed is in xml subtree ending at </c> element which is subtree ending at the </cs> element (presentation).
					// If we would not exhaust this subtree the reader would be at depth 6 and we need to be at the depth 5.

					while (reader.Depth > depth && reader.Read())
						;
				} while (reader.ReadToNextSibling("c"));
			}
		}

		/// <summary>
		/// A "def" value from the schema is assigned as a string, and DataColumn converts it to the
		/// column's type. Without one, required columns get a zero-like value for their type and
		/// optional columns get no default, so new rows hold DBNull. The DateTime.Now default is
		/// fixed when the schema is parsed, not when a row is created.
		/// </summary>
		private void SetDefaultValue(DataClassColumn column, string defaultValue, bool required)
		{
			if (string.IsNullOrEmpty(defaultValue))
			{
				if (required)
				{
					if (column.DataType == typeof(bool))
					{
						column.DefaultValue = false;
					}
					else if (column.DataType.IsPrimitive ||
						column.DataType == typeof(decimal))
					{
						column.DefaultValue = 0;
					}
					else if (column.DataType == typeof(DateTime))
					{
						column.DefaultValue = DateTime.Now;
					}
					else if (column.DataType == typeof(Guid))
					{
						column.DefaultValue = Guid.Empty;
					}
					else if (column.DataType == typeof(ItemProxy))
					{
						column.DefaultValue = new ItemProxy(Guid.Empty, "");
					}
					else
					{
						column.DefaultValue = "";
					}
				}
			}
			else
			{
				column.DefaultValue = defaultValue;
			}
		}

		/// <summary>
		/// Starts from NewRow defaults and overwrites only the columns that have a "c" child whose
		/// "id" matches the column name and whose text is not empty. The selection column never
		/// matches, so it keeps its default.
		/// </summary>
		private DataRow ParseDataRow(XmlElement data)
		{
			DataRow row = NewRow();

			foreach (DataColumn column in Columns)
			{
				XmlNode node = data.SelectSingleNode(string.Format("c[@id='{0}']", column.ColumnName));

				if (node != null && !string.IsNullOrEmpty(node.InnerText))
				{
					if (column.DataType == typeof(string))
					{
						row[column.ColumnName] = node.InnerText;
					}
					else if (column.DataType == typeof(DateTime))
					{
						// Dates and IConvertible values below are parsed with the invariant
						// culture, the same culture that FormatDataClassRow writes with.
						row[column.ColumnName] = DateTime.Parse(node.InnerText, CultureInfo.InvariantCulture);
					}
					else if (Reflector.Is(column.DataType, typeof(IConvertible)))
					{
						// Covers numeric and bool columns; for example "3" in an int column
						// becomes 3. Guid is not IConvertible, so Guid columns reach the next
						// branch.
						row[column.ColumnName] = Convert.ChangeType(node.InnerText, column.DataType, CultureInfo.InvariantCulture);
					}
					else if (column.DataType == typeof(Guid))
					{
						row[column.ColumnName] = new Guid(node.InnerText);
					}
					else if (Reflector.Is(column.DataType, typeof(ItemProxy)))
					{
						// The cell holds the GUID, and the resource turns it into an ItemProxy.
						row[column.ColumnName] = Resource.GetReferencedItem(new Guid(node.InnerText));
					}
					else
					{
						row[column.ColumnName] = node.InnerText;
					}
				}
				// a default value is set in the NewRow statement
			}

			return row;
		}
		#endregion

		#region Event-handling (change events)

		/// <summary>
		/// Called only after rows have been accepted. From then on every cell edit, row addition
		/// and deletion reaches SetModified; RowDeleted shares the RowChanged handler.
		/// </summary>
		private void EnableChangeEvents()
		{
			ColumnChanged += new DataColumnChangeEventHandler(DataClass_ColumnChanged);
			RowChanged += new DataRowChangeEventHandler(DataClass_RowChanged);
			RowDeleted += new DataRowChangeEventHandler(DataClass_RowChanged);
		}

		private void DisableChangeEvents()
		{
			ColumnChanged -= DataClass_ColumnChanged;
			RowChanged -= DataClass_RowChanged;
			RowDeleted -= DataClass_RowChanged;
		}

		/// <summary>
		/// Nothing and Rollback actions are ignored. For other actions, the RowState check skips
		/// rows that are already Unchanged.
		/// </summary>
		private void DataClass_RowChanged(object sender, DataRowChangeEventArgs e)
		{
			switch (e.Action)
			{
				case DataRowAction.Nothing:
                case DataRowAction.Rollback:
					break;
				default:
					if (e.Row != null && e.Row.RowState != DataRowState.Unchanged)
					{
						SetModified();

						// Adding or removing rows can change both properties, so bound UI is told
						// to re-read them.
						OnNotifyPropertyChanged("HasRows");
						OnNotifyPropertyChanged("CanAddNewRow");
					}
					break;
			}
		}

		private void DataClass_ColumnChanged(object sender, DataColumnChangeEventArgs e)
		{
			SetModified();
		}

		/// <summary>
		/// Any state, including New, becomes Modified; ToXml treats New and Modified the same. A
		/// class with no resource, as after the parameterless constructor, only updates its own
		/// state.
		/// </summary>
		private void SetModified()
		{

			if (m_state != PersistenceState.Modified)
			{
				m_state = PersistenceState.Modified;
			}

			if (m_resource != null)
			{
				m_resource.IsModified = true;
			}
		}
		#endregion

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnNotifyPropertyChanged(string propertyName)
		{
			// Invokes a local copy of the delegate, so a handler removed between the null check
			// and the call cannot cause a null invocation.
			PropertyChangedEventHandler copy = this.PropertyChanged;

			if (copy != null)
			{
				copy(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
