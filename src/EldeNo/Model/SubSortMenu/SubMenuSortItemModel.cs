/*
 * One entry of a sort menu that applies a fixed field name and sort direction to the page that
 * opened the menu, but only when that page is a list page.
 */
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.SubMenu;

namespace EldeNo.Model.SubSortMenu;

public class SubMenuSortItemModel : BaseModel
{
    private readonly SubMenuModel _parent;
    private readonly string _navFieldName;
    private readonly bool _isAscending;


    public SubMenuSortItemModel(SubMenuModel parent, string navFieldName, bool isAscending)
    {
        _parent = parent;
        _navFieldName = navFieldName;
        _isAscending = isAscending;
    }

    /// <summary>
    /// A caller that is not a ListPageModel makes the click do nothing, with no error.
    /// </summary>
    public void EntryClicked()
    {
        if (_parent.CallerPageModel is ListPageModel listPageModel)
        {
            listPageModel.SetSort(_navFieldName, _isAscending);
        }
    }

}
