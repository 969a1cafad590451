// Stand-in for the Aspose.Email PST library: a message taken out of a JSON store.
using System;
using Aspose.Email.Storage.Pst;

namespace Aspose.Email.Mapi
{
    /// <summary>
    /// A message copied out of a store; changing it does not change the store.
    /// </summary>
    public class MapiMessage : IMapiMessageItem, IDisposable
    {
        private HeaderCollection _headers;

        internal MapiMessage(MessageData data)
        {
            Data = data;
            Attachments = new MapiAttachmentCollection(data.Attachments);
        }

        internal MessageData Data { get; }

        public string Subject
        {
            get { return Data.Subject; }
        }

        public string Body
        {
            get { return Data.Body; }
            set { Data.Body = value; }
        }

        /// <summary>
        /// Header values such as "To", "CC" or "Message-ID"; a missing one reads as null.
        /// </summary>
        public HeaderCollection Headers
        {
            get
            {
                if (_headers == null)
                {
                    _headers = new HeaderCollection(Data.Headers);
                }

                return _headers;
            }
        }

        public string SenderEmailAddress
        {
            get { return Data.SenderEmailAddress; }
        }

        public string SenderName
        {
            get { return Data.SenderName; }
        }

        public string[] Categories
        {
            get { return Data.Categories; }
        }

        /// <summary>
        /// Delivery time, or DateTime.MinValue when the store has none.
        /// </summary>
        public DateTime DeliveryTime
        {
            get { return Data.DeliveryTime ?? DateTime.MinValue; }
        }

        /// <summary>
        /// Submit time, or DateTime.MinValue when the store has none.
        /// </summary>
        public DateTime ClientSubmitTime
        {
            get { return Data.ClientSubmitTime ?? DateTime.MinValue; }
        }

        /// <summary>
        /// Kind of item from the message class by prefix, case-insensitive; a missing or
        /// unknown class is Message.
        /// </summary>
        public MapiItemType SupportedType
        {
            get
            {
                string messageClass = Data.MessageClass ?? "";
                if (HasPrefix(messageClass, "IPM.Contact"))
                {
                    return MapiItemType.Contact;
                }

                if (HasPrefix(messageClass, "IPM.Appointment"))
                {
                    return MapiItemType.Calendar;
                }

                if (HasPrefix(messageClass, "IPM.Task"))
                {
                    return MapiItemType.Task;
                }

                if (HasPrefix(messageClass, "IPM.StickyNote"))
                {
                    return MapiItemType.Note;
                }

                if (HasPrefix(messageClass, "IPM.Activity"))
                {
                    return MapiItemType.Journal;
                }

                return MapiItemType.Message;
            }
        }

        public MapiAttachmentCollection Attachments { get; }

        /// <summary>
        /// A MapiCalendar, MapiTask or MapiJournal built from the stored dates, or a MapiContact
        /// from the stored contact fields, by SupportedType; for other kinds the message itself.
        /// </summary>
        public IMapiMessageItem ToMapiMessageItem()
        {
            DateTime startDate = Data.StartDate ?? DateTime.MinValue;
            switch (SupportedType)
            {
                case MapiItemType.Calendar:
                    return new MapiCalendar(startDate, Data.EndDate ?? DateTime.MinValue);
                case MapiItemType.Task:
                    return new MapiTask(startDate, Data.DueDate ?? DateTime.MinValue);
                case MapiItemType.Journal:
                    return new MapiJournal(startDate);
                case MapiItemType.Contact:
                    return new MapiContact(Data);
                default:
                    return this;
            }
        }

        /// <summary>
        /// Nothing to release; present so callers can use the message in a using block.
        /// </summary>
        public void Dispose()
        {
        }

        private static bool HasPrefix(string value, string prefix)
        {
            return value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }
    }
}
