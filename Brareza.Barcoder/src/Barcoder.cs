/*
 * Holds three parts of the client. Preferences reads and writes the scan modes, sync language and
 * data location through the application's configuration manager, and turns them into display
 * captions and a language code. UnhandledExceptionDialog shows a modal error message whose details
 * box starts collapsed and opens on request. Response turns JSON replies, optionally
 * base64-wrapped, into small message types. Preferences keeps its values in fields, so Load must
 * run before they reflect stored settings, and Save writes every field back in one pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Brareza.Barcoder.Synchronization;

using FenriNor.Configuration;
using System.Data.SqlServerCe;
using FenriNor.Data;
using FenriNor.Forms;
using FenriNor.Application;

using ConfigurationManager = FenriNor.Configuration.ConfigurationManager;

namespace Brareza.Barcoder
{
    public class Preferences
	{
		public const string LOCAL_STORAGE = "";
        public const string DEVICE_LANGUAGE = "~";

        /// <summary>
        /// These keys name entries in AppSettings; Load and Save only use the picker and text
        /// append, sync language, data device and data path keys.
        /// </summary>
        private const string SETTING_DATA_DEVICE = "DataDevice";
		private const string SETTING_DATA_PATH = "DataPath";
		public const string SETTING_DATA_MAX_SIZE = "DataMaxSize";
		public const string SETTING_DATA_MAX_BUFFER_SIZE = "DataMaxBufferSize";
		public const string SETTING_DATA_LOCK_TIMEOUT = "DataLockTimeout";
		public const string SETTING_SYNC_LANGUAGE = "SyncLanguage";
        public const string SETTING_SCAN_SELECTION = "ScanSelection";
        public const string SETTING_SCAN_TRIGGER = "ScanTrigger";
        private const string SETTING_SCAN_PICKER_APPEND = "ScanPickerAppend";
        private const string SETTING_SCAN_TEXT_APPEND = "ScanTextAppend";
        
		private const char SCAN_SELECTION_SEPARATOR = ',';

		private string m_dataDevice = string.Empty;
		private string m_dataPath = "";
		private string m_language = "";
		private PickerScanMode m_pickerScanMode;
        private TextScanMode m_textScanMode;
        /// <summary>
        /// Shared by all instances and rebuilt on every read of Languages.
        /// </summary>
        private static List<ListItem<string>> m_languages;        

		public string DataDevice
		{
			get { return m_dataDevice; }
			set { m_dataDevice = value; }
		}

		public string DataPath
		{
			get { return m_dataPath; }
			set { m_dataPath = value; }
		}

		public PickerScanMode PickerAutoScanMode
		{
			get { return m_pickerScanMode; }
			set { m_pickerScanMode = value; }
		}

		public string PickerScanModeText
		{
			get
			{
				return GetPickerScanAppendText( m_pickerScanMode );
			}
		}

		/// <summary>
		/// Only Append has its own caption; Replace and every other value fall back to the Replace
		/// caption.
		/// </summary>
		public static string GetPickerScanAppendText( PickerScanMode pickerScanMode )
		{
			switch(pickerScanMode)
			{
				case PickerScanMode.Append:
					return Brareza.Barcoder.Properties.Resources.Preferences_Caption_Append;

				default:
					return Brareza.Barcoder.Properties.Resources.Preferences_Caption_Replace;
			}
		}

		public string Language
		{
			get { return m_language; }
			set { m_language = value; }
		}

		public TextScanMode TextScanMode
		{
			get { return m_textScanMode; }
			set { m_textScanMode = value; }
		}

        public string TextScanModeText
		{
			get
			{
                return GetTextScanAppendModeText( m_textScanMode );
			}
		}

		/// <summary>
		/// Append and Insert have their own captions; every other value shows the Replace caption.
		/// </summary>
		public static string GetTextScanAppendModeText( TextScanMode textScanMode )
		{
			switch(textScanMode)
			{
				case TextScanMode.Append:
					return Brareza.Barcoder.Properties.Resources.Preferences_Caption_Append;

				case TextScanMode.Insert:
					return Brareza.Barcoder.Properties.Resources.Preferences_Caption_Insert;

				default:
					return Brareza.Barcoder.Properties.Resources.Preferences_Caption_Replace;
			}
		}

        public static List<ListItem<string>> Languages
        {
            get 
            {
                // Each read builds a new list and overwrites the static field, so a caller holding
                // an earlier list keeps its own copy. The first entry carries DEVICE_LANGUAGE,
                // which GetLanguageCode turns into the device culture; the other entries carry
                // culture names such as "fr-FR".
                m_languages = new List<ListItem<string>>();

                m_languages.Add( new ListItem<string>( Brareza.Barcoder.Properties.Resources.Preference_Language_Device,
                                                       DEVICE_LANGUAGE ) );
                m_languages.Add( new ListItem<string>( Brareza.Barcoder.Properties.Resources.Preference_Language_English,
                                                       "en-US" ) );
                m_languages.Add( new ListItem<string>( Brareza.Barcoder.Properties.Resources.Preference_Language_French,
                                                       "fr-FR" ) );
                m_languages.Add( new ListItem<string>( Brareza.Barcoder.Properties.Resources.Preference_Language_German,
                                                       "de-DE" ) );
                m_languages.Add( new ListItem<string>( Brareza.Barcoder.Properties.Resources.Preference_Language_Italian,
                                                       "it-IT" ) );
                m_languages.Add( new ListItem<string>( Brareza.Barcoder.Properties.Resources.Preference_Language_Japanese,
                                                       "ja-JP" ) );
                m_languages.Add( new ListItem<string>( Brareza.Barcoder.Properties.Resources.Preference_Language_Korean,
                                                       "ko-KR" ) );
                m_languages.Add( new ListItem<string>( Brareza.Barcoder.Properties.Resources.Preference_Language_Portuguese,
                                                       "pt-PT" ) );
                m_languages.Add( new ListItem<string>( Brareza.Barcoder.Properties.Resources.Preference_Language_Russian,
                                                       "ru-RU" ) );
                m_languages.Add( new ListItem<string>( Brareza.Barcoder.Properties.Resources.Preference_Language_Chinese,
                                                       "zh-CN" ) );
                m_languages.Add( new ListItem<string>( Brareza.Barcoder.Properties.Resources.Preference_Language_ChineseTraditional,
                                                       "zh-TW" ) );
                m_languages.Add( new ListItem<string>( Brareza.Barcoder.Properties.Resources.Preference_Language_Spanish,
                                                       "es-ES" ) );

                return m_languages;
            }
        }

		/// <summary>
		/// A missing or empty setting leaves its field unchanged, so defaults and values set before
		/// the call survive. A scan mode whose parsing throws is reset to Replace instead of
		/// failing the load.
		/// </summary>
		public void Load()
		{
            ConfigurationManager config = Program.ConfigurationManager;

			string sValue = config.AppSettings[SETTING_SCAN_PICKER_APPEND];

			if(!string.IsNullOrEmpty( sValue ))            
			{                
				try
				{
					m_pickerScanMode = Enum<PickerScanMode>.Parse( sValue, true );
				}
				catch(Exception)
				{
					m_pickerScanMode = PickerScanMode.Replace;
				}
			}

            sValue = config.AppSettings[SETTING_SCAN_TEXT_APPEND];

			if(!string.IsNullOrEmpty( sValue ))
			{
				try
				{                    
					m_textScanMode = Enum<TextScanMode>.Parse( sValue, true );
				}
				catch(Exception)
				{                    
					m_textScanMode = TextScanMode.Replace;
				}
			}

			sValue = config.AppSettings[SETTING_SYNC_LANGUAGE];

			if(!string.IsNullOrEmpty( sValue ))
			{
				m_language = sValue;
			}

			sValue = config.AppSettings[SETTING_DATA_DEVICE] ?? "";

			if(!string.IsNullOrEmpty( sValue ))
			{
				m_dataDevice = sValue;
			}

			sValue = config.AppSettings[SETTING_DATA_PATH];

			if(!string.IsNullOrEmpty( sValue ))
			{
				m_dataPath = sValue;
			}
		}

		/// <summary>
		/// Writes all five settings, including empty ones, then persists the configuration with a
		/// single Save call.
		/// </summary>
		public void Save()
		{
            ConfigurationManager config = Program.ConfigurationManager;

			config.AppSettings[SETTING_SCAN_PICKER_APPEND] = m_pickerScanMode.ToString();

			config.AppSettings[SETTING_SCAN_TEXT_APPEND] = m_textScanMode.ToString();
			
			config.AppSettings[SETTING_SYNC_LANGUAGE] = m_language;

			config.AppSettings[SETTING_DATA_DEVICE] = m_dataDevice;
			
			config.AppSettings[SETTING_DATA_PATH] = m_dataPath;

			config.Save();
		}

        /// <summary>
        /// Returns the stored code unchanged unless it is DEVICE_LANGUAGE. For example, "de-DE" is
        /// returned as is, while "~" yields Program.Culture. The manifest request sends this value
        /// as its language attribute.
        /// </summary>
        public string GetLanguageCode()
        {
            if(m_language != DEVICE_LANGUAGE)
            {
                return m_language;
            }
            else
            {
                return Program.Culture;
            }
        }
	}

	public class UnhandledExceptionDialog : Form
	{
		private IContainer components;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.Button DetailButton;
		private System.Windows.Forms.Label MessageLabel;
		private System.Windows.Forms.TextBox DetailsTextbox;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.OkButton = new System.Windows.Forms.Button();
            this.DetailButton = new System.Windows.Forms.Button();
            this.MessageLabel = new System.Windows.Forms.Label();
            this.DetailsTextbox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // OkButton
            // 
            this.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.OkButton.Location = new System.Drawing.Point(187, 51);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(75, 23);
            this.OkButton.TabIndex = 0;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            // 
            // DetailButton
            // 
            this.DetailButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.DetailButton.Location = new System.Drawing.Point(97, 51);
            this.DetailButton.Name = "DetailButton";
            this.DetailButton.Size = new System.Drawing.Size(84, 23);
            this.DetailButton.TabIndex = 1;
            this.DetailButton.Text = "More Details";
            this.DetailButton.UseVisualStyleBackColor = true;
            this.DetailButton.Click += new System.EventHandler(this.DetailButton_Click);
            // 
            // MessageLabel
            // 
            this.MessageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.MessageLabel.AutoSize = true;
            this.MessageLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.MessageLabel.Location = new System.Drawing.Point(14, 11);
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.Size = new System.Drawing.Size(247, 26);
            this.MessageLabel.TabIndex = 2;
            this.MessageLabel.Text = "An error has occurred.\r\nPlease reload the page to restart Barcode Console.";
            // 
            // DetailsTextbox
            // 
            this.DetailsTextbox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DetailsTextbox.Location = new System.Drawing.Point(17, 44);
            this.DetailsTextbox.Multiline = true;
            this.DetailsTextbox.Name = "DetailsTextbox";
            this.DetailsTextbox.ReadOnly = true;
            this.DetailsTextbox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.DetailsTextbox.Size = new System.Drawing.Size(246, 0);
            this.DetailsTextbox.TabIndex = 3;
            // 
            // UnhandledExceptionDialog
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.OkButton;
            this.ClientSize = new System.Drawing.Size(274, 83);
            this.Controls.Add(this.DetailsTextbox);
            this.Controls.Add(this.MessageLabel);
            this.Controls.Add(this.DetailButton);
            this.Controls.Add(this.OkButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UnhandledExceptionDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Error";
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

        /// <summary>
        /// The designer sets fixed texts; these lines replace them with localized resource strings,
        /// so the resources decide what the user sees.
        /// </summary>
        public UnhandledExceptionDialog()
        {
            InitializeComponent();

			this.Text = Brareza.Barcoder.Properties.Resources.UnhandledException_Title;
            this.MessageLabel.Text = Brareza.Barcoder.Properties.Resources.UnhandledException_MessageLabel;
            this.OkButton.Text = Brareza.Barcoder.Properties.Resources.UnhandledException_OkButton;
            this.DetailButton.Text = Brareza.Barcoder.Properties.Resources.UnhandledException_MoreDetailsButton;
        }

        /// <summary>
        /// The object initializer fills the details text box before the dialog opens, and
        /// ShowDialog blocks until the user closes it.
        /// </summary>
        public static void Show( Exception error )
		{
            using (var dialog = new UnhandledExceptionDialog {DetailsTextbox = {Text = FenriNor.StringHelper.ConvertExceptionToString(error)}}) dialog.ShowDialog();
		}

        #region Button event handlers

        /// <summary>
        /// The details text box starts at zero height and is anchored to all four edges, so growing
        /// the form to 560 by 220 stretches it into view. The button is hidden because the details
        /// cannot be collapsed again.
        /// </summary>
        private void DetailButton_Click( object sender, EventArgs e )
        {
            this.SuspendLayout();
            this.Size = new System.Drawing.Size(560, 220);
            this.DetailButton.Visible = false;            
            this.ResumeLayout();
        }

        #endregion
    }

    public class Response
    {
        public Response()
        {
        }

        /// <summary>
        /// Shape of a reply: a return code, a token and a message text.
        /// </summary>
        [System.Runtime.Serialization.DataContractAttribute]
        public class ResponseMessage
        {
             [System.Runtime.Serialization.DataMemberAttribute] 
             public LicenseServiceReturnCodes Code { get; set; }

             [System.Runtime.Serialization.DataMemberAttribute] 
             public string Token { get; set; }

             [System.Runtime.Serialization.DataMemberAttribute]
             public string Message { get; set; }
        }

        /// <summary>
        /// Pairs a message text with its signature.
        /// </summary>
        [System.Runtime.Serialization.DataContractAttribute]
        public class SignedPacket
        {
            [System.Runtime.Serialization.DataMemberAttribute] 
            public string Message { get; set; }

            [System.Runtime.Serialization.DataMemberAttribute] 
            public string Signature { get; set; }
        }
        
        public enum LicenseServiceReturnCodes { OK, Error };    

        /// <summary>
        /// When isBase64 is true, the input is base64 text whose bytes are read as UTF-8 JSON, and
        /// invalid base64 throws a FormatException. Otherwise the string is passed through UTF-8
        /// and back, then used as JSON. Deserialization errors from JavaScriptSerializer are not
        /// caught here.
        /// </summary>
        public static T ParseJson<T> ( string jsonResponse, bool isBase64 )
        {
            var c = new System.Web.Script.Serialization.JavaScriptSerializer();

            byte[] plainTextBytes = null;

            if ( isBase64 )
                plainTextBytes = Convert.FromBase64String ( jsonResponse );
            else
                plainTextBytes = Encoding.UTF8.GetBytes ( jsonResponse );

            return c.Deserialize<T> ( Encoding.UTF8.GetString ( plainTextBytes ) );
        }
    }
}
