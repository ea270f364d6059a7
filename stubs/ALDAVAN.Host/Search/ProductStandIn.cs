// Stand-in for the CMS host's products: the entity, its service and its URL service. A product
// shows on its detail page as {DetailPageUrl}/{Url or post-{ID}}.html.
using System.Collections.Generic;
using System.Linq;
using Easy;
using Easy.Models;
using Easy.RepositoryPattern;
using ALDAVAN.Product.Models;

namespace ALDAVAN.Product.Models
{
    [DataTable("Product")]
    public class ProductEntity : EditorEntity
    {
        public int ID { get; set; }
        public string Url { get; set; }
        public string DetailPageUrl { get; set; }
        public string SEOKeyWord { get; set; }
        public string SEODescription { get; set; }
        public bool IsPublish { get; set; }
        public int CultureID { get; set; }
    }
}

namespace ALDAVAN.Product.Service
{
    public interface IProductService : IService<ProductEntity>
    {
    }

    public class ProductService : ServiceBase<ProductEntity>, IProductService
    {
        public ProductService(IApplicationContext applicationContext, CMSDbContext dbContext) : base(applicationContext, dbContext)
        {
        }
    }

    public interface IProductUrlService
    {
        string[] GetPublicUrl(ProductEntity product);
        IEnumerable<string> GetDetailPages();
    }

    public class ProductUrlService : IProductUrlService
    {
        private readonly IProductService _productService;
        public ProductUrlService(IProductService productService) => _productService = productService;

        public string[] GetPublicUrl(ProductEntity product)
            => product.DetailPageUrl == null ? new string[0] : new[] { $"{product.DetailPageUrl.TrimEnd('/')}/{product.Url ?? "post-" + product.ID}.html" };

        public IEnumerable<string> GetDetailPages()
            => _productService.Get().Where(m => m.DetailPageUrl != null).Select(m => m.DetailPageUrl).Distinct().ToList();
    }
}
