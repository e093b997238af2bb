using System.Collections.Generic;
using System.Linq;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
	/// <summary>
	/// A file box (folder) of a printer language's storage as read from the printer: its name,
	/// the code sets its names take, its files and its sub-boxes.
	/// </summary>
	public class FileBoxInfo
	{
		public uint BoxHandle { get; set; }

		public string DirectoryName { get; set; } = string.Empty;

		public ushort[] CodeSets { get; set; } = new ushort[0];

		public List<PdlFileInfo> Files { get; } = new List<PdlFileInfo>();

		public List<FileBoxInfo> FileBoxes { get; } = new List<FileBoxInfo>();

		/// <summary>
		/// Whether this box or a box in it holds a file.
		/// </summary>
		public bool HasFile()
		{
			return Files.Any() || FileBoxes.Any(b => b.HasFile());
		}

		/// <summary>
		/// The files of this box and of the boxes in it, each with the path of its box: the path
		/// of this box is path + "/" + DirectoryName, or DirectoryName when path is null.
		/// </summary>
		public List<PdlFileInfoWithPath> ToPdlFileInfos(string path = null)
		{
			string mine = path == null ? DirectoryName : path + "/" + DirectoryName;
			var files = Files.Select(f => new PdlFileInfoWithPath(f, mine)).ToList();
			files.AddRange(FileBoxes.SelectMany(b => b.ToPdlFileInfos(mine)));
			return files;
		}

		/// <summary>
		/// This box or the box in it that has the handle; null when none has.
		/// </summary>
		public FileBoxInfo Find(uint handle)
		{
			return BoxHandle == handle ? this : FileBoxes.Select(b => b.Find(handle)).FirstOrDefault(b => b != null);
		}
	}

	/// <summary>
	/// A file (font or macro) in a file box.
	/// </summary>
	public class PdlFileInfo
	{
		public uint Handle { get; set; }

		/// <summary>
		/// Gets or sets the handle of the box the file is in.
		/// </summary>
		public uint BoxHandle { get; set; }

		public string FileName { get; set; }
	}

	/// <summary>
	/// A file with the path of its box.
	/// </summary>
	public class PdlFileInfoWithPath : PdlFileInfo
	{
		public PdlFileInfoWithPath(PdlFileInfo file, string path)
		{
			Handle = file.Handle;
			BoxHandle = file.BoxHandle;
			FileName = file.FileName;
			Path = path;
		}

		public string Path { get; }
	}

	/// <summary>
	/// The root file box of one printer language (attribute 12009 of the supervisor).
	/// </summary>
	public class PdlBoxRoot
	{
		public CpcaID.PdlFileFormat Format { get; set; }

		public uint BoxHandle { get; set; }

		public FileBoxInfo FileBox { get; set; }
	}
}
