/*
 * Reads and writes two tables through one Entity Framework context: owner/key configuration rows
 * and expiring temporary-storage rows. Each write method looks the row up by key with Find, then
 * inserts, updates or removes it and saves at once, so callers never need a separate save.
 * Temporary-storage reads and deletes first purge rows whose expiry has passed.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.LocalConfig.DBModel;
using System;
using System.Data.Entity;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.LocalConfig
{
	/// <summary>
	/// ローカル設定アクセススレイアー
	/// </summary>
	internal class DbAccessor : DbDisposable<LocalConfigDbContext>
	{
		/// <summary>
		/// 設定情報取得
		/// </summary>
		/// <param name="i_owner">構成情報使用者ID</param>
		/// <param name="i_key">構成情報キー</param>
		public string GetConfig(string i_owner, string i_key) =>
			db.SYS_LocalConfigs.Find(i_owner, i_key)?.Value;

		/// <summary>
		/// 設定情報更新
		/// </summary>
		/// <param name="i_owner">構成情報使用者ID</param>
		/// <param name="i_key">構成情報キー</param>
		/// <param name="i_value">構成情報値</param>
		public void SetConfig(string i_owner, string i_key, string i_value)
		{
			// Upsert: an existing row is updated in place, otherwise a new one is added, and one
			// SaveChanges commits either case.
			var target = db.SYS_LocalConfigs.Find(i_owner, i_key);
			if (target != default)
			{
				target.Value = i_value;
				_ = db.Entry(target).State = EntityState.Modified;
			}
			else
			{
				target = new LocalConfigEntity { Owner = i_owner, Key = i_key, Value = i_value };
				_ = db.Entry(target).State = EntityState.Added;
			}
			_ = db.SaveChanges();
		}

		/// <summary>
		/// 設定情報削除
		/// </summary>
		/// <param name="i_owner">構成情報使用者ID</param>
		/// <param name="i_key">構成情報キー</param>
		public void DeleteConfig(string i_owner, string i_key)
		{
			// Deleting a missing key is a no-op and issues no save.
			var target = db.SYS_LocalConfigs.Find(i_owner, i_key);
			if (target != default)
			{
				_ = db.SYS_LocalConfigs.Remove(target);
				_ = db.SaveChanges();
			}
		}

		/// <summary>
		/// テンポラリストレージ情報更新
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="value">値</param>
		/// <param name="expire">有効期限</param>
		public void SetTempStorage(string key, string value, TimeSpan expire)
		{
			// Expiry is stored in UTC and restarts from now on every write. For example, an expire
			// of 30 minutes gives UtcNow plus 30 minutes, and a negative span makes the row
			// purgeable immediately.
			var target = db.SYS_TempStorage.Find(key);
			if (target == default)
			{
				target = new TempStorageEntity { Key = key, Value = value, Expire = DateTime.UtcNow + expire };
				_ = db.SYS_TempStorage.Add(target);
				_ = db.Entry(target).State = EntityState.Added;
			}
			else
			{
				target.Value = value;
				target.Expire = DateTime.UtcNow + expire;
				_ = db.Entry(target).State = EntityState.Modified;
			}
			_ = db.SaveChanges();
		}

		/// <summary>
		/// テンポラリストレージ情報取得
		/// </summary>
		/// <param name="key">キー</param>
		public string GetTempStorage(string key)
		{
			// Purging first keeps an expired row from being returned.
			PurgeTempStorage();
			return db.SYS_TempStorage.Find(key)?.Value;
		}

		/// <summary>
		/// テンポラリストレージ情報削除
		/// </summary>
		/// <param name="key">キー</param>
		public void DeleteTempStorage(string key)
		{
			PurgeTempStorage();
			var target = db.SYS_TempStorage.Find(key);
			if (target != default)
			{
				_ = db.SYS_TempStorage.Remove(target);
				_ = db.SaveChanges();
			}
		}

		/// <summary>
		/// 期限切れテンポラリストレージ情報削除
		/// </summary>
		void PurgeTempStorage()
		{
			var now = DateTime.UtcNow;
			// The strict less-than keeps a row whose expiry equals now until the next purge.
			var target = db.SYS_TempStorage.Where(s => s.Expire < now);
			if (target.Any())
			{
				_ = db.SYS_TempStorage.RemoveRange(target);
				_ = db.SaveChanges();
			}
		}
	}
}
