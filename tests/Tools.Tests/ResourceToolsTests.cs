using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using Stubs.CpcaPrinter;
using Xunit;

namespace Tools.Tests
{
	/// <summary>
	/// ColorManager and FontManager run as processes against the CPCA stand-in printer on
	/// 127.0.0.1, at the "CpcaUdpPort" of the tools' app settings.
	/// </summary>
	public class ResourceToolsTests
	{
		private const string Login = "-u admin -p secret";
		private const uint ColorService = 2023u;
		private const ushort IccClass = 1019;
		private static readonly int s_port = int.Parse(ConfigurationManager.AppSettings["CpcaUdpPort"]);

		private static byte[] Be(uint i_value, int i_size) => CpcaPrinter.BigEndian(i_value, i_size);

		// A code-set string attribute: code 2, count 1, ASCII text.
		private static byte[] CodeSet(string i_text) => Be(3, 2).Concat(new[] { (byte)i_text.Length }).Concat(Encoding.ASCII.GetBytes(i_text)).ToArray();

		// A printer that holds ICC profiles: ColorManager's attributes and operations, uses
		// Destination (3) and Source (5), and the user admin/secret.
		private static CpcaPrinter ColorPrinter()
		{
			var printer = new CpcaPrinter(s_port);
			ushort[] attributes = { 178, 180, 268, 287, 12502, 12503, 12504, 12505, 12506, 12507, 12508, 12510, 12511 };
			ushort[] operations = { 114, 38, 39, 42, 43, 45, 47, 46, 49, 102, 105, 11 };
			printer.SetList(ColorService, 169, attributes.Select(id => Be(id, 2).Concat(new byte[] { 1 }).ToArray()));
			printer.SetList(ColorService, 216, operations.Select(id => Be(id, 2).Concat(new byte[] { 1 }).ToArray()));
			printer.SetList(ColorService, 12513, new[] { new byte[] { 3, 1 }, new byte[] { 4, 2 }, new byte[] { 5, 1 }, new byte[] { 6, 2 } }, 1);
			printer.SetClassDefaults(IccClass, new Dictionary<ushort, byte[]>
			{
				{ 178, new byte[] { 3 } }, { 287, CodeSet("") }, { 12502, CodeSet("") }, { 12503, CodeSet("") }, { 12504, Be(0, 4) },
				{ 12505, new byte[] { 0 } }, { 12506, new byte[] { 0 } }, { 12507, new byte[] { 0 } }, { 12508, CodeSet("") }, { 12511, CodeSet("") },
			});
			printer.SetUser("admin", "secret");
			return printer;
		}

		private static uint AddProfile(CpcaPrinter i_printer, string i_name, string i_file, byte[] i_content)
		{
			uint handle = i_printer.AddResource(ColorService, IccClass, i_content);
			i_printer.SetValue(handle, 12502, CodeSet(i_name));
			i_printer.SetValue(handle, 12508, CodeSet(i_file));
			i_printer.SetValue(handle, 12507, new byte[] { 5 });
			return handle;
		}

		// A small output-device CMYK profile (ICC header, and "desc" and "cprt" text tags).
		private static byte[] IccProfile(string i_name)
		{
			var data = new byte[128 + 4 + 24];
			Encoding.ASCII.GetBytes("prtrCMYKLab ").CopyTo(data, 12);
			new byte[] { 2, 0x10 }.CopyTo(data, 8);
			new ushort[] { 2024, 3, 15, 12, 0, 0 }.SelectMany(v => Be(v, 2)).ToArray().CopyTo(data, 24);
			Encoding.ASCII.GetBytes("acspAPPL").CopyTo(data, 36);
			Encoding.ASCII.GetBytes("TEST").CopyTo(data, 48);
			byte[] desc = Encoding.ASCII.GetBytes("text\0\0\0\0" + i_name + "\0");
			byte[] cprt = Encoding.ASCII.GetBytes("text\0\0\0\0Copyright Test\0");
			Be(2, 4).Concat(Encoding.ASCII.GetBytes("desc")).Concat(Be(156, 4)).Concat(Be((uint)desc.Length, 4))
				.Concat(Encoding.ASCII.GetBytes("cprt")).Concat(Be((uint)(156 + desc.Length), 4)).Concat(Be((uint)cprt.Length, 4)).ToArray().CopyTo(data, 128);
			data = data.Concat(desc).Concat(cprt).ToArray();
			Be((uint)data.Length, 4).CopyTo(data, 0);
			return data;
		}

		private static string WriteFile(string i_dir, string i_name, byte[] i_content)
		{
			string path = Path.Combine(i_dir, i_name);
			File.WriteAllBytes(path, i_content);
			return path;
		}

