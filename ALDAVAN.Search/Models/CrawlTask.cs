/*
 * Queue item for ICrawlQueue: the host and URL to crawl and when it was requested.
 */
using System;

namespace ALDAVAN.Search.Models
{
    internal class CrawlTask
    {
        public string Host { get; set; }
        public string Url { get; set; }
        public DateTime RequestAt { get; set; }
    }
}
