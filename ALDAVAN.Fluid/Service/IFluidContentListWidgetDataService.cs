/*
 * Service contract for content list widget data, adding a rewrite of detail page URLs from old to
 * new.
 */
using Easy.RepositoryPattern;
using ALDAVAN.Fluid.Models;

namespace ALDAVAN.Fluid.Service
{
    public interface IFluidContentListWidgetDataService : IService<FluidContentListWidgetData>
    {
        void UpdateDetailPageUrl(string oldUrl, string newUrl);
    }
}
