// Stand-in for the CMS host's article and product admin: save and delete (JSON, behind the admin
// token), raising ALDAVAN.Events.OnArticleSaved/OnArticleDeleted and OnProductSaved/OnProductDeleted.
using ALDAVAN.Article.Models;
using ALDAVAN.Article.Service;
using ALDAVAN.Event;
using ALDAVAN.Product.Models;
using ALDAVAN.Product.Service;
using Easy.Mvc.Authorize;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace ALDAVAN.Controllers
{
    [DefaultAuthorize]
    [Route("HostAdmin/[action]")]
    public class HostAdminContentController : Controller
    {
        private readonly IEventManager _eventManager;
        public HostAdminContentController(IEventManager eventManager) => _eventManager = eventManager;

        [HttpPost]
        public IActionResult SaveArticle([FromBody] ArticleEntity article, [FromServices] IArticleService articleService)
        {
            var result = article.ID == 0 ? articleService.Add(article) : articleService.Update(article);
            if (result.HasError)
            {
                return BadRequest(result);
            }
            _eventManager.Trigger("ALDAVAN.Events.OnArticleSaved", article);
            return Json(article);
        }

        [HttpPost("{id}")]
        public IActionResult DeleteArticle(int id, [FromServices] IArticleService articleService)
        {
            var article = articleService.Get(id);
            if (article == null)
            {
                return NotFound();
            }
            articleService.Remove(article);
            _eventManager.Trigger("ALDAVAN.Events.OnArticleDeleted", article);
            return Json(article);
        }

        [HttpPost]
        public IActionResult SaveProduct([FromBody] ProductEntity product, [FromServices] IProductService productService)
        {
            var result = product.ID == 0 ? productService.Add(product) : productService.Update(product);
            if (result.HasError)
            {
                return BadRequest(result);
            }
            _eventManager.Trigger("ALDAVAN.Events.OnProductSaved", product);
            return Json(product);
        }

        [HttpPost("{id}")]
        public IActionResult DeleteProduct(int id, [FromServices] IProductService productService)
        {
            var product = productService.Get(id);
            if (product == null)
            {
                return NotFound();
            }
            productService.Remove(product);
            _eventManager.Trigger("ALDAVAN.Events.OnProductDeleted", product);
            return Json(product);
        }
    }
}

namespace ALDAVAN
{
    public static class ArticleAndProductExtend
    {
        /// <summary>The article and product services and their URL services.</summary>
        public static IServiceCollection AddArticleAndProduct(this IServiceCollection services)
        {
            services.AddScoped<IArticleService, ArticleService>();
            services.AddScoped<IArticleUrlService, ArticleUrlService>();
            services.AddScoped<IProductService, ProductService>();
            services.AddScoped<IProductUrlService, ProductUrlService>();
            return services;
        }
    }
}
