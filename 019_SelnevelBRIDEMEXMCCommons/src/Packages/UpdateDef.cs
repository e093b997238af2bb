using System;

namespace Selnevel.BRIDEMEX.MC.Commons.Packages
{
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
}
