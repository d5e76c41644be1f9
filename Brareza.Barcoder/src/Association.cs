/*
 * Represents one named relationship slot on a resource, holding references to resources of one
 * type. It is built from a schema reader and an optional data element. It registers itself in the
 * owning resource's Associations and loads the referenced items; Copy clones it onto another
 * resource. After change events are enabled, list changes mark it and its resource modified, and
 * ToXml writes it back with a state flag. For the cost center and owner ids, it also drives the
 * resource's ownership calculations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Permissions;
using System.Xml;

namespace Brareza.Barcoder
{
    /// <summary>
    /// This class make up a relationship between two resources.
    /// </summary>
    /// <remarks>
    /// This class is a special <c>Reference</c>, in that a <c>Resource</c> has
    /// <c>Associations</c>, which are named containers of
    /// <c>
    /// Reference
    /// </c>
    /// .
    /// </remarks>
	public class Association : Reference
	{
        #region Constants

        #region well-known association id's
        
		/// <summary>
		/// Fixed ids used as keys into a resource's Associations, for example
		/// Associations[CostCenter].
		/// </summary>
		public static readonly Guid Location			= new Guid("05de450f-39ea-4aae-8c5f-77817889c27c");
		public static readonly Guid Status				= new Guid("3028166f-c0d6-41d8-9cb7-f64852e0fd01");
		public static readonly Guid CostCenter			= new Guid("9bc22d17-c0cf-45d5-9a8f-d62bbafd955d");
		public static readonly Guid UserOwners			= new Guid("ed35a8d1-bf60-4771-9dde-092c146c485a");
		public static readonly Guid DepartmentOwners	= new Guid("1466e770-4413-4517-a89d-6599b8a7f144");
		public static readonly Guid StockroomsLocation	= new Guid("ead0bd83-5458-43ad-80f4-4586e3da5215");
		public static readonly Guid ReceiveToStockroom	= new Guid("3e564144-f664-433a-b5b2-dd25959c4bc7");
		public static readonly Guid AssociatedAssets	= new Guid("383ce8f3-458b-4240-86d5-1ffe7e96d40b");

        #endregion
        #endregion Constants
        #region Private Fields

		Resource m_resource;

		/// <summary>
		/// Modified when loaded with state n or m or after any list change; otherwise Unchanged.
		/// </summary>
		PersistenceState m_state;

		Guid m_id = Guid.Empty;
		String m_name = "";

        #endregion Private Fields
        #region Constructors

		/// <summary>
		/// Explicit deserialization ctor for serializable class
		/// </summary>
		public Association()
		{
		}

		/// <summary>
		/// Create from xml elements
		/// </summary>
		/// <param name="resource"></param>
		/// <param name="schema"></param>
		public Association(Resource resource, XmlReader schema) : this(resource, schema, null)
		{
		}

		/// <summary>
		/// Create from xml elements
		/// </summary>
		/// <param name="resource"></param>
		/// <param name="schema"></param>
		/// <param name="data"></param>
		public Association(Resource resource, XmlReader schema, XmlElement data)
		{
			// Reads the schema in order: the guid and max attributes, then the name child, then
			// the ref sibling giving the target type id. A missing max means -1.
			if( schema.Read() )
			{
				this.Id = new Guid(schema["guid"]);
				this.Resource = resource;
				MaxItems = (String.IsNullOrEmpty(schema["max"])) ? -1 : Convert.ToInt32(schema["max"]);
				
				this.Resource.Associations.Add(this.Id, this);

				if( schema.ReadToDescendant("name") )
				{
					this.Name = schema.ReadString();
					this.Caption = this.Name;
				}

				if( schema.ReadToNextSibling("ref") )
				{
					this.TypeId = new Guid(schema["guid"]);
					if( data != null )
					{
						// State n or m loads as Modified, so ToXml writes m again; any other
						// value, including a missing attribute, is Unchanged.
						string state = data.GetAttribute("state");
						switch( state )
						{
							case "n":
							case "m":
								m_state = PersistenceState.Modified;
								break;
							default:
								m_state = PersistenceState.Unchanged;
								break;
						}

						// Available resources are added first in document order and unavailable
						// ones afterwards, so unavailable items always sit at the end.
						List<ItemProxy> unavailableResources = new List<ItemProxy>();
						foreach( XmlNode node in data.SelectNodes("r") )
						{
							Guid id = new Guid(((XmlElement)node).GetAttribute("guid"));
							ResourceProxy resourceProxy = Brareza.Barcoder.Resource.GetReferencedItem(id);
							if( resourceProxy is UnavailableResource )
								unavailableResources.Add(resourceProxy);
							else
								this.Add(resourceProxy);
						}
						foreach (ItemProxy unavailableResource in unavailableResources)
						{
							this.Add(unavailableResource);
						}
					}
				}
				// Leaves the reader at the next a element.
				schema.ReadToFollowing("a");
                // Change events are attached only after loading, so the Adds above do not mark
                // anything modified.
                EnableChangeEvents();
			}
		}

		#endregion Constructors
        #region Properties

		/// <summary>
		/// Gets/sets the Id of the relationship.
		/// </summary>
		/// <remarks>
		/// This string class is a string representation of a <c>GUID</c> (globally unique identifier).
		/// </remarks>
		public Guid Id
		{
			get { return m_id; }
			set { m_id = value; }
		}

		public String Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public Resource Resource
		{
			get { return m_resource; }
			set { m_resource = value; }
		}

		public PersistenceState State 
		{ 
			get { return m_state; } 
		}

		/// <summary>
		/// GUI selection state.
		/// </summary>
		public Boolean Selected { get; set; }

		/// <summary>
		/// Determines whether this is a cost center or owner (user or department) association.
		/// </summary>
		public bool IsOwnershipAssociation
		{
			get
			{
				// Cost center, user owners and department owners are the only ownership
				// associations.
				return this.Id == CostCenter || this.Id == UserOwners || this.Id == DepartmentOwners;
			}
		}

        #endregion Properties
        
        #region Methods

        /// <summary>
        /// This is Used by AssocationsState for user's chosen associations
        /// </summary>
        /// <param name="Id">The identifier.</param>
        /// <returns></returns>
		public ItemProxy Add(Guid Id)
		{
			// For a single-item association the current item is cleared first, so the add replaces
			// it. Returns null when CanAddNew is false.
			if( !IsMultiItem )
				this.Clear();

			if( CanAddNew )
			{
                ResourceProxy coll = Brareza.Barcoder.Resource.GetReferencedItem(Id);
				base.Add(coll);
				return coll;
			}
			return null;
		}

		/// <summary>
		/// Updates the resource's ownership percentages.
		/// </summary>
		public void UpdateOwnership()
		{
			if( IsOwnershipAssociation )
			{
				// Cost center uses the cost-center ownership data class; user and department
				// owners share the ownership details class.
				Guid dataClassId = (this.m_id == Association.CostCenter) ? DataClass.ID_OWNERSHIP_COSTCENTER : DataClass.ID_OWNERSHIP_DETAILS;
				m_resource.UpdateOwnershipWithoutRecalculatingPercentages(MultiStoragePropertyMasterField.Association, m_resource.DataClasses[dataClassId]);
			}
		}

		/// <summary>
		/// Called whenever ownership references change.
		/// </summary>
		public void CalculateOwnership()
		{
			if( IsOwnershipAssociation )
			{
				Guid dataClassId = (this.m_id == Association.CostCenter) ? DataClass.ID_OWNERSHIP_COSTCENTER : DataClass.ID_OWNERSHIP_DETAILS;
				// Unlike UpdateOwnership, this recalculates the percentages.
				m_resource.CalculateOwnership(MultiStoragePropertyMasterField.Association, m_resource.DataClasses[dataClassId]);
			}
		}

		protected void EnableChangeEvents()
		{
			ListChanged += new ListChangedEventHandler(Items_ListChanged);
		}

		protected void DisableChangeEvents()
		{
			// Removing with a new delegate works because delegates compare equal by target and
			// method.
			ListChanged -= new ListChangedEventHandler(Items_ListChanged);
		}

		/// <param name="resource"></param>
		/// <returns></returns>
		public Association Copy(Resource resource)
		{
			// Items are copied before change events are enabled, so the copy keeps the source's
			// state instead of becoming Modified.
			Association c = new Association();
			c.m_id = this.m_id;
			c.m_name = this.m_name;
			c.m_caption = this.m_caption;
			c.m_resource = resource;
			c.m_state = this.m_state;
			c.TypeId = this.TypeId;
			c.MaxItems = this.MaxItems;
			c.Strict = this.Strict;
			foreach( ItemProxy item in this )
				c.Add(item);

            resource.Associations.Add(c.Id, c);
			c.EnableChangeEvents();
			return c;
		}

		/// <summary>
		/// This is used to put data into a resource for submit
		/// </summary>
		/// <param name="writer"></param>
		public void ToXml(XmlWriter writer) 
		{
			String state = "";
			// New or Modified writes state m, and Unchanged writes an empty state. Each referenced
			// item id then becomes an r child.
			if( State == PersistenceState.Modified || State == PersistenceState.New )
				state = "m";			

			writer.WriteStartElement("a");
			writer.WriteAttributeString("guid", this.Id.ToString());
			writer.WriteAttributeString("state", state);

			foreach( ItemProxy item in this )
			{
				writer.WriteStartElement("r");
				writer.WriteAttributeString("guid", item.Id.ToString());
				writer.WriteEndElement();
			}

			writer.WriteEndElement();		// Reference
		}
		#endregion Methods

		#region Event Handling
		/// <summary>
		/// The first change moves Unchanged to Modified, while New stays New; every change also
		/// flags the owning resource.
		/// </summary>
		private void Items_ListChanged(Object sender, ListChangedEventArgs e)
		{
			PersistenceState state = m_state;
			if( state == PersistenceState.Unchanged )
				m_state = PersistenceState.Modified;
			if( m_resource != null )
				m_resource.IsModified = true;
		}
        #endregion
    }
}
