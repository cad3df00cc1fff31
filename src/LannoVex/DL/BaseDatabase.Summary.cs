namespace LannoVex.DL
{
	/// <summary>
	/// Basse database (all database depend on this). Extends SQLiteConnection
	/// </summary>
	internal partial class BaseDatabase: SQLite.SQLiteConnection
	{
	}
}
