using System;

namespace Selnevel.BRIDEMEX.MC.Commons.Packages
{
<<<<<<< HEAD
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
=======
    /// <summary>
    /// One update step of a package: the action that takes its data from version From to To.
    /// </summary>
    public class UpdateDef
    {
        public UpdateDef(string from, string to, Action action)
        {
            From = from;
            To = to;
            Action = action;
        }

        public string From { get; }

        public string To { get; }

        public Action Action { get; }
    }
>>>>>>> h/commons-b
}
