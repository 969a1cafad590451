// Stand-in for the Aspose.Email PST library: the plain data classes written to and read from the JSON store file.
using System;
using System.Collections.Generic;

namespace Aspose.Email.Storage.Pst
{
    /// <summary>
    /// The whole store as kept in the JSON file.
    /// </summary>
    internal class StoreData
    {
        public string DisplayName { get; set; }

        public string Password { get; set; }

        public FolderData Root { get; set; }
    }

    /// <summary>
    /// One folder with its own messages and its subfolders.
    /// </summary>
    internal class FolderData
    {
        public string DisplayName { get; set; }

        public string ContainerClass { get; set; }

        public List<MessageData> Messages { get; set; } = new List<MessageData>();

        public List<FolderData> SubFolders { get; set; } = new List<FolderData>();

        /// <summary>
        /// Replaces missing lists with empty ones and drops null entries, in this folder and below.
        /// </summary>
        public void Normalize()
        {
            Messages = Messages ?? new List<MessageData>();
            Messages.RemoveAll(message => message == null);
            foreach (MessageData message in Messages)
            {
                message.Normalize();
            }

            SubFolders = SubFolders ?? new List<FolderData>();
            SubFolders.RemoveAll(folder => folder == null);
            foreach (FolderData folder in SubFolders)
            {
                folder.Normalize();
            }
        }
    }

    /// <summary>
    /// One message; dates left out of the file are null.
    /// </summary>
    internal class MessageData
    {
        public string MessageClass { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public string SenderName { get; set; }

        public string SenderEmailAddress { get; set; }

        public DateTime? DeliveryTime { get; set; }

        public DateTime? ClientSubmitTime { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public DateTime? DueDate { get; set; }

        public string Email1Address { get; set; }

        public string MobileTelephoneNumber { get; set; }

        public string JobTitle { get; set; }

        public string CompanyName { get; set; }

        public DateTime? Birthday { get; set; }

        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();

        public string[] Categories { get; set; } = new string[0];

        public List<AttachmentData> Attachments { get; set; } = new List<AttachmentData>();

        /// <summary>
        /// Replaces missing headers, categories and attachments with empty ones.
        /// </summary>
        public void Normalize()
        {
            Headers = Headers ?? new Dictionary<string, string>();
            Categories = Categories ?? new string[0];
            Attachments = Attachments ?? new List<AttachmentData>();
            Attachments.RemoveAll(attachment => attachment == null);
        }

        /// <summary>
        /// A deep copy that shares no list, dictionary or byte array with this message.
        /// </summary>
        public MessageData Clone()
        {
            MessageData copy = (MessageData)MemberwiseClone();
            copy.Headers = new Dictionary<string, string>(Headers ?? new Dictionary<string, string>());
            copy.Categories = Categories == null ? new string[0] : (string[])Categories.Clone();
            copy.Attachments = new List<AttachmentData>();
            if (Attachments != null)
            {
                foreach (AttachmentData attachment in Attachments)
                {
                    copy.Attachments.Add(attachment.Clone());
                }
            }

            return copy;
        }
    }

    /// <summary>
    /// One attachment; Data is written as base64.
    /// </summary>
    internal class AttachmentData
    {
        public string FileName { get; set; }

        public string LongFileName { get; set; }

        public byte[] Data { get; set; }

        /// <summary>
        /// A copy with its own byte array.
        /// </summary>
        public AttachmentData Clone()
        {
            return new AttachmentData
            {
                FileName = FileName,
                LongFileName = LongFileName,
                Data = Data == null ? null : (byte[])Data.Clone(),
            };
        }
    }
}
