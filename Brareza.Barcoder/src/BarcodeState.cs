/*
 * Base class for the barcode screens, holding helpers they all share. It wires the About label
 * when the UI is created and detaches all event handlers once a leave goes through. View and edit
 * screens exist per resource type. Their state names are a prefix plus the type's Guid, and
 * RegisterResourceType registers them from the type's XPD file before Manager.Enter. The class
 * also reads template field values from a resource by control name and translates static-list
 * values in both directions for data bindings.
 */
using System;
using FenriNor.Application;
using FenriNor.Data;
using FenriNor.Forms.Application;
using FenriNor.Forms;
using Brareza.Barcoder.Properties;
using   Brareza.Barcoder;

using System.Windows.Forms;
using Label = FenriNor.Forms.Label;

namespace Brareza.Barcoder
{
    abstract class BarcodeState : FormWorkflowState
    {
        public const string STATE_NEW = "756ffffe-127f-4440-b9a3-427923618209";
        public const string STATE_SEARCH = "b40ee27d-7b25-4960-bc9e-4e44ac0965bb";
        public const string STATE_ASSETSCAN = "28ca6324-31a0-4a23-af32-faa24d6e0b19";
        public const string STATE_ASSIGNBARCODE = "fc366b24-35f5-4726-94da-be6180613bb3";
        public const string STATE_QUICKCAN = "ba67814f-df24-405c-999a-be1462d46f78";
        public const string STATE_LOCATIONSCAN = "b3f49764-2477-47a2-9ef6-4309feedc361";
        public const string STATE_OWNERSCAN = "39f6e6fd-da3f-4fec-bf45-b745e303c176";
        public const string STATE_RECEIVING = "497861ca-3255-4e2d-97ff-c7a415827459";
        public const string STATE_INVENTORYBROWSE = "b424ac82-8ec6-40d9-895e-375a8f72cd87";
        public const string STATE_LOCATIONAUDIT = "fde6cb04-63c2-4018-b16c-e8a759accaf0";
        public const string STATE_RFIDAUDIT = "8dea3db2-ca92-4371-8dff-f0f3cef3f1c2";
        public const string STATE_SYNCHRONIZE = "c75dad28-cc78-47bb-87b7-6c7ffaef0db6";
        public const string STATE_PURCHASEORDERRECEIVING = "efcdc10d-71c9-4405-b307-6265978f3ed5";
        public const string STATE_ASSETREPLACEMENT = "c23d3745-2be5-4a62-8076-75ecdf4aeb52";

        /// <summary>
        /// Prefixes joined with a resource type Guid, as in View_ plus typeId, to form the per-type
        /// state names that RegisterResourceType creates.
        /// </summary>
        public const string STATE_EDIT = "Edit_";
        public const string STATE_VIEW = "View_";
        
        protected override void Enter(StateEnterArgs args)
        {

        }

        protected override void UIInstantiated()
        {
            base.UIInstantiated();
            
            // The label exists only in some layouts, so its click is attached only when the
            // resource is present. Attaching through m_eventManager lets Leave remove it with
            // DetachAll.
            if (Resources.ContainsKey("lblAbout"))
            {
                var lblAbout = ((Label)this["lblAbout"]);
                lblAbout.Cursor = Cursors.Hand;
                m_eventManager.Attach(lblAbout, "Click", new EventHandler(this.lbAbout_Click));
            }
        }
        
        protected override void UILayoutCompleted()
        {
            base.UILayoutCompleted();
                        
            // Code to execute once the UI is visible/active
        }

        private void lbAbout_Click(object sender, EventArgs e)
        {
            // About is not opened from AboutState itself, from DisambiguationState, or from any
            // state whose name contains PickerState.
            if (  Manager.Current.Name != "AboutState" &&
                    Manager.Current.Name != "DisambiguationState" && 
                    !Manager.Current.Name.Contains("PickerState"))
            {
                Manager.Enter("AboutState");
            }
        }

        protected override void Leave(StateLeaveArgs args)
        {
            // A cancelled leave keeps the screen active, so its handlers stay attached; only a
            // completed leave detaches them.
            if (!args.Cancel)
            {
                m_eventManager.DetachAll();
            }
        }

        /// <summary>
        /// Unlike the label, this menu handler starts AboutState through the application manager
        /// without checking the current state.
        /// </summary>
        public void menuAbout_Click(object sender, EventArgs e)
        {
            Program.ApplicationManager.Run("AboutState");
        }

        protected virtual void Preferences_Click(object sender, EventArgs e)
        {
            Program.ApplicationManager.Run("PreferencesState");
        }

        public override bool Validate()
        {
            return true;
        }

        /// <summary>
        /// Loads the resource by id and passes it to ViewResource(Resource). A load failure is
        /// logged and shown as a general error instead of being thrown.
        /// </summary>
        protected void ViewResource(Guid id)                
        {
            using (new WaitCursor())
            {
                try
                {
                    Resource jobResource = Program.DataManager.LoadResource(id);

                    ViewResource(jobResource);
                }
                catch (Exception ex)
                {
                    LogFile.Write("BarcodeState", ex);
                    Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
                }
            }
        }

        /// <summary>
        /// Enters the view state for the type with only the id as state data, after making sure the
        /// type's states are registered.
        /// </summary>
        protected void ViewResource(Guid id, Guid typeId)
        {
            using (new WaitCursor())
            {
                try
                {
                    RegisterResourceType(typeId);
                    Manager.Enter(STATE_VIEW + typeId.ToString(), id);
                }
                catch (Exception ex)
                {
                    LogFile.Write("BarcodeState", ex);
                    Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
                }
            }
        }

