using Selnevel.BRIDEMEX.MC.Dashboard.Model;

namespace Selnevel.BRIDEMEX.MC.Dashboard
{
	/// <summary>
	/// Is base class for data source.
	/// </summary>
	public abstract class DashboardDataSource
	{
		/// <summary>
		/// Gets a data of dashboard panel.
		/// </summary>
		/// <param name="request">The parameters to get data.</param>
		/// <returns>A JSON string for result.</returns>
		public abstract string GetData(DataSourceRequest request);

		/// <summary>
		/// Gets the current user language.
		/// </summary>
		public string Language
		{
			get;
			internal set;
		}

		/// <summary>
		/// Gets the name of logon user.
		/// </summary>
		public string Username
		{
			get;
			internal set;
		}

		/// <summary>
		/// Language and Username are fixed here; outside this assembly they can only be read.
		/// </summary>
		protected DashboardDataSource(string lang, string userName)
		{
			Language = lang;
			Username = userName;
		}
	}
}
