/*
 * Holds constant names and a fixed list of service-mode counter identifiers for counter handling
 * code.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public static class CounterDto
{
    public const string HookerName = "Counter";

    public const string ReducerName = "Printer";

    public static readonly int[] ServiceModeCouterIds = { 101, 102, 103, 104, 108, 112, 113, 114, 122, 123, 201, 203, 229, 230, 232, 301, 321, 322, 324, 501, 701, 711, 712, 715, 716 };
}
