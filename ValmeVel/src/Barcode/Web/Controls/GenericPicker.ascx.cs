namespace ValmeVel.Barcode.Web.Controls {
	using System;
	using System.Data;
	using System.Linq;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	using Brareza.Common.Collections.Generic;
	using ValmeVel.SelectorProviders;

	/// <summary>
	/// Picks items of one resource type for a sync profile, from the items the picker selector
	/// provider lists for that type. A failure reading the list is kept for the page to rethrow
	/// (HasException / GetDataException) instead of breaking the page.
	/// </summary>
	public class GenericPicker : UserControl {
		protected Label LabelSummary;
		protected CheckBoxList CheckBoxListItems;

		private Exception dataException;
		private Set<Guid> selectedItems;

		public Guid ResourceType { get; set; }

		public string NoItemString { get; set; }

		public string ItemsSelectedText { get; set; }

		public string PageDirtyJSMethod { get; set; }

		public bool ByPassAWCPageDirty { get; set; }

		public bool Enabled {
			get { return CheckBoxListItems.Enabled; }
			set { CheckBoxListItems.Enabled = value; }
		}

		/// <summary>
		/// The checked items; a selection set before the list is filled is checked once it is.
		/// </summary>
		public Set<Guid> SelectedItems {
			get {
				EnsureItems();
				if (CheckBoxListItems.Items.Count == 0 && selectedItems != null)
					return selectedItems;
				return new Set<Guid>(CheckBoxListItems.Items.Cast<ListItem>().Where(i => i.Selected).Select(i => new Guid(i.Value)));
			}
			set {
				selectedItems = value ?? new Set<Guid>();
				EnsureItems();
				foreach (ListItem item in CheckBoxListItems.Items)
					item.Selected = selectedItems.Contains(new Guid(item.Value));
			}
		}

		public bool HasException() {
			EnsureItems();
			return dataException != null;
		}

		public Exception GetDataException() {
			return dataException;
		}

		private void EnsureItems() {
			if (CheckBoxListItems.Items.Count > 0 || dataException != null || ResourceType == Guid.Empty)
				return;
			var provider = new PickerDataSelectorProviderWithErrorHandling(ResourceType);
			provider.GridDataErrorOccurred += (sender, e) => dataException = e.Error;
			DataSet data = provider.GridDataProvider.GetGridData();
			if (data.Tables.Count == 0)
				return;
			foreach (DataRow row in data.Tables[0].Rows)
				CheckBoxListItems.Items.Add(new ListItem(row[1].ToString(), row[0].ToString()));
		}

		protected override void OnPreRender(EventArgs e) {
			base.OnPreRender(e);
			int count = SelectedItems.Count;
			LabelSummary.Text = count == 0 ? NoItemString : string.Format("{0} {1}", count, ItemsSelectedText);
			CheckBoxListItems.Attributes["onclick"] = ByPassAWCPageDirty ? PageDirtyJSMethod : "setPageDirtyCtrl();";
		}
	}
}
