/*
 * Installs each font or macro file named in Arguments onto the device described by CpcaInfo.
 * ExecuteCommand classifies a file through CreatePdlResource, then checks that a PDL box root of
 * the matching format exists. It hands fonts to InstallFontToPrinter and macros to
 * InstallMacroToPrinter, which find or create a "fonts" or "macros" folder box under that root and
 * upload wrapped binary data. After each file, every root's FileBox snapshot is rebuilt so the
 * next file sees what was just installed. Errors for one file are reported and the loop moves to
 * the next file.
 */
using Selnevel.BRIDEMEX.FontManager.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.BRIDEMEX.FontManager.Font;
using Selnevel.BRIDEMEX.FontManager.Macro;
using Selnevel.BRIDEMEX.ResourceManagement.Commons.File;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace Selnevel.BRIDEMEX.FontManager.Command
{
	/// <summary>
	/// 本体側へフォントをインストールするコマンド
	/// </summary>
	internal class Install : FontCommandBase
	{
		// ストレージID（PCLフォント）の採番値
		private int m_pclid;
		// ストレージID（PCLフォント）の最小値
		private const int MIN_PCLID = 0;
		// ロガー
		private static Logger s_logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// ヘルプ
		/// </summary>
		public static string Help = X("install.help");

		/// <summary>
		/// 上書きフラグ
		/// </summary>
		public bool Overwrite
		{
			get;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="target">本体IP</param>
		/// <param name="host">ホスト名</param>
		/// <param name="user">ユーザー名</param>
		/// <param name="password">パスワード</param>
		/// <param name="overwrite">上書きフラグ</param>
		public Install(
			IPAddress target,
			string host,
			string user,
			string password,
			bool overwrite)
			: base(target, host, user, password)
		{
			// Set only here; decides whether an already installed font of the same name is deleted
			// and replaced, or reported and skipped.
			Overwrite = overwrite;
		}

		/// <summary>
		/// Titleを提供します。
		/// </summary>
		public override string Title => string.Format(X("install.title"), Host);

		/// <summary>
		/// フォントをインストールするコマンドを実行します。
		/// </summary>
		/// <returns>
		/// コマンドの成功/失敗
		/// </returns>
		public override bool ExecuteCommand()
		{
			s_logger.Debug("enter: {0}", CpcaInfo.Target);

			foreach (string filename in Arguments)
			{
				s_logger.Debug("process: {0}", filename);

				try
				{
					// The result can be a FontBase or a MacroBase; anything else installs nothing
					// but still reaches the refresh below.
					var resource = CreatePdlResource(filename);
					if (resource is FontBase)
					{
						var font = resource as FontBase;
						// && binds tighter than ||, so this reads as (TrueType and no PCL root) or
						// (Type1 and no PostScript root); other font types pass this check.
						if (resource is TrueTypeFont
							&& CpcaInfo.PdlBoxRoots
								.All(p => p.Format != CpcaID.PdlFileFormat.PCL)
							|| resource is PSType1Font
							&& CpcaInfo.PdlBoxRoots
								.All(p => p.Format != CpcaID.PdlFileFormat.PostScript))
						{
							OutputError(string.Format(
								X("install.no-pdl-for-font"),
								filename,
								font.FontTypeName));
							// continue also skips the FileBox refresh, which is fine because
							// nothing was installed.
							continue;
						}

						InstallFontToPrinter(font);
					}

					// A separate if rather than else; a resource is expected to be only one of the
					// two kinds.
					if (resource is MacroBase)
					{
						var macro = resource as MacroBase;
						if (CpcaInfo.PdlBoxRoots
							.All(p => p.Format != CpcaID.PdlFileFormat.PCL))
						{
							OutputError(string.Format(
								X("install.no-pdl-for-macro"),
								filename,
								macro.MacroTypeName));
							continue;
						}
						InstallMacroToPrinter(macro);
					}

					// インストールした結果を取得し直す
					var fileBox = new FileBox(CpcaInfo);
					// Without this refresh, GetPdlId for a second macro would see the same
					// snapshot: with ids {0,1} on the device, both macros would be given 2.
					foreach (var root in CpcaInfo.PdlBoxRoots)
					{
						root.FileBox = fileBox.GetBoxInfo(
							root.BoxHandle, root.Format);
					}
				}
				catch (InvalidOperationException e)
				{
					// Catch order matters: the specific handlers must precede Exception. An
					// InvalidOperationException reaching here came from the macro factory after
					// the font factory also rejected the file.
					s_logger.Error(e);
					OutputError(string.Format(
						X("install.invalid-extention"), filename));
				}
				catch (FormatException e)
				{
					s_logger.Error(e);
					OutputError(string.Format(
						X("install.invalid-format"), filename));
				}
				catch (Exception e)
				{
					s_logger.Error(e);
					OutputError(string.Format(
						X("install.exception-thrown"), e.Message, filename));
				}
			}

			// Returns true even when every file failed; failures surface only through OutputError.
			return true;
		}

		/// <summary>
		/// ファイルに基づいて各種情報を生成します。
		/// </summary>
		/// <param name="filename">ファイル名</param>
		/// <returns>
		/// 拡張子に応じて、FontBase、MacroBaseクラスを返却する。
		/// </returns>
		private object CreatePdlResource(string filename)
		{
			s_logger.Debug("enter: {0}", filename);

			try
			{
				// The font factory is tried first, and an InvalidOperationException is taken as
				// "not a font." Any other exception propagates to ExecuteCommand unchanged.
				return FontFactory.CreateFont(filename);
			}
			catch (InvalidOperationException e)
			{
				s_logger.Error(e);
				return MacroFactory.CreateMacro(filename);
			}
		}

		/// <summary>
		/// フォントを本体にインストールする
		/// </summary>
		/// <param name="font">フォント</param>
		private void InstallFontToPrinter(FontBase font)
		{
			s_logger.Debug("enter: {0}", font.FontName);

			// Conversion is done before any box lookup, so a null result aborts without touching
			// the device.
			var downloadable = GetDownloadable(font);
			if (downloadable == null)
			{
				OutputError(string.Format(
					X("install.convert-error"),
					font.Filename));
				return;
			}

			// A zero handle means no existing font was found and no "fonts" box could be found or
			// created.
			var hBox = GetBoxHandle(font, out PdlFileInfo exist);
			if (hBox == 0)
			{
				OutputError(string.Format(
					X("install.failed-to-create"),
					font.Filename,
					font.FontName));
				return;
			}

			// 既に存在するファイルで上書きしない場合
			if (exist != null && !Overwrite)
			{
				OutputError(string.Format(
					X("install.exists"),
					font.Filename,
					font.FontName));
				return;
			}

			// 83-1で、hBoxから新しく作成したボックス/フォルダのCodeSetを取得できない
			// ので、hBoxからbox/folderの情報を取得して表示させる
			// 再度getForce/Storage/PdlBoxInfoを行えば情報は取れるが、メッセージを表示
			// する情報としては扱えていない箇所がある
			// よって今回は一旦バックアップを取っているFileBoxInfoのCodeSetを調べる
			var boxinfo = CpcaInfo.GetFileBox(hBox);
			var fileBox = new FileBox(CpcaInfo);

			// 既に存在するファイルの場合は削除する
			if (exist != null && !fileBox.DeleteFont(exist))
			{
				OutputError(string.Format(
					X("delete.failed"),
					exist.FileName));
				return;
			}

			// A null result from InstallFont is the only failure signal checked here.
			if (fileBox.InstallFont(
					hBox,
					downloadable,
					font.FontName,
					GetFormat(font),
					GetCodeSet(boxinfo.CodeSets)) == null)
			{
				OutputError(string.Format(
					X("install.failed"),
					font.Filename,
					font.FontName));
				return;
			}

			Output(string.Format(
				X("install.installed"),
				font.Filename,
				font.FontName));
		}

		/// <summary>
		/// 設定するCodeSetの値を取得する
		/// </summary>
		/// <param name="codesets">コードセット</param>
		/// <returns></returns>
		private ushort GetCodeSet(ushort[] codesets)
		{
			// Null or empty gives 3. One entry gives that entry, e.g. {5} gives 5. Two or more
			// give the second entry, e.g. {5,7,9} gives 7.
			if (codesets == null || codesets.Length == 0)
			{
				return 3;
			}
			else if (codesets.Length == 1)
			{
				return codesets[0];
			}
			else
			{
				return codesets[1];
			}
		}

		/// <summary>
		/// 本体にインストール可能なバイナリデータを取得する
		/// </summary>
		/// <param name="font">フォント情報</param>
		/// <returns>本体にインストール可能なバイナリデータ</returns>
		private byte[] GetDownloadable(FontBase font)
		{
			// PostScript Type1の場合はそのままで良い
			if (font is PSType1Font) { return font.GetDownloadableData(); }

			// The counter lives on this instance and starts at MIN_PCLID's value of zero. The
			// first non-Type1 font in a run gets 0 and the next gets 1, independent of the ids
			// GetPdlId picks for macros.
			int pclIdx = m_pclid++;

			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				// The font bytes are framed by two escape sequences that carry the same id. With
				// id 0, the output is ESC "*c0d2F", then the font data, then ESC "*c0d5F".
				writer.Write((byte)0x1b);
				DataBlock.Write(writer, $"*c{pclIdx}d2F");
				writer.Write(font.GetDownloadableData());
				writer.Write((byte)0x1b);
				DataBlock.Write(writer, $"*c{pclIdx}d5F");

				stream.Seek(0, SeekOrigin.Begin);

				// ToArray copies the whole buffer regardless of position, before the using blocks
				// dispose the stream.
				return stream.ToArray();
			}
		}

		/// <summary>
		/// フォントを追加するFileBoxHandleを取得します
		/// </summary>
		/// <param name="font">フォント情報</param>
		/// <param name="exist">インストール済みファイル</param>
		/// <returns></returns>
		private uint GetBoxHandle(FontBase font,
			out PdlFileInfo exist)
		{
			// 該当するroot情報
			var root = GetRoot(font);

			// 同じファイル名が存在するか
			var pdls = root.FileBox.ToPdlFileInfos();
			// A match needs a path ending in "fonts" (case-sensitive) and a file name exactly
			// equal to FontName. The out value carries the match back so the caller can delete it.
			var found = pdls.FirstOrDefault(
				f => f.Path.EndsWith("fonts")
					&& f.FileName == font.FontName);
			exist = found;
			if (exist != null)
			{
				return found.BoxHandle;
			}

			// The folder name is matched ignoring case; if it is absent, it is created directly
			// under the root box. A null from CreateFileBox becomes handle 0.
			var oBox = root.FileBox.FileBoxes.FirstOrDefault(
				b => b.DirectoryName.Equals(
					"fonts",
					StringComparison.InvariantCultureIgnoreCase));
			if (oBox == null)
			{
				var fBox = new FileBox(CpcaInfo);
				oBox = fBox.CreateFileBox(
					root.FileBox.BoxHandle,
					"fonts",
					root.Format);
			}

			return oBox?.BoxHandle ?? 0;
		}

		/// <summary>
		/// PdlBoxRoot情報を取得する
		/// </summary>
		/// <param name="font">フォント情報</param>
		/// <returns></returns>
		private PdlBoxRoot GetRoot(FontBase font)
		{
			if (font is TrueTypeFont)
			{
				// FirstOrDefault yields null when no root of that format exists, but
				// ExecuteCommand has already rejected that case.
				return CpcaInfo.PdlBoxRoots.FirstOrDefault(
					p => p.Format == CpcaID.PdlFileFormat.PCL);
			}
			else if (font is PSType1Font)
			{
				return CpcaInfo.PdlBoxRoots.FirstOrDefault(
					p => p.Format == CpcaID.PdlFileFormat.PostScript);
			}
			else
			{
				// 該当するPdlBox情報なし
				return null;
			}
		}

		/// <summary>
		/// ファイルフォーマット情報を取得する
		/// </summary>
		/// <param name="font">フォント情報</param>
		/// <returns></returns>
		private CpcaID.PdlFileFormat GetFormat(FontBase font)
		{
			if (font is TrueTypeFont) {
				return CpcaID.PdlFileFormat.PCL;
			} else if (font is PSType1Font) {
				return CpcaID.PdlFileFormat.PostScript;
			} else {
				// 該当するファイルフォーマット情報なし
				return default(CpcaID.PdlFileFormat);
			}
		}

		/// <summary>
		/// マクロを本体側へインストールする
		/// </summary>
		/// <param name="macro"></param>
		private void InstallMacroToPrinter(MacroBase macro)
		{
			s_logger.Debug("enter: {0}", macro.MacroTitle);

			// ExecuteCommand has already confirmed that a PCL root exists, so root is non-null
			// here.
			var root = CpcaInfo.PdlBoxRoots
				.FirstOrDefault(p => p.Format == CpcaID.PdlFileFormat.PCL);

			// The id is picked from the root snapshot that is refreshed after each argument. The
			// same string becomes the file name, the messages, and the id in the data stream.
			var pclid = GetPdlId(root).ToString();
			var hBox = GetBoxHandle(root);
			if (hBox == 0)
			{
				OutputError(string.Format(
					X("install.failed-to-create"),
					macro.Filename,
					macro.MacroTitle));
				return;
			}

			var boxinfo = CpcaInfo.GetFileBox(hBox);
			var fileBox = new FileBox(CpcaInfo);

			var downloadable = GetDownloadable(macro, pclid);
			if (fileBox.InstallMacro(
				hBox,
				downloadable,
				pclid,
				GetCodeSet(boxinfo.CodeSets)) == null)
			{
				OutputError(string.Format(
					X("install.failed"),
					pclid,
					macro.MacroTitle));
				return;
			}

			Output(string.Format(
				X("install.installed"), pclid, macro.MacroTitle));
		}

		/// <summary>
		/// Macroを追加するFileBoxHandleを取得します。
		/// </summary>
		/// <param name="root">対象のPdlBoxRoot情報</param>
		/// <returns></returns>
		private uint GetBoxHandle(PdlBoxRoot root)
		{
			var oBox = root.FileBox.FileBoxes.FirstOrDefault(
				b => b.DirectoryName.Equals(
					"macros",
					StringComparison.InvariantCultureIgnoreCase));
			if (oBox == null)
			{
				var fBox = new FileBox(CpcaInfo);
				oBox = fBox.CreateFileBox(
					root.FileBox.BoxHandle,
					"macros",
					root.Format);
			}

			return oBox?.BoxHandle ?? 0;
		}

		/// <summary>
		/// 有効なPCLIDを取得する
		/// </summary>
		/// <param name="root">対象のPdlBoxRoot情報</param>
		/// <returns>有効なPCLID</returns>
		private int GetPdlId(PdlBoxRoot root)
		{
			// All file names under the root that parse as integers are collected, not only those
			// in "macros." For example, names "0", "1", "3", "arial" give {0,1,3}.
			var ids = root.FileBox.ToPdlFileInfos()
				.Aggregate(new System.Collections.Generic.HashSet<int>(),
					(h, f) => {
						if (int.TryParse(f.FileName, out var val)) { h.Add(val); }
						return h;
					});

			int id = MIN_PCLID;
			// Finds the smallest free id from MIN_PCLID: with {0,1,3} the loop stops at 2; an
			// empty set gives 0.
			while (ids.Contains(id)) { id++; }

			return id;
		}

		/// <summary>
		/// 本体にインストール可能なバイナリデータを取得する
		/// </summary>
		/// <param name="macro">マクロ情報</param>
		/// <param name="pclid">PCLID</param>
		/// <returns>本体にインストール可能なバイナリデータ</returns>
		private byte[] GetDownloadable(MacroBase macro, string pclid)
		{
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				// The id string is inserted verbatim: for pclid "2", the output is ESC "&f2Y", ESC
				// "&f0X", the macro data, then ESC "&f1x10X".
				writer.Write((byte)0x1b);
				DataBlock.Write(writer, $"&f{pclid}Y");
				writer.Write((byte)0x1b);
				DataBlock.Write(writer, $"&f0X");
				writer.Write(macro.GetDownloadableData());
				writer.Write((byte)0x1b);
				DataBlock.Write(writer, $"&f1x10X");

				stream.Seek(0, SeekOrigin.Begin);

				return stream.ToArray();
			}
		}
	}
}
