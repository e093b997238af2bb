using System;
using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils
{
	/// <summary>
	/// A disposable database accessor over an Entity Framework context.
	/// </summary>
	public interface IDbDisposable<out T> : IDisposable
		where T : DbContext
	{
	}
}
