/*
 * Editor setup for SearchWidget: after the base widget configuration, Title is hidden and
 * SearchKeywords is edited as a list.
 */
using ALDAVAN.MetaData;

namespace ALDAVAN.Search.Models
{
    class SearchWidgetMetaData : WidgetMetaData<SearchWidget>
    {
        protected override void ViewConfigure()
        {
            base.ViewConfigure();
            ViewConfig(m => m.Title).AsHidden();
            ViewConfig(m => m.SearchKeywords).AsListEditor();
        }
    }
}
