using System.Collections.Generic;
using System.Linq;
using System.Net;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Resource;
using Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
	/// <summary>
	/// Checks that the printer's supervisor (handle 101) has the file box attributes and the
	/// operations FileBox uses, and reads the root boxes of its printer languages.
	/// </summary>
	public class FontAbilityCheck : AbilityCheck<FontDeviceCpcaInfo>
	{
		public const uint Supervisor = 101u;

		private static readonly ushort[] FileBoxAttributes =
		{
			CpcaAtt12009_PdlFileRootFileBox.ID, CpcaAtt10642_FileBoxDirectoryName.ID,
			CpcaAtt10643_FileBoxDirectoryAndFileNameCharacter.ID, CpcaAtt12003_PdlFileFileName.ID,
		};

		private static readonly ushort[] Operations =
		{
			CpcaListObjects2.ID, CpcaEnable.ID, CpcaDisable.ID, CpcaReserveService.ID, CpcaUnReserveService.ID,
			CpcaResourceStart.ID, CpcaSendResourceData.ID, CpcaResourceEnd.ID, CpcaGet2.ID, CpcaSet2.ID, CpcaDelete.ID,
		};

		public FontAbilityCheck(IPAddress target, string user, string password)
			: base(target, user, password)
		{
		}

		public bool HasFileBoxAttributes()
		{
			return HasNecessaryAttributes<CpcaAtt01003_SupervisorAttributesSupported>(Supervisor,
				CpcaAtt01003_SupervisorAttributesSupported.ID, FileBoxAttributes, ToSupports);
		}

		public bool HasNecessaryOperations()
		{
			return HasNecessaryOperations<CpcaAtt01001_SupervisorOperationsSupported>(Supervisor,
				CpcaAtt01001_SupervisorOperationsSupported.ID, Operations, ToSupports);
		}

		/// <summary>
		/// The root box of each printer language with its contents; none when the printer does
		/// not answer.
		/// </summary>
		public List<PdlBoxRoot> GetPdlBoxRoots()
		{
			var rxpacket = GetListElememts(Supervisor, CpcaAtt12009_PdlFileRootFileBox.ID);
			var roots = new List<PdlBoxRoot>();
			if (rxpacket == null || rxpacket.StatusCode != 1)
			{
				return roots;
			}
			var list = (CpcaAtt12009_PdlFileRootFileBox)rxpacket.Attribute;
			var box = new FileBox(CpcaInfo);
			for (int i = 0; i < list.Count; i++)
			{
				var format = (CpcaID.PdlFileFormat)list[i].Format;
				roots.Add(new PdlBoxRoot { Format = format, BoxHandle = list[i].FileBox, FileBox = box.GetBoxInfo(list[i].FileBox, format) });
			}
			return roots;
		}

		private static IDictionary<ushort, bool> ToSupports(CpcaAttribute attribute)
		{
			var list = (CpcaAbsAttValiableLengthList)attribute;
			return Enumerable.Range(0, list.Count).Select(i => (CpcaStructUnsignedShortSupport)list[i]).ToDictionary(s => s.Id, s => s.Support);
		}
	}
}
