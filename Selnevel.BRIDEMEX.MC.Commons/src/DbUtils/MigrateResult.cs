/*
 * The three possible outcomes of a migrate operation: no change, updated, or created.
 */
namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils
{
    public enum MigrateResult
    {
        NoChange,
        Updated,
        Created
    }
}
