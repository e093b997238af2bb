namespace Selnevel.BRIDEMEX.Protocol.Config.Abm.Data
{
    /// <summary>
    /// Address book database of the device; the order follows the address book set types
    /// (AddressBook01 to AddressBook10, then OneTouch), which callers cast into this type.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.81.0")]
    [System.SerializableAttribute()]
    public enum TargetDatabaseType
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
