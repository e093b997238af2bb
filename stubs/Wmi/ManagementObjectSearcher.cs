// Stand-in for WMI (System.Management), which Mono leaves unimplemented: answers the
// "SELECT * FROM Win32_..." queries of InformationCollection from what this machine shows
// (/proc, DriveInfo, Environment). There are no Windows services or hotfixes here, so those
// classes answer no objects, and a method on a Win32_Service object (Selnevel.BRIDEMEX.MC.Installer's ChangeStartMode of the
// agent service) answers WMI's "not supported" (ReturnValue 1).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
	public class ManagementBaseObject
	{
		private readonly IDictionary<string, object> m_properties;

		public ManagementBaseObject(IDictionary<string, object> i_properties)
		{
			m_properties = i_properties;
		}

		public object this[string i_name]
		{
			get => m_properties.TryGetValue(i_name, out object value) ? value : null;
			set => m_properties[i_name] = value;
		}
	}

	public class ManagementObject : ManagementBaseObject
	{
		public ManagementObject(IDictionary<string, object> i_properties) : base(i_properties)
		{
		}

		public ManagementObject(ManagementPath i_path) : base(new Dictionary<string, object>())
		{
		}

		public ManagementBaseObject GetMethodParameters(string i_method) => new ManagementBaseObject(new Dictionary<string, object>());

		public ManagementBaseObject InvokeMethod(string i_method, ManagementBaseObject i_parameters, InvokeMethodOptions i_options)
		{
			return new ManagementBaseObject(new Dictionary<string, object> { { "ReturnValue", 1u } });
		}
	}

	public class ManagementPath
	{
		public ManagementPath(string i_path)
		{
			Path = i_path;
		}

		public string Path { get; }
	}

	public class InvokeMethodOptions
	{
	}

	public class ManagementObjectCollection : IEnumerable
	{
		private readonly List<ManagementObject> m_objects;

		public ManagementObjectCollection(IEnumerable<ManagementObject> i_objects)
		{
			m_objects = i_objects.ToList();
		}

		public IEnumerator GetEnumerator() => m_objects.GetEnumerator();
	}

	public class ManagementObjectSearcher
	{
		private readonly string m_class;

		public ManagementObjectSearcher(string i_query)
		{
			m_class = i_query.Split(' ').Last();
		}

		public ManagementObjectCollection Get()
		{
			return new ManagementObjectCollection(Query().Select(p => new ManagementObject(p)));
		}

		private IEnumerable<IDictionary<string, object>> Query()
		{
			switch (m_class)
			{
				case "Win32_OperatingSystem":
					yield return new Dictionary<string, object> { { "Caption", Environment.OSVersion.Platform.ToString() }, { "Version", Environment.OSVersion.Version.ToString() } };
					break;
				case "Win32_PhysicalMemory":
					string memTotal = ProcLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemTotal:"));
					if (memTotal != null)
					{
						yield return new Dictionary<string, object> { { "Capacity", ulong.Parse(memTotal.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) * 1024 } };
					}
					break;
				case "Win32_Processor":
					string model = ProcLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"));
					yield return new Dictionary<string, object> { { "Name", model?.Split(new[] { ':' }, 2)[1].Trim() ?? "unknown" }, { "NumberOfCores", Environment.ProcessorCount } };
					break;
				case "Win32_LogicalDisk":
					foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed))
					{
						yield return new Dictionary<string, object> { { "Name", drive.Name }, { "Size", (ulong)drive.TotalSize }, { "FreeSpace", (ulong)drive.AvailableFreeSpace } };
					}
					break;
			}
		}

		private static IEnumerable<string> ProcLines(string i_path)
		{
			return File.Exists(i_path) ? File.ReadAllLines(i_path) : new string[0];
		}
	}
}
