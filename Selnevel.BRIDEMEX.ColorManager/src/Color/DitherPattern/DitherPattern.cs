/*
 * Declares an empty public class that has no members and no behavior.
 */
namespace Selnevel.BRIDEMEX.ColorManager.Color.DitherPattern
{
    public class DitherPattern
    {
    }
}
