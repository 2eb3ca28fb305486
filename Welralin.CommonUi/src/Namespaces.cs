// Namespaces that files import but that declare nothing they use. The Welralin.CommonUi ones hold
// an internal marker class, so that the modules referencing this one see them too.
namespace Welralin.CommonUi.Controllers.Assets { internal static class NamespaceMarker { } }
namespace Welralin.CommonUi.Controllers.Panels { internal static class NamespaceMarker { } }
namespace Welralin.CommonUi.Controllers.Popups { internal static class NamespaceMarker { } }
namespace Welralin.CommonUi.Extensions { internal static class NamespaceMarker { } }
namespace Welralin.CommonUi.Helpers { internal static class NamespaceMarker { } }
namespace Welralin.CommonUi.Models { internal static class NamespaceMarker { } }
namespace Welralin.CommonUi.Serialization { internal static class NamespaceMarker { } }
namespace Welralin.CommonUi.ServiceInterface.Entity { internal static class NamespaceMarker { } }
namespace Welralin.CommonUi.StaticHelpers { internal static class NamespaceMarker { } }
namespace Welralin.CommonUi.TaskHelpers { internal static class NamespaceMarker { } }
namespace Welralin.CommonUi.ViewModels.Alerts { internal static class NamespaceMarker { } }
namespace Welralin.CommonUi.ViewModels.Buy { internal static class NamespaceMarker { } }
namespace Welralin.CommonUi.Views.Keys { internal static class NamespaceMarker { } }
namespace Rsql.Entities { }
namespace Rsql.Enums { }
namespace MyTrader.Core { }
namespace Traders.Common.Alerts.Android.Services { }
// Declared empty in ElteVex, RSQLClient and AlertsModule too, which other assemblies do not see.
namespace ElteVex.Access { }
namespace ElteVex.Extensions { }
namespace ElteVex.Helper { }
namespace ElteVex.HistoryData { }
namespace ElteVex.Mapper.Serialization { }
namespace ElteVex.Provider.Components.History { }
namespace RSQLClient.Logging { }
namespace AlertsModule.Factories.Abstract { }
