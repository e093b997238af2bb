using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
    /// <summary>
    /// The printer of a ColorManager command, with what the ability check read from it.
    /// </summary>
    internal class ColorDeviceCpcaInfo : DeviceCpcaInfo
    {
        public IEnumerable<IccProfileInfo.ProfileUse> SupportedUse { get; set; }

        public IEnumerable<IccProfileInfo> IccProfiles { get; set; }

        public override IDictionary<ushort, Type> AttributeMap
        {
            get { return CpcaIdTypeMap.AttributeMap; }
        }

        public override IDictionary<ushort, Type> OperationMap
        {
            get { return CpcaIdTypeMap.OperationMap; }
        }
    }
}
