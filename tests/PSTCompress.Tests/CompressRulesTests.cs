using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using PSTCompress.ViewModels;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace PSTCompress.Tests
{
    /// <summary>
    /// The item rules of the compress job. CompressViewModel starts its run on WPF's dispatcher when
    /// it is made, so the rules are reached on an instance whose options are set field by field.
    /// </summary>
    public class CompressRulesTests
    {
        private static CompressViewModel WithOptions(params (string Field, object Value)[] options)
        {
            var viewModel = (CompressViewModel)RuntimeHelpers.GetUninitializedObject(typeof(CompressViewModel));
            foreach (var (field, value) in options)
            {
                typeof(CompressViewModel).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(viewModel, value);
            }
            return viewModel;
        }

        private static object Call(CompressViewModel viewModel, string method, params object[] arguments)
        {
            return typeof(CompressViewModel).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(viewModel, arguments);
        }

        private static List<MapiMessage> Messages(params object[] messages)
        {
            string path = TestStore.Write(TestStore.Folder("Inbox", messages));
            using var storage = PersonalStorage.FromFile(path);
            FolderInfo inbox = storage.RootFolder.GetSubFolder("Inbox");
            return inbox.EnumerateMessages().Select(storage.ExtractMessage).ToList();
        }

        [Theory]
        [InlineData("_isIncludeFileTypeChecked", new[] { "c.txt" })]
        [InlineData("_isExcludeFileTypeChecked", new[] { "a.pdf", "b.docx" })]
        public void TheTypeRuleRemovesTheAttachmentsItCounts(string rule, string[] kept)
        {
            var attachments = new[] { "a.pdf", "b.docx", "c.txt" }.Select(x => new { FileName = x, Data = new byte[] { 1 } }).ToArray();
            MapiMessage message = Messages(new { MessageClass = "IPM.Note", Subject = "s", Attachments = attachments }).Single();
            CompressViewModel viewModel = WithOptions(("_isFileTypeChecked", true), (rule, true), ("_fileTypes", ".PDF , docx"));

            int counted = (int)Call(viewModel, "GetMatchedAttachmentCount", message);
            Call(viewModel, "RemoveOnlyMatchedAttachments", message);

            Assert.Equal(kept, Enumerable.Range(0, message.Attachments.Count).Select(i => message.Attachments[i].FileName));
            Assert.Equal(3 - kept.Length, counted);
        }

        [Theory]
        [InlineData("IPM.Appointment", "Calendar", "End Date", "EndDate", "2024-03-06T10:00:00", "2024-03-06T11:00:00")]
        [InlineData("IPM.Contact", "Contact", "Email Address", "Email1Address", "ann@example.com", "bob@example.com")]
        [InlineData("IPM.Task", "Task", "Due Date", "DueDate", "2024-03-08T00:00:00", "2024-03-09T00:00:00")]
        public void ItemsThatDifferOnlyInAChosenFieldAreNotDuplicates(string messageClass, string itemType, string field, string property, string value, string otherValue)
        {
            object Item(string fieldValue) => new Dictionary<string, object> { ["MessageClass"] = messageClass, ["Subject"] = "Review", ["StartDate"] = "2024-03-06T09:00:00", [property] = fieldValue };
            var items = Messages(Item(value), Item(otherValue), Item(value));
            var fields = new Dictionary<string, List<string>> { { itemType, new List<string> { "Subject", "Start Date", field } } };
            CompressViewModel viewModel = WithOptions(("_selectedDuplicateFields", fields));

            var keys = items.Select(x => (string)Call(viewModel, "GetDuplicateKey", x)).ToList();

            Assert.NotEqual(keys[0], keys[1]);
            Assert.Equal(keys[0], keys[2]);
        }

        [Theory]
        [InlineData("Shall we meet at noon tomorrow? The usual place.", "Shall we meet at noon tomorrow? The usual place.")]
        [InlineData("Hi team,\nPlease find the report attached. Comments on the numbers are welcome.\nAnn", "Hi team,\nPlease find the report attached. Comments on the numbers are welcome.\nAnn")]
        [InlineData("Thanks, looks good to me.\n\nOn Tue, Mar 5, 2024 at 10:00 AM Ann Smith <ann@example.com> wrote:\n> Hi team,", "Thanks, looks good to me.")]
        public void ReplyTextIsCutOnlyAtAMarkerThatBeginsALine(string body, string trimmed)
        {
            MapiMessage message = Messages(new { MessageClass = "IPM.Note", Body = body }).Single();

            Call(WithOptions(), "RemoveReplyText", message);

            Assert.Equal(trimmed, message.Body);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SavedAttachmentsOfTheSameNameUnderOneSubjectAreAllKept(bool compress)
        {
            object Mail(byte data) => new { MessageClass = "IPM.Note", Subject = "Report", Attachments = new[] { new { FileName = "a.txt", Data = new[] { data } } } };
            CompressViewModel viewModel = WithOptions(("_destinationPath", Path.GetDirectoryName(TestStore.Write())));

            foreach (MapiMessage message in Messages(Mail(1), Mail(2)))
            {
                Call(viewModel, "SaveAttachments", message, "Mailbox.pst", compress);
            }

            Assert.Equal(2, Directory.GetFiles(Path.Combine(viewModel.DestinationPath, "Mailbox_Attachments", "Report")).Length);
        }

        [Fact]
        public void ADateRangeKeepsItsWholeEndDayAndNothingAfter()
        {
            var items = Messages(
                new { MessageClass = "IPM.Note", DeliveryTime = "2024-03-05T23:30:00" },
                new { MessageClass = "IPM.Note", DeliveryTime = "2024-03-06T00:00:00" });
            var ranges = new List<SummaryViewModel.DateRangeModel>
            {
                new SummaryViewModel.DateRangeModel { StartDate = new DateTime(2024, 3, 1), EndDate = new DateTime(2024, 3, 5) }
            };
            CompressViewModel viewModel = WithOptions(("_dateRanges", ranges));

            Assert.Equal(new object[] { true, false }, items.Select(x => Call(viewModel, "IsWithinSelectedDateRange", x)));
        }
    }
}
