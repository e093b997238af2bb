// Namespaces that files of the Manager import (using) but whose types none of the built files use:
// TaskControl.Tasks (Manager.WebApp L10NController), TaskControl.SIM.TaskAssigner and Commons.Extension
// (DataCleanerTaskRunner), TaskControl.Model.Targets.ProvisioningQuery (Manager.WebApp NodeLoginMessage),
// TaskControl.Model.RequestInfo (Dashboard DeviceMapPanelDashboardDataSource).
namespace Selnevel.BRIDEMEX.MC.TaskControl.Tasks { }
namespace Selnevel.BRIDEMEX.MC.TaskControl.SIM.TaskAssigner { }
namespace Selnevel.BRIDEMEX.MC.TaskControl.Model.Targets.ProvisioningQuery { }
namespace Selnevel.BRIDEMEX.MC.TaskControl.Model.RequestInfo { }
namespace Selnevel.BRIDEMEX.MC.Commons.Extension { }
