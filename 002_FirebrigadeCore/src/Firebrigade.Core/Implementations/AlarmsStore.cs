/*
 * Stores alarm records in the SQLite alarms table and offers both a blocking API and an async API
 * over the same rows. Blocking methods serialize on one lock and open a connection per call. They
 * run their writes in a transaction. The async methods use GetAsyncDB without the lock and report
 * failures to analytics before rethrowing. Both APIs wrap every operation in DbRetryHelper's
 * retry. Reaction and timestamp updates write the current UTC time only into a column that is
 * still null, and they throw unless exactly one row matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Enums;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using SQLite;

namespace Firebrigade.Core.Implementations
{
	/// <summary>
	/// Singleton registration means one _syncLock instance guards all blocking calls in the
	/// container.
	/// </summary>
	[AutoInjectable<IAlarmsStore>(Lifetime = ServiceLifetime.Singleton)]
	public class AlarmsStore : BaseStore, IAlarmsStore
	{
		private readonly IAnalytics _analytics;
		/// <summary>
		/// Only the synchronous methods take this lock, so an async call can run at the same time
		/// as a blocking one.
		/// </summary>
		private readonly object _syncLock = new();

		public AlarmsStore(SQLiteHelper sql, IAnalytics analytics) : base(sql)
		{
			_analytics = analytics;
		}

		public void Delete(AlarmRecord record)
		{
			// A null record is ignored, whereas Set throws on null.
			if (record == null) return;

			lock (_syncLock)
			{
				DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					db.RunInTransaction(() => db.Delete(record));
				});
			}
		}

		public void DeleteAll()
		{
			lock (_syncLock)
			{
				DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					// Only rows with a positive id are removed; a row with id 0 or below would
					// survive.
					db.RunInTransaction(() => db.Execute("DELETE FROM alarms WHERE id > 0"));
				});
			}
		}

		public List<AlarmRecord> Get(long limit = -1)
		{
			lock (_syncLock)
			{
				return DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					var query = "SELECT * FROM alarms ORDER BY id DESC";
					// A limit of 0 or less, including the default -1, returns every row. A long
					// can only format as digits, so Get(5) yields "SELECT * FROM alarms ORDER BY
					// id DESC LIMIT 5", which returns the five highest ids.
					if (limit > 0)
						query += $" LIMIT {limit}";
					return db.Query<AlarmRecord>(query);
				});
			}
		}

		public long Set(AlarmRecord alarm)
		{
			if (alarm == null)
				throw new ArgumentNullException(nameof(alarm));

			lock (_syncLock)
			{
				try
				{
					DbRetryHelper.ExecuteWithRetry(() =>
					{
						using var db = _dbHelper.GetDB();
						db.RunInTransaction(() =>
						{
							// An Id of 0 or below means a new row. sqlite-net writes the generated
							// key back into alarm.Id, which is what the method returns after the
							// retry.
							if (alarm.Id <= 0)
								db.Insert(alarm);
							else
								db.Update(alarm);
						});
						// This value is discarded; the result comes from alarm.Id.
						return true;
					});

					return alarm.Id;
				}
				catch (Exception ex)
				{
					_analytics.TrackException(ex);
					throw;
				}
			}
		}

		public AlarmRecord GetById(long id)
		{
			lock (_syncLock)
			{
				return DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					// Find yields null when no row has this id.
					return db.Find<AlarmRecord>(id);
				});
			}
		}

		public void SetAlertReaction(long alertId, AlertReaction reaction)
		{
			lock (_syncLock)
			{
				DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					db.RunInTransaction(() =>
						{
							// Reaction is overwritten on every call, but COALESCE keeps the first
							// reactionDate. For example, Positive at 10:00 and then Negative at
							// 10:05 leaves reaction Negative with the date still 10:00.
							var affectedRows = db.Execute(
								"UPDATE alarms " +
								"SET reaction = ?, " +
								"reactionDate = COALESCE(reactionDate, ?) " +
								"WHERE id = ?",
								(int)reaction,
								DateTimeOffset.UtcNow,
								alertId);
							// The throw happens inside RunInTransaction, so the update is rolled
							// back before the exception leaves.
							EnsureAlarmWasUpdated(affectedRows, alertId);
						});
				});
			}
		}

		public AlertReactionStatistic GetReactionStatistic()
		{
			lock (_syncLock)
			{
				return DbRetryHelper.ExecuteWithRetry(() =>
				{
					using var db = _dbHelper.GetDB();
					var reactions = db.Table<AlarmRecord>()
					.Select(x => x.Reaction).ToList();

					var statistic = new AlertReactionStatistic();

					foreach (var reaction in reactions)
					{
						// Values other than these three cases are not counted, so the three totals
						// can add up to less than the row count.
						switch (reaction)
						{
							case AlertReaction.None:
								statistic.NoneCount++;
								break;
							case AlertReaction.Positive:
								statistic.PositiveCount++;
								break;
							case AlertReaction.Negative:
								statistic.NegativeCount++;
								break;
						}
					}
					return statistic;
				});
			}
		}

		public async Task DeleteAsync(AlarmRecord record)
		{
			if (record == null) return;

			try
			{
				await DbRetryHelper.ExecuteWithRetryAsync(async () =>
				{
					await _dbHelper.GetAsyncDB().DeleteAsync(record).ConfigureAwait(false);
				});
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
				throw;
			}
		}

		public async Task DeleteAllAsync()
		{
			try
			{
				await DbRetryHelper.ExecuteWithRetryAsync(async () =>
				{
					await _dbHelper.GetAsyncDB().ExecuteAsync("DELETE FROM alarms WHERE id > 0").ConfigureAwait(false);
				});
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
				throw;
			}
		}

		public async Task<List<AlarmRecord>> GetAsync(long limit = -1)
		{
			try
			{
				return await DbRetryHelper.ExecuteWithRetryAsync(async () =>
				{
					// This uses the same newest-first ordering and limit rule as Get, expressed as
					// a LINQ query.
					var query = _dbHelper.GetAsyncDB().Table<AlarmRecord>().OrderByDescending(a => a.Id);
					if (limit > 0)
						query = query.Take((int)limit);
					return await query.ToListAsync();
				});
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
				throw;
			}
		}

		public async Task<long> SetAsync(AlarmRecord alarm)
		{
			if (alarm == null)
				throw new ArgumentNullException(nameof(alarm));

			try
			{
				return await DbRetryHelper.ExecuteWithRetryAsync(async () =>
				{
					var db = _dbHelper.GetAsyncDB();
					// Unlike Set, this runs without an explicit transaction or the lock.
					if (alarm.Id <= 0)
						await db.InsertAsync(alarm);
					else
						await db.UpdateAsync(alarm);

					return alarm.Id;
				});
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
				throw;
			}
		}

		public async Task<AlarmRecord> GetByIdAsync(long id)
		{
			try
			{
				return await DbRetryHelper.ExecuteWithRetryAsync(async () =>
				{
					return await _dbHelper.GetAsyncDB().FindAsync<AlarmRecord>(id);
				});
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
				throw;
			}
		}

		public async Task SetAlertReactionAsync(long alertId, AlertReaction reaction)
		{
			try
			{
				await DbRetryHelper.ExecuteWithRetryAsync(async () =>
				{
					// This is the same statement as SetAlertReaction but without a transaction.
					// When zero rows match, nothing changed, so the throw has nothing to undo.
					var affectedRows = await _dbHelper.GetAsyncDB().ExecuteAsync(
							"UPDATE alarms " +
							"SET reaction = ?, " +
							"reactionDate = COALESCE(reactionDate, ?) " +
							"WHERE id = ?",
							(int)reaction,
							DateTimeOffset.UtcNow,
							alertId)
						.ConfigureAwait(false);
					EnsureAlarmWasUpdated(affectedRows, alertId);
				});
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
				throw;
			}
		}

		public async Task SetAlertReactionTimeAsync(long alertId)
		{
			// This stamps reactionDate only if it is still null and leaves the reaction value
			// untouched.
			await SetTimestampIfMissingAsync(alertId, DatabaseHelper.AlarmRecord.ReactionDate).ConfigureAwait(false);
		}

		public async Task SetReachedStationTimeAsync(long alertId)
		{
			await SetTimestampIfMissingAsync(alertId, DatabaseHelper.AlarmRecord.ReachedStation).ConfigureAwait(false);
		}

		public async Task<AlertReactionStatistic> GetReactionStatisticAsync()
		{
			try
			{
				return await DbRetryHelper.ExecuteWithRetryAsync(async () =>
				{
					// All rows are loaded and counted in memory.
					var statResult = await _dbHelper.GetAsyncDB().Table<AlarmRecord>().ToListAsync();
					var reactions = statResult.Select(x => x.Reaction);
					var statistic = new AlertReactionStatistic();

					foreach (var reaction in reactions)
					{
						if (reaction == AlertReaction.None)
							statistic.NoneCount++;
						else if (reaction == AlertReaction.Positive)
							statistic.PositiveCount++;
						else if (reaction == AlertReaction.Negative)
							statistic.NegativeCount++;
					}

					return statistic;
				});
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
				throw;
			}
		}

		private async Task SetTimestampIfMissingAsync(long alertId, string columnName)
		{
			try
			{
				await DbRetryHelper.ExecuteWithRetryAsync(async () =>
				{
					var affectedRows = await _dbHelper.GetAsyncDB().ExecuteAsync(
							"UPDATE alarms " +
							$"SET {columnName} = COALESCE({columnName}, ?) " +
							"WHERE id = ?",
							DateTimeOffset.UtcNow,
							alertId)
						.ConfigureAwait(false);
					EnsureAlarmWasUpdated(affectedRows, alertId);
				});
			}
			catch (Exception ex)
			{
				_analytics.TrackException(ex);
				throw;
			}
		}

		/// <summary>
		/// Ověří, že UPDATE zasáhl právě jeden řádek. Pokud alarm v tu chvíli neexistuje,
		/// SQLite tiše nevrací chybu.
		/// </summary>
		private static void EnsureAlarmWasUpdated(int affectedRows, long alertId)
		{
			// A count of 0 means no alarm had this id. The update itself reports no error in that
			// case, so this check turns it into an exception.
			if (affectedRows != 1)
				throw new InvalidOperationException(
					$"Expected to update alarm {alertId}, but {affectedRows} rows were affected.");
		}
	}
}
