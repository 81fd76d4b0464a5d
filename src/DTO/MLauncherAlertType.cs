namespace JavaLauncher.DTO {
    /// <summary>
    /// How an alert is shown: ShowMessage, ShowWarning or ShowError of IAppUserInterface.
    /// </summary>
    public enum MLauncherAlertType {
        MESSAGE,
        WARNING,
        ERROR
    }
}
