/*
 * Named group of entries; Destroy recurses into each entry, then clears the list, and skips a null
 * list.
 */
using System.Collections.Generic;

namespace EldeNo.Dal.Menu
{
	public class DalMenuGroup : DalMenuBase
	{
		public List<DalMenuEntry> Entries { get; set; }

		public override void Destroy()
		{
			if (Entries == null) return;
			foreach (var dalMenuEntry in Entries)
			{
				dalMenuEntry.Destroy();
			}

			Entries.Clear();
		}
	}
}
