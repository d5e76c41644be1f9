/*
 * Shows one record as a navigation state. It has a general tab plus one tab per data class, and
 * clicks on associations, foreign keys or owners open related records in further view states. A
 * static map of open record ids to state indexes stops the same record from being opened twice and
 * lets the user jump back to the open copy instead. The active tab index goes to the edit state
 * and is restored on return.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using FenriNor.Application;
using FenriNor.Forms;

namespace Brareza.Barcoder
{
	internal class ViewState : BarcodeState
	{
		/// <summary>
		/// Maps the id of each record shown in a view state still on the stack to that state's
		/// index; it is shared by all instances.
		/// </summary>
		private static Dictionary<Guid, int> s_viewedResources = new Dictionary<Guid, int>();

		private Resource m_resource;
		private DataClass m_currentDataClass;
		private BindingSource m_currentBinding;
		private int m_currentTabIndex;
		private FenriNor.Forms.TabControl tabDataClasses;
		private Control pkrUserOwners;
		private Control pkrDepartmentOwners;

		public class Data
		{
			public Resource Resource;
			public bool Discard;
			public int ActiveTabIndex;
			public bool FromNewState;

			public Data( Resource resource, int tabIndex )
			{
				this.Resource = resource;
				ActiveTabIndex = tabIndex;
			}
		}

		protected Resource Resource
		{
			get { return m_resource; }
		}

		public override bool InvokeUIInstantiatedOnSIPVisibilityChange
		{
			get { return true; }
		}

		protected override void Enter( StateEnterArgs args )
		{
			switch(args.Reason)
			{
				case StateTransitionReason.Forward:
					// Forward entry accepts a Resource directly or a Guid to load. Anything else
					// leaves the record null, cancels the entry and throws.
					Resource resource = args.Data as Resource;
					if(resource != null)
					{
						m_resource = resource;
					}
					else if(args.Data is Guid)
					{
						m_resource = Program.DataManager.LoadResource( (Guid)args.Data );
					}

					if(m_resource == null)
					{
						args.Cancel = true;
						throw new NotSupportedException( "StateEnterArgs.Data must be either a Resource object or a Guid." );
					}

					// Dictionary.Add throws if the id is already present, so callers check with
					// CanViewResource before opening a record.
					s_viewedResources.Add( m_resource.Id, Index );
					break;

				case StateTransitionReason.Backward:
					Data data = args.Data as Data;
					if(data != null)
					{
						// Discard reloads the record from the store by id, replacing the in-memory
						// object. The tab chosen in the edit state is kept either way.
						if(data.Discard)
						{
							m_resource = Program.DataManager.LoadResource( m_resource.Id );
						}
						m_currentTabIndex = data.ActiveTabIndex;
					}
					break;
			}

			Text = string.Format( Brareza.Barcoder.Properties.Resources.View_Title, m_resource.Name );
		}

		protected override void UIInstantiated()
		{
			base.UIInstantiated();

			tabDataClasses = this["tabDataClasses"] as FenriNor.Forms.TabControl;

			// The owner pickers are looked up only when the record has both owner associations;
			// otherwise both stay null and UpdateOwnerAssociations does nothing.
			if(m_resource.Associations.ContainsKey( Association.DepartmentOwners ) &&
			   m_resource.Associations.ContainsKey( Association.UserOwners ))
			{
				object control = null;
				pkrUserOwners = Resources.TryGetValue( "A_" + Association.UserOwners + "_value", out control )
					                ? control as Control
					                : null;
				pkrDepartmentOwners = Resources.TryGetValue( "A_" + Association.DepartmentOwners + "_value", out control )
					                      ? control as Control
					                      : null;
			}
			else
			{
				pkrUserOwners = null;
				pkrDepartmentOwners = null;
			}

			UpdateOwnerAssociations();

			tabDataClasses.SelectedIndex = m_currentTabIndex;
		}

		protected override void Leave( StateLeaveArgs args )
		{
			// An ObjectDisposedException raised while leaving is ignored.
			try
			{
				switch(args.Reason)
				{
					case StateTransitionReason.Backward:
					case StateTransitionReason.ReturnTo:
						// Leaving backward or returning to an earlier state frees the id so the
						// record can be opened again. A forward leave keeps it, because this state
						// stays below the new one.
						s_viewedResources.Remove( m_resource.Id );
						break;

					case StateTransitionReason.Forward:
						break;
				}

				base.Leave( args );
			}
			catch(ObjectDisposedException)
			{
			}
		}

		protected void Edit_Click( object sender, EventArgs e )
		{
			try
			{
				Guid typeId = m_resource.TypeId;
				RegisterResourceType( typeId );
				// The current tab travels to the edit state so that going back restores it.
				Manager.Enter( STATE_EDIT + typeId.ToString(), new Data( m_resource, m_currentTabIndex ) );
			}
			catch(Exception exc)
			{
				LogFile.Write( "BarcodeState", exc );
				Program.ShowErrorDialog( Brareza.Barcoder.Properties.Resources.Error_General );
			}
		}

		protected void Tab_SelectedIndexChanged( object sender, EventArgs e )
		{
			System.Windows.Forms.TabControl tabControl = (System.Windows.Forms.TabControl)sender;

			// An empty selection is turned into the first tab; setting it raises this event again,
			// and that second call does the work.
			if(tabControl.SelectedIndex == -1)
			{
				tabControl.SelectedIndex = 0;
				return;
			}

			m_currentTabIndex = tabControl.SelectedIndex;

			// Tab 0 is the general page and has no data class. Every other page keeps its
			// BindingSource in Tag, and that source's DataSource is the DataClass.
			if(m_currentTabIndex == 0)
			{
				m_currentBinding = null;
				m_currentDataClass = null;
				return;
			}

			TabPage page = tabControl.TabPages[m_currentTabIndex];
			m_currentBinding = (BindingSource)page.Tag;
			m_currentDataClass = (DataClass)m_currentBinding.DataSource;

			if(m_currentDataClass != null && m_currentDataClass.IsMultiRow)
			{
				UpdateDataClassToolbar();
			}
		}

		protected void DataClassRowSelector_ValueChanged( object sender, EventArgs e )
		{
			if(m_currentBinding != null)
			{
				int position = (int)((NumericUpDown)sender).Value;
				// The selector counts from 1 and the binding from 0. A value of 3 selects position
				// 2, and 0, which is shown when there are no rows, gives -1.
				position--;

				if(position >= -1 && position < m_currentBinding.Count)
				{
					m_currentBinding.Position = position;
				}
			}
		}

		protected void AssociationItem_Click( object sender, EventArgs e )
		{
			BindableListView listView = sender as BindableListView;

			if(listView != null && listView.SelectedIndices.Count > 0)
			{
				int selectedIndex = listView.SelectedIndices[0];

				// Association lists are handled only on the general tab, where the list view's
				// name is the template field that holds the association.
				if(m_currentTabIndex == 0 && selectedIndex > -1)
				{
					Association association = GetTemplateFieldValue( m_resource, listView.Name ) as Association;

					if(association != null)
					{
						ItemProxy item = association[selectedIndex];

						if(item != null && !(item is UnavailableResource) && CanViewResource( item.Id ))
						{
							ViewResource( item.Id );
						}
					}
				}
			}
		}

		protected void ForeignKeyItem_Click( object sender, EventArgs e )
		{
			if(m_currentDataClass == null)
			{
				return;
			}

			if(sender is BindableListView)
			{
				BindableListView listView = (BindableListView)sender;

				if(listView != null && listView.SelectedIndices.Count > 0)
				{
					// The selected list row indexes the data class's default view, whose Id column
					// holds the related record's id.
					Guid id = (Guid)m_currentDataClass.DefaultView[listView.SelectedIndices[0]]["Id"];

					if(CanViewResource( id ))
					{
						ViewResource( id );
					}
				}
			}
			else if(sender is FenriNor.Forms.Label)
			{
				Control label = (Control)sender;
				// The label name must have at least three parts separated by underscores, and the
				// third part names the column. For example, "a_b_Status" reads the Status column
				// of the current row.
				string[] nameParts = label.Name.Split( '_' );
				string columnName = nameParts[2];

				DataRowView row = m_currentBinding.Current as DataRowView;

				if(row != null)
				{
					ItemProxy item = row[columnName] as ItemProxy;

					if(item != null && !(item is UnavailableResource) && CanViewResource( item.Id ))
					{
						ViewResource( item.Id );
					}
				}
			}
		}

		private void OwnerItem_Click( object sender, DataGridViewCellEventArgs e )
		{
			int row = e.RowIndex;
			int column = e.ColumnIndex;

			// Only clicks in the first column of a data row count; the owner proxy sits in the
			// second column of the bound row.
			if(column == 0 && row >= 0 && m_currentBinding != null)
			{
				ItemProxy owner = ((DataRowView)m_currentBinding[row])[1] as ItemProxy;

				if(owner != null && !(owner is UnavailableResource) && CanViewResource( owner.Id ))
				{
					ViewResource( owner.Id );
				}
			}
		}

		private bool CanViewResource( Guid guid )
		{
			// The record itself and an empty id are never opened. An id that is already open
			// elsewhere is refused too, after offering to return to its state.
			if(guid.Equals( m_resource.Id ) || guid.Equals( Guid.Empty ))
			{
				return false;
			}

			if(s_viewedResources.ContainsKey( guid ))
			{
				if(Program.ShowConfirmationDialog( Brareza.Barcoder.Properties.Resources.Edit_Resource_Already_Open, false ) ==
				   DialogResult.Yes)
				{
					using(new WaitCursor())
					{
						Manager.ReturnTo( s_viewedResources[guid] );
					}
				}

				return false;
			}

			return true;
		}

		protected void DataClassBindingSource_CurrentChanged( object sender, EventArgs e )
		{
			UpdateDataClassToolbar();
		}

		private void DataClassBinding_DataError( object sender, BindingManagerDataErrorEventArgs e )
		{
		}

		private void DataClassBinding_BindingComplete( object sender, BindingCompleteEventArgs e )
		{
		}

		protected void UpdateDataClassToolbar()
		{
			if(m_currentDataClass == null)
			{
				return;
			}

			object control = null;
			string prefix = string.Format( "DC_{0}_", m_currentDataClass.Id );

			if(Resources.TryGetValue( prefix + "nudRows", out control ))
			{
				NumericUpDown rows = (NumericUpDown)control;
				rows.SuspendLayout();

				// The bounds are set before Value because NumericUpDown rejects a value outside
				// its range. For example, MaxRows 10, 4 rows and position 2 give a range of 1 to 4
				// and a value of 3.
				if(m_currentDataClass.HasRows)
				{
					rows.Minimum = 1;
					rows.Maximum = Math.Min( m_currentDataClass.MaxRows, m_currentBinding.Count );
					rows.Value = m_currentBinding.Position + 1;
					rows.Enabled = true;
				}
				else
				{
					rows.Maximum = 1;
					rows.Minimum = 0;
					rows.Value = 0;
					rows.Enabled = false;
				}

				rows.ResumeLayout();
			}
		}

		protected void UpdateOwnerAssociations()
		{
			if(pkrUserOwners == null || pkrDepartmentOwners == null)
			{
				return;
			}

			TabPage page = tabDataClasses.TabPages[0];
			page.SuspendLayout();

			// With the ownership-details permission both owner rows are hidden. Otherwise exactly
			// one row shows: the department owners if any exist, and the user owners if not.
			if(Program.Profile.HasPermission( DataClass.ID_OWNERSHIP_DETAILS ))
			{
				pkrUserOwners.Parent.Visible = false;
				pkrDepartmentOwners.Parent.Visible = false;
			}
			else
			{
				Association departmentOwners = m_resource.Associations[Association.DepartmentOwners];
				bool hasDepartmentOwners = departmentOwners != null && departmentOwners.Count > 0;

				pkrDepartmentOwners.Parent.Visible = hasDepartmentOwners;
				pkrUserOwners.Parent.Visible = !hasDepartmentOwners;

				// New binding contexts give each picker its own currency tracking, separate from
				// the page's.
				pkrDepartmentOwners.BindingContext = new BindingContext();
				pkrUserOwners.BindingContext = new BindingContext();
			}

			page.ResumeLayout();
		}
	}
}
