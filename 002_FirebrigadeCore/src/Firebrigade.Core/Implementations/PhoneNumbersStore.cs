/*
 * Singleton store for contact phone numbers, with lookups by phone, by name and by the
 * incoming-call alert flag. Synchronous methods take a per-store lock and a fresh connection per
 * call. Their async twins go through the helper's async connection without that lock. Every query
 * is wrapped in DbRetryHelper, so busy or locked errors are retried.
 */
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Core.Implementations
{
	[AutoInjectable<IPhoneNumbersStore>(Lifetime = ServiceLifetime.Singleton)]
	public class PhoneNumbersStore : BaseStore, IPhoneNumbersStore
	{
		private readonly object _syncLock = new();

		public PhoneNumbersStore(SQLiteHelper sql) : base(sql)
		{
		}

		public void Delete(long id)
		{
			lock (_syncLock)
			{
				DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					db.Delete<PhoneNumber>(id);
				});
			}
		}

		public void Delete(PhoneNumber number)
		{
			if (number == null) return;
			Delete(number.Id);
		}

		public List<PhoneNumber> Get()
		{
			lock (_syncLock)
			{
				return DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					return db.Table<PhoneNumber>().ToList();
				});
			}
		}

		public PhoneNumber? GetByPhone(string phone)
		{
			lock (_syncLock)
			{
				return DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					// The lambda becomes an exact SQL equality, so the same number written with
					// spaces or a country prefix does not match here.
					return db.Table<PhoneNumber>().FirstOrDefault(p => p.Phone == phone);
				});
			}
		}

		public PhoneNumber? GetByName(string name)
		{
			lock (_syncLock)
			{
				return DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					// Only the first matching row is returned; when several share a name, SQLite
					// decides which comes first.
					return db.Table<PhoneNumber>().FirstOrDefault(p => p.Name == name);
				});
			}
		}

		public long Set(PhoneNumber number)
		{
			ArgumentNullException.ThrowIfNull(number);

			lock (_syncLock)
			{
				InsertOrUpdate(number, number.Id);
				return number.Id;
			}
		}

		public async Task DeleteAsync(long id)
		{
			await DbRetryHelper.ExecuteWithRetryAsync(async () =>
			{
				await _dbHelper.GetAsyncDB().DeleteAsync<PhoneNumber>(id).ConfigureAwait(false);
			});
		}

		public async Task DeleteAsync(PhoneNumber number)
		{
			if (number == null) return;
			await DeleteAsync(number.Id);
		}

		public async Task<List<PhoneNumber>> GetAsync()
		{
			return await DbRetryHelper.ExecuteWithRetryAsync(() => _dbHelper.GetAsyncDB().Table<PhoneNumber>().ToListAsync());
		}

		public async Task<PhoneNumber?> GetByPhoneAsync(string phone)
		{
			return await DbRetryHelper.ExecuteWithRetryAsync(() => _dbHelper.GetAsyncDB().Table<PhoneNumber>().FirstOrDefaultAsync(p => p.Phone == phone));
		}

		public async Task<PhoneNumber?> GetByNameAsync(string name)
		{
			return await DbRetryHelper.ExecuteWithRetryAsync(() => _dbHelper.GetAsyncDB().Table<PhoneNumber>().FirstOrDefaultAsync(p => p.Name == name));
		}

		public async Task<long> SetAsync(PhoneNumber number)
		{
			ArgumentNullException.ThrowIfNull(number);

			return await DbRetryHelper.ExecuteWithRetryAsync(async () =>
			{
				var db = _dbHelper.GetAsyncDB();
				// Same split as IncidentCategoryStore.SetAsync: an Id of 0 or below inserts, and
				// the new key is written back into the object before it is returned.
				if (number.Id <= 0)
					await db.InsertAsync(number);
				else
					await db.UpdateAsync(number);

				return number.Id;
			});
		}

		public async Task<IEnumerable<PhoneNumber>> GetAllCallAlertNumbers()
		{
			// Filters on the flag in SQL and returns an empty list when no number has it set.
			return await DbRetryHelper.ExecuteWithRetryAsync(() => _dbHelper.GetAsyncDB().Table<PhoneNumber>().Where(p => p.ActivateAlertForIncomingCall).ToListAsync());
		}
	}
}
