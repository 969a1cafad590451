// Stand-in for the Aspose.Email PST library: keeps a store in its own JSON file format; it does not read Outlook's files.
using System;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    /// <summary>
    /// A store kept in a JSON file. A created or changed store is written back on Dispose.
    /// </summary>
    public class PersonalStorage : IDisposable
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            // The file is only read back by this library, so non-ASCII text is kept as is.
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        private readonly string _path;
        private readonly StoreData _data;
        private bool _changed;
        private bool _disposed;

        private PersonalStorage(string path, StoreData data, bool changed)
        {
            _path = path;
            _data = data;
            _changed = changed;
            Store = new MessageStore(this);
            RootFolder = new FolderInfo(this, data.Root, "0");
        }

        /// <summary>
        /// Store-wide settings: password and display name.
        /// </summary>
        public MessageStore Store { get; }

        /// <summary>
        /// The top folder of the store.
        /// </summary>
        public FolderInfo RootFolder { get; }

        internal StoreData Data
        {
            get { return _data; }
        }

        /// <summary>
        /// Opens an existing store file; throws when the file is missing, is not JSON or has no Root.
        /// </summary>
        public static PersonalStorage FromFile(string path)
        {
            string json = File.ReadAllText(path);
            StoreData data = JsonSerializer.Deserialize<StoreData>(json, JsonOptions);
            if (data == null || data.Root == null)
            {
                throw new InvalidDataException("The file is not a store: it has no Root folder.");
            }

            data.Root.Normalize();
            return new PersonalStorage(path, data, false);
        }

        /// <summary>
        /// A new empty store for the path; the file is written on Dispose.
        /// </summary>
        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            StoreData data = new StoreData
            {
                DisplayName = "Personal Folders",
                Password = "",
                Root = new FolderData { DisplayName = "Root", ContainerClass = "" },
            };
            return new PersonalStorage(path, data, true);
        }

        /// <summary>
        /// A deep copy of the message, which can be changed without touching this store.
        /// </summary>
        public MapiMessage ExtractMessage(MessageInfo messageInfo)
        {
            return new MapiMessage(messageInfo.Data.Clone());
        }

        /// <summary>
        /// Writes the store to its file when it was created or changed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (_changed)
            {
                File.WriteAllText(_path, JsonSerializer.Serialize(_data, JsonOptions));
            }
        }

        internal void MarkChanged()
        {
            _changed = true;
        }
    }
}
