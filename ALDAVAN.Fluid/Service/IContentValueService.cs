/*
 * Localized service contract for content values, adding lookup by URL within a culture.
 */
using ALDAVAN.Fluid.Models;
using ALDAVAN.MultiLanguage;

namespace ALDAVAN.Fluid.Service
{
    public interface IContentValueService : ILocalizeService<ContentValue>
    {
        ContentValue GetByUrl(string url, int cultureId);
    }
}
