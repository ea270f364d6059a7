/*
 * Holds a video entity together with the list of API files for one API request.
 */
using System.Collections.Generic;
using ALDAVAN.Api;

namespace ALDAVAN.Video.Models;

public class VideoApiRequestContext
{
    public VideoEntity Video { get; set; }
    public List<ApiFile> Files { get; set; }
}
