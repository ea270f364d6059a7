/*
 * Stores and queries ContentGroup records entirely through inherited ServiceBase behavior; the
 * constructor only forwards its two contexts.
 */
using Easy;
using Easy.RepositoryPattern;
using ALDAVAN.Fluid.Models;

namespace ALDAVAN.Fluid.Service
{
    public class ContentGroupService : ServiceBase<ContentGroup>, IContentGroupService
    {
        public ContentGroupService(IApplicationContext applicationContext, CMSDbContext dbContext) : base(applicationContext, dbContext)
        {
        }
    }
}