        protected void ViewResource(ResourceProxy proxy)
        {
            ViewResource(proxy.Id, proxy.TypeId);
        }

        protected void ViewResource(Resource resource)
        {
            using (new WaitCursor())
            {
                try
                {
                    Guid typeId = resource.TypeId;
                    RegisterResourceType(typeId);
                    Manager.Enter(STATE_VIEW + typeId.ToString(), resource);
                }
                catch (Exception ex)
                {
                    LogFile.Write("BarcodeState", ex);
                    Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
                }
            }
        }

        /// <summary>
        /// Enters the type's edit state with the resource wrapped in ViewState.Data. Errors are
        /// logged and shown rather than thrown.
        /// </summary>
        protected void EditResource(Resource resource)
        {
            using (new WaitCursor())
            {
                try
                {
                    Guid typeId = resource.TypeId;
                    RegisterResourceType(typeId);
                    ViewState.Data data = new ViewState.Data(resource, 0);
                    Manager.Enter(STATE_EDIT + typeId.ToString(), data);
                }
                catch (Exception ex)
                {
                    LogFile.Write("BarcodeState", ex);
                    Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
                }
            }
        }

        /// <summary>
        /// Registers both the view and the edit state if either one is missing, with both pointing
        /// at the same loaded XPD path. For type id T this creates View_T and Edit_T, and a later
        /// call for T does nothing.
        /// </summary>
        protected void RegisterResourceType(Guid id)
        {
            IApplicationManager mgr = Program.ApplicationManager;
            string strId = id.ToString();

            if (!mgr.IsRegisteredState(STATE_VIEW + strId) || !mgr.IsRegisteredState(STATE_EDIT + strId))
            {
                string path = Program.DataManager.LoadXPDsForResourceType(id);

                mgr.RegisterState(STATE_VIEW + strId, path);
                mgr.RegisterState(STATE_EDIT + strId, path);
            }
        }

        /// <summary>
        /// Resolves a control name to a value. DC_{dataClassId}_{column} returns that column of the
        /// first row in the data class's default view, translating static-list values to the
        /// current language and returning them raw when no translation exists. A_{associationId}
        /// returns the association, except that the multi-owner association on an asset returns
        /// resource.Owners.Association. Any other prefix, a missing data class or association, or
        /// an empty view gives string.Empty. A malformed Guid throws.
        /// </summary>
        protected static object GetTemplateFieldValue(Resource resource, string controlName)
        {
            string[] values = controlName.Split('_');

            switch (values[0])
            {
                case "DC":
                    Guid dataClassId = new Guid(values[1]);
                    DataClass dataClass = null;

                    if (resource.DataClasses.TryGetValue(dataClassId, out dataClass))
                    {
                        if (dataClass != null && dataClass.DefaultView.Count > 0)
                        {
                            string columnName = values[2];

                            if (dataClass.Columns[columnName] is StaticListDataColumn)
                            {
                                string resValue = dataClass.DefaultView[0][values[2]].ToString();

                                string translatedValue = StringResourceTranslationUtil.TranslateToCurrentLangString(resValue);

                                if (!String.IsNullOrEmpty(translatedValue))
                                    return translatedValue;

                                return resValue;
                            }

                            return dataClass.DefaultView[0][values[2]];
                        }
                    }
                    break;

                case "A":
                    Guid associationId = new Guid(values[1]);
                    Association association = null;
                    
                    // Check and see if this is an asset owner more value
                    if (associationId == Profile.AllowMultiOwners && resource.BaseTypeId == ResourceType.Asset)
                    {
                        return resource.Owners.Association;                        
                    }

                    if (resource.Associations.TryGetValue(associationId, out association))
                    {
                        if (association != null)
                        {
                            return association;
                        }
                    }
                    break;
            }

            return string.Empty;
        }

        /// <summary>
        /// Enables or disables a named control or menu item. Names not in Resources, and objects of
        /// any other type, are ignored.
        /// </summary>
        protected void EnableMenuItem(string name, bool value)
        {
            object obj;

            if (Resources.TryGetValue(name, out obj))
            {
                if (obj is Control)
                {
                    ((Control)obj).Enabled = value;
                }
                else if (obj is System.Windows.Forms.ToolStripMenuItem)
                {
                    ((System.Windows.Forms.ToolStripMenuItem)obj).Enabled = value;
                }
            }
        }

        /// <summary>
        /// Works as a pair with Parse. Format shows the stored value in the current language, and
        /// Parse turns the edited text back to English before it is written to the data class. If
        /// no translation is found, the value is left unchanged. A null value throws at ToString.
        /// </summary>
        public void StaticListBinding_Format(object sender, ConvertEventArgs e)
        {
            string translatedValue = StringResourceTranslationUtil.TranslateToCurrentLangString(e.Value.ToString());

            if (!String.IsNullOrEmpty(translatedValue))
                e.Value = translatedValue;
        }

        public void StaticListBinding_Parse(object sender, ConvertEventArgs e)
        {
            //we need to translate back the values so that it is set in the dataclass properly
            string translatedValue = StringResourceTranslationUtil.TranslateBackToEnglish(e.Value.ToString());

            if (!String.IsNullOrEmpty(translatedValue))
                e.Value = translatedValue;
        }

        private int stopwatch = Environment.TickCount;
        protected BarcodeState()
        {          
        }

    }
}
