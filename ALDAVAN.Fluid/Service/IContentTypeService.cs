/*
 * Service contract for content types, adding the extended property schema of a type by ID.
 */
using Easy.RepositoryPattern;
using ALDAVAN.Fluid.Models;

namespace ALDAVAN.Fluid.Service
{
    public interface IContentTypeService : IService<ContentType>
    {
        Easy.Models.ExtendPropertyCollection GetSchema(int typeId);
    }
}
