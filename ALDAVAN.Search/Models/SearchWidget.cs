/*
 * Search widget holding a list of keyword entries. The constructor starts with an empty list, so a
 * new widget never holds null. The metadata keeps the base widget setup, then hides Title and
 * edits the keywords in a list editor.
 */
using System.Collections.Generic;
using ALDAVAN.Widget;
using ALDAVAN.MetaData;
using Easy.MetaData;

namespace ALDAVAN.Search.Models
{
    public class SearchWidget : SimpleWidgetBase
    {
        public SearchWidget()
        {
            SearchKeywords = new List<SearchKeyword>();
        }
        public List<SearchKeyword>  SearchKeywords { get; set; }
    }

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
