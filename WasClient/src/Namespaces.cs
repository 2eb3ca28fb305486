// Namespaces that files of this module import but that supply nothing to them; declared so the
// imports resolve.
namespace ElteVex.HistoryData.Column { }
namespace ElteVex.HistoryData.Values { }
namespace ElteVex.Proxy.DataStructs { }
namespace ElteVex.Proxy.Extensions { }
namespace ElteVex.Proxy.Model { }
namespace WasClient.Common { }
