namespace Selnevel.BRIDEMEX.MC.Commons.Flagger
{
    /// <summary>
    /// The application's flags, read once from the default flag file of JsonFlagger.
    /// </summary>
    public static class Flagger
    {
        private static readonly IFlagger s_flagger = new JsonFlagger();

        public static bool IsEnabled(string name)
        {
            return s_flagger.IsEnabled(name);
        }
    }
}
