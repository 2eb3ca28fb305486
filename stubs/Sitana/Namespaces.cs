// Stand-in for namespaces of the Sitana framework that the project only names in `using` lines
// (non-UI ones). A namespace is only visible to other assemblies if it holds a type, so each
// holds an empty internal marker class.
namespace Sitana.Framework.Utils { internal static class NamespaceMarker { } }
namespace Sitana.Framework.Logs { internal static class NamespaceMarker { } }
namespace Sitana.Framework.Asynchronous { internal static class NamespaceMarker { } }
namespace Sitana.Framework.Storage { internal static class NamespaceMarker { } }
namespace Sitana.Framework.Extensions { internal static class NamespaceMarker { } }
namespace Sitana.Framework.Nom.Localizator { internal static class NamespaceMarker { } }
namespace Sitana.Framework.Entities { internal static class NamespaceMarker { } }
namespace Sitana.Framework.BackEnd { internal static class NamespaceMarker { } }
namespace Sitana.Framework.Platforms { internal static class NamespaceMarker { } }
namespace Sitana.Framework.Cs.MathUtils { internal static class NamespaceMarker { } }
namespace Sitana.Framework.Gestures { internal static class NamespaceMarker { } }
namespace Sitana.Framework.Logic { internal static class NamespaceMarker { } }
namespace Sitana.Framework.Management { internal static class NamespaceMarker { } }
namespace Sitana.Framework.Validators.Errors { internal static class NamespaceMarker { } }
namespace Sitana.Framework.ThirdParty.HaynieResearch { internal static class NamespaceMarker { } }
namespace Sitana.Framework.Threads { internal static class NamespaceMarker { } }
namespace Sitana.Framework.Tabs.Ui.Views { internal static class NamespaceMarker { } }
namespace Sitana.Json { internal static class NamespaceMarker { } }
