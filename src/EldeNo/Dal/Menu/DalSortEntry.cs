/*
 * Menu entry that names a field to sort by and a direction.
 */
namespace EldeNo.Dal.Menu
{
	public class DalSortEntry : DalMenuEntry
	{
		public string NavFieldName { get; set; }
		public bool IsAscending { get; set; }
	}
}
