// Namespaces that files import and take nothing from.
namespace RSQLClient.Receivers
{
}

namespace RSQLClient.Logging
{
}

namespace ElteVex.Containers.ChartField
{
}
