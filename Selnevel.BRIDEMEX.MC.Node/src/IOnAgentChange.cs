/*
 * Callback contract for code told when an agent, given by id, is added, updated or deleted.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.Node
{
	public interface IOnAgentChange
	{
		void OnAgentUpdate(Guid agentId);

		void OnAgentAdd(Guid agentId);

		void OnAgentDelete(Guid agentId);
	}
}
