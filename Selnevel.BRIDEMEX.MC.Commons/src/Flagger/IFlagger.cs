/*
 * Contract for asking whether a named flag is enabled, optionally given an argument.
 */
namespace Selnevel.BRIDEMEX.MC.Commons.Flagger
{
    public interface IFlagger
    {
        bool IsEnabled(string name);
        bool IsEnabled(string name, string arg);
        bool IsEnabled(string name, int arg);
    }
}
