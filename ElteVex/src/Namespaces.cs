// Namespaces that files of this project import but that hold nothing they use.
namespace ElteVex.Signals { }
namespace Microsoft.AppCenter.Crashes { }
