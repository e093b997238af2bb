using System.ComponentModel.DataAnnotations.Schema;
using Selnevel.BRIDEMEX.MC.Node.DBModel;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.DBModel
{
	/// <summary>
	/// A printer: its row of SYS_Devices and the printer's own columns in PRT_Printers (one table per type, joined by DeviceId).
	/// Public, as EF makes the lazy-loading proxy (DailyCounters, DailyStatuses, ...) only of a public type.
	/// </summary>
	[Table("PRT_Printers")]
	public class PrinterEntity : DeviceBaseEntity
	{
		public int MediaPathMaxSpeed { get; set; }
		public int MediaPathMaxSpeedPrintUnit { get; set; }
		public int NumOfColors { get; set; }

		public override object Clone()
		{
			return MemberwiseClone();
		}
	}
}
