/*
 * Top level of a menu tree: a list of section groups, each destroyed recursively before the list
 * is cleared.
 */
using System.Collections.Generic;

namespace EldeNo.Dal.Menu
{
	public class DalMenu : DalMenuBase
	{
		public List<DalMenuGroup> Sections { get; set; }

		public string OnClosePageActionCode;
		public int ThemeId { get; set; }

		public override void Destroy()
		{
			if(Sections == null) return;
			foreach (var section in Sections)
			{
				section.Destroy();
			}
			Sections.Clear();
		}
	}
}
