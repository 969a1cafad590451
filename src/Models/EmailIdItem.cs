namespace PSTCompress.Models
{
    /// <summary>
    /// Entry of ViewPageViewModel.EmailIdItems, which nothing fills yet.
    /// </summary>
    public class EmailIdItem
    {
    }
}
