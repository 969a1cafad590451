/*
 * Writes mail store files for tests, as JSON built from anonymous objects. Folder and Mail build
 * the pieces. Write nests the given top folders under a Root folder with no messages, saves it as
 * Mailbox.pst in a new temporary folder and returns that path.
 */
using System.Text.Json;

namespace PSTCompress.Tests
{
    /// <summary>
    /// Writes stand-in store files (the JSON format of stubs/Aspose.Email) into a temporary folder.
    /// </summary>
    internal static class TestStore
    {
        public static object Folder(string name, object[] messages, params object[] subFolders)
        {
            // System.Text.Json keeps these property names as JSON keys; every folder gets the
            // IPF.Note container class.
            return new { DisplayName = name, ContainerClass = "IPF.Note", Messages = messages, SubFolders = subFolders };
        }

        public static object Mail(string subject)
        {
            return new { MessageClass = "IPM.Note", Subject = subject };
        }

        public static string Write(params object[] topFolders)
        {
            // A new GUID folder per call keeps each test's Mailbox.pst apart, since the file name
            // never changes.
            string folder = Path.Combine(Path.GetTempPath(), "PSTCompress.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "Mailbox.pst");
            var store = new { DisplayName = "Mailbox", Password = "", Root = Folder("Root", new object[0], topFolders) };
            File.WriteAllText(path, JsonSerializer.Serialize(store));
            return path;
        }
    }
}
