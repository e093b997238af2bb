/*
 * Builds, once per AppDomain in a static constructor, a list of assembly probing locations. The
 * first entry is the entry assembly's file path, or the executing assembly's path when there is no
 * entry assembly. The other entries are the privatePath values from the application's config file,
 * each resolved against the first entry's directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils
{
	public static class ApplicationPath
	{
		public static List<string> Pathes  { get; private set; }

		static ApplicationPath()
		{
			// Add the currently executing Assembly as a probing path
			Pathes = new List<string>
			{
				new Uri(Assembly.GetEntryAssembly()?.CodeBase ?? Assembly.GetExecutingAssembly().CodeBase).LocalPath
			};

			var localAssemblyPath = GetProbingPath();

			// Add configured private paths
			if (!string.IsNullOrWhiteSpace(localAssemblyPath))
			{
				// Example: with an entry path app\run.exe and privatePath "lib;ext\x", this adds
				// app\lib and app\ext\x; empty segments from ";;" are skipped.
				foreach (var privatePath in localAssemblyPath.Split(
					new[] { ';' },
					StringSplitOptions.RemoveEmptyEntries))
				{
					AddPrivatePath(privatePath);
				}
			}
		}

		private static void AddPrivatePath(string path)
		{
			if (Pathes.Count == 0)
			{
				return;
			}

			if (!string.IsNullOrWhiteSpace(Pathes[0]))
			{
				// Pathes[0] is a file path, so its directory, not the path itself, is the base for
				// each private path.
				Pathes.Add(System.IO.Path.Combine(
					System.IO.Path.GetDirectoryName(Pathes[0]), path));
			}
		}

		private static string GetProbingPath()
		{
			// load the application's configuration which must contain a structure as designed to load local assembly path.
			var configurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			if (!System.IO.File.Exists(configurationFile))
			{
				return null;
			}

			var xml = XElement.Load(
			/* System Initialization Exceptions */configurationFile);

			// Only the first probing element is used. Elements outside the asm.v1 namespace do not
			// match, which gives null.
			return (from runtime in xml.Descendants("runtime")
					from assemblyBinding in runtime.Elements(
						XName.Get("assemblyBinding", "urn:schemas-microsoft-com:asm.v1"))
					from probing in assemblyBinding.Elements(
						XName.Get("probing", "urn:schemas-microsoft-com:asm.v1"))
					select probing).FirstOrDefault()?.Attribute("privatePath")?.Value;
		}
	}
}
