/*
 * Kinds of queued commands, covering scripts, page navigation, model loading, sync, logout and
 * list page actions. Values are implicit and start at RunScriptOnPage = 0, so reordering members
 * changes each member's number.
 */
namespace EldeNo.Queueing
{
    public enum QueueCommandType
    {
        RunScriptOnPage,
        RunScriptOnRecord,
        ShowPageWindow,
        ClosePage,
        GoHome,
        ValidateCardField,
        LoadBrarariaPageModel,
        LoadMainMenuModel,
        PageReload,
        LogoutConfirmation,
        Logout,
        Sync,
        ShowFieldPicker,
        ListPageSelectField,
        ListPageDeselectField,
        ListPageToggleEditMode,
        ListPageShowSort,
        ListPageShowFilter,
        PageShowPageMenu,
        DirectSort,
        LaunchUriOnPage,
        ListPageGoToRec,
        ListPageDeselectAndCloseEditableMiniCard,
        ListPageRunButtonScriptOnRecord,
        RunScriptOnRecordWithParameter,
        UpdateMainMenuBackgroundImage,
        RefreshPageAfterScalingChanged,
        CardPageToggleGroupVisibility
    }
}
