/*
 * Widget model holding search keywords; the constructor starts the list empty, so a new instance
 * has no null list.
 */
using System.Collections.Generic;
using ALDAVAN.Widget;

namespace ALDAVAN.Search.Models
{
    public class SearchWidget : SimpleWidgetBase
    {
        public SearchWidget()
        {
            SearchKeywords = new List<SearchKeyword>();
        }
        public List<SearchKeyword> SearchKeywords { get; set; }
    }
}
