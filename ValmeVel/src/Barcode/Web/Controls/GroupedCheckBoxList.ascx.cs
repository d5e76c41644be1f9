/*
 * Renders a checkbox list under an optional header, with check-all and uncheck-all buttons, and
 * can keep at least one item checked. The header text, header visibility, the mandatory flag and
 * the last checked index live in ViewState, so they survive postbacks. The button handlers and the
 * list's own change handler all end in OnSelectedIndexChanged, which raises the public
 * SelectedIndexChanged event. mResMgr must be built in Page_Init before Page_Load reads the button
 * captions.
 */
namespace ValmeVel.Barcode.Web.Controls {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Linq;
	using System.Text;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Web.UI.WebControls.WebParts;
	using System.Xml.Linq;

	using Brareza.NS.Utilities;

	[System.Runtime.InteropServices.Guid("9cdd20a5-413f-358b-b5a7-f5f39c23e083")]
	public class GroupedCheckBoxList : UserControl {
		/// <summary>
		/// ViewState keys shared by the property getters and setters below.
		/// </summary>
		private class UrlConstants {
			public const string GroupHeader = "GroupHeader";
			public const string GroupHeaderVisible = "GroupHeaderVisible";
			public const string MandatoryCheck = "MandatoryCheck";
			public const string LastSelectedIndex = "LastSelectedIndex";
		}
		/// <summary>
		/// Values the getters return when ViewState holds no entry yet.
		/// </summary>
		private class DefaultValues {
			public const bool RequireOneItemChecked = true;
			public const bool GroupHeaderVisible = true;
		}
		#region Brareza Code
		protected BrarezaResourceManager mResMgr;
		#endregion

		protected Label LabelGroupHeader;
		protected Button LinkButtonCheckAll;
		protected Button LinkButtonUncheckAll;
		protected CheckBoxList CheckBoxListGroup;

		public string GroupHeader {
			get {
				object c = ViewState[UrlConstants.GroupHeader];
				// An unset header reads as an empty string, not null.
				return (c == null) ? "" : c as string;

			}
			set {
				ViewState[UrlConstants.GroupHeader] = value;
			}
		}

		public bool GroupHeaderVisible {
			get {
				object c = ViewState[UrlConstants.GroupHeaderVisible];
				return (c == null) ? DefaultValues.GroupHeaderVisible : Convert.ToBoolean(c);
			}
			set {
				ViewState[UrlConstants.GroupHeaderVisible] = value;
			}
		}

		public bool RequireOneItemChecked {
			get {
				object c = ViewState[UrlConstants.MandatoryCheck];
				return (c == null) ? DefaultValues.RequireOneItemChecked : Convert.ToBoolean(c);
			}
			set {
				ViewState[UrlConstants.MandatoryCheck] = value;
			}
		}

		protected int LastSelectedIndex {
			get {
				// Convert.ToInt32 turns a missing entry (null) into 0, so before any store the
				// first item is the fallback.
				return Convert.ToInt32(ViewState[UrlConstants.LastSelectedIndex]);
			} set {
				ViewState[UrlConstants.LastSelectedIndex] = value;
			}
		}

		public ListItemCollection Items {
			get {
				return CheckBoxListGroup.Items;
			}
		}

		/// <summary>
		/// Disabled items keep their state; only enabled ones are selected.
		/// </summary>
		public void CheckAllEnabledItems() {
			foreach (ListItem items in GetEnabledItems())
				items.Selected = true;
		}

		private IEnumerable<ListItem> GetEnabledItems() {
			return CheckBoxListGroup.Items.Cast<ListItem>().Where(item => item.Enabled);
		}

		/// <summary>
		/// Each enabled item is cleared in turn, and the helper checks after each one. With enabled
		/// items A, B and C all checked, clearing C leaves nothing checked, so C is checked again
		/// and LastSelectedIndex becomes 2. A checked disabled item prevents this, since
		/// SelectedIndex then stays above -1.
		/// </summary>
		public void UncheckAllEnabledItems() {
			foreach (ListItem items in GetEnabledItems()) {
				items.Selected = false;
				CheckLastItemIfSelectionMandatory(items);
			}
		}

		private void CheckLastItemIfSelectionMandatory(ListItem checkBoxItem) {
			// SelectedIndex is -1 only when no item in the whole list is checked.
			if (RequireOneItemChecked && CheckBoxListGroup.SelectedIndex == -1) {
				checkBoxItem.Selected = true;
				LastSelectedIndex = CheckBoxListGroup.SelectedIndex;
			}
		}

		#region Altirs Code
		protected void Page_Init(object sender, EventArgs e) {
			mResMgr = new BrarezaResourceManager(typeof(GroupedCheckBoxList));
		}
		#endregion

		/// <summary>
		/// Runs after Page_Init, which it needs for mResMgr. When the header is hidden, both
		/// buttons are hidden with it.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e) {
			if (GroupHeaderVisible) {
				LabelGroupHeader.Visible = true;
				LinkButtonCheckAll.Visible = true;
				LinkButtonUncheckAll.Visible = true;
				LabelGroupHeader.Text = GroupHeader;
				LinkButtonCheckAll.Text = mResMgr.GetString("LinkButtonCheckAll.Text");
				LinkButtonUncheckAll.Text = mResMgr.GetString("LinkButtonUncheckAll.Text");
			}
			else {
				LabelGroupHeader.Visible = false;
				LinkButtonCheckAll.Visible = false;
				LinkButtonUncheckAll.Visible = false;
			}
		}

		protected void LinkButtonCheckAll_Click(object sender, EventArgs e) {
			CheckAllEnabledItems();
			OnSelectedIndexChanged();
		}

		protected void LinkButtonUncheckAll_Click(object sender, EventArgs e) {
			UncheckAllEnabledItems();
			OnSelectedIndexChanged();
		}

		private EventHandler selectedIndexChanged;
		/// <summary>
		/// Add and remove swap the delegate with Interlocked.CompareExchange. The loop repeats when
		/// another thread changed the field between the read and the write, so no subscription is
		/// lost.
		/// </summary>
		public event EventHandler SelectedIndexChanged {
			add {
				EventHandler c = selectedIndexChanged;
				EventHandler d;
				do {
					d = c;
					EventHandler e = (EventHandler)System.Delegate.Combine(d, value);
					c = System.Threading.Interlocked.CompareExchange<EventHandler>(ref selectedIndexChanged, e, d);
				} while (c != d);
			}
			remove {
				EventHandler c = selectedIndexChanged;
				EventHandler d;
				do {
					d = c;
					EventHandler e = (EventHandler)System.Delegate.Remove(d, value);
					c = System.Threading.Interlocked.CompareExchange<EventHandler>(ref selectedIndexChanged, e, d);
				} while (c != d);
			}
		}

		protected void CheckBoxListGroup_SelectedIndexChanged(object sender, EventArgs e) {
			// When checking is mandatory and the user clears the last box, the item at
			// LastSelectedIndex is checked again. Otherwise the current lowest checked index is
			// remembered for the next time.
			if (RequireOneItemChecked) {
				if (CheckBoxListGroup.SelectedIndex == -1)
					CheckBoxListGroup.Items[LastSelectedIndex].Selected = true;
				else
					LastSelectedIndex = CheckBoxListGroup.SelectedIndex;
			}
			// Subscribers are notified even when the user's change was reverted above.
			OnSelectedIndexChanged();
		}

		private void OnSelectedIndexChanged() {

			// The null check skips raising the event when nothing is subscribed.
			if (selectedIndexChanged != null)
				selectedIndexChanged(this, EventArgs.Empty);
		}
	}
}
