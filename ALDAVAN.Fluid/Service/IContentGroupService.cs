/*
 * Service contract for content groups, with only the generic entity operations.
 */
using Easy.RepositoryPattern;
using ALDAVAN.Fluid.Models;

namespace ALDAVAN.Fluid.Service
{
    public interface IContentGroupService : IService<ContentGroup>
    {
    }
}
