/*
 * Stores one encrypted settings blob per agent and device type, keyed by both. The unmapped
 * _Settings property encrypts on set and decrypts on get with a key built from the agent id text
 * followed by DeviceType, so both must be assigned first.
 */
using Selnevel.BRIDEMEX.MC.LocalConfig;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[Table("SYS_DiscoverySettings")]
	internal class DiscoverySettingsEntity
	{
		// Foreign key
		[ForeignKey("AgentId")]
		public virtual AgentEntity Agent { get; set; }

		[Key, Column(Order = 0)]
		public Guid AgentId { get; set; }

		[Key, Column(Order = 1), StringLength(50)]
		public string DeviceType { get; set; }

		[Required]
		public byte[] Settings { get; set; }

		[NotMapped]
		public string _Settings
		{
			get
			{
				// An empty array stands for null, matching what the setter stores for null.
				if (Settings.Length == 0)
				{
					return null;
				}
				return LocalConfigProvider.DecStr(AgentId.ToString() + DeviceType, Settings);
			}
			set
			{
				if (value != null)
				{
					Settings = LocalConfigProvider.EncStr(AgentId.ToString() + DeviceType, value);
				}
				else
				{
					Settings = new byte[] { };
				}
			}
		}
	}
}
