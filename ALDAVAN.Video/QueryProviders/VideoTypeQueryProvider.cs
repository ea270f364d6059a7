/*
 * Exposes video types to the integrated query base provider as VideoTypes, backed by the video
 * type service.
 */
using ALDAVAN.IntegratedQuery;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.Service;

namespace ALDAVAN.Video.QueryProviders;

public class VideoTypeQueryProvider : QueryProviderBase<VideoType>
{
    public VideoTypeQueryProvider(IVideoTypeService providerService) : base(providerService)
    {
    }

    public override string Name => "VideoTypes";
}
