using System.Collections.Generic;
using System.Linq;
using System.Net;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Resource;
using Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
    /// <summary>
    /// Checks that the printer's resource service (handle 2023) holds ICC profiles: the profile
    /// attributes ResourceArea reads and writes, and the operations it sends.
    /// </summary>
    internal class ColorAbilityCheck : AbilityCheck<ColorDeviceCpcaInfo>
    {
        private const uint ResourceService = 2023u;

        private static readonly ushort[] ProfileAttributes =
        {
            CpcaID.Attr00178_ResourceCharacteristic, CpcaAtt00180_ResourceTimeStamp.ID, CpcaAtt00268_ResourceDefaultFlag.ID,
            CpcaID.Attr00287_ResoruceGroupName, CpcaID.Attr12502_IccProfileName, CpcaID.Attr12503_IccProfileManufacturerName,
            CpcaID.Attr12504_IccProfileVersionNumber, CpcaID.Attr12505_IccProfileClass, CpcaID.Attr12506_IccProfileColorSpaceOfData,
            CpcaID.Attr12507_IccProfileUse, CpcaID.Attr12508_IccProfileInnerFileName, CpcaAtt12510_IccProfileCreatedTime.ID,
            CpcaID.Attr12511_IccProfileCopyright,
        };

        private static readonly ushort[] ServiceOperations =
        {
            CpcaListObjects2.ID, CpcaEnable.ID, CpcaDisable.ID, CpcaReserveService.ID, CpcaUnReserveService.ID,
            CpcaResourceStart.ID, CpcaSendResourceData.ID, CpcaResourceEnd.ID, CpcaAcquireResource.ID,
            CpcaGet2.ID, CpcaSet2.ID, CpcaDelete.ID,
        };

        public ColorAbilityCheck(IPAddress target, string user, string password)
            : base(target, user, password)
        {
        }

        public bool HasFileBoxAttributes()
        {
            return HasNecessaryAttributes<CpcaAtt00169_ResourceAttributesSupported>(ResourceService,
                CpcaAtt00169_ResourceAttributesSupported.ID, ProfileAttributes, ToSupports);
        }

        public bool HasNecessaryOperations()
        {
            return HasNecessaryOperations<CpcaAtt00216_OperationsSupportedForResourceService>(ResourceService,
                CpcaAtt00216_OperationsSupportedForResourceService.ID, ServiceOperations, ToSupports);
        }

        /// <summary>
        /// The uses the printer supports (attribute 12513); none when it does not answer.
        /// </summary>
        public IEnumerable<IccProfileInfo.ProfileUse> GetSupportedUse()
        {
            var rxpacket = GetListElememts(ResourceService, CpcaAtt12513_IccProfileUseSupported.ID);
            if (rxpacket == null || rxpacket.StatusCode != 1)
            {
                return new IccProfileInfo.ProfileUse[0];
            }
            var uses = (CpcaAbsAttValiableLengthList)rxpacket.Attribute;
            return Enumerable.Range(0, uses.Count).Select(i => (PelneNex.Protocol.Cpca.Data.CpcaStructUnsignedByteSupport)uses[i])
                .Where(u => u.Support).Select(u => (IccProfileInfo.ProfileUse)u.Id).ToList();
        }

        private static IDictionary<ushort, bool> ToSupports(CpcaAttribute attribute)
        {
            var list = (CpcaAbsAttValiableLengthList)attribute;
            // Attribute 169 holds the library's support structures, 216 this part's own; both name the ID "Id".
            return Enumerable.Range(0, list.Count).Select(i => (CpcaStructObjectSupport)list[i])
                .ToDictionary(s => ((CpcaUnsignedShort)s["Id"]).Value, s => s.Support);
        }
    }
}
