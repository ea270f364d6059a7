/*
 * Exposes video galleries to the integrated query base provider under the name VideoGalleries,
 * backed by the gallery service.
 */
using ALDAVAN.IntegratedQuery;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.Service;

namespace ALDAVAN.Video.QueryProviders;

public class VideoGalleryQueryProvider : QueryProviderBase<VideoGallery>
{
    public VideoGalleryQueryProvider(IVideoGalleryService providerService) : base(providerService)
    {
    }

    public override string Name => "VideoGalleries";
}
