/*
 * Internal queue of crawl tasks. The admin page pushes the sitemap URL, and PopCrawlTask takes one
 * task and can be cancelled by token.
 */
using System.Threading;
using System.Threading.Tasks;
using ALDAVAN.Search.Models;

namespace ALDAVAN.Search.Service
{
    interface ICrawlQueue
    {
        Task PushNewCrawlTask(string host, string url);
        Task<CrawlTask> PopCrawlTask(CancellationToken cancellationToken);
    }
}
