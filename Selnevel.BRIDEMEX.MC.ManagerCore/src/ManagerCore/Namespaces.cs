// Namespaces that files of the Manager import (using) but whose types none of the built files use:
// ManagerCore.MaObject, .MaService, .MaTask (Manager.WebApp L10NController, LocalConfigsController),
// ManagerCore.Provider.Plugin.MA (Manager.WebApp CpcaCredentialTableSettings).
namespace Selnevel.BRIDEMEX.MC.ManagerCore.MaObject { }
namespace Selnevel.BRIDEMEX.MC.ManagerCore.MaService { }
namespace Selnevel.BRIDEMEX.MC.ManagerCore.MaTask { }
namespace Selnevel.BRIDEMEX.MC.ManagerCore.Provider.Plugin.MA { }
