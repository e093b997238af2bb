// Stand-in for the Windows event log's EventLogSession, which Mono lacks: there is no event log
// on this machine, so an export writes an empty log file at the target path. Mono's System.Core has
// no PathType either.
using System.Globalization;
using System.IO;

namespace System.Diagnostics.Eventing.Reader
{
	public enum PathType
	{
		LogName = 1,
		FilePath = 2
	}

	public class EventLogSession
	{
		public void ExportLogAndMessages(string i_path, PathType i_pathType, string i_query, string i_targetFilePath, bool i_tolerateQueryErrors, CultureInfo i_targetCultureInfo)
		{
			File.WriteAllBytes(i_targetFilePath, new byte[0]);
		}
	}
}
