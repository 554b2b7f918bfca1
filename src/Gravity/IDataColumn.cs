namespace Gravity
{
	/// <summary>
	/// A spreadsheet column that gives a value for each row.
	/// </summary>
	public interface IDataColumn<T>
	{
		T GetValue(long row);
	}
}
