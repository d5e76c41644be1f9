/*
 * Namespaces of the platform's web console that the server's pages import without using a type
 * from them; each holds one internal marker so that the import resolves.
 */
namespace Brareza { internal static class NamespaceMarker { } }
namespace Brareza.AssetContractCommon.Controls { internal static class NamespaceMarker { } }
namespace Brareza.Common.Collections.List { internal static class NamespaceMarker { } }
namespace Brareza.Common.Extensions { internal static class NamespaceMarker { } }
namespace Brareza.Common.UI { internal static class NamespaceMarker { } }
namespace Brareza.Localization { internal static class NamespaceMarker { } }
namespace Brareza.NS.BusinessRuleServices { internal static class NamespaceMarker { } }
namespace Brareza.NS.ConnectionSettings { internal static class NamespaceMarker { } }
namespace Brareza.NS.IdentityManagement { internal static class NamespaceMarker { } }
namespace Brareza.NS.Organization { internal static class NamespaceMarker { } }
namespace Brareza.NS.RepositoryService { internal static class NamespaceMarker { } }
namespace Brareza.NS.RepositoryService.ItemData { internal static class NamespaceMarker { } }
namespace Brareza.NS.Security.Auditing { internal static class NamespaceMarker { } }
namespace Brareza.NS.Security.Providers.DSPolicy { internal static class NamespaceMarker { } }
namespace Brareza.NS.Security.Providers.DSPolicy.DataStore { internal static class NamespaceMarker { } }
namespace Brareza.NS.Security.Providers.DSPolicy.Processing { internal static class NamespaceMarker { } }
namespace Brareza.NS.Security.Providers.DSPolicy.Processing.Active { internal static class NamespaceMarker { } }
namespace Brareza.NS.Security.Providers.DSPolicy.Status { internal static class NamespaceMarker { } }
namespace Brareza.NS.Security.Providers.DSProviders { internal static class NamespaceMarker { } }
namespace Brareza.NS.Security.SecurityTrustee { internal static class NamespaceMarker { } }
namespace Brareza.NS.SettingsManagement { internal static class NamespaceMarker { } }
namespace Brareza.NS.UI.Options { internal static class NamespaceMarker { } }
namespace Brareza.NS.UI.SessionState { internal static class NamespaceMarker { } }
namespace Brareza.NS.UI.SessionState.EntityManagement { internal static class NamespaceMarker { } }
namespace Brareza.NS.UI.WebControls { internal static class NamespaceMarker { } }
namespace Brareza.NS.UI.WebControls.Comparers { internal static class NamespaceMarker { } }
namespace Brareza.NS.UI.WebControls.GridControl { internal static class NamespaceMarker { } }
namespace Brareza.Resource.UI { internal static class NamespaceMarker { } }
namespace Brareza.WebControls.DebugSentinel { internal static class NamespaceMarker { } }
namespace Brareza.Database { internal static class NamespaceMarker { } }
namespace Brareza.NS.ItemManagement.DataClasses { internal static class NamespaceMarker { } }
