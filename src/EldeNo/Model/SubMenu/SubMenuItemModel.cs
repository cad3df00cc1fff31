/*
 * One entry of a submenu that, when clicked, hands its action code to whichever page model opened
 * the menu. A list row runs the code as a row action, while an online page queues it as a page
 * script along with the extra entry info.
 */
using System;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.BrarariaPage.ListPage;

#nullable enable

namespace EldeNo.Model.SubMenu;

public class SubMenuItemModel : BaseModel
{
    private readonly SubMenuModel _parent;
    private readonly string _actionCode;
    private readonly object[]? _extendedEntryInfo;

    public SubMenuItemModel(SubMenuModel parent, string actionCode, object[]? extendedEntryInfo)
    {
        _parent = parent;
        _actionCode = actionCode;
        _extendedEntryInfo = extendedEntryInfo;
    }

    /// <summary>
    /// The order of the checks matters if ListPageRowModel2 also derives from OnlinePageModel,
    /// because the row branch is tried first. Any other caller type throws, so a menu opened from
    /// an unsupported model fails only at click time.
    /// </summary>
    public void EntryClicked()
    {
        if (_parent.CallerPageModel is ListPageRowModel2 rowModel)
        {
            rowModel.RowRunActionClick(_actionCode);
        }
        else if (_parent.CallerPageModel is OnlinePageModel pageModel) {
            pageModel.EnqueueScriptOnPage(_actionCode, _extendedEntryInfo);
        }
        else
        {
            throw new Exception("Unhandled model in EntryClicked");
        }
    }
}
