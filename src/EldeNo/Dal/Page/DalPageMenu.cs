/*
 * Page-menu action code and icon, both left unset by the empty constructor.
 */
namespace EldeNo.Dal.Page
{
    public class DalPageMenu
    {
        public string PageMenuAction;
        public string Icon;
        public DalPageMenu()
        {

        }
    }
}
