/*
 * One indexed search entry, addressed by Host plus PathAndQuery, with the title, culture code,
 * keywords, description and last-modified time that WebPageConverter copies in.
 */
using System;

namespace ALDAVAN.Search.Models
{
    public class WebPage
    {
        public string Host { get; set; }
        public string PathAndQuery { get; set; }
        public string Title { get; set; }
        public string Culture { get; set; }
        public string KeyWords { get; set; }
        public string MetaDescription { get; set; }
        public DateTime Lastmod { get; set; }
    }
}
