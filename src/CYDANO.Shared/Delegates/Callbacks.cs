namespace CYDANO.Shared.Delegates.Callbacks
{
    /// <summary>
    /// Asks the user whether an action may go on; the action is refused unless accepted is set
    /// </summary>
    public delegate void UserActionRequieredCallback(object sender, UserActionType userActionType, string[] arguments, out bool accepted);

    /// <summary>
    /// Tells a section downloader whether it needs to go on after it has got bytesDownloaded bytes
    /// </summary>
    public delegate void SectionDownloaderCallback(object sender, int sectionId, long bytesDownloaded, out bool needToContinue);

    public enum UserActionType
    {
        OverwriteAsTargetFile,
        DownloaderBadStateRestart,
        FileAlreadyExistsOverride
    }
}
