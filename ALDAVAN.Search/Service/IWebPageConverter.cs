/*
 * Contract for turning articles, products and pages into web pages for the search index; an
 * article or a product can yield several.
 */
using ALDAVAN.Article.Models;
using ALDAVAN.Page;
using ALDAVAN.Product.Models;
using ALDAVAN.Search.Models;

namespace ALDAVAN.Search.Service
{
    public interface IWebPageConverter
    {
        WebPage[] ConvertFromArticle(ArticleEntity article);
        WebPage[] ConvertFromProduct(ProductEntity product);
        WebPage ConvertFromPage(PageEntity page);
    }
}
