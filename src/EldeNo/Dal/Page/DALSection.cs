/*
 * Line subtype that also holds nested lines; DALLines starts null, unlike DalItems.
 */
using System.Collections.Generic;

namespace EldeNo.Dal.Page
{
    public class DalSection : DalLine
    {
        public List<DalLine> DALLines;

        public DalSection(DalTab dalTab)
            : base(dalTab)
        {
        }
    }
}
