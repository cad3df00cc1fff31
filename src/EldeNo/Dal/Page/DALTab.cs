/*
 * One tab of a page element, owning an ordered list of lines; the constructor fixes the parent and
 * starts that list empty.
 */
using System.Collections.Generic;

namespace EldeNo.Dal.Page
{
    public class DalTab
    {
        public readonly DalElement Parent;
        public string Code;
        public int Position;
        public int TabIndex;
        public List<DalLine> DalLines;
        public string Title;

        public DalTab(DalElement dalElement)
        {
            Parent = dalElement;
            DalLines = new List<DalLine>();
        }
    }
}
