/*
 * The preferences screen: the scan action of picker fields and of text fields, the language of
 * the synchronized data and the data location. UIInstantiated and UILayoutCompleted show the
 * stored preferences, and Ok_Click writes the choices back to Program.Preferences and saves them;
 * Cancel_Click leaves them as they were. A new data location is used from the next start, when the
 * data store is opened.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FenriNor.Application;
using FenriNor.Forms;

namespace Brareza.Barcoder
{
    internal class PreferencesState : BarcodeState
    {
        private ComboBox cmbPickerScanMode;
        private ComboBox cmbTextScanMode;
        private ComboBox cmbLanguage;
        private FenriNor.Forms.TextBox txtDataDevice;
        private FenriNor.Forms.TextBox txtDataPath;

        /// <summary>
        /// Every picker scan mode with the caption Preferences gives it.
        /// </summary>
        public List<ListItem<PickerScanMode>> PickerScanModes
        {
            get
            {
                List<ListItem<PickerScanMode>> modes = new List<ListItem<PickerScanMode>>();
                foreach (PickerScanMode mode in Enum.GetValues(typeof(PickerScanMode)))
                    modes.Add(new ListItem<PickerScanMode>(Preferences.GetPickerScanAppendText(mode), mode));
                return modes;
            }
        }

        /// <summary>
        /// Every text scan mode with the caption Preferences gives it.
        /// </summary>
        public List<ListItem<TextScanMode>> TextScanModes
        {
            get
            {
                List<ListItem<TextScanMode>> modes = new List<ListItem<TextScanMode>>();
                foreach (TextScanMode mode in Enum.GetValues(typeof(TextScanMode)))
                    modes.Add(new ListItem<TextScanMode>(Preferences.GetTextScanAppendModeText(mode), mode));
                return modes;
            }
        }

        public List<ListItem<string>> LanguageList
        {
            get { return Preferences.Languages; }
        }

        protected override void UIInstantiated()
        {
            base.UIInstantiated();

            GetControls();

            Preferences preferences = Program.Preferences;
            txtDataDevice.Text = preferences.DataDevice;
            txtDataPath.Text = preferences.DataPath;
        }

        /// <summary>
        /// The lists are filled from their sources once the screen is laid out, so their choices
        /// are shown from here.
        /// </summary>
        protected override void UILayoutCompleted()
        {
            base.UILayoutCompleted();

            Preferences preferences = Program.Preferences;
            cmbPickerScanMode.SelectedValue = preferences.PickerAutoScanMode;
            cmbTextScanMode.SelectedValue = preferences.TextScanMode;
            cmbLanguage.SelectedValue = preferences.Language;
        }

        public void Ok_Click(object sender, EventArgs e)
        {
            Preferences preferences = Program.Preferences;
            preferences.PickerAutoScanMode = (PickerScanMode)cmbPickerScanMode.SelectedValue;
            preferences.TextScanMode = (TextScanMode)cmbTextScanMode.SelectedValue;
            preferences.Language = (string)cmbLanguage.SelectedValue;
            preferences.DataDevice = txtDataDevice.Text;
            preferences.DataPath = txtDataPath.Text;
            preferences.Save();

            Manager.Return();
        }

        public void Cancel_Click(object sender, EventArgs e)
        {
            Manager.Return();
        }

        private void GetControls()
        {
            cmbPickerScanMode = (ComboBox)this["cmbPickerScanMode"];
            cmbTextScanMode = (ComboBox)this["cmbTextScanMode"];
            cmbLanguage = (ComboBox)this["cmbLanguage"];
            txtDataDevice = (FenriNor.Forms.TextBox)this["txtDataDevice"];
            txtDataPath = (FenriNor.Forms.TextBox)this["txtDataPath"];
        }
    }
}
