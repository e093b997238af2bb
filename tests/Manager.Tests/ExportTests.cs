using Selnevel.BRIDEMEX.MC.Manager.Export;
using Selnevel.BRIDEMEX.MC.Manager.Import;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Manager.Tests
{
	public class ExportTests
	{
		public class Row
		{
			public string Name { get; set; }
			public int Level { get; set; }
		}

		public class RowMap : XlsxClassMap<Row>
		{
			public override Row ConvertFromString(IList<string> header, IList<string> row) =>
				new Row { Name = row[header.IndexOf("Name")], Level = int.Parse(row[header.IndexOf("Level")]) };
		}

		[Fact]
		public void XlsxExportIsReadBackByTheImporter()
		{
			var settings = new XlsxExporterSettings<Row> { { "Level", r => r.Level }, { "Name", r => r.Name } };
			using (var stream = new[] { new Row { Name = "A", Level = 1 }, new Row { Name = "B", Level = 2 } }.Export(settings))
			{
				var rows = new XlsxImporter<Row, RowMap>().Import(stream);
				Assert.Equal(new[] { "A1", "B2" }, rows.Select(r => r.Name + r.Level));
			}
		}

		[Fact]
		public void CsvExportWritesHeaderAndSanitizedRows()
		{
			var settings = new CsvExporterSettings<Row> { { "Name", r => r.Name }, { "Level", r => r.Level, l => "L" + l } };
			using (var stream = new[] { new Row { Name = "A", Level = 1 }, new Row { Name = "=cmd", Level = 2 } }.Export(settings))
			{
				Assert.Equal("Name,Level\r\nA,L1\r\n\t=cmd,L2\r\n", new StreamReader(stream).ReadToEnd());
			}
		}

		[Fact]
		public void XlsxSanitizeQuotesAFormulaAfterALeadingLineBreak()
		{
			Assert.Equal("'=SUM(A1)", XlsxExporterSettings.Sanitize("\r\n=SUM(A1)"));
		}

		[Fact]
		public void CsvExporterWithNullSettingsUsesTheDefaults()
		{
			var exporter = new CsvExporter<Row>(null);
			exporter.Settings.Add("Name", r => r.Name);
			using (var stream = exporter.Export(new[] { new Row { Name = "A" } }))
				Assert.Equal("Name\r\nA\r\n", new StreamReader(stream).ReadToEnd());
		}
	}
}
