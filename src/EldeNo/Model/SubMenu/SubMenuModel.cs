/*
 * Builds the menu data and the colour theme for a popup menu, chosen by an issue string and the
 * page model that opened it. The constructor stores the caller and then calls CreateDalMenu. Each
 * issue branch checks the caller's type, loads menu entries through BrarariaMenuUtil or the page's
 * sortable fields, and converts them with DalMenuConverter into DalMenu. It then copies the
 * caller's Sfa colours through SetTheming. Item models such as SubMenuItemModel and
 * SubMenuSortItemModel later read CallerPageModel back to send clicks to the right page.
 */
using System.Collections.Generic;
using System.Linq;
using EldeNo.ComplexDataTypes;
using EldeNo.ImportedCode;
using EldeNo.Dal.Menu;
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.BrarariaPage.ListPage;
using EldeNo.Model.MainMenuPage;

#nullable enable

namespace EldeNo.Model.SubMenu;

public class SubMenuModel : BaseModel
{
    /// <summary>
    /// Read by the item models when an entry is clicked, so it must be the same model the menu was
    /// built for.
    /// </summary>
    public BaseModel CallerPageModel;
    public const string ISSUE_APPLICATIONMENU = "APPLICATIONMENU";
    public const string APPLICATIONMENUEXTENDED = "APPLICATIONMENUEXTENDED";
    public const string ISSUE_PAGEMENU = "PAGEMENU";
    public const string ISSUE_LISTPAGELINEMENU = "LISTPAGELINEMENU";
    public const string ISSUE_SORTING = "SORTING";
    
    public DalMenu? DalMenu { get; private set;}
    
    public bool UpdateMainMenuSource { get; set; } = false;
    
    /// <summary>
    /// Every colour starts as ConstRed and keeps that value when no issue branch matches, because
    /// only SetTheming overwrites them.
    /// </summary>
    public BrarariaColor FrameBackgroundColor = BrarariaColor.ConstRed;
    public BrarariaColor FrameTextColor = BrarariaColor.ConstRed;
    public BrarariaColor FrameButtonIconColor = BrarariaColor.ConstRed;
    public BrarariaColor FrameButtonIconHoverColor = BrarariaColor.ConstRed;
    public BrarariaColor FrameButtonIconPressColor = BrarariaColor.ConstRed;
    public BrarariaColor FrameButtonIconDisableColor = BrarariaColor.ConstRed;
    
    public BrarariaColor MenuBackgroundColor = BrarariaColor.ConstRed;
    public BrarariaColor MenuPopupBackgroundColor = BrarariaColor.ConstRed;
    public BrarariaColor MenuIconColor = BrarariaColor.ConstRed;
    public BrarariaColor MenuTextColor = BrarariaColor.ConstRed;
    public BrarariaColor MenuBackgroundHoverColor = BrarariaColor.ConstRed;
    public BrarariaColor MenuIconHoverColor = BrarariaColor.ConstRed;
    public BrarariaColor MenuTextHoverColor = BrarariaColor.ConstRed;
    public BrarariaColor MenuBackgroundPressColor = BrarariaColor.ConstRed;
    public BrarariaColor MenuIconPressColor = BrarariaColor.ConstRed;
    public BrarariaColor MenuTextPressColor = BrarariaColor.ConstRed;

    /// <summary>
    /// Any exception raised while building the menu is shown as an error dialog and not rethrown,
    /// so the object can still be created with DalMenu left null.
    /// </summary>
    public SubMenuModel(string issue, BaseModel callerPageModel, object[]? extendedParameter = null)
    {
        CallerPageModel = callerPageModel;
        try
        {
            CreateDalMenu(issue, extendedParameter);
        }
        catch (System.Exception e)
        {
            AppModel.Singleton.Dialogs.ShowSimpleError(e.Message);
        }
    }

