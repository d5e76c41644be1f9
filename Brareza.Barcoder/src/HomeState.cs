/*
 * Builds the home screen's menus from the menu items stored for the current profile and routes
 * taps to search, sync/unlock or a per-group popup menu. UIInstantiated first maps each menu group
 * id to its popup strip in ctxLookup, then GenerateMenuItems reads the menu rows, shows the panel
 * of each group that has items and adds one popup entry per row, while the search group only
 * stores its item id on the search label. Each top-level panel's label at Controls[1].Controls[2]
 * gets hover and click handlers, and a click decides its action from the panel's Tag. The
 * ctxVisible flag is shared by the popup visibility handler and the mouse-leave handler, so a
 * panel stays highlighted while its popup is open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FenriNor.Application;
using Brareza.Barcoder.Synchronization;
using FenriNor.Scanning;
using FenriNor.Forms;
using System.Data;
using Brareza.Barcoder.Properties;
using Label = FenriNor.Forms.Label;
using Panel = FenriNor.Forms.Panel;

namespace Brareza.Barcoder
{
	internal class HomeState : BarcodeState
	{
        /// <summary>
        /// Group ids are compared with the lowercased GroupId column, so these constants must stay
        /// in lowercase.
        /// </summary>
        private const string MENUID_VIEW = "08870c44-1785-421b-892c-0169132002c3";
        private const string MENUID_UPDATE = "eb4ab1bf-251f-4963-8fa1-ab59709a4bbd";
        private const string MENUID_CREATE = "5eec5f5c-bf2e-4e51-a6b0-fee436d2f731";
        private const string MENUID_AUDIT = "8f4b15b6-0cf5-4d19-985f-88e8c97f550f";
        private const string MENUID_SEARCH = "46ba4806-0f25-4dc6-b4f0-26bf8c2d3a65";

        /// <summary>
        /// Maps a group id to the popup strip whose entries belong to that group; filled in
        /// UIInstantiated before GenerateMenuItems reads it.
        /// </summary>
        private readonly Dictionary<string,ContextMenuStrip> ctxLookup = new Dictionary<string,ContextMenuStrip>();

		private Label versionNumber;

		private Label lblDeviceIDValue;

        private Label lblPageTitle;

        /// <summary>
        /// True while any group popup is shown, so mouse-leave does not clear the highlight of the
        /// panel that opened it.
        /// </summary>
        private Boolean ctxVisible;

		/// <summary>
		/// On a resume that carries a string, the string is taken as a state name and entered
		/// before the base Enter runs.
		/// </summary>
		protected override void Enter( StateEnterArgs args )
		{
			String sArgs = null;

			if ( args != null )
				sArgs = args.Data as String;

			if ( args != null && StateTransitionReason.Resume == args.Reason && sArgs != null ) {
                Manager.Enter(sArgs);
			}

			base.Enter( args );
		}

		protected override void Leave( StateLeaveArgs args )
		{
			base.Leave( args );
		}
		#region -- Nested Menu Controls --

        /// <summary>
        /// The label is reached by position, so it relies on pnlSync keeping the same child layout
        /// as the other menu panels.
        /// </summary>
        private void SetSyncMenuText()
        {
            // $$$ DE22301: if logged in, show "Sync", else show "Unlock"

            Panel p = (Panel)this["pnlSync"];
            Label l=(Label)p.Controls[1].Controls[2];
            l.Text = Program.Profile.IsAuthorized
                ? Properties.Resources.TemplateMenu_Sync
                : Properties.Resources.SyncLogin_Title_Unlock;
        }


		/// <summary>
		/// Wires the menu once the form's controls exist; the About screen reuses this class but
		/// only caches its labels.
		/// </summary>
		protected override void UIInstantiated()
		{
            base.UIInstantiated();

            // About page has no controls and multiple events to get them.
            if (this.Name == "AboutState")
            {
                GetControls();
                return;
            }
			// Get NestedMenu Panel
			Panel TopMenu = (Panel)this["pnlMenuItems"];
            // Clearing first keeps the following Add calls from throwing on duplicate keys if this
            // runs again.
            this.ctxLookup.Clear();
            this.ctxLookup.Add(MENUID_VIEW, (ContextMenuStrip)this["ctxMnuView"]);
            this.ctxLookup.Add(MENUID_UPDATE, (ContextMenuStrip)this["ctxMnuUpdate"]);
            this.ctxLookup.Add(MENUID_CREATE, (ContextMenuStrip)this["ctxMnuCreate"]);
            this.ctxLookup.Add(MENUID_AUDIT, (ContextMenuStrip)this["ctxMnuAudit"]);

            this.GenerateMenuItems();

            // Every child of pnlMenuItems is assumed to hold a label at Controls[1].Controls[2];
            // that label is the hover and click target.
            foreach (Control ctrl in TopMenu.Controls) 
            {
                ctrl.Controls[1].Controls[2].Cursor = System.Windows.Forms.Cursors.Hand;
                ctrl.Controls[1].Controls[2].MouseEnter += new System.EventHandler(this.HomeState_MouseEnter);
                ctrl.Controls[1].Controls[2].MouseLeave += new System.EventHandler(this.HomeState_MouseLeave);
                ctrl.Controls[1].Controls[2].Click += new System.EventHandler(this.HomeState_Click);
            }
		}

        /// <summary>
        /// Turns each stored menu row into a popup entry under its group, shows only the group
        /// panels that received rows, and hides search when no search row exists.
        /// </summary>
        private void GenerateMenuItems()
        {
            DataTable dtMenuItems = Program.DataManager.GetMenuItems(Program.Profile, Guid.Empty);
            ToolStripItem tsItem = null;
            string sGroupId = "";
            string sKeycode = "";
            bool boolSearch = false;
            ContextMenuStrip ctx = null;

            foreach (ContextMenuStrip strip in this.ctxLookup.Values)
                strip.Items.Clear();

            foreach (DataRow drow in dtMenuItems.Rows)
            {
                sGroupId = drow["GroupId"].ToString().ToLower();

                if (sGroupId == MENUID_SEARCH)
                {
                    boolSearch = true;
                    Control spnl = ((Panel)this["pnlSearch"]);
                    spnl.Controls[1].Controls[2].Tag = drow["Id"].ToString();

                    continue;
                }

                // Rows whose group has no popup strip, and are not search, are skipped.
                if (!this.ctxLookup.TryGetValue(sGroupId, out ctx))
                    continue;

                // For example "ctxMnuView" becomes "View", which selects the panel "pnlView".
                sKeycode = ctx.Name.Substring(6);   // remove "ctxMnu" to expose term for obtaining matching resources
                
                Panel pnl = (Panel)this["pnl" + sKeycode];

                pnl.Visible = true;

                // $$$ maintains Barcoder 4 image naming convention.
                sKeycode = (sKeycode == "Create") ? "createreceive" : sKeycode.ToLower();


                // Adding "-" inserts a separator, so entries after the first are divided from the
                // one above.
                if (ctx.Items.Count > 0)
                    ctx.Items.Add("-");

                ctx.Items.Add(drow["Name"].ToString());
                tsItem = ctx.Items[ctx.Items.Count - 1];
                    
                // The row Id becomes the state name and XPD the state definition, both read back
                // by childItem_Click.
                tsItem.Name = drow["Id"].ToString();
                tsItem.Text = drow["Name"].ToString();
                tsItem.Tag = drow["XPD"].ToString();
                tsItem.AutoSize = true;
                ctx.BackColor = ColorTranslator.FromHtml("#E0DFE4");
                tsItem.Padding = new Padding(0,8,0,8);
                ctx.ShowCheckMargin = false;
                ctx.ShowImageMargin = false;
                tsItem.TextAlign = ContentAlignment.MiddleLeft;
                tsItem.Font = new Font("Verdana", 10F);
                sKeycode = "Brareza.Barcoder.Images." + sKeycode + ".jpg";
                tsItem.Click += new System.EventHandler(this.childItem_Click);
                ctx.Cursor = Cursors.Hand;
                ctx.VisibleChanged += new System.EventHandler(this.ctxMnuStrip_VisibleChanged);
    
            }
            ((Panel)this["pnlSearch"]).Visible = boolSearch;

            // Runs at the end so the sync label matches the current authorization each time the
            // menu is rebuilt.
            this.SetSyncMenuText();
        }

        /// <summary>
        /// Mirrors popup visibility onto the panel that owns the popup, found by the same "ctxMnu"
        /// prefix rule, setting ctxVisible before the hover handler so a leave while open is
        /// ignored.
        /// </summary>
        private void ctxMnuStrip_VisibleChanged(object sender, EventArgs e)
        {
            if (sender != null)
            {
                Control ctx = (Control)sender;
                Panel pnl = (Panel)this["pnl" + ctx.Name.Substring(6)];
                if (ctx.Visible)
                {
                    this.ctxVisible = true;
                    HomeState_MouseEnter(pnl.Controls[1].Controls[2], e);
                }
                else
                {
                    this.ctxVisible = false;
                    HomeState_MouseLeave(pnl.Controls[1].Controls[2], e);
                }
            }
        }

        /// <summary>
        /// Registers the state named by the entry's Id with its XPD only on first use, then enters
        /// it.
        /// </summary>
        private void childItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsItem = (ToolStripMenuItem)sender;
            if (!Program.ApplicationManager.IsRegisteredState(tsItem.Name))
                Program.ApplicationManager.RegisterState(tsItem.Name, (string)tsItem.Tag);
            this.Manager.Enter(tsItem.Name);
        }

        /// <summary>
        /// Rebuilding after a cancelled login restores the sync label, which the login flow may
        /// have left as "Unlock".
        /// </summary>
        private void DoSyncLogin()
        {
            TemplateMenu.SyncLoginResult synchLoginResult = TemplateMenu.DoSyncLogin(this);

            // we were triggered by the sync menu, but sync was cancelled

            // regenerate the menu as it is about to be redisplayed
            //  as it would have been set to "Unlock"

            if (synchLoginResult == TemplateMenu.SyncLoginResult.Cancelled)
                this.GenerateMenuItems();
        }

        /// <summary>
        /// The action comes from the Tag of the label's grandparent, the top-level menu panel: the
        /// sync state id starts login, the search id enters the state stored on the label's own
        /// Tag, and a group id opens that group's popup.
        /// </summary>
        private void HomeState_Click(object sender, EventArgs e)
        {
            Control ctrl = (Control)sender;
            string id = (string)ctrl.Parent.Parent.Tag;
			
			if ( id == STATE_SYNCHRONIZE	) {
                DoSyncLogin();
                return;
			}

            if (id == MENUID_SEARCH)
            {
                this.Manager.Enter((string)ctrl.Tag);
                return;
            }

            ContextMenuStrip ctx = null;
            // The popup opens 20 pixels to the right of the label, level with its top; unknown ids
            // do nothing.
            if (this.ctxLookup.TryGetValue(id, out ctx))
                ctx.Show(ctrl, new Point(ctrl.Width + 20, 0));
        }

        /// <summary>
        /// Resets every sibling in the label's parent panel to white unless a popup is open.
        /// </summary>
        private void HomeState_MouseLeave(object sender, EventArgs e)
        {
            if (!this.ctxVisible)
            {
                Panel pnl = (Panel)(((Control)sender).Parent);
                foreach (Control c in pnl.Controls)
                {
                    c.BackColor = Color.FromName("White");
                }
            }
        }

        /// <summary>
        /// Highlights every sibling in the label's parent panel with the same grey used as the
        /// popup background.
        /// </summary>
        private void HomeState_MouseEnter(object sender, EventArgs e)
        {
            Panel pnl = (Panel)(((Control)sender).Parent);
            foreach (Control c in pnl.Controls)
            {
                c.BackColor = ColorTranslator.FromHtml("#E0DFE4");
            }
        }


		#endregion

		public void Close_Click( Object sender, EventArgs e )
		{
			this.Manager.Return();
		}

        /// <summary>
        /// Only the AboutState path calls this, caching its labels in the fields above.
        /// </summary>
        private void GetControls()
        {
            versionNumber = (Label)this["lblVersionNumber"];
            lblDeviceIDValue = (Label)this["lblDeviceIDValue"];
            lblPageTitle = (Label)this["lblPageTitle"];

        }
	}
}
