// Stand-in for the Aspose.Email PST library: the format version asked for when creating a store.
namespace Aspose.Email.Storage.Pst
{
    /// <summary>
    /// Format of a new store; the stand-in always writes its own JSON format.
    /// </summary>
    public enum FileFormatVersion
    {
        Unicode,
    }
}
