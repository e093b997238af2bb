namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Managers.Common.Snmp {}
namespace iWMC.DTO.MA {}
namespace Selnevel.PelneNex.Protocol.Common.Shared {}
namespace Selnevel.PelneNex.Protocol.Snmp.Smop.Agent {}
namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Ma.Slp {}
namespace Selnevel.BRIDEMEX.MC.Commons.Http {}
