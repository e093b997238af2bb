using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AddressBookDelivery
{
    /// <summary>
    /// Set with Devices Info
    /// </summary>
    internal class SetWithDevices
    {
        /// <summary>
        /// Gets or sets AddressBookSet
        /// </summary>
        public Model.AddressBookSet AddressBookSet { get; set; }

        /// <summary>
        /// Gets or sets DevicesId
        /// </summary>
        public ICollection<Guid> DevIds { get; set; }
    }
}
