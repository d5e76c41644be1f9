/*
 * POListState lets the user choose a purchase order or invoice from two lists and hands the chosen
 * item's line items to the receiving state. InventoryBrowseState walks a folder tree held as a
 * stack, either drilling into child folders or opening a folder's resources in the results state.
 * Both fetch their form's controls by name once the UI exists, and report failures through dialogs
 * and LogFile. Selectable<T> pairs a value with a selected flag and raises change notifications
 * for binding. LogFile appends entries tagged with time and thread to a named file, only when the
 * Debug setting is true, with one lock serialising every write.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data.SqlServerCe;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Data;
using System.Web.Services;
using System.Windows.Forms;
using Brareza.Barcoder.Controls;
using Brareza.Barcoder.CYDETORDeviceLicenseServiceReference;
using Brareza.Barcoder.Synchronization;
using FenriNor.Application;
using FenriNor.Forms;
using FenriNor.Scanning;

#endregion

#pragma warning disable 1591

namespace Brareza.Barcoder
{
	#region POListState (class)

	/// <summary>
	/// dtPO and dtInv are filled in Enter and stay null until then; the radio buttons only switch
	/// which of the two tables bsLV shows.
	/// </summary>
	internal class POListState : BarcodeState
	{
		#region Declarations

		private const string LOG_FILENAME = "PurchaseOrders";

		private DataTable dtPO;
		private DataTable dtInv;
		private BindingSource bsLV;
		private EnhancedListView eLV;
		private Button miNext;

		#endregion

		#region BarcodeState Overrides

		protected override void UIInstantiated()
		{
			// If there are no asset types, and you can't create them,
			// tell the user he has to use the desktop to create the resource type
			// and then go back to the Create Resource screen.
			//
			DataTable dtAssetTypes = Program.DataManager.GetCreateableAssetTypes();
			// With no creatable asset types the state returns before base.UIInstantiated, so none
			// of the control fields below are set on this visit.
			if (dtAssetTypes.Rows.Count <= 0)
			{
				Program.ShowMessageDialog(Barcoder.Properties.Resources.Receiving_Message_NoAssetTypesAvailable);
				Manager.Return();
				return;
			}

			base.UIInstantiated();

			try
			{
				// Consigning the controls in the Form to variables for easier access and cleanliness.
				eLV = (EnhancedListView)this["enhancedListView"];
				miNext = (Button)this["mnuNext"];
				bsLV = (BindingSource)this["bsLV"];

				// Binding listview to BindingSource.
				eLV.DataSource = bsLV;

				// Clearing EnhancedListView selections.
				clearListViewSelectedItems(eLV);

				// Attaching to the eLV selected item changed event.
				m_eventManager.Attach(eLV, "SelectedIndexChanged", new EventHandler(ListView_SelectedIndexChanged));
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Barcoder.Properties.Resources.POList_Error_LoadTemplate);
				LogFile.Write(LOG_FILENAME, ex, "Error Occured in Rendered");
			}
		}

		protected override void Leave(StateLeaveArgs args)
		{
			try
			{
				// A form that is already disposed can throw ObjectDisposedException here; it is
				// swallowed rather than reported.
				base.Leave(args);
			}
			catch (ObjectDisposedException)
			{
			}
		}

		protected override void Enter(StateEnterArgs args)
		{
			base.Enter(args);

			try
			{
				// Both lists are read up front, so switching between purchase orders and invoices
				// needs no further query; if the read fails, the error is only shown and logged.
				dtPO = Program.DataManager.GetProcurementList(ResourceType.PurchaseOrder);
				dtInv = Program.DataManager.GetProcurementList(ResourceType.Invoice);
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Barcoder.Properties.Resources.POList_Error_ReadList);
				LogFile.Write(LOG_FILENAME, ex, "Error Occured in Enter");
			}
		}

		#endregion BarcodeState Overrides

		#region eLV EventHandlers

		protected void ListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				EnhancedListView eLV = (EnhancedListView)sender;
				miNext = (Button)this["mnuNext"];

				// Next is enabled only while an item is selected; the Enabled check skips a
				// redundant disable.
				if ((eLV != null) && (miNext != null))
				{
					if (eLV.SelectedIndices.Count > 0)
					{
						miNext.Enabled = true;
					}
					else if (miNext.Enabled)
					{
						miNext.Enabled = false;
					}
				}

			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Barcoder.Properties.Resources.POList_Error_SelectItem);
				LogFile.Write(LOG_FILENAME, ex, "Error Occured in ListView_SelectedIndexChanged");
			}
		}

		#endregion eLV EventHandlers

		#region MenuEventHandler

		protected void mnuNext_Click(object sender, EventArgs e)
		{
			try
			{
				// Next is disabled first so a second tap can't start another transition while line
				// items load; it stays disabled if anything below throws.
				miNext.Enabled = false;

				DataRowView selectedRow = (DataRowView)bsLV.Current;
				if (selectedRow == null)
				{
					throw new NullReferenceException("Failed to retrieve Data Row View from Binding Source current location.");
				}

				// Id and SupplierId are parsed from their string form; a value that isn't a GUID
				// throws FormatException, which the catch below shows and logs, leaving the user
				// on this screen.
				Guid targetId = new Guid(selectedRow["Id"].ToString());
				Guid supplierId = new Guid(selectedRow["SupplierId"].ToString());

				DataTable dtLineItem = Program.DataManager.GetLineItemsByReceivingItem(targetId, supplierId);

				Manager.Enter("POReceivingState", dtLineItem);
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Barcoder.Properties.Resources.POList_Error_GoToReceive);
				LogFile.Write(LOG_FILENAME, ex, "Error Occured in mnuNext_Click");
			}
		}

		#endregion MenuEventHandler

		#region Custom Methods

		private void clearListViewSelectedItems(EnhancedListView eLV)
		{
			if (eLV != null)
			{
				foreach (int index in eLV.SelectedIndices)
				{
					eLV.Items[index].Selected = false;
				}
			}
		}

		#endregion

		#region Other

		protected void POInvSelection_Click(object sender, EventArgs e)
		{
			try
			{
				if ((sender is RadioButton) && (((RadioButton)sender).Checked == true))
				{
					RadioButton rBtn = (RadioButton)sender;

					if (rBtn.Name == "rBtnPO")
					{
						miNext.Enabled = false;

						// The handler is detached while the data source is swapped so rebinding
						// can't fire SelectedIndexChanged and re-enable Next; it is reattached
						// only after selections are cleared.
						m_eventManager.Detach(eLV, "SelectedIndexChanged");

						bsLV.DataSource = dtPO;
						eLV.DataSource = bsLV;

						clearListViewSelectedItems(eLV);

						m_eventManager.Attach(eLV, "SelectedIndexChanged", new EventHandler(ListView_SelectedIndexChanged));
					}
					else if (rBtn.Name == "rBtnInv")
					{
						miNext.Enabled = false;

						m_eventManager.Detach(eLV, "SelectedIndexChanged");

						bsLV.DataSource = dtInv;
						eLV.DataSource = bsLV;

						clearListViewSelectedItems(eLV);

						m_eventManager.Attach(eLV, "SelectedIndexChanged", new EventHandler(ListView_SelectedIndexChanged));
					}
				}
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Barcoder.Properties.Resources.POList_Error_LoadList);
				LogFile.Write(LOG_FILENAME, ex, "Error Occured in POInvSelection_Click");
			}
		}

		#endregion Other
	}

	#endregion

	#region ResourcesBrowseState (class)

	/// <summary>
	/// The path stack holds one entry per level from the root to the current folder, with its
	/// display name and Id; its top is the folder on screen, and m_pathString mirrors it as text.
	/// </summary>
	internal class InventoryBrowseState : BarcodeState
	{
		#region Declarations

		private const string PATH_SEPARATOR = "> ";
		private const string ASSET_TYPE_GUID = "927f373a-da88-42bd-9d10-6dfad69cebe2";

		private FenriNor.Forms.Label m_lblPath;
		private DataGridView m_dgResult;
		private Button m_mnuUp;
		private BindingSource GridBindingSource;
		private readonly Stack<ListItem<Guid>> path = new Stack<ListItem<Guid>>();
		private Guid m_currFolderId;
		protected DataTable m_dtResult;
		private string m_pathString;

		#endregion

		#region Ctor

		/// <summary>
		/// Reads the root folder at construction and seeds path with it, so the stack is never
		/// empty; the root entry's name already includes the leading separator.
		/// </summary>
		public InventoryBrowseState()
		{
			m_dtResult = Program.DataManager.GetRootFolder();
            m_currFolderId = (Guid)m_dtResult.Rows[0]["Id"];
			m_pathString = PATH_SEPARATOR + (string)m_dtResult.Rows[0]["Name"];
            path.Push(new ListItem<Guid>(m_pathString, m_currFolderId));
		}

		#endregion

		#region BarcodeState Overrideds

		protected override void Enter(StateEnterArgs args)
		{
			base.Enter(args);
			// Only a fresh entry reloads the summary; on other transitions the previous grid
			// contents are kept.
			if (args.Reason == StateTransitionReason.Enter)
			{
				m_dtResult = Program.DataManager.GetInventorySummary(m_currFolderId);
			}
		}

		protected override void UIInstantiated()
		{
			base.UIInstantiated();

			GetControls();
			m_lblPath.Text = m_pathString;

			// CellClick sets m_currFolderId to any clicked row, including one whose resource list
			// was opened; re-reading the top of path restores the folder actually shown.
			m_currFolderId = path.Peek().Value;
			m_mnuUp.Enabled = path.Count > 1;
		}

		#endregion

		#region Event Handlers

		private void UpButton_Click(object sender, EventArgs e)
		{
			// Up is disabled once only the root remains, so the root entry is never popped.
			int length = path.Pop().Name.Length;
			if (path.Count <= 1)
			{
				m_mnuUp.Enabled = false;
			}

			// Child levels were appended as " > " plus the name, three characters more than the
			// name, which length + PATH_SEPARATOR.Length + 1 removes; "> Root > Tools" loses 5 + 2
			// + 1 = 8 characters and leaves "> Root".
			m_pathString = m_pathString.Substring(0, m_pathString.Length - (length + PATH_SEPARATOR.Length + 1));
			m_lblPath.Text = m_pathString;
			
			m_currFolderId = path.Peek().Value;
			m_dtResult = Program.DataManager.GetInventorySummary(m_currFolderId);
			m_dgResult.DataSource = m_dtResult;
		}

		private void DataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            int c = e.ColumnIndex;
            int r = e.RowIndex;
            // An index of -1 means a row or column header was clicked.
            if (c == -1 || r == -1)
            {
                return;
            }

            // The clicked row becomes current before it is known whether the click navigates;
            // UIInstantiated restores it from path on return.
            m_currFolderId = (Guid) m_dtResult.Rows[r]["Id"];
		    int childCount = (int) m_dtResult.Rows[r]["ChildCount"];
            int resCount = (int)m_dtResult.Rows[r]["ResourceCount"];
            
            // The row with this Id is always handled as a name-column click, so it can only drill
            // down and never opens a resource list.
            if (m_currFolderId.ToString() == ASSET_TYPE_GUID)
            {
                c = 0;
            }

			// Column 0 drills into a folder only if it has children; a click on a folder without
			// children changes nothing on screen.
			if (c == 0)
			{
                if (childCount > 0)
				{
                    string name = (string)m_dtResult.Rows[r]["Name"];
					path.Push(new ListItem<Guid>(name, m_currFolderId));
					// Uses the same three-character " > " form that UpButton_Click strips off.
					m_pathString = m_pathString + " > " + name;
					m_lblPath.Text = m_pathString;
				    m_mnuUp.Enabled = true;

				    m_dtResult = Program.DataManager.GetInventorySummary(m_currFolderId);
				    m_dgResult.DataSource = m_dtResult;
				}

			   return;
			}

		    // Any other column opens the folder's resources in ResultsState, passing the result
		    // set and its row count.
		    if (resCount > 0)
		    {
			    SqlCeResultSet rs = Program.DataManager.GetFolderResources(m_currFolderId);
				int rowCount = ((ICollection) rs.ResultSetView).Count;
			    Manager.Enter("ResultsState", new ResultsState.Data(rs, rowCount));
		    }
		}

	    /// <summary>
	    /// Colours exactly the cells CellClick acts on: names of folders with children, and list
	    /// cells of folders with resources.
	    /// </summary>
	    private void DataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			if (m_dtResult.Rows.Count > 0)
			{
				// Only indices inside m_dtResult are styled; others are ignored.
				if (e.RowIndex < m_dtResult.Rows.Count)
				{
					try
					{
						DataRow row = m_dtResult.Rows[e.RowIndex];
						// Style the Name column as link
						//
						if (e.ColumnIndex == 0)
						{
							if ((int) row["ChildCount"] > 0)
							{
								e.CellStyle.ForeColor = Color.Blue;
								e.CellStyle.SelectionForeColor = e.CellStyle.ForeColor;
							}
						}
						else // Style the List column as link.
						{
							if ((int) row["ResourceCount"] > 0)
							{
								e.CellStyle.ForeColor = Color.Blue;
								e.CellStyle.SelectionForeColor = e.CellStyle.ForeColor;
							}
						}
					}
						// Exceptions raised due to the cell is not visible.
					catch (Exception)
					{
					}
				}
			}
		}

		private void Results_Resize(object sender, EventArgs e)
		{
			// Splits the client width, less 4 pixels, 80/20 between name and list columns; a
			// 240-pixel grid gives 236, then 188 and 47, since the casts truncate.
			int totalWidth = m_dgResult.ClientSize.Width - 4;
			int nameWidth = (int)(totalWidth*.80f);
			int listWidth = (int) (totalWidth*.20f);

			((DataGridTextBoxColumn) this["folderCol"]).Width = nameWidth;
			((DataGridTextBoxColumn) this["listCol"]).Width = listWidth;
		}

		#endregion

		#region Helper

		/// <summary>
		/// Controls are looked up by name, so these keys have to match the names on the form.
		/// </summary>
		private void GetControls()
		{
			m_dgResult = (DataGridView) this["dgView"];
			m_mnuUp = (Button) this["mnuUp"];
			GridBindingSource = (BindingSource) this["GridBindingSource"];
			m_lblPath = (FenriNor.Forms.Label) this["lblCurrDisplayValue"];
		}

		#endregion
	}

	#endregion

	#region Selectable<T> (class)

	/// <summary>
	/// Setters notify even when the new value equals the old; Value raises PropertyChanged then
	/// ValueChanged, while Selected raises only PropertyChanged.
	/// </summary>
	public class Selectable<T> : INotifyPropertyChanged
	{
		private bool m_selected;
		private T m_value;

		public event EventHandler ValueChanged;

		public event PropertyChangedEventHandler PropertyChanged;

		public bool Selected
		{
			get
			{
				return m_selected;
			}
			set
			{
				m_selected = value;
				NotifyPropertyChanged("Selected");
			}
		}

		public T Value
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
				NotifyPropertyChanged("Value");
				OnValueChanged();
			}
		}

		protected void OnValueChanged()
		{
			EventHandler handler = ValueChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// A null value shows as an empty string in bound lists.
		/// </summary>
		public override string ToString()
		{
			if (m_value != null)
			{
				return m_value.ToString();
			}
			return string.Empty;
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			// Copying the delegate to a local keeps a handler that unsubscribes between the check
			// and the call from causing a null call.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	#endregion

	#region LogFile (class)

	/// <summary>
	/// Every Write checks Enabled first, so with logging off no folder or file is created.
	/// </summary>
	internal class LogFile
	{
		private const string DEFAULT_PATH = @"\temp\";
		private const string LOG_FILE_EXTENSION = ".log";

		public const string NEW_LINE = "\r\n";
		/// <summary>
		/// Each exception level becomes prefix, quoted message and full type name on one line.
		/// </summary>
		private const string EXCEPTION_FORMAT = "{0}\"{1}\" [{2}]\r\n";

		private static readonly Encoding encoding = Encoding.UTF8;

		/// <summary>
		/// One lock shared by all log files serialises writers in this process, so entries from
		/// different threads don't interleave.
		/// </summary>
		private static readonly object s_threadSync = new object();

		private static void CreateIfMissing(string path)
		{
			bool exists = Directory.Exists(path);

			if (!exists)
			{
				Directory.CreateDirectory(path);
			}
		}

		/// <summary>
		/// Opens or Creates Log file
		/// </summary>
		/// <param name="filename">Filename of Log to be used</param>
		/// <returns>a Stream for Writing/Reading/Appending to</returns>
		public static Stream Open(string filename)
		{
			CreateIfMissing(Path);
			// Path is joined directly to the file name, so a configured LogPath needs a trailing
			// separator; FileMode.Append creates the file if needed and writes at its end.
			return File.Open(Path + filename + LOG_FILE_EXTENSION, FileMode.Append);
		}

		public static void Write(string filename, byte[] data, int offset, int count)
		{
			if (Enabled)
			{
				lock (s_threadSync)
				{
					// The cast holds because File.Open returns a FileStream, which the header
					// writer needs for its Length check.
					using (FileStream logFile = (FileStream) Open(filename))
					{
						WriteEventHeader(logFile);

						logFile.Write(data, offset, count);
					}
				}
			}
		}

		public static void Write(string filename, Exception exception)
		{
			Write(filename, exception, null);
		}

		public static void Write(string filename, Exception exception, string text)
		{
			if (Enabled)
			{
				StringBuilder output = new StringBuilder();

				// Optional text comes first, then the exception chain, then the outer exception's
				// stack trace.
				if (!string.IsNullOrEmpty(text))
				{
					output.Append(text).Append(NEW_LINE);
				}

				WriteExceptionHierarchy(exception, output);

				output.Append("Stack Trace:").Append(NEW_LINE);
				output.Append(exception.StackTrace).Append(NEW_LINE);

				Write(filename, output.ToString());
			}
		}

		private static void WriteExceptionHierarchy(Exception exception, StringBuilder output)
		{
			StringBuilder prefix = new StringBuilder();

			// Follows InnerException links, indenting each level four more spaces; an exception
			// wrapping one inner exception gives two lines, the second starting with four spaces.
			for (Exception ex = exception; ex != null; ex = ex.InnerException)
			{
				output.Append(string.Format(EXCEPTION_FORMAT, prefix, ex.Message, ex.GetType().FullName));
				prefix.Append("    ");
			}
		}

		public static void Write(string filename, string text)
		{
			if (Enabled)
			{
				lock (s_threadSync)
				{
					using (FileStream logFile = (FileStream)Open(filename))
					{
						WriteEventHeader(logFile);

						// Use UTF-8 so we don't lose unicode characters.
						byte[] buffer = encoding.GetBytes(text);
						logFile.Write(buffer, 0, buffer.Length);
					}
				}
			}
		}

		#region Properties

		private static string Path
		{
			get
			{
				string logPath = Program.ConfigurationManager.AppSettings["LogPath"];

				// An unset or empty LogPath falls back to \temp\.
				if (string.IsNullOrEmpty(logPath))
				{
					return DEFAULT_PATH;
				}

				return logPath;
			}
		}

		private static bool Enabled
		{
			get
			{
				// A failure reading the setting leaves logging off; only "true", in any letter
				// case, turns it on.
				string debug = "false";

				try
				{
					debug = Program.ConfigurationManager.AppSettings["Debug"];
				}
				catch (Exception)
				{
				}

				return !string.IsNullOrEmpty(debug) && debug.Equals("true", StringComparison.InvariantCultureIgnoreCase);
			}
		}

		#endregion Properties

		#region Helpers

		/// <summary>
		/// Writes an XML comment with the local time in the u format and the managed thread Id,
		/// preceded by a line break only when the file already has content.
		/// </summary>
		private static void WriteEventHeader(FileStream file)
		{
			// Formatted so that it captures the the local time, the origin thread, and allows the log to be injested in XML format
			byte[] buffer = encoding.GetBytes(string.Format("{1}<!-- Event:{0:u}, Thread:{2} -->{1}", DateTime.Now, file.Length > 0 ? NEW_LINE : string.Empty, Thread.CurrentThread.ManagedThreadId));
			file.Write(buffer, 0, buffer.Length);
		}

		#endregion
	}

	#endregion LogFile (class)
}
