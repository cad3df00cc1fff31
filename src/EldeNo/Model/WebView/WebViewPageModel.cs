/*
 * Page model for a web-view card that shows a single record. The constructor builds a tab model
 * for each DAL tab and indexes every card item by field name. Init then loads the record and hands
 * it to the field items, so RecordModel must not be used before Init. Scripts run against the
 * record while it exists and fall back to an app-wide run once it is deleted, and incoming
 * web-view bytes go to the first web-view card item.
 */
using LannoVex.UI;
using EldeNo.Dal.Page;
using EldeNo.Model.Card.CardItems;
using System;
using System.Collections.Generic;
using System.Linq;
using EldeNo.Model.BrarariaPage;
using EldeNo.Script;

#nullable enable

namespace EldeNo.Model.WebView;


public class WebViewPageModel : BrarariaPageModel
{
    public RecordDataModel RecordModel = null!;
    public readonly Dictionary<string, WebViewPageTabModel> TabModels;
    
    /// <summary>
    /// Keyed by DAL field name across all tabs, so a field name used twice makes Add throw in the
    /// constructor.
    /// </summary>
    private readonly Dictionary<string, CardItemModel>? _cardItems = new Dictionary<string, CardItemModel>();

    public WebViewPageModel(AppModel parent, int pageId, string pageCode, DalPage dal, UITable pageTable, UITable sourceTable, PageModel.PageOrientation orientation) 
        : base(parent, pageId, pageCode, dal, pageTable, sourceTable, orientation)
    {
        TabModels = new Dictionary<string, WebViewPageTabModel>();
        foreach (KeyValuePair<string, DalTab> kv in DalElement.Tabs)
        {
            // Every tab is created with index 0, whatever its position in DalElement.Tabs.
            WebViewPageTabModel tabModel = new WebViewPageTabModel(this, kv.Value, 0);
            tabModel.Subscriptions.BindToParentHandler(Subscriptions);
            TabModels[kv.Key] = tabModel;
        }

        // Populate card items for accessing the web view data
        foreach (KeyValuePair<string, WebViewPageTabModel> tab in TabModels)
        {
            foreach (WebViewPageLineModel lineModel in tab.Value.CardLineModels) {
                foreach (CardItemModel itemModel in lineModel.ItemModels)
                {
                    _cardItems!.Add(itemModel.DalItem.FieldName, itemModel);
                }
            }
        }
        
    }

    /// <summary>
    /// The first CardWebViewModel in dictionary enumeration order receives the data. If there is
    /// no such item, the data is silently dropped.
    /// </summary>
    public void SetWebViewData(byte[]? webViewData)
    {
        if (_cardItems == null)
        {
            return;
        }
        lock (_cardItems)
        {
            // When no web-view item exists, FirstOrDefault gives a default pair whose Value is
            // null, so the type check below fails and nothing is set.
            KeyValuePair<string, CardItemModel> foundCardItem = _cardItems!.FirstOrDefault(kv => kv.Value is CardWebViewModel);
            if(foundCardItem.Value is CardWebViewModel)
            {
                foundCardItem.Value.WebViewData.Set(webViewData);
            }
        }
    }

    public override void RunScriptOnRecordWithParameter(string actionCode, Dictionary<string, object>? additionalScriptVars)
    {
        RecordModel.RunScriptOnRecordWithParameter(actionCode, additionalScriptVars, false);
    }
    public override void RunScriptOnPage(string actionCode, object[]? extendedInfo = null)
    {
        RunScriptOnPageWithExceptionHandling(actionCode, extendedInfo);
    }

    public override void RunScriptOnPageWithExceptionHandling(string actionCode, object[]? extendedInfo = null, bool hasExceptionHandling = false)
    {
        // A deleted record can no longer run scripts, so the script runs through AppModel with no
        // record, using this page's table and source table and a fresh Lua engine.
        if (!RecordModel.IsDeleted)
        {
            RecordModel.RunScriptOnRecord(actionCode, ScriptType.Undefined, hasExceptionHandling);
        }
        else
        {
            AppModel.Singleton.RunScript(actionCode, null, PageTable, null, SourceTable, createNewLuaEngine: true, ScriptType.Undefined, hasExceptionHandling: hasExceptionHandling);
        }
    }
    
    public override void ReloadPage()
    {
        // Locking on PageTable keeps the row refetch and the after-get-record step together with
        // respect to other code that locks the same table.
        lock (PageTable)
        {
            RecordModel.UpdateData(forceGetRow: true);
            RecordModel.OnAfterGetRecord(false);
        }
    }


    public override void Init(bool isCloneProcess)
    {
        base.Init(isCloneProcess);
        // Uses -1 for the record argument, then rejects the page when no record was found, before
        // any binding or item setup.
        RecordModel = CreateRecordDataModel(-1, this);
        if (RecordModel.IsDeleted)
        {
            throw new Exception($"No record found to display this card: {PageCode}");
        }
        RecordModel.Subscriptions.BindToParentHandler(Subscriptions);
        foreach (KeyValuePair<string, CardItemModel> kv in _cardItems!)
        {
            (kv.Value as CardFieldModel)?.Init(RecordModel);
        }
    }
    
    public override void ReadyToProcessOnFinishOpenUiManipulation()
    {
        base.ReadyToProcessOnFinishOpenUiManipulation();
    }
}
