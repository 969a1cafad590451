namespace PSTCompress.Models
{
    /// <summary>
    /// What a loaded file is: an Outlook data file to compress, or a video or audio file to convert.
    /// </summary>
    public enum FileKind
    {
        Pst,
        Video
    }
}
