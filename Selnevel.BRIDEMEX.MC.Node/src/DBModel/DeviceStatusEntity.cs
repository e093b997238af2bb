/*
 * One status report row for a device, holding received time, status, severity and training as
 * integers, an alerts class and alert text, and SameAsPrev and IsLast flags. The constructor sets
 * Unknown status, None severity and training, the minimum date, and a random DeviceId. StatusId is
 * not assigned there.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[System.ComponentModel.DataAnnotations.Schema.Table("SYS_DeviceStatuses")]
	public class DeviceStatusEntity
	{
		public DeviceStatusEntity()
		{
			DeviceId = Guid.NewGuid();
			ReceivedDate = new DateTime(1, 1, 1);
			Status = (int) DTO.MA.DevStatus.Unknown;
			Severity = (int) DTO.MA.DeviceStatusDTO.SeverityLevel.None;
			Training = (int) DTO.MA.DeviceStatusDTO.TrainingLevel.None;
		}

		[Key]
		public Guid StatusId { get; set; }
		public Guid DeviceId { get; set; }
		public DateTime ReceivedDate { get; set; }
		public int Status { get; set; }
		public int Severity { get; set; }
		public int Training { get; set; }
		public bool SameAsPrev { get; set; }
		public bool IsLast { get; set; }
		[StringLength(100)]
		public string AlertsClass { get; set; }
		public string Alerts { get; set; }

		[ForeignKey("DeviceId")]
		public virtual DeviceBaseEntity Device { get; set; }
	}
}
