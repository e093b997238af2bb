/*
 * Brings database schemas up to the versions described in .dbdef.json files and records the
 * applied versions in the versions table. The constructor ensures that table exists, resolves the
 * definition folder under the application base directory, reads the stored versions, then loads
 * the definitions and sorts them by dependency. Migrate then handles each definition in turn. A
 * definition with no stored version runs the latest version's Creates. Any other runs the Migrates
 * of each newer version. The result is Created when no versions were stored at all, and Updated
 * once any command list has run.
 */
using JsonHelper = Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter.JsonHelper;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Configuration;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils {

	public class Migration {

		private const string DbDefPathKey = "DbDefPath";
		private const string DbDefExtension = ".dbdef.json";

		private static Logger s_logger = LogManager.GetCurrentClassLogger();

		private string m_dbDefPath;
		private IDictionary<string, int> m_versions;
		private IList<DbDef> m_dbDefs;
		private readonly SqlHelper m_sqlHelper;
		private MigrateResult m_result;

		public Migration() : this(new SqlHelper()) { }

		/// <summary>
		/// The order matters: the versions table must exist before ReadVersions queries it, and the
		/// path must be set before ReadDbDefs reads files.
		/// </summary>
		public Migration(SqlHelper sqlHelper) {
			m_sqlHelper = sqlHelper;
			CreateVersionsTableIfNotExists();
			SetDbDefPath();
			ReadVersions();
			ReadDbDefs();
		}

		private string FromBaseDirectory(string dataPath) {
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dataPath ?? ".");
		}

		private void CreateVersionsTableIfNotExists() {
			m_sqlHelper.CreateVersionsTableIfNotExists();
		}

		private void SetDbDefPath() {
			string dbdefPath = ConfigurationManager.AppSettings[DbDefPathKey];
			if (string.IsNullOrWhiteSpace(dbdefPath))
				dbdefPath = "dbdefs";
			m_dbDefPath = FromBaseDirectory(dbdefPath);
			s_logger.Debug("dbdefs paths: " + m_dbDefPath);
		}

		private void ReadVersions() {
			m_versions = m_sqlHelper.GetVersions();
			if (m_versions.Count == 0)
				m_result = MigrateResult.Created;
			s_logger.Debug("versions: " + Newtonsoft.Json.JsonConvert.SerializeObject(m_versions));
		}

		/// <summary>
		/// Replaces all stored rows with the whole dictionary. Entries loaded from the table for
		/// names that have no definition file are therefore written back unchanged.
		/// </summary>
		private void WriteVersions() {
			m_sqlHelper.DeleteVersions();
			m_sqlHelper.AddVersions(m_versions);
			s_logger.Debug("writer versions, content = " +
				Newtonsoft.Json.JsonConvert.SerializeObject(m_versions.ToArray()));
		}

		/// <summary>
		/// Files matching the database-specific pattern "*.&lt;TypeOfDB&gt;.dbdef.json" come first,
		/// and grouping by Name keeps the first of each group. A database-specific definition
		/// therefore overrides a generic one with the same name.
		/// </summary>
		private void ReadDbDefs() {
			m_dbDefs =
				JsonHelper.FromFilesSingle<DbDef>(m_dbDefPath, "*." + m_sqlHelper.TypeOfDB + DbDefExtension)
				.Concat(JsonHelper.FromFilesSingle<DbDef>(m_dbDefPath, "*" + DbDefExtension))
				.GroupBy(x => x.Name)
				.Select(g => g.First())
				.ToList();
			foreach (var d in m_dbDefs) {
				// Versions are sorted ascending, so the last element is the latest version in both
				// Migrate and MigrateDbDef.
				d.Versions = d.Versions.OrderBy(v => v.Version).ToArray();
			}
			OrderDbDefs();
		}

		/// <summary>
		/// Sorts the definitions topologically. The first pass takes every definition without
		/// dependencies. Each later pass takes every definition whose dependencies are all already
		/// placed. Loops run from the end so that RemoveAt shifts only indices that have already
		/// been visited. For example, with A depending on B and B depending on nothing, B is placed
		/// first and A in the next pass.
		/// </summary>
		private void OrderDbDefs() {
			var defs = m_dbDefs;
			HashSet<String> names = new HashSet<string>();
			m_dbDefs = new List<DbDef>();
			void x(int j) {
				m_dbDefs.Add(defs[j]);
				names.Add(defs[j].Name);
				defs.RemoveAt(j);
			}

			var i = defs.Count() - 1;
			for (; 0 <= i; i--) {
				if (defs[i].Depends.Length == 0)
					x(i);
			}
			while (0 <= (i = defs.Count() - 1)) {
				// This holds the count before the pass. If the count is unchanged afterwards,
				// nothing could be placed, meaning a dependency is missing or definitions depend
				// on each other in a cycle.
				var def = i + 1;
				for (; 0 <= i; i--)
					if (defs[i].Depends.All(d => names.Contains(d)))
						x(i);
				if (def == defs.Count())
					throw new InvalidDataException("depending not existing dbdef exists.");
			}
			s_logger.Debug("dbdefs: {0}", string.Join(",", m_dbDefs.Select(d => d.Name).ToList()));
		}

		public MigrateResult Migrate() {
			foreach (var def in m_dbDefs) {
				// -1 marks a definition that has never been installed.
				var cur = (m_versions.ContainsKey(def.Name) ? m_versions[def.Name] : -1);
				MigrateDbDef(def, cur);
				// The latest version is recorded whichever path ran.
				m_versions[def.Name] = def.Versions[def.Versions.Length - 1].Version;
			}
			WriteVersions();
			return m_result;
		}

		private void MigrateDbDef(DbDef i_def, int i_current) {
			// A fresh install runs only the latest Creates and no migrations. Otherwise, with
			// stored version 2 and versions 1 to 4, the Migrates of 3 and then 4 run.
			if (i_current == -1)
				ExecSqlCmds(i_def.Versions[i_def.Versions.Length - 1].Creates);
			else
				foreach (var v in i_def.Versions.Where(v => i_current < v.Version))
					ExecSqlCmds(v.Migrates);
		}

		private void ExecSqlCmds(string[] i_cmds) {
			// Blank commands are skipped, yet the result still becomes Updated even when every
			// command was blank. Updated replaces only NoChange, never Created.
			foreach (var c in i_cmds.Where(c => !string.IsNullOrWhiteSpace(c)))
				m_sqlHelper.ExecuteNonQueryNoParam(CommandType.Text, c);
			if (m_result == MigrateResult.NoChange)
				m_result = MigrateResult.Updated;
		}
	}
}
