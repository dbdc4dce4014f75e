// Stands in for Android.Database: the ICursor interface and MatrixCursor, a cursor over rows held in memory.
namespace Android.Database
{
    public partial interface ICursor : System.IDisposable
    {
        bool MoveToNext();
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string? GetString(int columnIndex);
        bool IsNull(int columnIndex);
        void Close();
    }

    public partial class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] _columns;
        readonly List<object?[]> _rows = new();
        int _position = -1;

        public MatrixCursor(string[] columnNames) { _columns = columnNames; }
        public void AddRow(object?[] columnValues) => _rows.Add(columnValues);
        public int Count => _rows.Count;
        public bool IsClosed { get; private set; }

        public bool MoveToNext() { if (_position < _rows.Count) _position++; return _position < _rows.Count; }
        public bool MoveToFirst() { _position = 0; return _rows.Count > 0; }
        public int GetColumnIndex(string columnName) => System.Array.IndexOf(_columns, columnName);
        /// <summary>
        /// Reading before the first row or after the last row throws ArgumentOutOfRangeException
        /// here, where Android throws CursorIndexOutOfBoundsException.
        /// </summary>
        public string? GetString(int columnIndex) => _rows[_position][columnIndex] is { } v ? System.Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : null;
        public bool IsNull(int columnIndex) => _rows[_position][columnIndex] is null;
        public void Close() => IsClosed = true;
        protected override void Dispose(bool disposing) => Close();
    }
}
