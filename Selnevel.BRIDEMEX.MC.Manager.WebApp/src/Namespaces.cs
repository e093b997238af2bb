// Namespaces that files of Manager.WebApp import (using) but whose types none of the built files use
// (or whose used types live in the files of this part).
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Machine { }
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Widget.Api { }
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Response { }
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Request { }
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Footprint { }
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Error { }
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Configs { }
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Common { }
namespace Selnevel.BRIDEMEX.MC.CoreBase.Log { }
namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql.AutoTemp { }
namespace Selnevel.BRIDEMEX.MC.DataAccess.Develop { }
namespace Selnevel.BRIDEMEX.MC.CounterTypeManager.BusinessModel { }
namespace Selnevel.BRIDEMEX.MC.Commons.ASPFilters { }
namespace Selnevel.BRIDEMEX.MC.Commons.JsonUtils { }
namespace Selnevel.BRIDEMEX.MC.Scheduler.Model { }
namespace Scheduler.Controllers { }
namespace Selnevel.BRIDEMEX.MC.Node.Model.Targets { }
namespace BRIDEMEX.SmartUI.Dashboard.Model { }
namespace Selnevel.BRIDEMEX.MC.Manager.TableUtils.Filter { }
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Map { }
