// Namespaces that files import but that declare nothing EvroMex uses.
namespace ElteVex.Utils
{
}

namespace Welralin.CommonUi.StaticHelpers
{
}
