/*
 * One queued delivery: the message id, which links the item to its stored body and remaining
 * count, and one target URL.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.Manager.WebHook
{
	internal class SenderMessageInfo
	{
		public Guid Id { get; set; }

		public string Url { get; set; }

		public bool IsLast { get; set; }
	}
}
