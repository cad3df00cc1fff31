/*
 * Builds the line models for one web-view tab and carries its title. The constructor writes the
 * tab index both to itself and back into the DAL tab, creates a WebViewPageLineModel for each DAL
 * line, and owns them. Their subscriptions are chained to this tab, and the title is set before
 * the property is registered.
 */
using System.Collections.Generic;
using EldeNo.Tools;
using EldeNo.Dal.Page;

namespace EldeNo.Model.WebView;



public class WebViewPageTabModel : BaseModel
{
    public readonly WebViewPageModel Parent;
    
    public int TabIndex { get; private set; }
    public readonly List<WebViewPageLineModel> CardLineModels;
    public readonly ModelDependencyProperty<string> TabTitle = new ModelDependencyProperty<string>(nameof(TabTitle));

    public WebViewPageTabModel(WebViewPageModel parent, DalTab dalTab, int tabIndex)
    {
        Parent = parent;
        dalTab.TabIndex = TabIndex = tabIndex;
        CardLineModels = new List<WebViewPageLineModel>();
        foreach (DalLine dalLine in dalTab.DalLines)
        {
            // OwnerModel is set by the initializer only after the line's constructor has run, so
            // it is still unset during that constructor's first visibility check.
            WebViewPageLineModel lineModel = new WebViewPageLineModel(this, dalLine) { OwnerModel = this };
            lineModel.Subscriptions.BindToParentHandler(Subscriptions);
            CardLineModels.Add(lineModel);
        }
        TabTitle.Set(dalTab.Title);
        RegisterProperties(TabTitle);
    }
}
