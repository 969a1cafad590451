// Stand-in for the Aspose.Email PST library: marker for the typed views of a message.
namespace Aspose.Email.Mapi
{
    /// <summary>
    /// Marker for what <see cref="MapiMessage.ToMapiMessageItem"/> returns.
    /// </summary>
    public interface IMapiMessageItem
    {
    }
}