		[Fact]
		public void ColorManager_Check_ShowsSupportedUsages()
		{
			using (ColorPrinter())
			{
				var result = ToolRunner.Run("ColorManager.exe", $"check 127.0.0.1 {Login}", ToolRunner.NewTempDir());

				Assert.Equal(0, result.ExitCode);
				Assert.Contains("Supported usages: Destination, Source", result.Out);
			}
		}

		[Fact]
		public void ColorManager_List_PrintsTheProfilesOfThePrinter()
		{
			using (var printer = ColorPrinter())
			{
				AddProfile(printer, "Office CMYK", "office.icc", IccProfile("Office CMYK"));

				var result = ToolRunner.Run("ColorManager.exe", $"list 127.0.0.1 {Login}", ToolRunner.NewTempDir());

				Assert.Equal(0, result.ExitCode);
				Assert.Contains("Name = Office CMYK\n", result.Out);
				Assert.Contains("File name = office.icc\n  Usage = Source", result.Out);
			}
		}

		// Under Mono the stand-in ColorContext checks the file as a profile.
		[Fact]
		public void ColorManager_Info_ReadsProfileFilesAndRejectsOthers()
		{
			string dir = ToolRunner.NewTempDir();
			WriteFile(dir, "press.icc", IccProfile("Press"));
			WriteFile(dir, "notes.icc", Encoding.ASCII.GetBytes("not a profile"));

			var result = ToolRunner.Run("ColorManager.exe", "info press.icc notes.icc", dir);

			Assert.Equal(0, result.ExitCode);
			Assert.Contains("Name = Press\n  Manufacturer = TEST\n  Copyright = Copyright Test\n  Version = 2.1.0.0\n  Class = OutputDevice\n  Colour space = CMYK", result.Out);
			Assert.Contains("Error: Not a valid ICC profile: ./notes.icc", result.Err);
		}

		[Fact]
		public void ColorManager_Install_TakesSupportedUsagesOnly()
		{
			using (var printer = ColorPrinter())
			{
				string dir = ToolRunner.NewTempDir();
				byte[] source = IccProfile("Source Profile");
				WriteFile(dir, "source.icc", source);
				WriteFile(dir, "dest.icc", IccProfile("Destination Profile"));

				var installed = new[] { "source source.icc", "destination dest.icc" }.Select(a => ToolRunner.Run("ColorManager.exe",
					$"install 127.0.0.1 {a.Split(' ')[1]} --usage {a.Split(' ')[0]} {Login}", dir)).ToList();
				var refused = new[] { "spotcolor", "devicelink" }.Select(u => ToolRunner.Run("ColorManager.exe",
					$"install 127.0.0.1 dest.icc --usage {u} {Login}", dir)).ToList();

				Assert.All(installed, r => Assert.Equal(0, r.ExitCode));
				Assert.Contains("Installed: Source Profile (source.icc)", installed[0].Out);
				Assert.All(refused, r => Assert.Equal(1, r.ExitCode));
				Assert.Contains("Error: The device does not support the usage SpotColor.", refused[0].Err);
				Assert.Contains("Error: The device does not support the usage DeviceLink.", refused[1].Err);
				IList<uint> handles = printer.Resources(ColorService, IccClass);
				Assert.Equal(2, handles.Count);
				Assert.Equal(source, printer.GetResource(handles[0]));
				Assert.Equal(CodeSet("Source Profile"), printer.GetValue(handles[0], 12502));
				Assert.Equal(new byte[] { 5 }, printer.GetValue(handles[0], 12507));
				Assert.Equal(new byte[] { 3 }, printer.GetValue(handles[1], 12507));
			}
		}

		[Fact]
		public void ColorManager_Delete_RemovesTheNamedProfile()
		{
			using (var printer = ColorPrinter())
			{
				AddProfile(printer, "A", "a.icc", IccProfile("A"));
				uint kept = AddProfile(printer, "B", "b.icc", IccProfile("B"));

				var result = ToolRunner.Run("ColorManager.exe", $"delete 127.0.0.1 a.icc {Login}", ToolRunner.NewTempDir());

				Assert.Equal(0, result.ExitCode);
				Assert.Contains("Deleted: a.icc", result.Out);
				Assert.Equal(new[] { kept }, printer.Resources(ColorService, IccClass));
			}
		}

		[Fact]
		public void ColorManager_Backup_SavesEveryProfilePerPrinter()
		{
			using (var printer = ColorPrinter())
			{
				// Larger than two of the printer's replies, which the backup joins.
				byte[] content = IccProfile("Office CMYK " + new string('x', 2500));
				AddProfile(printer, "Office CMYK", "office.icc", content);
				string dir = ToolRunner.NewTempDir();

				var result = ToolRunner.Run("ColorManager.exe", $"backup 127.0.0.1 -d saved {Login}", dir);

				Assert.Equal(0, result.ExitCode);
				Assert.Equal(content, File.ReadAllBytes(Path.Combine(dir, "saved", "127.0.0.1", "office.icc")));
			}
		}

