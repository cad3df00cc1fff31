/*
 * Row of items on a tab; the constructor ties the row to its tab and starts an empty item list.
 */
using System.Collections.Generic;

namespace EldeNo.Dal.Page
{
    public class DalLine
    {
        public readonly DalTab Parent;
        public List<DalItem> DalItems;

        public DalLine(DalTab parentTab)
        {
            Parent = parentTab;
            DalItems = new List<DalItem>();
        }
    }
}
