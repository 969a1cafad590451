// Stand-in for the Aspose.Email PST library: the subfolders of a folder.
using System.Collections;
using System.Collections.Generic;

namespace Aspose.Email.Storage.Pst
{
    /// <summary>
    /// The subfolders of a folder, in store order.
    /// </summary>
    public class FolderInfoCollection : IEnumerable<FolderInfo>
    {
        private readonly List<FolderInfo> _folders;

        internal FolderInfoCollection(List<FolderInfo> folders)
        {
            _folders = folders;
        }

        public IEnumerator<FolderInfo> GetEnumerator()
        {
            return _folders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