		private const uint Supervisor = 101u;
		private const ushort BoxClass = 10640;
		private const ushort FileClass = 12000;

		// A printer with a PCL (1) and a PostScript (2) root file box, FontManager's attributes and
		// operations, and the user admin/secret.
		private static CpcaPrinter FontPrinter(out uint o_pclRoot, out uint o_psRoot)
		{
			var printer = new CpcaPrinter(s_port);
			ushort[] attributes = { 12009, 10642, 10643, 12003 };
			ushort[] operations = { 114, 38, 39, 42, 43, 45, 47, 46, 102, 105, 11 };
			printer.SetList(Supervisor, 1003, attributes.Select(id => Be(id, 2).Concat(new byte[] { 1 }).ToArray()));
			printer.SetList(Supervisor, 1001, operations.Select(id => Be(id, 2).Concat(new byte[] { 1 }).ToArray()));
			byte[] codeSets = { 1, 0, 3, 0, 255 };
			printer.SetClassDefaults(BoxClass, new Dictionary<ushort, byte[]> { { 10642, CodeSet("") }, { 10643, codeSets } });
			printer.SetClassDefaults(FileClass, new Dictionary<ushort, byte[]> { { 12003, CodeSet("") } });
			o_pclRoot = printer.AddResource(Supervisor, BoxClass, new byte[0]);
			o_psRoot = printer.AddResource(Supervisor, BoxClass, new byte[0]);
			printer.SetList(Supervisor, 12009, new[] { new byte[] { 1 }.Concat(Be(o_pclRoot, 4)).ToArray(), new byte[] { 2 }.Concat(Be(o_psRoot, 4)).ToArray() });
			printer.SetUser("admin", "secret");
			return printer;
		}

		private static uint AddFile(CpcaPrinter i_printer, uint i_box, string i_name)
		{
			uint handle = i_printer.AddResource(i_box, FileClass, Encoding.ASCII.GetBytes(i_name));
			i_printer.SetValue(handle, 12003, CodeSet(i_name));
			return handle;
		}

		// A PostScript Type 1 font (.pfb): text, binary and text segments and the end marker.
		private static byte[] Type1Font(string i_name)
		{
			Func<ushort, byte[], byte[]> segment = (id, body) => Be(id, 2).Concat(BitConverter.GetBytes(body.Length)).Concat(body).ToArray();
			return segment(0x8001, Encoding.ASCII.GetBytes($"%!PS-AdobeFont-1.0: {i_name}\r/FontName /{i_name} def\r"))
				.Concat(segment(0x8002, new byte[] { 1, 2, 3, 4 })).Concat(segment(0x8001, Encoding.ASCII.GetBytes("cleartomark\r")))
				.Concat(new byte[] { 0x80, 0x03 }).ToArray();
		}

		// A TrueType font (.ttf) holding only a name table with the full name (ID 4) in UTF-16BE.
		private static byte[] TrueTypeFont(string i_name)
		{
			byte[] name = Encoding.BigEndianUnicode.GetBytes(i_name);
			byte[] table = Be(0, 2).Concat(Be(1, 2)).Concat(Be(18, 2)).Concat(new ushort[] { 3, 1, 0x409, 4, (ushort)name.Length, 0 }.SelectMany(v => Be(v, 2))).Concat(name).ToArray();
			return Be(0x00010000, 4).Concat(Be(1, 2)).Concat(new byte[6]).Concat(Encoding.ASCII.GetBytes("name")).Concat(Be(0, 4)).Concat(Be(28, 4)).Concat(Be((uint)table.Length, 4)).Concat(table).ToArray();
		}

		// A PCL macro file (.p5e): a 517-byte header with the title at 111, then the macro.
		private static byte[] PclMacro(string i_title)
		{
			byte[] data = new byte[600];
			Encoding.ASCII.GetBytes(i_title).CopyTo(data, 111);
			return data;
		}

		[Fact]
		public void FontManager_Check_ShowsPrinterLanguages()
		{
			using (FontPrinter(out _, out _))
			{
				var result = ToolRunner.Run("FontManager.exe", $"check 127.0.0.1 {Login}", ToolRunner.NewTempDir());

				Assert.Equal(0, result.ExitCode);
				Assert.Contains("Printer languages: PCL, PostScript", result.Out);
			}
		}

