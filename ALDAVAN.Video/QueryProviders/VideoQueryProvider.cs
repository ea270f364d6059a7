/*
 * Exposes video entities to the integrated query base provider as Videos, backed by the video
 * service.
 */
using ALDAVAN.IntegratedQuery;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.Service;

namespace ALDAVAN.Video.QueryProviders;

public class VideoQueryProvider : QueryProviderBase<VideoEntity>
{
    public VideoQueryProvider(IVideoService providerService) : base(providerService)
    {
    }

    public override string Name => "Videos";
}
