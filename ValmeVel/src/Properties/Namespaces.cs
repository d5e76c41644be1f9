/*
 * Namespaces of the barcode solution that the application's files import without using a type
 * from them; each holds one internal marker so that the import resolves.
 */
namespace ValmeVel.Barcode.Base.Database { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.Base.Database.QueryManager { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.Base.Helpers { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.Base.Licensing { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.Base.StaticData { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.Base.Utils { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.BLL { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.DAL { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.Resource { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.Resource.Types { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.ResourceValidation { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.SharedData.Models.JSONModels { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.Sync.Actions { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.Synchronization.BLL { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.Web.ActiveDirectory { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.Web.Configuration { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.Web.Reports.Util { internal static class NamespaceMarker { } }
namespace ValmeVel.Barcode.Web.UI.Controls.DownloadDevicePage.ViewModels { internal static class NamespaceMarker { } }
namespace ValmeVel.BarcodeSync.SMP.DataProviders { internal static class NamespaceMarker { } }
namespace ValmeVel.DAL.DOM { internal static class NamespaceMarker { } }
