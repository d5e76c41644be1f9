/*
 * Maps data class names to Guids and writes them, with a resource Guid and a resource type Guid,
 * into a JavaScript startup script. Callers fill the map through the indexer, then call
 * RegisterScript.
 */
namespace ValmeVel.Barcode.Web.UI.Controls {
	using System;
	using System.Collections.Generic;
	using System.Web.UI;
	using System.Linq;
	public class DataClassKeyLookup {
		private readonly Dictionary<string, Guid> _keyLookupMapGuidRtk = new Dictionary<string, Guid>();

		public void Clear() {
			_keyLookupMapGuidRtk.Clear();
		}

		public Guid this[string s] {
			// Reading a name that was never set throws KeyNotFoundException. Setting an existing
			// name overwrites it.
			get { return _keyLookupMapGuidRtk[s]; }
			set { _keyLookupMapGuidRtk[s] = value; }
		}

		public void RegisterScript(Page page, Guid resourceItem, Guid resourceType) {
			// Nothing is emitted when the map is empty, when the request has KeyLookup=0, or when
			// the script is already registered for this page.
			if (_keyLookupMapGuidRtk.Count <= 0 ||
					page.Request.Params["KeyLookup"] == "0" ||
					page.ClientScript.IsStartupScriptRegistered("_keyLookup_Resource")) return;

			string script1 = string.Format(
				@"var _keyLookup_ResourceGuid = null;						// ResourceGuid
				  var _keyLookup_ResourceTypeGuid = null;					// ResourceTypeGuid
				  var _keyLookup_ResourceTypeKeyGuidMap = new Array();		// Array[ResourceDataClassName] = ResourceDataClassGuid");
			// One assignment line per entry is appended. For example, "Asset" mapped to a Guid
			// becomes _keyLookup_ResourceTypeKeyGuidMap["Asset"] = "<guid>".
			string script2 = _keyLookupMapGuidRtk.Keys.Aggregate(string.Empty, (current, dcName) => current +
																		  string.Format(@"
									_keyLookup_ResourceTypeKeyGuidMap[""{0}""] = ""{1}"";", dcName, _keyLookupMapGuidRtk[dcName]));
			if (script2 == string.Empty)
				return;
			// script1 goes into slot {3} at the top, so the variables are declared before they are
			// assigned. An empty Guid is written as an empty string.
			page.ClientScript.RegisterStartupScript(page.GetType(), "_keyLookup_Resource",
				string.Format(@"
									<script language=""javascript"">
										{3}
										_keyLookup_ResourceGuid = ""{0}"";
										_keyLookup_ResourceTypeGuid = ""{1}"";
										{2}
									</script>",
					resourceItem == Guid.Empty ? string.Empty : resourceItem.ToString(),
					resourceType == Guid.Empty ? string.Empty : resourceType.ToString(),
					script2, script1)
				);
		}
	}
}
