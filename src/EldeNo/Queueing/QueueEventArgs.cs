namespace EldeNo.Queueing
{
    public class QueueEventArgs : System.EventArgs
    {
        /// <summary>
        /// Set once in the constructor; handlers cannot swap the command.
        /// </summary>
        public readonly QueueCommand Command;
        public QueueEventArgs(QueueCommand command)
        {
            Command = command;
        }
    }

    /// <summary>
    /// Members take their numbers from their position, so inserting one renumbers every later
    /// member wherever the number is stored.
    /// </summary>
    public enum QueueCommandType
    {
        RefreshPageAfterScalingChanged,
        LoadMainMenuModel,
        LoadBrarariaPageModel,
        /// <summary>
        /// Enqueuing this makes QueueManager cancel incoming user commands until the queue drains.
        /// </summary>
        ShowPageWindow,
        /// If the close page command sources from a user (e.g.button systemmenu) it is a userCommand
        ClosePage,
        GoHome,
        /// Reloads a page
        PageReload,
        /// Used for buttons, to run the script defined in a list page view button cell.
        ListPageRunButtonScriptOnRecord,
        /// Used for buttons, to run the script defined in a page view button cell.
        RunScriptOnPage,
        RunScriptOnRecordWithParameter,
        RunScriptOnRecord,
        LaunchUriOnPage,
        /// User do confirm the logout via a dialog.
        LogoutConfirmation,
        Sync,
        /// User can select a field (cell) from a list page.
        ListPageSelectField,
        /// For selecting the row in the selctable records in the list page view.
        ListPageGoToRec,
        /// Toogles the edit mode for the list page
        ListPageToggleEditMode,
        ListPageShowSort,
        ListPageShowFilter,
        /// Open page dropdown menu.
        PageShowPageMenu,
        /// Sort menu item clicked, and sorts the list.
        DirectSort,
        ListPageDeselectAndCloseEditableMiniCard,
        ListPageDeselectField,
        Logout,
        UpdateMainMenuBackgroundImage,
        ShowFieldPicker,
        ValidateCardField,
        CardPageToggleGroupVisibility
    }
}
