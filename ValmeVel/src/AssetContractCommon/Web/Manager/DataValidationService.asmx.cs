namespace ValmeVel.AssetContractCommon.Web.Manager {
	using System;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using System.Web;
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using Brareza.Resource;
	[WebService(Namespace = "http://brareza.com/eXpress/Resource/Manager/DataValidationService")]
	[Guid("3332CB24-3FC2-422b-85F8-F359933E81D1")]
	public class DataValidationService : System.Web.Services.WebService {
		/// <summary>
		/// Runs the designer hook, which sets nothing here, so components stays null.
		/// </summary>
		public DataValidationService() {
			InitializeComponent();
		}

		private IContainer components = null;

		private void InitializeComponent() {

		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		[WebMethod(EnableSession = true)]
		public string GetAutoGenerateValue(Guid rtGuid, Guid erdcGuid, string colName) {
			var ret = DataClassColumnPresentation.GetAutoGenerateValue(rtGuid, erdcGuid, colName);
			// A null result becomes an empty string, so callers never receive null.
			return ret == null ? String.Empty : ret;
		}
	}
}