		[Fact]
		public void FontManager_List_PrintsTheFilesOfEveryBox()
		{
			using (var printer = FontPrinter(out uint pcl, out uint ps))
			{
				AddFile(printer, ps, "Courier");
				uint fonts = printer.AddResource(pcl, BoxClass, new byte[0]);
				printer.SetValue(fonts, 10642, CodeSet("fonts"));
				AddFile(printer, fonts, "Arial");

				var result = ToolRunner.Run("FontManager.exe", $"list 127.0.0.1 {Login}", ToolRunner.NewTempDir());

				Assert.Equal(0, result.ExitCode);
				Assert.Contains("PCL: /fonts/Arial\nPostScript: /Courier\n", result.Out);
			}
		}

		[Fact]
		public void FontManager_Install_StoresType1TrueTypeAndMacroFiles()
		{
			using (var printer = FontPrinter(out uint pcl, out uint ps))
			{
				string dir = ToolRunner.NewTempDir();
				byte[] type1 = Type1Font("TestSerif");
				WriteFile(dir, "serif.pfb", type1);
				byte[] trueType = TrueTypeFont("Test Sans");
				WriteFile(dir, "sans.ttf", trueType);
				WriteFile(dir, "letter.p5e", PclMacro("Letterhead"));

				var result = ToolRunner.Run("FontManager.exe", $"install 127.0.0.1 serif.pfb sans.ttf letter.p5e {Login}", dir);

				Assert.Equal(0, result.ExitCode);
				Assert.Equal("", result.Err);
				Assert.Contains("Installed: ./serif.pfb (TestSerif)\nInstalled: ./sans.ttf (Test Sans)\nInstalled: 0 (Letterhead)", result.Out);
				uint psFonts = printer.Resources(ps, BoxClass).Single();
				Assert.Equal(CodeSet("fonts"), printer.GetValue(psFonts, 10642));
				uint psFont = printer.Resources(psFonts, FileClass).Single();
				Assert.Equal(CodeSet("TestSerif"), printer.GetValue(psFont, 12003));
				Assert.Equal(Encoding.ASCII.GetBytes("%!PS-AdobeFont-1.0: TestSerif\r/FontName /TestSerif def\r\u0001\u0002\u0003\u0004cleartomark\r"), printer.GetResource(psFont));
				uint[] pclBoxes = printer.Resources(pcl, BoxClass).ToArray();
				Assert.Equal(new[] { "fonts", "macros" }, pclBoxes.Select(b => Encoding.ASCII.GetString(printer.GetValue(b, 10642).Skip(3).ToArray())));
				byte[] pclFont = printer.GetResource(printer.Resources(pclBoxes[0], FileClass).Single());
				Assert.Equal(Encoding.ASCII.GetBytes("\x1b*c0d2F").Concat(trueType).Concat(Encoding.ASCII.GetBytes("\x1b*c0d5F")), pclFont);
				uint macro = printer.Resources(pclBoxes[1], FileClass).Single();
				Assert.Equal(CodeSet("0"), printer.GetValue(macro, 12003));
				Assert.StartsWith("\x1b&f0Y\x1b&f0X", Encoding.ASCII.GetString(printer.GetResource(macro)));
			}
		}

		[Fact]
		public void FontManager_Delete_RemovesTheNamedFont()
		{
			using (var printer = FontPrinter(out uint pcl, out uint ps))
			{
				AddFile(printer, ps, "Courier");
				uint kept = AddFile(printer, ps, "Helvetica");

				var result = ToolRunner.Run("FontManager.exe", $"delete 127.0.0.1 Courier {Login}", ToolRunner.NewTempDir());

				Assert.Equal(0, result.ExitCode);
				Assert.Contains("Deleted: Courier", result.Out);
				Assert.Equal(new[] { kept }, printer.Resources(ps, FileClass));
			}
		}

		[Fact]
		public void WrongPasswordAndMissingFile_AreRefused()
		{
			using (FontPrinter(out _, out _))
			{
				string dir = ToolRunner.NewTempDir();

				var results = new[] { "ColorManager.exe", "FontManager.exe" }.SelectMany(tool => new[]
				{
					ToolRunner.Run(tool, "list 127.0.0.1 -u admin -p wrong", dir),
					ToolRunner.Run(tool, $"install -f hosts.txt x.icc --usage source {Login}".Replace("--usage source ", tool == "FontManager.exe" ? "" : "--usage source "), dir),
				}).ToList();

				Assert.All(results, r => Assert.Equal(1, r.ExitCode));
				Assert.All(results.Where((r, i) => i % 2 == 0), r => Assert.Contains("Error: The user name or the password is wrong.", r.Err));
				Assert.All(results.Where((r, i) => i % 2 == 1), r => Assert.Equal("Error: File not found: hosts.txt", r.Err.Trim()));
			}
		}
	}
}
