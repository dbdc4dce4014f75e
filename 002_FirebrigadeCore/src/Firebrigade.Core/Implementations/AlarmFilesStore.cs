/*
 * Singleton SQLite store for alarm files. Each call opens its own connection through the shared
 * helper, disposes it afterwards, and runs inside DbRetryHelper, while one lock per store
 * serializes callers from different threads. Set hands the row to the base class's InsertOrUpdate
 * and returns the Id the object holds afterwards.
 */
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Core.Implementations
{
	[AutoInjectable<IAlarmFilesStore>(Lifetime = ServiceLifetime.Singleton)]
	public class AlarmFilesStore : BaseStore, IAlarmFilesStore
	{
		private readonly object _syncLock = new();

		public AlarmFilesStore(SQLiteHelper sql) : base(sql)
		{
		}

		public IEnumerable<AlarmFile> Get()
		{
			lock (_syncLock)
			{
				return DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					return db.Table<AlarmFile>().ToList();
				});
			}
		}

		public AlarmFile Get(long id)
		{
			lock (_syncLock)
			{
				return DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					return db.Find<AlarmFile>(id);
				});
			}
		}

		public void Delete(long id)
		{
			lock (_syncLock)
			{
				DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					db.Delete<AlarmFile>(id);
				});
			}
		}

		public long Set(AlarmFile file)
		{
			ArgumentNullException.ThrowIfNull(file);

			lock (_syncLock)
			{
				// Id is read only after InsertOrUpdate, so the caller gets whatever value that
				// call leaves in the object.
				InsertOrUpdate(file, file.Id);
				return file.Id;
			}
		}
	}
}
