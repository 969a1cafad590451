// Stand-in for the Aspose.Email PST library: one attachment of a message.
using Aspose.Email.Storage.Pst;

namespace Aspose.Email.Mapi
{
    /// <summary>
    /// One attachment of a message; names are null when the store has none.
    /// </summary>
    public class MapiAttachment
    {
        private readonly AttachmentData _data;

        internal MapiAttachment(AttachmentData data)
        {
            _data = data;
        }

        public string LongFileName
        {
            get { return _data.LongFileName; }
        }

        public string FileName
        {
            get { return _data.FileName; }
        }

        public byte[] BinaryData
        {
            get { return _data.Data; }
        }
    }
}
