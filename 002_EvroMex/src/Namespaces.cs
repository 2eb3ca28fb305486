// Namespaces that files import but that declare nothing 002 uses.
namespace ElteVex.Utils
{
}

namespace Welralin.CommonUi.StaticHelpers
{
}
