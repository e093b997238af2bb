using System.ComponentModel.DataAnnotations.Schema;
using Selnevel.BRIDEMEX.MC.Node.DBModel;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.DBModel
{
	/// <summary>
	/// A printer: its row of SYS_Devices and the printer's own columns in PRT_Printers (one table per type, joined by DeviceId).
	/// </summary>
	[Table("PRT_Printers")]
	internal class PrinterEntity : DeviceBaseEntity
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
