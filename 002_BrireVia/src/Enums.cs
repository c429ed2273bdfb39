namespace BrireVia
{
    /// <summary>
    /// My works ribbon buttons: the work edit button and the workflow buttons of each role.
    /// </summary>
    public enum MyWorksBtns
    {
        Edit,
        PM_toAuthor,
        PM_toSE,
        PM_toPublish,
        AU_toApprove,
        SE_toReturn,
        SE_toApprove,
        ED_toReturn,
        ED_toApprove,
        LE_toReturn,
        LE_toApprove
    }

    /// <summary>
    /// My works ribbon workflow groups, one per role.
    /// </summary>
    public enum MyWorksBtnsGroups
    {
        ProjectManager,
        Author,
        SubjectExpert,
        Editor,
        LanguageExpert
    }

    /// <summary>
    /// Help documents: project managers, authors, experts, installation guide.
    /// </summary>
    public enum HelpType
    {
        PM,
        AU,
        XP,
        IG
    }

    /// <summary>
    /// What to do with a work being closed.
    /// </summary>
    public enum SaveState
    {
        DoNotSave,
        Save,
        LeaveLocal
    }

    /// <summary>
    /// Which media list the media selection reloads.
    /// </summary>
    public enum UpdateType
    {
        Nothing,
        Images,
        Audio,
        Video
    }

    /// <summary>
    /// Level of a project plan row.
    /// </summary>
    public enum GanttEntryType
    {
        Project,
        ImplementationGroup,
        Implementation,
        ImplementationPart
    }
}
