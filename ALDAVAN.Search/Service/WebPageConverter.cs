/*
 * Turns published articles, products and CMS pages into WebPage search entries. Each public URL is
 * resolved to an absolute URI whose host and path become the entry's address, and culture, title,
 * keywords and description are copied from the entity. The article and product converters return
 * an empty array when nothing is public. The page converter returns null for pages that serve as
 * article or product detail pages. Article and product URL services are resolved from the service
 * provider on each call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using HtmlAgilityPack;
using ALDAVAN.Article.Models;
using ALDAVAN.MultiLanguage;
using ALDAVAN.Page;
using ALDAVAN.Product.Models;
using ALDAVAN.Search.Models;
using Easy.Extend;
using Easy.Helper;
using Easy.RepositoryPattern;
using ALDAVAN.Article.Service;
using ALDAVAN.Product.Service;

namespace ALDAVAN.Search.Service
{
    public class WebPageConverter:IWebPageConverter
    {
        private readonly ICultureService _cultureService;
        private readonly IHostOptionProvider _hostOptionProvider;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Application context captured once in the constructor; GetUri reads its culture settings
        /// on every conversion.
        /// </summary>
        private readonly CMSApplicationContext applicationContext;
        public WebPageConverter(ICultureService cultureService,
            IHostOptionProvider hostOptionProvider,
            IServiceProvider serviceProvider,
            IApplicationContextAccessor applicationContextAccessor)
        {
            _cultureService = cultureService;
            _hostOptionProvider = hostOptionProvider;
            _serviceProvider = serviceProvider;
            applicationContext = applicationContextAccessor.Current;
        }
        /// <summary>
        /// Uses the culture's own domain only when cultures are enabled, CultureMode equals 2 and
        /// the culture's Domain is not blank. Otherwise the path is resolved against the default
        /// host. E.g. a culture with a Domain set gets that host in mode 2, but the default host in
        /// any other mode.
        /// </summary>
        private Uri GetUri(string path, Culture culture)
        {
            if (applicationContext.CultureSetting.IsEnable &&
                applicationContext.CultureSetting.CultureMode == 2 &&
                culture.Domain.IsNotNullAndWhiteSpace())
            {
                return _hostOptionProvider.ToAbsoluteUri(culture.Domain, path);
            }
            return _hostOptionProvider.ToAbsoluteUri(path);
        }
        /// <summary>
        /// Collects the detail-page paths of articles and products, normalized by
        /// Url.ToVirtualPath, into one case-insensitive set. Paths that differ only in letter case
        /// therefore count as one entry. The set is rebuilt on every ConvertFromPage call.
        /// </summary>
        private HashSet<string> GetBlockedUrls()
        {
            HashSet<string> blockedUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            IArticleUrlService articleUrlService = _serviceProvider.GetService<IArticleUrlService>();
            var detailPages = articleUrlService.GetDetailPages();

            foreach (string item in detailPages)
            {
                string virtualPath = Url.ToVirtualPath(item);
                if (!blockedUrls.Contains(virtualPath))
                {
                    blockedUrls.Add(virtualPath);
                }
            }
            IProductUrlService productUrlService = _serviceProvider.GetService<IProductUrlService>();
            detailPages = productUrlService.GetDetailPages();

            foreach (string item in detailPages)
            {
                string virtualPath = Url.ToVirtualPath(item);
                if (!blockedUrls.Contains(virtualPath))
                {
                    blockedUrls.Add(virtualPath);
                }
            }
            return blockedUrls;
        }
        /// <summary>
        /// An unpublished article gives no entries, and so does one whose URL service returns null
        /// or no URLs. Otherwise each URL gets one entry, all sharing the article's culture and
        /// text. E.g. two public URLs give two WebPages with the same title and different paths.
        /// Lastmod falls back to the current local time when the article has no update date.
        /// </summary>
        public WebPage[] ConvertFromArticle(ArticleEntity article)
        {
            if (!article.IsPublish)
            {
                return new WebPage[0];
            }
            IArticleUrlService articleUrlService = _serviceProvider.GetService<IArticleUrlService>();
            string[] urls = articleUrlService.GetPublicUrl(article);
            if (urls == null || urls.Length== 0)
            {
                return new WebPage[0];
            }
            WebPage[] webPages = new WebPage[urls.Length];
            var culture = _cultureService.Get(article.CultureID);
            string cultureCode = culture.CultureCode;
            for (int i = 0; i < urls.Length; i++)
            {
                var uri = GetUri(urls[i], culture);
                webPages[i] = new WebPage
                {
                    Host = uri.Host,
                    PathAndQuery = uri.PathAndQuery,
                    Culture = cultureCode,
                    Title = article.Title,
                    KeyWords = article.MetaKeyWords,
                    MetaDescription = article.MetaDescription,
                    Lastmod = article.LastUpdateDate??DateTime.Now
                };
            }
            return webPages;
        }

        /// <summary>
        /// Mirrors ConvertFromArticle, but takes keywords and description from the product's SEO
        /// fields.
        /// </summary>
        public WebPage[] ConvertFromProduct(ProductEntity product)
        {
            if (!product.IsPublish)
            {
                return new WebPage[0];
            }
            IProductUrlService productUrlService = _serviceProvider.GetService<IProductUrlService>();
            string[] urls = productUrlService.GetPublicUrl(product);
            if (urls == null || urls.Length == 0)
            {
                return new WebPage[0];
            }
            WebPage[] webPages = new WebPage[urls.Length];
            var culture = _cultureService.Get(product.CultureID);
            string cultureCode = culture.CultureCode;
            for (int i = 0; i < urls.Length; i++)
            {
                var uri = GetUri(urls[i], culture);
                webPages[i] = new WebPage
                {
                    Host = uri.Host,
                    PathAndQuery = uri.PathAndQuery,
                    Culture = cultureCode,
                    Title = product.Title,
                    KeyWords = product.SEOKeyWord,
                    MetaDescription = product.SEODescription,
                    Lastmod = product.LastUpdateDate ?? DateTime.Now
                };
            }
            return webPages;
        }

        /// <summary>
        /// Returns null when the page URL is in the blocked set, matched without regard to case;
        /// the publish handler then skips indexing. Otherwise it builds one entry dated by the
        /// publish date, or by the current time if there is none.
        /// </summary>
        public WebPage ConvertFromPage(PageEntity page)
        {
            var blockedUrls = GetBlockedUrls();
            if (blockedUrls.Contains(page.Url))
            {
                return null;
            }
            var culture = _cultureService.Get(page.CultureID);
            string cultureCode = culture.CultureCode;
            var uri =GetUri(page.Url, culture);
            return new WebPage
            {
                Host = uri.Host,
                PathAndQuery = uri.PathAndQuery,
                Culture = cultureCode,
                Title = page.Title,
                KeyWords = page.MetaKeyWorlds,
                MetaDescription = page.MetaDescription,
                Lastmod = page.PublishDate ?? DateTime.Now
            };
        }
    }
}
