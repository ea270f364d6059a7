/*
 * Hands crawl requests from web requests to the background worker through an unbounded in-memory
 * channel. A push never waits for room, and queued tasks do not survive the process.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using ALDAVAN.Search.Models;

namespace ALDAVAN.Search.Service
{
    /// <summary>
    /// In-memory queue of crawl tasks, taken one by one by CrawlWorker.
    /// </summary>
    internal class CrawlQueue : ICrawlQueue
    {
        private readonly Channel<CrawlTask> _tasks = Channel.CreateUnbounded<CrawlTask>();

        public Task PushNewCrawlTask(string host, string url)
        {
            return _tasks.Writer.WriteAsync(new CrawlTask { Host = host, Url = url, RequestAt = DateTime.Now }).AsTask();
        }

        public Task<CrawlTask> PopCrawlTask(CancellationToken cancellationToken)
        {
            return _tasks.Reader.ReadAsync(cancellationToken).AsTask();
        }
    }
}
