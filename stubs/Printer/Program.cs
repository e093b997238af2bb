// Starts the stand-in printer (a real printer is not rebuilt) on one loopback address, for the tools and the Agent
// outside the tests: Debian's snmpd with stubs/snmpd/printer-snmpd.conf on the SNMP UDP port given (the conf's copy
// also lists the address-book services, as a printer's canWebServiceInfo table does), the CPCA service
// (stubs/CpcaPrinter) on the CPCA UDP port given, and on port 80, where the project's code sends, one path each:
// DIS /dsl/ (stubs/DisDevice), the address-book services /active/ImportAddressBook and /active/ExportAddressBook and
// the service directory /active/sds.actv (stubs/AbmDevice), DCM /active/DCM (stubs/DcmDevice), WLS /wls/
// (stubs/WlsDevice) and the firmware-update client /active/cds (stubs/FirmwareDevice). They are seeded from
// printer.json beside it. Runs until Enter, SIGINT or SIGTERM, then stops them all and snmpd (by its pid).
//     mono Printer.exe <loopback address> <SNMP UDP port> <CPCA UDP port>
namespace Stubs.Printer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using Mono.Unix;
    using Mono.Unix.Native;
    using Newtonsoft.Json.Linq;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;
    using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;
    using Stubs.AbmDevice;
    using Stubs.DcmDevice;
    using Stubs.DisDevice;
    using Stubs.FirmwareDevice;
    using Stubs.WlsDevice;
    using Cpca = Stubs.CpcaPrinter.CpcaPrinter;

    public static class Program
    {
        private const int DEVICE_PORT = 80;
        // canWebServiceInfo (Selnevel.BRIDEMEX.Protocol.Config.ServiceConfig WebServiceInfo): state, name and location of each web service.
        private const string WEB_SERVICE_TABLE = ".1.3.6.1.4.1.1602.1.3.3.1.20.3.1";
        // CPCA: the colour service and its ICC profile class (Selnevel.BRIDEMEX.ColorManager); the supervisor, its file boxes and PDL files (Selnevel.BRIDEMEX.FontManager).
        private const uint COLOR_SERVICE = 2023;
        private const ushort ICC_CLASS = 1019;
        private const uint SUPERVISOR = 101;
        private const ushort BOX_CLASS = 10640;
        private const ushort FILE_CLASS = 12000;

        public static int Main(string[] i_args)
        {
            if (i_args.Length != 3 || !IPAddress.TryParse(i_args[0], out IPAddress address) || !IPAddress.IsLoopback(address))
            {
                Console.Error.WriteLine("Usage: Printer.exe <loopback address> <SNMP UDP port> <CPCA UDP port>");
                return 1;
            }
            string host = i_args[0];
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(dir, "printer.json")));
            string user = (string)settings["user"], password = (string)settings["password"];
            string snmpdDir = Path.Combine(Path.GetTempPath(), "printer-" + Guid.NewGuid().ToString("N"));
            var started = new List<IDisposable>();
            Process snmpd = null;
            try
            {
                var cpca = new Cpca(int.Parse(i_args[2]), host);
                started.Add(cpca);
                cpca.SetUser(user, password);
                SeedColor(cpca, settings["colorProfile"]);
                SeedFont(cpca, (string)settings["font"]);
                // The device object's firmware (attribute 1050) as the Agent's printer scan reads it: MAIN (type 4),
                // localize 0, the version "HH.LL" as its two bytes, revision 0.
                cpca.SetValue(SUPERVISOR, 1050, Be(1, 2).Concat(new byte[] { 4 }).Concat(CodeSet("MAIN")).Concat(Be(0, 2))
                    .Concat(Be(Convert.ToUInt32(((string)settings["firmwareVersion"]).Replace(".", ""), 16), 2)).Concat(Be(0, 2)).ToArray());

                var dis = new DisDeviceService((string)settings["smsPassword"], DEVICE_PORT, host);
                started.Add(dis);
                foreach (JToken app in settings["applications"])
                {
                    dis.Add((string)app["id"], (string)app["version"], (string)app["name"], app["status"].ToObject<ApplicationStatusType>());
                }
                var abm = new AbmDeviceService(DEVICE_PORT, host);
                started.Add(abm);
                foreach (JProperty book in settings["addressBooks"])
                {
                    abm.Books[book.Name] = Tuple.Create((string)book.Value["codePage"], Encoding.UTF8.GetBytes((string)book.Value["file"]));
                }
                var dcm = new DcmDeviceService(DEVICE_PORT, host) { Settings = (string)settings["dcmSettings"],
                    SecurityPolicy = SecurityPolicySettingsFactory.CreateSecurityPolicyInstance(settings["securityPolicy"].ToObject<SecurityPolicyDictionaries>()) };
                started.Add(dcm);
                started.Add(new SdsDeviceService(new Dictionary<string, string> { { "DCM", dcm.Url } }, DEVICE_PORT, host));
                started.Add(new WlsStsStandIn(user, password, DEVICE_PORT, host));
                started.Add(new FirmwareDeviceService((string)settings["serialNumber"], (string)settings["firmwareVersion"], DEVICE_PORT, host));

                Directory.CreateDirectory(snmpdDir);
                string[] services = { "ImportAddressBook", "ExportAddressBook" };
                File.WriteAllText(Path.Combine(snmpdDir, "printer-snmpd.conf"), File.ReadAllText(Path.Combine(dir, "printer-snmpd.conf"))
                    .Replace("octet_str \"Stand-in Printer\"", $"octet_str \"{settings["hrDeviceDescr"]}\"")
                    + string.Concat(services.Select((name, i) => $"\noverride {WEB_SERVICE_TABLE}.2.1.{i + 1} integer 1\noverride {WEB_SERVICE_TABLE}.3.1.{i + 1} octet_str \"{name}\""
                        + $"\noverride {WEB_SERVICE_TABLE}.4.1.{i + 1} octet_str \"{abm.Url}active/{name}\"")) + "\n");
                // No SMUX listener (it would take port 199 of every address) and no MIB files (the conf names OIDs by number).
                var start = new ProcessStartInfo("snmpd", $"-f -Lo -C -I -smux -m \"\" -c {snmpdDir}/printer-snmpd.conf udp:{host}:{i_args[1]}") { UseShellExecute = false };
                // Its persistent files (the v3 user, engine boots) stay in the temporary folder.
                start.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = snmpdDir;
                var signals = new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
                snmpd = Process.Start(start);

                Console.WriteLine($"Stand-in printer on {host}: SNMP UDP {i_args[1]} (snmpd pid {snmpd.Id}), CPCA UDP {cpca.UdpPort}, "
                    + $"device services at http://{host}:{DEVICE_PORT}/. Enter or a signal stops it.");
                var stop = new ManualResetEvent(false);
                new Thread(() => { if (Console.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
                new Thread(() => { UnixSignal.WaitAny(signals); stop.Set(); }) { IsBackground = true }.Start();
                stop.WaitOne();
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error: " + e.Message);
                return 1;
            }
            finally
            {
                if (snmpd != null && !snmpd.HasExited)
                {
                    snmpd.Kill();
                    snmpd.WaitForExit();
                }
                started.ForEach(s => s.Dispose());
                if (Directory.Exists(snmpdDir))
                {
                    Directory.Delete(snmpdDir, true);
                }
            }
        }

        private static byte[] Be(uint i_value, int i_size) => Cpca.BigEndian(i_value, i_size);

        // A code-set string: code set 3 (2 bytes), count 1, ASCII text.
        private static byte[] CodeSet(string i_text) => Be(3, 2).Concat(new[] { (byte)i_text.Length }).Concat(Encoding.ASCII.GetBytes(i_text)).ToArray();

        // A supported-attributes or supported-operations list: each ID with its flag 1.
        private static IEnumerable<byte[]> Supported(params ushort[] i_ids) => i_ids.Select(id => Be(id, 2).Concat(new byte[] { 1 }).ToArray());

        /// <summary>
        /// The colour service as ColorManager reads it (uses Destination 3 and Source 5 settable), holding the profile:
        /// name, manufacturer, class (e.g. 3 output device), colour space (e.g. 4 CMYK), use (3 or 5) and file name.
        /// Its file is a minimal ICC profile: the header (size, version 2.1, class, colour space, a date, "acsp") and
        /// the two tags a profile must have that ColorManager reads, its name (desc) and an empty copyright (cprt).
        /// </summary>
        private static void SeedColor(Cpca i_cpca, JToken i_profile)
        {
            i_cpca.SetList(COLOR_SERVICE, 169, Supported(178, 180, 268, 287, 12502, 12503, 12504, 12505, 12506, 12507, 12508, 12510, 12511));
            i_cpca.SetList(COLOR_SERVICE, 216, Supported(114, 38, 39, 42, 43, 45, 47, 46, 49, 102, 105, 11));
            i_cpca.SetList(COLOR_SERVICE, 12513, new[] { new byte[] { 3, 1 }, new byte[] { 4, 2 }, new byte[] { 5, 1 }, new byte[] { 6, 2 } }, 1);
            i_cpca.SetClassDefaults(ICC_CLASS, new Dictionary<ushort, byte[]>
            {
                { 178, new byte[] { 3 } }, { 287, CodeSet("") }, { 12502, CodeSet("") }, { 12503, CodeSet("") }, { 12504, Be(0, 4) },
                { 12505, new byte[] { 0 } }, { 12506, new byte[] { 0 } }, { 12507, new byte[] { 0 } }, { 12508, CodeSet("") }, { 12511, CodeSet("") },
            });
            var icc = new byte[128 + 4 + 2 * 12];
            Encoding.ASCII.GetBytes(new[] { "", "scnr", "mntr", "prtr", "link", "spac", "abst", "nmcl" }[(int)i_profile["class"]]).CopyTo(icc, 12);
            Encoding.ASCII.GetBytes(new[] { "", "XYZ ", "Lab ", "RGB ", "CMYK" }[(int)i_profile["colorSpace"]]).CopyTo(icc, 16);
            new byte[] { 2, 0x10 }.CopyTo(icc, 8);
            Be(2000, 2).Concat(Be(1, 2)).Concat(Be(1, 2)).ToArray().CopyTo(icc, 24);
            Encoding.ASCII.GetBytes("acsp").CopyTo(icc, 36);
            byte[] desc = Encoding.ASCII.GetBytes("text\0\0\0\0" + i_profile["name"] + "\0"), cprt = Encoding.ASCII.GetBytes("text\0\0\0\0\0");
            Be(2, 4).Concat(Encoding.ASCII.GetBytes("desc")).Concat(Be((uint)icc.Length, 4)).Concat(Be((uint)desc.Length, 4)).Concat(Encoding.ASCII.GetBytes("cprt"))
                .Concat(Be((uint)(icc.Length + desc.Length), 4)).Concat(Be((uint)cprt.Length, 4)).ToArray().CopyTo(icc, 128);
            icc = icc.Concat(desc).Concat(cprt).ToArray();
            Be((uint)icc.Length, 4).CopyTo(icc, 0);
            uint handle = i_cpca.AddResource(COLOR_SERVICE, ICC_CLASS, icc);
            i_cpca.SetValue(handle, 12502, CodeSet((string)i_profile["name"]));
            i_cpca.SetValue(handle, 12503, CodeSet((string)i_profile["manufacturer"]));
            i_cpca.SetValue(handle, 12505, new[] { (byte)i_profile["class"] });
            i_cpca.SetValue(handle, 12506, new[] { (byte)i_profile["colorSpace"] });
            i_cpca.SetValue(handle, 12507, new[] { (byte)i_profile["use"] });
            i_cpca.SetValue(handle, 12508, CodeSet((string)i_profile["file"]));
        }

        /// <summary>
        /// The supervisor's root file boxes of PCL (1) and PostScript (2) as FontManager reads them, the font in the PostScript one.
        /// </summary>
        private static void SeedFont(Cpca i_cpca, string i_font)
        {
            i_cpca.SetList(SUPERVISOR, 1003, Supported(12009, 10642, 10643, 12003));
            i_cpca.SetList(SUPERVISOR, 1001, Supported(114, 38, 39, 42, 43, 45, 47, 46, 102, 105, 11));
            i_cpca.SetClassDefaults(BOX_CLASS, new Dictionary<ushort, byte[]> { { 10642, CodeSet("") }, { 10643, new byte[] { 1, 0, 3, 0, 255 } } });
            i_cpca.SetClassDefaults(FILE_CLASS, new Dictionary<ushort, byte[]> { { 12003, CodeSet("") } });
            uint pcl = i_cpca.AddResource(SUPERVISOR, BOX_CLASS, new byte[0]);
            uint postScript = i_cpca.AddResource(SUPERVISOR, BOX_CLASS, new byte[0]);
            i_cpca.SetList(SUPERVISOR, 12009, new[] { new byte[] { 1 }.Concat(Be(pcl, 4)).ToArray(), new byte[] { 2 }.Concat(Be(postScript, 4)).ToArray() });
            i_cpca.SetValue(i_cpca.AddResource(postScript, FILE_CLASS, new byte[0]), 12003, CodeSet(i_font));
        }
    }
}
