/*
 * Menu entry with a click action, colors and an icon; a group entry may own SubMenu groups, which
 * Destroy tears down recursively before clearing the list.
 */
using System.Collections.Generic;
using EldeNo.ComplexDataTypes;

namespace EldeNo.Dal.Menu
{
	public class DalMenuEntry : DalMenuBase
	{
		public string ClickActionCode { get; set; }
		public BrarariaColor BackgroundColor { get; set; }
		public BrarariaColor TextColor { get; set; }
		public BrarariaColor IconColor { get; set; }
		public string Icon { get; set; }
		/// <summary>
		/// The converter sets this for items with an empty action code.
		/// </summary>
		public bool IsGroupEntry { get; set; }

		public List<DalMenuGroup> SubMenu { get; set; }

		public object[] ExtendedEntryInfo { get; set; }
		
		public bool FillFitIcon { get; set; }

		public override void Destroy()
		{
			if (SubMenu == null) return;
			foreach (var dalMenuGroup in SubMenu)
			{
				dalMenuGroup.Destroy();
			}

			SubMenu.Clear();
		}
	}
}
