/*
 * Crawls one URL of a host asynchronously and returns the resulting items; disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ALDAVAN.Search.Models;

namespace ALDAVAN.Search.Service
{
    public interface ICrawler : IDisposable
    {
        Task<IEnumerable<CrawlResult>> CrawlPageAsync(string host, string url);
    }
}
