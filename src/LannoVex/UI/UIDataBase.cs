/*
 * Thin static UI wrappers over LocalDatabaseSwitch for closing the database and reporting whether
 * the main database is open.
 */
using LannoVex.SQLite;


using LannoVex.DL;

namespace LannoVex.UI
{
	public class UIDataBase
	{

		/// <summary>
		/// Closed the DataBase.
		/// </summary>
		public static void CloseDB()
		{
			LocalDatabaseSwitch.CloseDataBase();

		}

		public static bool CheckDBIsOpen()
		{
			return LocalDatabaseSwitch.MainDbIsOpen;
		}


	}
}
