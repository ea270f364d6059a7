/*
 * Contract for indexing and removing web pages, searching them by host with paging, splitting a
 * query into words and listing pages under a path.
 */
using System.Collections.Generic;
using ALDAVAN.Search.Models;

namespace ALDAVAN.Search.Service
{
    public interface ISearchService
    {
        void Index(WebPage webPage);
        void Remove(WebPage webPage);
        IEnumerable<WebPage> Search(string host, string q, Pagin pagination);
        List<string> ParseKeyWords(string q);
        IEnumerable<WebPage> GetByUrlStartsWith(string host, string path);
    }
}
