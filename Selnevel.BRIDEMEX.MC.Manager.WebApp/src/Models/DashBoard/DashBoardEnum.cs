namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.DashBoard
{
    /// <summary>
    /// Panel Width Type
    /// </summary>
    public enum PanelWidth
    {
        Full,
        Half
    }

    /// <summary>
    /// Job Type
    /// </summary>
    public enum JobType
    {
        /// <summary>
        /// Explicit values pin each job type to a fixed number; Total is 0, so an unset value reads
        /// as Total.
        /// </summary>
        Total = 0,
        Copy = 1,
        Scan = 2,
        Fax = 3
    }

    /// <summary>
    /// Ratio Type
    /// </summary>
    public enum RatioType
    {
        ColorBlack,
        oneSidetwoSide,
        LargeSmall
    }

    /// <summary>
    /// Period Type
    /// </summary>
    public enum PeriodType
    {
        All,
        Year,
        Month,
        Week,
        Day,
        Hour,
        /// <summary>
        /// Free is the last period; inserting members before it would shift the implicit numbers of
        /// later ones.
        /// </summary>
        Free
    }
}
