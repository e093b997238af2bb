/*
 * One stored webhook configuration row. Entity Framework checks the length and required attributes
 * when SaveChanges runs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Manager.WebHook.DbModel
{
	[Table("SYS_WebHookConfigs")]
	internal class WebHookConfigEntity
	{
		[Key]
		public Guid Id { get; set; }

		[MinLength(1)]
		[StringLength(256)]
		public string Name { get; set; }

		[Required]
		[StringLength(256)]
		public string Url { get; set; }

		[StringLength(256)]
		public string SecretToken { get; set; }

		/// <summary>
		/// Holds the event list as a JSON array string, as written by ModelConverter.
		/// </summary>
		[StringLength(2000)]
		public string Events { get; set; }
	}
}
