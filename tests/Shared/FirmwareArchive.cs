using System.IO;
using System.IO.Compression;

namespace Tests.Shared
{
	public static class FirmwareArchive
	{
		/// <summary>
		/// A firmware archive as Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager reads it: a rule file (format 1.0) naming the base set folders of the target and a past
		/// version, each with its version file and firmware file.
		/// </summary>
		public static string Make(string folder, string SetId, string PastSetId)
		{
			string zip = Path.Combine(folder, "firm.zip");
			using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
			{
				void Add(string name, string text)
				{
					using (var w = new StreamWriter(archive.CreateEntry(name).Open())) { w.Write(text); }
				}
				void AddSet(string dir, string setId, string version)
				{
					Add(dir + "/" + setId + "/version.csv", string.Join("\r\n", "VERSIONFILE_FORMAT,1.0", "DEVICE_DATA_BAND,AAA00001-AAA99999",
						"FIRM_GROUP_NAME,GROUP-A", "FIRM_GROUP_VERSION," + version, "##", "SET_ID," + setId, "FIRM_INFO,Main firmware",
						"FIRM_LABEL,Main", "#", "FIRM_TYPE,FIRM_FILE_NAME,FIRM_VERSION,FIRM_REVISION,NO_DL_FLG", "MAIN,main" + version + ".bin," + version + ",00,"));
					Add(dir + "/" + setId + "/main" + version + ".bin", "firmware " + version);
				}
				// The target version 01.00 and the past version 00.50 the device stand-in runs.
				Add("rule.csv", string.Join("\r\n", "##", "VERSION,01.00", "#", "BASE_DIR,base/" + SetId, "##",
					"PAST_VERSION,00.50", "REMOTE_UPDATE_FLG,1", "#", "BASE_DIR,past/" + PastSetId, "##",
					"OUT_TYPE_DATE,2020/01/01 00:00:00", "OUT_TYPE,AAA00001-AAA99999,"));
				AddSet("base", SetId, "01.00");
				AddSet("past", PastSetId, "00.50");
			}
			return zip;
		}
	}
}
