/*
 * Turns articles, products and pages into WebPage entries for the search index. Each public path
 * is resolved to an absolute URI and split into host and path-and-query. An article or product can
 * map to several URLs and yields an array, which is empty when it is unpublished or has none. A
 * page yields one entry, or null when its URL is a detail page. The culture supplies the Culture
 * field and, in domain mode, the host.
 */
using Easy;
using Easy.Extend;
using Easy.RepositoryPattern;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using ALDAVAN.Article.Models;
using ALDAVAN.Article.Service;
using ALDAVAN.MultiLanguage;
using ALDAVAN.Page;
using ALDAVAN.Product.Models;
using ALDAVAN.Product.Service;
using ALDAVAN.Search.Models;

namespace ALDAVAN.Search.Service
{
    public class WebPageConverter : IWebPageConverter
    {
        private readonly ICultureService _cultureService;
        private readonly IHostOptionProvider _hostOptionProvider;
        private readonly IServiceProvider _serviceProvider;
        private readonly CMSApplicationContext applicationContext;
        public WebPageConverter(ICultureService cultureService,
            IHostOptionProvider hostOptionProvider,
            IServiceProvider serviceProvider,
            IApplicationContextAccessor applicationContextAccessor)
        {
            _cultureService = cultureService;
            _hostOptionProvider = hostOptionProvider;
            _serviceProvider = serviceProvider;
            // The context object is captured once at construction, and GetUri reads its culture
            // settings on each call.
            applicationContext = applicationContextAccessor.Current;
        }

        /// <summary>
        /// The culture's own domain is used only when cultures are enabled, the mode is Domain and
        /// that domain is non-blank. Otherwise the path resolves against the default host. For
        /// example, a set domain under another mode still gives the default host.
        /// </summary>
        Uri GetUri(string path, Culture culture)
        {
            if (applicationContext.CultureSetting.IsEnable && applicationContext.CultureSetting.CultureMode == CultureMode.Domain && culture.Domain.IsNotNullAndWhiteSpace())
            {
                return _hostOptionProvider.ToAbsoluteUri(culture.Domain, path);
            }
            return _hostOptionProvider.ToAbsoluteUri(path);
        }

        /// <summary>
        /// Builds a case-insensitive set of article and product detail page paths. The set is
        /// rebuilt from both URL services on every ConvertFromPage call.
        /// </summary>
        HashSet<string> GetBlockedUrls()
        {
            HashSet<string> urls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var urlService = _serviceProvider.GetService<IArticleUrlService>();
            var referUrls = urlService.GetDetailPages();
            foreach (var item in referUrls)
            {
                // Detail URLs are put in virtual-path form before ConvertFromPage compares them
                // with page.Url.
                var realUrl = Helper.Url.ToVirtualPath(item);
                if (!urls.Contains(realUrl))
                {
                    urls.Add(realUrl);
                }
            }
            var productUrlService = _serviceProvider.GetService<IProductUrlService>();
            var productReferUrls = productUrlService.GetDetailPages();
            foreach (var item in productReferUrls)
            {
                var realUrl = Helper.Url.ToVirtualPath(item);
                if (!urls.Contains(realUrl))
                {
                    urls.Add(realUrl);
                }
            }
            return urls;
        }
        public WebPage[] ConvertFromArticle(ArticleEntity article)
        {
            // An empty array rather than null lets callers loop without a check.
            if (!article.IsPublish)
            {
                return new WebPage[0];
            }
            var articleUrlService = _serviceProvider.GetService<IArticleUrlService>();
            var urls = articleUrlService.GetPublicUrl(article);
            if (urls == null || urls.Length == 0)
            {
                return new WebPage[0];
            }
            WebPage[] webPages = new WebPage[urls.Length];
            var culture = _cultureService.Get(article.CultureID);
            var cultureCode = culture.CultureCode;
            for (var i = 0; i < urls.Length; i++)
            {
                var uri = GetUri(urls[i], culture);
                // Host and PathAndQuery come from the absolute URI, so a query string stays in
                // PathAndQuery. Every entry shares the article's culture and metadata, and Lastmod
                // falls back to the current time when there is no LastUpdateDate.
                webPages[i] = new WebPage
                {
                    Host = uri.Host,
                    PathAndQuery = uri.PathAndQuery,
                    Culture = cultureCode,
                    Title = article.Title,
                    KeyWords = article.MetaKeyWords,
                    MetaDescription = article.MetaDescription,
                    Lastmod = article.LastUpdateDate ?? DateTime.Now
                };
            }
            return webPages;
        }

        /// <summary>
        /// Follows ConvertFromArticle, taking the product's SEO keywords and description as the
        /// meta fields.
        /// </summary>
        public WebPage[] ConvertFromProduct(ProductEntity product)
        {
            if (!product.IsPublish)
            {
                return new WebPage[0];
            }
            var productUrlService = _serviceProvider.GetService<IProductUrlService>();
            var urls = productUrlService.GetPublicUrl(product);
            if (urls == null || urls.Length == 0)
            {
                return new WebPage[0];
            }
            WebPage[] webPages = new WebPage[urls.Length];
            var culture = _cultureService.Get(product.CultureID);
            var cultureCode = culture.CultureCode;
            for (var i = 0; i < urls.Length; i++)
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
        /// Returns null when page.Url matches a detail page path, ignoring case, so callers must
        /// check for null.
        /// </summary>
        public WebPage ConvertFromPage(PageEntity page)
        {
            if (GetBlockedUrls().Contains(page.Url))
            {
                return null;
            }
            var culture = _cultureService.Get(page.CultureID);
            var cultureCode = culture.CultureCode;
            var uri = GetUri(page.Url, culture);
            // Lastmod comes from the publish date, falling back to the current time.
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
