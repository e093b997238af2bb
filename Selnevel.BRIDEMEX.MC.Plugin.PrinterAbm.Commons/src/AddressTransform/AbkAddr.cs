/*
 * Declares two enums of named integer constants, AbkAddrType and PWDLevel.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.AddressTransform
{
    public enum AbkAddrType
    {
        /// <summary>
        /// With no values set, members count up from email as 0 to ipfax as 5.
        /// </summary>
        email,
        ifax,
        g3fax,
        remotefilesystem,
        groupofids,
        ipfax
    }

    public enum PWDLevel
    {
        /// <summary>
        /// Starting at 1 makes level2 equal 2 and NoEncryption 3, so no member is 0.
        /// </summary>
        level1 = 0x01,
        level2,
        NoEncryption
    };
}
