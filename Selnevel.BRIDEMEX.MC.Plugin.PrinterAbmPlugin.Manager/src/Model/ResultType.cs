/*
 * No explicit values, so AddressBook is 0 and AddressList is 1.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    public enum ResultType
    {
        AddressBook,
        AddressList
    }
}
