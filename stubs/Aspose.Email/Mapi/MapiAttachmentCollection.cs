// Stand-in for the Aspose.Email PST library: the attachments of a message.
using System.Collections.Generic;
using Aspose.Email.Storage.Pst;

namespace Aspose.Email.Mapi
{
    /// <summary>
    /// The attachments of a message; changes go straight into that message.
    /// </summary>
    public class MapiAttachmentCollection
    {
        private readonly List<AttachmentData> _items;

        internal MapiAttachmentCollection(List<AttachmentData> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public MapiAttachment this[int index]
        {
            get { return new MapiAttachment(_items[index]); }
        }

        public void Clear()
        {
            _items.Clear();
        }

        public void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        /// <summary>
        /// Adds an attachment with the name as both FileName and LongFileName.
        /// </summary>
        public void Add(string name, byte[] data)
        {
            _items.Add(new AttachmentData { FileName = name, LongFileName = name, Data = data });
        }
    }
}
