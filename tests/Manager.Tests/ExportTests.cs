using Selnevel.BRIDEMEX.MC.Manager.Export;
using System.IO;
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

		[Fact]
		public void CsvExportWritesHeaderAndSanitizedRows()
		{
			var settings = new CsvExporterSettings<Row> { { "Name", r => r.Name }, { "Level", r => r.Level, l => "L" + l } };
			using (var stream = new[] { new Row { Name = "A", Level = 1 }, new Row { Name = "=cmd", Level = 2 } }.Export(settings))
			{
				Assert.Equal("Name,Level\r\nA,L1\r\n\t=cmd,L2\r\n", new StreamReader(stream).ReadToEnd());
			}
		}
	}
}
