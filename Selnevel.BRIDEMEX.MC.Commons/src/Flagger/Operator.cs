/*
 * Enumerates comparison operators, from equality and ordering to string matching and range checks.
 */
namespace Selnevel.BRIDEMEX.MC.Commons.Flagger
{
    public enum Operator
    {
        equal,
        notEqual,
        greaterThan,
        lessThan,
        greaterThanOrEqual,
        lessThanOrEqual,
        contains,
        startsWith,
        endsWith,
        between
    };
}
