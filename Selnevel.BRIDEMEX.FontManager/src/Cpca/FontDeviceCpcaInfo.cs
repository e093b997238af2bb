using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
	/// <summary>
	/// The printer of a FontManager command, with the file boxes the ability check read from it.
	/// </summary>
	public class FontDeviceCpcaInfo : DeviceCpcaInfo
	{
		private static readonly IDictionary<ushort, Type> s_attributes = CpcaAttributeFactory.CreateAttributeFactoryDictionary(
			new ushort[] { CpcaAtt01001_SupervisorOperationsSupported.ID, CpcaAtt01003_SupervisorAttributesSupported.ID, CpcaAtt12009_PdlFileRootFileBox.ID,
				CpcaAtt10642_FileBoxDirectoryName.ID, CpcaAtt10643_FileBoxDirectoryAndFileNameCharacter.ID, CpcaAtt12003_PdlFileFileName.ID },
			new Type[] { typeof(CpcaAtt01001_SupervisorOperationsSupported), typeof(CpcaAtt01003_SupervisorAttributesSupported), typeof(CpcaAtt12009_PdlFileRootFileBox),
				typeof(CpcaAtt10642_FileBoxDirectoryName), typeof(CpcaAtt10643_FileBoxDirectoryAndFileNameCharacter), typeof(CpcaAtt12003_PdlFileFileName) });

		public List<PdlBoxRoot> PdlBoxRoots { get; set; } = new List<PdlBoxRoot>();

		public override IDictionary<ushort, Type> AttributeMap
		{
			get { return s_attributes; }
		}

		public override IDictionary<ushort, Type> OperationMap
		{
			get { return FileBox.OperationMap; }
		}

		/// <summary>
		/// The box of the handle as last read (a box FileBox created carries its parent's code
		/// sets); null when no root holds it.
		/// </summary>
		public FileBoxInfo GetFileBox(uint handle)
		{
			return PdlBoxRoots.Select(r => r.FileBox.Find(handle)).FirstOrDefault(b => b != null);
		}
	}
}
