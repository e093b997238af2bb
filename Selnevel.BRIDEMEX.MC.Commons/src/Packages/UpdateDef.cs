using System;

namespace Selnevel.BRIDEMEX.MC.Commons.Packages
{
	/// <summary>
	/// One update step of a package: Action brings it from version From to version To.
	/// </summary>
	public class UpdateDef
	{
		public UpdateDef(string i_from, string i_to, Action i_action)
		{
			From = i_from;
			To = i_to;
			Action = i_action;
		}

		public string From { get; }

		public string To { get; }

		public Action Action { get; }
	}
}
