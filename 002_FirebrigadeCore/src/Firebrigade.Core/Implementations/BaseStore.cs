namespace Firebrigade.Core.Implementations
{
	public abstract class BaseStore(SQLiteHelper sql)
	{
		protected readonly SQLiteHelper _dbHelper = sql;

		// Inserts a new row (id <= 0; sqlite-net writes the new id back) or updates the row with that id.
		protected void InsertOrUpdate(object item, long id)
		{
			Helpers.DbRetryHelper.ExecuteWithRetry(() =>
			{
				using var db = _dbHelper.GetDB();
				if (id <= 0)
					db.Insert(item);
				else
					db.Update(item);
			});
		}
	}
}
