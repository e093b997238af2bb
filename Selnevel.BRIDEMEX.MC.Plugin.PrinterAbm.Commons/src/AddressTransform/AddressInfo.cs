/*
 * Pairs an address entry's Dn number with its UUID, which group resolution uses to map members to
 * UUIDs.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.AddressTransform
{
    public class AddressInfo
    {
        public AddressInfo(int dn, Guid uuid)
        {
            Dn = dn;
            UUid = uuid;
        }

        public int Dn { get; set; }
        public Guid UUid { get; set; }
        public string CnShort { get; set; }
    }
}
