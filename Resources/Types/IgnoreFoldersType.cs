namespace Resources.Types
{
    /// <summary>
    /// How the folder structure of a source is treated. Stored as an int by the IgnoreFolders
    /// setting, where an unset value reads as 0 (None).
    /// </summary>
    public enum IgnoreFoldersType
    {
        None = 0,
        FlattenFolders = 1,
        IgnoreEmptyFolders = 2
    }
}
