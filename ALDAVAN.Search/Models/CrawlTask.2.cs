/*
 * Internal data holder with a host, a URL and a request time.
 */
using System;

namespace ALDAVAN.Search.Models
{
    class CrawlTask
    {
        public string Host { get; set; }
        public string Url { get; set; }
        public DateTime RequestAt { get; set; }
    }
}
