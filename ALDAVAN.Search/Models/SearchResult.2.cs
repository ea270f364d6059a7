/*
 * Carries one search's output to the view: query, keywords, matching web pages, paging state and
 * host.
 */
using Easy.RepositoryPattern;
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
