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
				byte[] content = IccProfile("Office CMYK");
				AddProfile(printer, "Office CMYK", "office.icc", content);
				string dir = ToolRunner.NewTempDir();

				var result = ToolRunner.Run("ColorManager.exe", $"backup 127.0.0.1 -d saved {Login}", dir);

				Assert.Equal(0, result.ExitCode);
				Assert.Equal(content, File.ReadAllBytes(Path.Combine(dir, "saved", "127.0.0.1", "office.icc")));
			}
		}

		[Fact]
		public void WrongPasswordAndMissingFile_AreRefused()
		{
			using (var printer = ColorPrinter())
			{
				string dir = ToolRunner.NewTempDir();

				var wrong = ToolRunner.Run("ColorManager.exe", "list 127.0.0.1 -u admin -p wrong", dir);
				var missing = ToolRunner.Run("ColorManager.exe", $"install -f hosts.txt x.icc --usage source {Login}", dir);

				Assert.Equal(1, wrong.ExitCode);
				Assert.Contains("Error: The user name or the password is wrong.", wrong.Err);
				Assert.Equal(1, missing.ExitCode);
				Assert.Equal("Error: File not found: hosts.txt", missing.Err.Trim());
			}
		}
	}
}
