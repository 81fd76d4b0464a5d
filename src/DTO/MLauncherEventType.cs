namespace JavaLauncher.DTO {
    /// <summary>
    /// The "type" of an event that the launcher writes on its standard output.
    /// </summary>
    public enum MLauncherEventType {
        VERSION,
        TASK,
        ALERT,
        DISPOSE
    }
}
