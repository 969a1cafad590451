/*
 * Builds a mail store file with TestStore, puts a video file beside it, and hands both to
 * ViewPageViewModel to check the source tree it builds in Nodes. The first test checks the tree's
 * shape: a Root node holding the video, then one node per store with its folders nested below. It
 * also checks each folder's path and its own message count. The second test checks that a file
 * which cannot be read as a store adds no node and does not stop construction.
 */
using PSTCompress.Models;
using PSTCompress.ViewModels;
using Xunit;

namespace PSTCompress.Tests
{
    /// <summary>
    /// The source tree that the compress job reads its selected folders from.
    /// </summary>
    public class SourceTreeTests
    {
        [Fact]
        public void NodesHoldTheVideoAndTheStoresWantedFoldersWithTheirOwnCounts()
        {
            // Inbox holds two mails plus Projects with three, and Sync Issues is given a mail, so
            // its absence from the tree below does not come from being empty.
            string pstPath = TestStore.Write(
                TestStore.Folder("Inbox", new[] { TestStore.Mail("a"), TestStore.Mail("b") },
                    TestStore.Folder("Projects", new[] { TestStore.Mail("c"), TestStore.Mail("d"), TestStore.Mail("e") })),
                TestStore.Folder("Deleted Items", new[] { TestStore.Mail("f") }),
                TestStore.Folder("Sync Issues", new[] { TestStore.Mail("g") }));
            // The video goes into the same fresh temporary folder as the store, so runs do not
            // share files.
            string videoPath = Path.Combine(Path.GetDirectoryName(pstPath), "clip.mp4");
            File.WriteAllBytes(videoPath, new byte[16]);
            var files = new List<PstFile>
            {
                new PstFile { Path = pstPath, FileName = "Mailbox.pst", Kind = FileKind.Pst, IsSelected = true },
                new PstFile { Path = videoPath, FileName = "clip.mp4", Kind = FileKind.Video, IsSelected = true }
            };

            var viewModel = new ViewPageViewModel(files, new Dictionary<string, bool>());

            // Root comes first and holds non-store files, then one node per store, named by its
            // FileName.
            Assert.Equal(new[] { "Root", "Mailbox.pst" }, viewModel.Nodes.Select(x => x.Name));
            Assert.Equal(videoPath, viewModel.Nodes[0].Children.Single().Path);

            SourceNode pstNode = viewModel.Nodes[1];
            // Only folder nodes carry a FolderPath; the store node itself has none.
            Assert.Null(pstNode.FolderPath);
            Assert.Equal(new[] { "Inbox", "Deleted Items" }, pstNode.Children.Select(x => x.Name));

            SourceNode inbox = pstNode.Children[0];
            SourceNode projects = inbox.Children.Single();
            // FolderPath is the store path followed by each folder name from the top down, each
            // after a backslash, e.g. Mailbox.pst\Inbox\Projects.
            Assert.Equal(pstPath + "\\Inbox", inbox.FolderPath);
            // Inbox counts only its own two mails, not the five including Projects.
            Assert.Equal(2, inbox.ItemCount);
            Assert.Equal(pstPath + "\\Inbox\\Projects", projects.FolderPath);
            Assert.Equal(3, projects.ItemCount);
            Assert.Equal("Projects", projects.FolderInfo.DisplayName);
            // Every kept folder, Deleted Items included, starts selected with its count shown.
            Assert.All(new[] { inbox, projects, pstNode.Children[1] }, x => Assert.True(x.IsSelected && x.ShowCount));
        }

        [Fact]
        public void AStoreThatCannotBeOpenedIsLeftOut()
        {
            string path = Path.Combine(Path.GetTempPath(), "PSTCompress.Tests", Guid.NewGuid().ToString("N") + ".pst");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Plain text is not valid store JSON, so the store cannot be opened.
            File.WriteAllText(path, "not a store");
            var files = new List<PstFile> { new PstFile { Path = path, FileName = "broken.pst", Kind = FileKind.Pst } };

            var viewModel = new ViewPageViewModel(files, new Dictionary<string, bool>());

            // Only the Root node is left, with no children from the broken store.
            Assert.Equal("Root", viewModel.Nodes.Single().Name);
        }
    }
}
