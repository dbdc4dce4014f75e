namespace Firebrigade.Core.Implementations
{
	public abstract class BaseStore(SQLiteHelper sql)
	{
		protected readonly SQLiteHelper _dbHelper = sql;
	}
}
