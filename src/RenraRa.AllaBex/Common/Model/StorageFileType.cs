namespace RenraRa.AllaBex.Common.Model
{
    /// <summary>
    /// Kind of a stored file, by the top-level type of its mime content type.
    /// </summary>
    public enum StorageFileType
    {
        Other,
        Image,
        Video,
        Audio,
        Text
    }
}
