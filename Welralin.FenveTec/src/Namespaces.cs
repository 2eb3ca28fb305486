// Namespaces that files of this project import but that hold nothing they use.
namespace Welralin.FenveTec.Network { }
namespace Welralin.FenveTec.BosPackets.Secondary { }
namespace Welralin.FenveTec.Context { }
namespace Welralin.FenveTec.Models { }
namespace Welralin.FenveTec.Logic.OrderPopup { }
namespace Welralin.FenveTec.Logic.YouTube { }
namespace Welralin.FenveTec.Controllers.OneClickTradeProvider { }
namespace Bos.Alerts.Client { }
namespace EvroMex.Instruments { }
namespace EvroMex.Configuration { }
namespace EvroMex.Logic { }
namespace EvroMex.Filters { }
namespace ElteVex.Alerts { }
namespace ElteVex.ClientCommon.Services { }
namespace ElteVex.Service.Enums { }
namespace ElteVex.Common { }
namespace ElteVex.PortableLogic { }
