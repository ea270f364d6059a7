// Stand-in for the CMS host's articles: the entity, its service and its URL service. An article
// shows on its detail page as {DetailPageUrl}/{Url or post-{ID}}.html.
using System.Collections.Generic;
using System.Linq;
using Easy;
using Easy.Models;
using Easy.RepositoryPattern;
using ALDAVAN.Article.Models;

namespace ALDAVAN.Article.Models
{
    [DataTable("Article")]
    public class ArticleEntity : EditorEntity
    {
        public int ID { get; set; }
        public string Url { get; set; }
        public string DetailPageUrl { get; set; }
        public string MetaKeyWords { get; set; }
        public string MetaDescription { get; set; }
        public bool IsPublish { get; set; }
        public int CultureID { get; set; }
    }
}

namespace ALDAVAN.Article.Service
{
    public interface IArticleService : IService<ArticleEntity>
    {
    }

    public class ArticleService : ServiceBase<ArticleEntity>, IArticleService
    {
        public ArticleService(IApplicationContext applicationContext, CMSDbContext dbContext) : base(applicationContext, dbContext)
        {
        }
    }

    public interface IArticleUrlService
    {
        string[] GetPublicUrl(ArticleEntity article);
        IEnumerable<string> GetDetailPages();
    }

    public class ArticleUrlService : IArticleUrlService
    {
        private readonly IArticleService _articleService;
        public ArticleUrlService(IArticleService articleService) => _articleService = articleService;

        public string[] GetPublicUrl(ArticleEntity article)
            => article.DetailPageUrl == null ? new string[0] : new[] { $"{article.DetailPageUrl.TrimEnd('/')}/{article.Url ?? "post-" + article.ID}.html" };

        public IEnumerable<string> GetDetailPages()
            => _articleService.Get().Where(m => m.DetailPageUrl != null).Select(m => m.DetailPageUrl).Distinct().ToList();
    }
}
