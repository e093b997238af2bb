using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using NLog;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Selnevel.PelneNex.Protocol.Cpca.Resource;
using Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
	/// <summary>
	/// The file boxes of the printer's languages: boxes (class 10640) and files (class 12000)
	/// are objects in their box; a new one is stored as a resource of its box over TCP.
	/// </summary>
	public class FileBox
	{
		public const ushort FileBoxClassId = 10640;
		public const ushort PdlFileClassId = 12000;

		private static Logger s_logger = LogManager.GetCurrentClassLogger();

		internal static readonly IDictionary<ushort, Type> OperationMap = CpcaPacketFactory.CreatePacketFactoryDictionary(
			new ushort[] { CpcaListObjects2.ID, CpcaEnable.ID, CpcaDisable.ID, CpcaReserveService.ID, CpcaUnReserveService.ID,
				CpcaResourceStart.ID, CpcaSendResourceData.ID, CpcaResourceEnd.ID, CpcaGet2.ID, CpcaSet2.ID, CpcaDelete.ID },
			new Type[] { typeof(CpcaListObjects2), typeof(CpcaEnable), typeof(CpcaDisable), typeof(CpcaReserveService), typeof(CpcaUnReserveService),
				typeof(CpcaResourceStart), typeof(CpcaSendResourceData), typeof(CpcaResourceEnd), typeof(CpcaGet2), typeof(CpcaSet2), typeof(CpcaDelete) });

		private FontDeviceCpcaInfo CpcaInfo { get; }

		public FileBox(FontDeviceCpcaInfo cpcaInfo)
		{
			CpcaInfo = cpcaInfo;
		}

		/// <summary>
		/// Reads a box with its files and sub-boxes.
		/// </summary>
		public FileBoxInfo GetBoxInfo(uint handle, CpcaID.PdlFileFormat format)
		{
			var info = new FileBoxInfo { BoxHandle = handle };
			var atts = GetAttributes(handle, CpcaAtt10642_FileBoxDirectoryName.ID, CpcaAtt10643_FileBoxDirectoryAndFileNameCharacter.ID);
			if (atts.TryGetValue(CpcaAtt10642_FileBoxDirectoryName.ID, out var name))
			{
				info.DirectoryName = ((CpcaAtt10642_FileBoxDirectoryName)name).Text;
			}
			if (atts.TryGetValue(CpcaAtt10643_FileBoxDirectoryAndFileNameCharacter.ID, out var codes))
			{
				info.CodeSets = ((CpcaAtt10643_FileBoxDirectoryAndFileNameCharacter)codes).CodeSets.ToArray();
			}
			foreach (uint file in ListObjects(handle, PdlFileClassId))
			{
				GetAttributes(file, CpcaAtt12003_PdlFileFileName.ID).TryGetValue(CpcaAtt12003_PdlFileFileName.ID, out var fileName);
				info.Files.Add(new PdlFileInfo { Handle = file, BoxHandle = handle, FileName = (fileName as CpcaAtt12003_PdlFileFileName)?.Text ?? string.Empty });
			}
			info.FileBoxes.AddRange(ListObjects(handle, FileBoxClassId).Select(b => GetBoxInfo(b, format)));
			return info;
		}

		/// <summary>
		/// Creates a box in the parent box; it takes the parent's code sets. Null when refused.
		/// </summary>
		public FileBoxInfo CreateFileBox(uint parent, string name, CpcaID.PdlFileFormat format)
		{
			s_logger.Debug("enter: {0}", name);
			var parentInfo = CpcaInfo.GetFileBox(parent);
			var codeSets = parentInfo?.CodeSets ?? new ushort[0];
			uint handle = Store(parent, FileBoxClassId, new byte[0]);
			if (handle == 0 || !SetAttribute(handle, new CpcaAtt10642_FileBoxDirectoryName { Code = codeSets.FirstOrDefault(), Text = name }))
			{
				return null;
			}
			var box = new FileBoxInfo { BoxHandle = handle, DirectoryName = name, CodeSets = codeSets };
			parentInfo?.FileBoxes.Add(box);
			return box;
		}

		public PdlFileInfo InstallFont(uint hBox, byte[] data, string name, CpcaID.PdlFileFormat format, ushort codeSet)
		{
			return InstallFile(hBox, data, name, codeSet);
		}

		public PdlFileInfo InstallMacro(uint hBox, byte[] data, string pclid, ushort codeSet)
		{
			return InstallFile(hBox, data, pclid, codeSet);
		}

		/// <summary>
		/// Deletes a file, with the service of its box enabled meanwhile.
		/// </summary>
		public bool DeleteFont(PdlFileInfo file)
		{
			s_logger.Debug("enter: {0}", file.FileName);
			Send(new CpcaEnable { ObjectHandle = file.BoxHandle });
			try
			{
				return IsOk(Send(new CpcaDelete { ObjectHandle = file.Handle }));
			}
			finally
			{
				Send(new CpcaDisable { ObjectHandle = file.BoxHandle });
			}
		}

		private PdlFileInfo InstallFile(uint hBox, byte[] data, string name, ushort codeSet)
		{
			s_logger.Debug("enter: {0}", name);
			uint handle = Store(hBox, PdlFileClassId, data);
			if (handle == 0 || !SetAttribute(handle, new CpcaAtt12003_PdlFileFileName { Code = codeSet, Text = name }))
			{
				return null;
			}
			return new PdlFileInfo { Handle = handle, BoxHandle = hBox, FileName = name };
		}

		/// <summary>
		/// Stores a new object of the class with the content in the container: the container's
		/// service is enabled and reserved, and the content goes over its TCP port. Its handle, or
		/// 0 when refused.
		/// </summary>
		private uint Store(uint container, ushort classId, byte[] data)
		{
			Send(new CpcaEnable { ObjectHandle = container });
			try
			{
				var reserved = Send(new CpcaReserveService { ObjectHandle = container });
				if (!IsOk(reserved))
				{
					return 0;
				}
				try
				{
					using (var client = CpcaPacket.BindByTcp(CpcaInfo.Target, reserved.Port))
					{
						var start = new CpcaResourceStart { ObjectHandle = container, ClassId = classId }.GetTcpResponse(OperationMap, client).Last() as CpcaResourceStart;
						if (!IsOk(start))
						{
							return 0;
						}
						bool sent = IsOk(new CpcaSendResourceData { ResourceData = data }.GetTcpResponse(OperationMap, client).Last());
						bool ended = IsOk(new CpcaResourceEnd().GetTcpResponse(OperationMap, client).Last());
						return sent && ended ? start.ResourceHandle : 0;
					}
				}
				finally
				{
					Send(new CpcaUnReserveService { Port = reserved.Port });
				}
			}
			finally
			{
				Send(new CpcaDisable { ObjectHandle = container });
			}
		}

		private IEnumerable<uint> ListObjects(uint handle, ushort classId)
		{
			var response = Send(new CpcaListObjects2 { ObjectHandle = handle, ClassId = classId });
			return IsOk(response) ? response.Handles.ToList() : new List<uint>();
		}

		private IDictionary<ushort, CpcaAttribute> GetAttributes(uint handle, params ushort[] ids)
		{
			var request = new CpcaGet2();
			request.AddObjectHandle(handle);
			Array.ForEach(ids, request.AddAttributeId);
			var response = Send(request);
			return response == null ? new Dictionary<ushort, CpcaAttribute>() : response.ToDictionary(CpcaInfo.AttributeMap)[handle];
		}

		private bool SetAttribute(uint handle, CpcaAttribute attribute)
		{
			return IsOk(Send(new CpcaSet2 { ObjectHandle = handle, Attribute = attribute }));
		}

		private T Send<T>(T request) where T : CpcaPacket
		{
			return CpcaInfo.GetUdpResponse(request, OperationMap);
		}

		private static bool IsOk(CpcaPacket response)
		{
			return response != null && response.StatusCode == 1;
		}
	}
}
