using PSTCompress.ViewModels;
using Xunit;

namespace PSTCompress.Tests
{
    /// <summary>
    /// The duplicate-field choices behind the skip-duplicates option.
    /// </summary>
    public class FieldCategoryViewModelTests
    {
        private static string[] Ticked(FieldCategoryViewModel viewModel, string category)
        {
            return viewModel.CategoryFields[category].Where(x => x.IsSelected).Select(x => x.Name).ToArray();
        }

        [Fact]
        public void DefaultsAreTickedPerCategory()
        {
            var viewModel = new FieldCategoryViewModel();

            Assert.Equal(new[] { "Subject", "Mail Body" }, Ticked(viewModel, "Mail"));
            Assert.Equal(new[] { "Subject", "Start Date", "End Date" }, Ticked(viewModel, "Calendar"));
            Assert.Equal(new[] { "Subject", "Start Date", "Due Date" }, Ticked(viewModel, "Task"));
            Assert.Equal(new[] { "Body" }, Ticked(viewModel, "Notes"));
        }

        [Fact]
        public void ShowCategorySwitchesHeaderAndFieldsAndIgnoresAnUnknownOne()
        {
            var viewModel = new FieldCategoryViewModel();

            viewModel.ShowCategory("Journals");

            Assert.Equal("Please Select Journals Fields", viewModel.HeaderText);
            Assert.Same(viewModel.CategoryFields["Journals"], viewModel.CurrentFields);

            viewModel.ShowCategory("Journal");

            Assert.Equal("Please Select Journals Fields", viewModel.HeaderText);
            Assert.Same(viewModel.CategoryFields["Journals"], viewModel.CurrentFields);
        }

        [Fact]
        public void ResetClearsOnlyTheCategoryShown()
        {
            var viewModel = new FieldCategoryViewModel();
            viewModel.ShowCategory("Contact");

            viewModel.ResetCommand.Execute(null);

            Assert.Empty(Ticked(viewModel, "Contact"));
            Assert.Equal(new[] { "Subject", "Mail Body" }, Ticked(viewModel, "Mail"));
        }
    }
}
