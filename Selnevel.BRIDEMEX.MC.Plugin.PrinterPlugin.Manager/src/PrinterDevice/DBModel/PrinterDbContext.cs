using System.Data.Entity;
using Selnevel.BRIDEMEX.MC.Node.DBModel;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.DBModel
{
	/// <summary>
	/// Node's tables (SYS_Devices, SYS_DeviceResources, ...) and the printers' PRT_Printers.
	/// </summary>
	internal class PrinterDbContext : NodeDbContext
	{
		public DbSet<PrinterEntity> PRT_Printers { get; set; }
	}
}