    /// <summary>
    /// An unknown issue, or a caller of the wrong type for its issue, leaves DalMenu null and the
    /// colours unchanged, and no error is raised.
    /// </summary>
    private void CreateDalMenu(string issue, object[]? extendedParameter = null)
    {
        if (issue == ISSUE_APPLICATIONMENU)
        {
            if (CallerPageModel is MainMenuPageModel model)
                {
                    DalMenu = new DalMenuConverter(null, model.Title.Get())
                        .ConvertSubMenuToDalModel(BrarariaMenuUtil.LoadApplicationMenu(extendedParameter));
                    SetTheming(model);
                }
        }
        else if (issue == ISSUE_PAGEMENU)
        {
            if (CallerPageModel is BrarariaPageModel brarariaPageModel)
            {
                // First() throws when the page has no elements, and that exception reaches the
                // constructor's error dialog. The null check only covers a stored null value.
                DalElement dalElement = brarariaPageModel.Dal.Elements.First().Value;
                if (dalElement == null)
                    throw new System.Exception("SubMenuModel -> PAGEMENU, callerPageModel is null");
                
                DalMenu = new DalMenuConverter(null, brarariaPageModel.Title.Get())
                    .ConvertSubMenuToDalModel(BrarariaMenuUtil.LoadPageMenu(dalElement.Parent.Code, dalElement.LineNo, brarariaPageModel is ListPageModel, false));
                SetTheming(brarariaPageModel);
            }
        }
        else if (issue == ISSUE_LISTPAGELINEMENU)
        {
            if (CallerPageModel is ListPageRowModel2 listPageRowModel)
            {
                // A row has no element data of its own, so both the element and the title come
                // from its parent list page, and the load passes true for both flags.
                DalElement dalElement = listPageRowModel.ParentListPageModel.Dal.Elements.First().Value;
                if (dalElement == null)
                    throw new System.Exception("SubMenuModel -> PAGEMENU, callerPageModel is null");
                
                DalMenu = new DalMenuConverter(null, listPageRowModel.ParentListPageModel.Title.Get())
                    .ConvertSubMenuToDalModel(BrarariaMenuUtil.LoadPageMenu(dalElement.Parent.Code, dalElement.LineNo, true, true));
                SetTheming(listPageRowModel.ParentListPageModel);
            }
        }
        else if (issue == ISSUE_SORTING)
        {
            if (CallerPageModel is BrarariaPageModel sortingBrarariaPageModel)
            {
                // The converter gets the issue code and no title here, unlike the other branches,
                // which pass a null issue and the page title.
                List<DalField>? sortableDalFields = sortingBrarariaPageModel.GetSortableDalFields();
                if (sortableDalFields == null)
                    throw new System.Exception("SubMenuModel -> SORT, sortableDalFields is null");
                
                DalMenu = new DalMenuConverter(issue, null).ConvertSortableDalFieldsToDalModel(sortableDalFields);
                SetTheming(sortingBrarariaPageModel);
            }
        }
    }
    
    /// <summary>
    /// Copies each colour one by one from the caller's Sfa; the popup background comes from
    /// MenuHeaderBackgroundColor, not from a popup-named setting.
    /// </summary>
    private void SetTheming(OnlinePageModel onlinePageModel)
    {
        FrameBackgroundColor = onlinePageModel.Sfa.FrameBackgroundColor;
        FrameTextColor = onlinePageModel.Sfa.FrameTextColor;
        FrameButtonIconColor = onlinePageModel.Sfa.FrameButtonIconColor;
        FrameButtonIconHoverColor = onlinePageModel.Sfa.FrameButtonIconHoverColor;
        FrameButtonIconPressColor = onlinePageModel.Sfa.FrameButtonIconPressColor;
        FrameButtonIconDisableColor = onlinePageModel.Sfa.FrameButtonIconDisableColor;
        
        MenuBackgroundColor = onlinePageModel.Sfa.MenuBackgroundColor;
        MenuPopupBackgroundColor = onlinePageModel.Sfa.MenuHeaderBackgroundColor;
        MenuIconColor = onlinePageModel.Sfa.MenuIconColor;
        MenuTextColor = onlinePageModel.Sfa.MenuTextColor;
        MenuBackgroundHoverColor = onlinePageModel.Sfa.MenuBackgroundHoverColor;
        MenuIconHoverColor = onlinePageModel.Sfa.MenuIconHoverColor;
        MenuTextHoverColor = onlinePageModel.Sfa.MenuTextHoverColor;
        MenuBackgroundPressColor = onlinePageModel.Sfa.MenuBackgroundPressColor;
        MenuIconPressColor = onlinePageModel.Sfa.MenuIconPressColor;
        MenuTextPressColor = onlinePageModel.Sfa.MenuTextPressColor;
    }
}
