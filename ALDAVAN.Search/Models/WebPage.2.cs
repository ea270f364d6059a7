/*
 * One search index entry. Host plus PathAndQuery locate it, and WebPageConverter fills the title,
 * culture, keywords, description and last-modified time.
 */
using Easy.Models;
using Easy.RepositoryPattern;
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
