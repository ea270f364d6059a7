/*
 * Declares UpdateDetailPageUrl, which takes an old URL and a new URL.
 */
namespace ALDAVAN.Video.Service
{
    public interface IVideoGalleryWidgetDataService
    {
        void UpdateDetailPageUrl(string oldUrl, string newUrl);
    }
}
