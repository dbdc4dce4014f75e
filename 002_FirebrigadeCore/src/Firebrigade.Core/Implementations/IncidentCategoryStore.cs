/*
 * Singleton store for incident categories with two APIs. The synchronous API locks and opens a
 * fresh connection per call. The async API uses the helper's async connection without the lock.
 * Both full-list reads share one SELECT ordered by id, and every operation is retried through
 * DbRetryHelper on busy or locked errors. Default categories are imported in a single transaction
 * with INSERT OR IGNORE.
 */
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Core.Implementations
{
	[AutoInjectable<IIncidentCategoryStore>(Lifetime = ServiceLifetime.Singleton)]
	public class IncidentCategoryStore : BaseStore, IIncidentCategoryStore
	{
		// Categories keep the order they were added in: AddAlarmCommandHandler takes the first key that matches.
		private const string SelectAll = "SELECT * FROM incident_categories ORDER BY id";
		/// <summary>
		/// Only the synchronous methods take this lock; the async twins rely on the async
		/// connection alone.
		/// </summary>
		private readonly object _syncLock = new();

		public IncidentCategoryStore(SQLiteHelper sql) : base(sql)
		{
		}

		public IncidentCategory? GetById(long id)
		{
			lock (_syncLock)
			{
				return DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					return db.Find<IncidentCategory>(id);
				});
			}
		}

		public void Delete(IncidentCategory incidentCategory)
		{
			// A null category is a no-op rather than an error, unlike Set, which throws.
			if (incidentCategory == null) return;
			Delete(incidentCategory.Id);
		}

		public void Delete(long id)
		{
			lock (_syncLock)
			{
				DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					db.Delete<IncidentCategory>(id);
				});
			}
		}

		public List<IncidentCategory> GetAll()
		{
			lock (_syncLock)
			{
				return DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					return db.Query<IncidentCategory>(SelectAll);
				});
			}
		}

		public long Set(IncidentCategory incidentCategory)
		{
			ArgumentNullException.ThrowIfNull(incidentCategory);

			lock (_syncLock)
			{
				InsertOrUpdate(incidentCategory, incidentCategory.Id);
				return incidentCategory.Id;
			}
		}

		// Name and key are unique: a default whose name or key is already taken is skipped, so user edits stay.
		public void ImportDefaultCategories(List<IncidentCategory> defaultCategories)
		{
			lock (_syncLock)
			{
				DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					// A failure inside the transaction rolls the whole batch back, so a retry
					// replays every insert, and OR IGNORE keeps rows already present from failing
					// the batch.
					db.RunInTransaction(() => defaultCategories.ForEach(c => db.Insert(c, "OR IGNORE")));
				});
			}
		}

		public async Task DeleteAsync(IncidentCategory incidentCategory)
		{
			if (incidentCategory == null) return;
			await DeleteAsync(incidentCategory.Id);
		}

		public async Task DeleteAsync(long id)
		{
			await DbRetryHelper.ExecuteWithRetryAsync(async () =>
			{
				await _dbHelper.GetAsyncDB().DeleteAsync<IncidentCategory>(id).ConfigureAwait(false);
			});
		}

		public async Task<List<IncidentCategory>> GetAllAsync()
		{
			return await DbRetryHelper.ExecuteWithRetryAsync(() => _dbHelper.GetAsyncDB().QueryAsync<IncidentCategory>(SelectAll));
		}

		public async Task<long> SetAsync(IncidentCategory incidentCategory)
		{
			ArgumentNullException.ThrowIfNull(incidentCategory);

			return await DbRetryHelper.ExecuteWithRetryAsync(async () =>
			{
				var db = _dbHelper.GetAsyncDB();
				// An Id of 0 or below means the row is not stored yet. InsertAsync writes the new
				// autoincrement key back into the object, so the Id returned below is the new
				// row's.
				if (incidentCategory.Id <= 0)
					await db.InsertAsync(incidentCategory);
				else
					await db.UpdateAsync(incidentCategory);

				return incidentCategory.Id;
			});
		}

		public async Task ImportDefaultCategoriesAsync(List<IncidentCategory> defaultCategories)
		{
			await DbRetryHelper.ExecuteWithRetryAsync(async () =>
			{
				// The transaction callback receives a synchronous connection, which is why it
				// calls the plain Insert.
				await _dbHelper.GetAsyncDB().RunInTransactionAsync(db => defaultCategories.ForEach(c => db.Insert(c, "OR IGNORE"))).ConfigureAwait(false);
			});
		}
	}
}
