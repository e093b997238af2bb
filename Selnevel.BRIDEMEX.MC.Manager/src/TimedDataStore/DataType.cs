/*
 * Names two kinds of data as enum values: Printer and Address.
 */
namespace Selnevel.BRIDEMEX.MC.Manager.TimedDataStore
{
    public enum DataType { Printer, Address };
}
