/*
 * View model that the Search action fills: the raw query, its parsed keywords, one page of hits,
 * the pager and the site origin.
 */
using System.Collections.Generic;

namespace ALDAVAN.Search.Models
{
    public class SearchResult
    {
        public List<string> KeyWorlds { get; set; }
        public string Query { get; set; }
        public IEnumerable<WebPage> WebPages { get; set; }
        public Pagin Pagination { get; set; }
        public string Host { get; set; }
    }
}
