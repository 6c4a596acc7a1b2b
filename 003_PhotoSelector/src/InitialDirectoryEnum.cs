namespace PhotoSelector
{
    /// <summary>
    /// The folder shown at start: None opens the Pictures folder, Last the last used one and
    /// Custom the one set in the options.
    /// </summary>
    public enum InitialDirectoryEnum
    {
        None,
        Last,
        Custom
    }
}
