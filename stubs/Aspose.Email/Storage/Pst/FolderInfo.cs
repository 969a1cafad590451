// Stand-in for the Aspose.Email PST library: a folder of a JSON store.
using System;
using System.Collections.Generic;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    /// <summary>
    /// A folder of a store, with its own messages and its subfolders.
    /// </summary>
    public class FolderInfo
    {
        private readonly PersonalStorage _owner;
        private readonly FolderData _data;

        internal FolderInfo(PersonalStorage owner, FolderData data, string entryId)
        {
            _owner = owner;
            _data = data;
            EntryIdString = entryId;
        }

        public string DisplayName
        {
            get { return _data.DisplayName; }
        }

        /// <summary>
        /// The kind of items the folder holds, e.g. "IPF.Note" or "IPF.Appointment".
        /// </summary>
        public string ContainerClass
        {
            get { return _data.ContainerClass; }
        }

        /// <summary>
        /// Number of this folder's own messages, not counting subfolders.
        /// </summary>
        public int ContentCount
        {
            get { return _data.Messages.Count; }
        }

        public bool HasSubFolders
        {
            get { return _data.SubFolders.Count > 0; }
        }

        /// <summary>
        /// Id made from the folder's position in the tree, e.g. "0-2-1"; the root is "0".
        /// </summary>
        public string EntryIdString { get; }

        public void ChangeContainerClass(string containerClass)
        {
            _data.ContainerClass = containerClass;
            _owner.MarkChanged();
        }

        public FolderInfoCollection GetSubFolders()
        {
            List<FolderInfo> folders = new List<FolderInfo>();
            for (int index = 0; index < _data.SubFolders.Count; index++)
            {
                folders.Add(CreateChild(index));
            }

            return new FolderInfoCollection(folders);
        }

        /// <summary>
        /// The first subfolder with that display name (case-insensitive), or null.
        /// </summary>
        public FolderInfo GetSubFolder(string name)
        {
            for (int index = 0; index < _data.SubFolders.Count; index++)
            {
                if (string.Equals(_data.SubFolders[index].DisplayName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return CreateChild(index);
                }
            }

            return null;
        }

        /// <summary>
        /// Adds an empty subfolder and returns it.
        /// </summary>
        public FolderInfo AddSubFolder(string name)
        {
            _data.SubFolders.Add(new FolderData { DisplayName = name, ContainerClass = "" });
            _owner.MarkChanged();
            return CreateChild(_data.SubFolders.Count - 1);
        }

        /// <summary>
        /// Handles to this folder's own messages, taken as a snapshot.
        /// </summary>
        public IEnumerable<MessageInfo> EnumerateMessages()
        {
            List<MessageInfo> messages = new List<MessageInfo>();
            foreach (MessageData message in _data.Messages)
            {
                messages.Add(new MessageInfo(message));
            }

            return messages;
        }

        /// <summary>
        /// Stores a copy of the message in this folder.
        /// </summary>
        public void AddMessage(MapiMessage message)
        {
            _data.Messages.Add(message.Data.Clone());
            _owner.MarkChanged();
        }

        private FolderInfo CreateChild(int index)
        {
            return new FolderInfo(_owner, _data.SubFolders[index], EntryIdString + "-" + index);
        }
    }
}
