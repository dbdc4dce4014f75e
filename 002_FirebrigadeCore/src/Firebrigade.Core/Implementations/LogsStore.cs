/*
 * Singleton store for log entries waiting to be sent on. Entries are added, then counted and
 * fetched while their dispatched flag is 0, oldest first, and deleted by id. Sync methods lock and
 * open a fresh connection per call, and async ones use the helper's async connection without the
 * lock. Every call retries busy or locked errors through DbRetryHelper.
 */
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Core.Implementations
{
	// Takes no IAnalytics: Analytics itself writes through this store.
	[AutoInjectable<ILogsStore>(Lifetime = ServiceLifetime.Singleton)]
	public class LogsStore : BaseStore, ILogsStore
	{
		/// <summary>
		/// created_at is a text column, so rows sort as strings. With the default limit of 100, at
		/// most the 100 smallest pending values come back.
		/// </summary>
		private const string SelectUndispatched = "SELECT * FROM logs WHERE dispatched = 0 ORDER BY created_at LIMIT ?";
		private const string CountUndispatched = "SELECT COUNT(*) FROM logs WHERE dispatched = 0";
		private readonly object _syncLock = new();

		public LogsStore(SQLiteHelper sql) : base(sql)
		{
		}

		public void Add(LogEntry log)
		{
			lock (_syncLock)
			{
				DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					db.Insert(log);
				});
			}
		}

		public void Delete(LogEntry log)
		{
			// Null entries are ignored. Deletion uses the primary key only, so the entry's other
			// fields don't matter.
			if (log == null) return;
			DeleteById(log.Id);
		}

		public void DeleteById(long id)
		{
			lock (_syncLock)
			{
				DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					db.Delete<LogEntry>(id);
				});
			}
		}

		public int GetUndispatchedCount()
		{
			lock (_syncLock)
			{
				return DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					return db.ExecuteScalar<int>(CountUndispatched);
				});
			}
		}

		public List<LogEntry> GetUndispatchedLogs(int limit = 100)
		{
			lock (_syncLock)
			{
				return DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					return db.Query<LogEntry>(SelectUndispatched, limit);
				});
			}
		}

		public async Task AddAsync(LogEntry log)
		{
			await DbRetryHelper.ExecuteWithRetryAsync(() => _dbHelper.GetAsyncDB().InsertAsync(log));
		}

		public async Task DeleteAsync(LogEntry log)
		{
			if (log == null) return;
			await DeleteByIdAsync(log.Id);
		}

		public async Task DeleteByIdAsync(long id)
		{
			await DbRetryHelper.ExecuteWithRetryAsync(() => _dbHelper.GetAsyncDB().DeleteAsync<LogEntry>(id));
		}

		public async Task<int> GetUndispatchedCountAsync()
		{
			return await DbRetryHelper.ExecuteWithRetryAsync(() => _dbHelper.GetAsyncDB().ExecuteScalarAsync<int>(CountUndispatched));
		}

		public async Task<List<LogEntry>> GetUndispatchedLogsAsync(int limit = 100)
		{
			return await DbRetryHelper.ExecuteWithRetryAsync(() => _dbHelper.GetAsyncDB().QueryAsync<LogEntry>(SelectUndispatched, limit));
		}
	}
}
