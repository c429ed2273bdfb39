/*
 * Declares the delegate types for the events on Global. Each signature fixes what the raiser
 * passes, ranging from a control id string to a button enum value and a bool.
 */
using BrireVia.Controls;

namespace BrireVia
{
    // Handlers of Global's events
    public delegate void ShowCustomViewControlHandler(string controlId);
    public delegate void CloseViewControlHandler(string controlId);
    public delegate void SelectTabHandler(string controlId);
    /// <summary>
    /// The nullable bool lets the raiser report three outcomes to the handler: true, false or null.
    /// </summary>
    public delegate void AuthResultHandler(bool? authState);
    /// <summary>
    /// The ribbon handlers identify their target by a MyWorksBtnsGroups or MyWorksBtns member and
    /// pass the new bool state for it.
    /// </summary>
    public delegate void ChangeMyWorksBtnGroupStateHandler(MyWorksBtnsGroups group, bool state);
    public delegate void ChangeMyWorksBtnStateHandler(MyWorksBtns btn, bool state);
    public delegate void SettingsUsersBtnGroupStateHandler(bool state);
    public delegate void SettingsUsersAddBtnStateHandler(bool state);
    public delegate void SettingsUsersEditBtnStateHandler(bool state);
    public delegate void SettingsUsersDeleteBtnStateHandler(bool state);
    public delegate void WorkflowButtonClickedHandler(MyWorksBtns button);
    public delegate void RenameMyWorkButtonHandler(MyWorksBtns button, string caption);
    public delegate void AddBackgroundTaskItemHandler(TaskItem taskItem);
    public delegate void ShowHelpHandler(HelpType type);
    /// <summary>
    /// From here on the delegates take no arguments, so a handler receives nothing from the raiser
    /// and must itself fetch whatever it reloads or acts on.
    /// </summary>
    public delegate void RefreshProjectsHandler();
    public delegate void RefreshStatsHandler();
    public delegate void RefreshPartsHandler();
    public delegate void RefreshAllHandler();
    public delegate void RefreshProjectBindingsHandler();
    public delegate void RefreshUsersSettingsHandler();
    public delegate void RefreshWorksListHandler();
    public delegate void RefreshUsersRolesHandler();
    public delegate void RefreshPMCommentsHandler();
    public delegate void RefreshMainCaptionHandler();
    public delegate void SettingsAddNewUserHandler();
    public delegate void SettingsEditUserHandler();
    public delegate void SettingsDeleteUserHandler();
    public delegate void OpenWorkHandler();
    public delegate void ProjectRefreshLearningImpsHandler();
    public delegate void OpenDocForPMCommentHandler();
    public delegate void SaveAllUnsavedHandler();
}
