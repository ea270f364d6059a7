/*
 * Service contract for content templates, adding the default template for a view name.
 */
using Easy.RepositoryPattern;
using ALDAVAN.Fluid.Models;

namespace ALDAVAN.Fluid.Service
{
    public interface IContentTemplateService : IService<ContentTemplate>
    {
        string GetDefaultTemplate(string applyTo);
    }
}
