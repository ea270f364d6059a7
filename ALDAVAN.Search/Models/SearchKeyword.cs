/*
 * Keyword entry edited in admin forms. The metadata makes Title a required text box and hides
 * Description and Status, so only the title is entered.
 */
using Easy.Extend;
using Easy.Models;
using Easy.MetaData;

namespace ALDAVAN.Search.Models
{
    public class SearchKeyword : EditorEntity
    {
    }
    class SearchKeywordMetaData : ViewMetaData<SearchKeyword>
    {
        protected override void ViewConfigure()
        {
            ViewConfig(m => m.Title).AsTextBox().Required();
            ViewConfig(m => m.Description).AsHidden();
            ViewConfig(m => m.Status).AsHidden();
        }
    }
}
