// Stand-in for the Aspose.Email PST library: a handle to one message of a folder.
namespace Aspose.Email.Storage.Pst
{
    /// <summary>
    /// A handle to one message in a folder; pass it to <see cref="PersonalStorage.ExtractMessage"/>.
    /// </summary>
    public class MessageInfo
    {
        internal MessageInfo(MessageData data)
        {
            Data = data;
        }

        internal MessageData Data { get; }
    }
}
