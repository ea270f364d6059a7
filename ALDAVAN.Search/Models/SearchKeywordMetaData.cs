/*
 * Editing view for SearchKeyword: Title is a required text box, and Description and Status are
 * hidden.
 */
using Easy.MetaData;

namespace ALDAVAN.Search.Models
{
    internal class SearchKeywordMetaData : ViewMetaData<SearchKeyword>
    {
        protected override void ViewConfigure()
        {
            ViewConfig(m => m.Title).AsTextBox().Required();
            ViewConfig(m => m.Description).AsHidden();
            ViewConfig(m => m.Status).AsHidden();
        }
    }
}
