namespace Selnevel.BRIDEMEX.ColorManager.Color.LookupTable
{
    /// <summary>
    /// Holds no data or behaviour.
    /// </summary>
    public class LookupTable
    {
		public LookupTable()
		{
		}
	}
}
