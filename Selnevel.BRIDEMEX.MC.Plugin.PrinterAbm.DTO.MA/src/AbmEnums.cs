/*
 * Enumerations shared by the address book DTOs: the kind of book, the kind of address, the source
 * of the data, and eleven targets for a write.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA
{
    public enum AddrBookType
    {
        Normal,
        OneTouch,
    }

    public enum AddrType
    {
        Email,
        Fax,
        File,
        IFax,
    }

    public enum DataFrom
    {
        DCM,
        ABM
    }

    /// <summary>
    /// The values are ordinal, so AddressBook01 is 0, AddressBook10 is 9 and OneTouch is 10.
    /// </summary>
    public enum SetType
    {
        AddressBook01,
        AddressBook02,
        AddressBook03,
        AddressBook04,
        AddressBook05,
        AddressBook06,
        AddressBook07,
        AddressBook08,
        AddressBook09,
        AddressBook10,
        OneTouch,
    }
}
