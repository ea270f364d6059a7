/*
 * Stores localized ContentValue records. Add and Update call SerializeProperties on the item
 * before handing it to the base service. GetByUrl finds a value by URL and culture ID together.
 */
using Easy;
using Easy.RepositoryPattern;
using System.Linq;
using ALDAVAN.Fluid.Models;
using ALDAVAN.MultiLanguage;

namespace ALDAVAN.Fluid.Service
{
    public class ContentValueService : LocalizeService<ContentValue>, IContentValueService
    {
        private readonly IContentTypeService _contentTypeService;
        public ContentValueService(IApplicationContext applicationContext, IContentTypeService contentTypeService, CMSDbContext dbContext)
             : base(applicationContext, dbContext)
        {

            this._contentTypeService = contentTypeService;
        }

        public override ErrorOr<ContentValue> Add(ContentValue item)
        {
            item.SerializeProperties();
            return base.Add(item);
        }

        public override ErrorOr<ContentValue> Update(ContentValue item)
        {
            item.SerializeProperties();
            return base.Update(item);
        }

        /// <summary>
        /// Returns null when no record matches both the URL and the culture; when several match,
        /// the first one returned by Get is used.
        /// </summary>
        public ContentValue GetByUrl(string url, int cultureId)
        {
            return this.Get(m => m.Url == url && m.CultureID == cultureId).FirstOrDefault();
        }
    }
}
