// Namespaces that files of PrinterDcm.Manager import (using) but whose types none of the built files use
// (or whose used types live in the files of this part).
namespace Selnevel.BRIDEMEX.MC.Core { }
namespace Selnevel.BRIDEMEX.MC.PlatformManager { }
namespace Selnevel.BRIDEMEX.MC.Commons.Utils { }
namespace Selnevel.BRIDEMEX.MC.Commons.Extensions { }
namespace Selnevel.BRIDEMEX.MC.Manager.Mail.Util { }
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.Utils { }
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Dto { }
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DeviceSpecificExecutors { }
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.ValueConverters { }
