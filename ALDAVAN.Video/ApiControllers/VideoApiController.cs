/*
 * Exposes video records over a JSON HTTP API under "api/video". Reads by id or by name use the
 * culture of the current application context. Create, update, publish and delete go through the
 * injected video API service and are guarded by authorization policies. Create and Update hand the
 * video to the service first and write the request's attached files under the web root only if the
 * service reports no error, so a rejected video writes no files. Lookups and Publish turn a null
 * service result into 404.
 */
using ALDAVAN.Api;
using Easy.Mvc.Authorize;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.Service;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;

namespace ALDAVAN.Video.ApiControllers
{
    [ApiController]
    [Route("api/video")]
    public class VideoApiController : ControllerBase
    {
        private readonly IVideoApiService _videoService;
        private readonly CMSApplicationContext _applicationContext;
        private readonly IWebHostEnvironment _webHostEnvironment;
        /// <summary>
        /// The context is taken from the accessor once, here, and every later action reads
        /// CurrentCulture from that captured object.
        /// </summary>
        public VideoApiController(IVideoApiService videoService, IApplicationContextAccessor applicationContextAccessor, IWebHostEnvironment webHostEnvironment)
        {
            _videoService = videoService;
            _applicationContext = applicationContextAccessor.Current;
            _webHostEnvironment = webHostEnvironment;
        }
        /// <summary>
        /// Get a video by ID
        /// </summary>
        [HttpGet]
        [Route("Get/{id}")]
        [Route("Get/{culture:lang}/{id}")]
        public IActionResult Get(int id)
        {
            // The culture route segment is not bound to any parameter of this action, so both
            // routes run the same lookup and the culture always comes from the application
            // context.
            var video = _videoService.Get(id, _applicationContext.CurrentCulture.CultureID);
            if (video != null)
            {
                return Ok(video);
            }
            return NotFound();
        }
        /// <summary>
        /// Get a video by PK.
        /// </summary>
        /// <param name="name">PK</param>
        [HttpGet]
        [Route("GetByName/{name}")]
        [Route("GetByName/{culture:lang}/{name}")]
        public IActionResult GetByName(string name)
        {
            var video = _videoService.GetByName(name, _applicationContext.CurrentCulture.CultureID);
            if (video != null)
            {
                return Ok(video);
            }
            return NotFound();
        }


        /// <summary>
        /// Create a new video
        /// </summary>
        /// <param name="video">new video.</param>
        [HttpPost("Create")]
        [ApiAuthorize(Policy = "Video_Manage")]
        public IActionResult Create([FromBody]VideoApiRequestContext video)
        {
            var result = _videoService.Create(video.Video);
            if (result.HasError)
            {
                return BadRequest(result);
            }
            // This runs only after the service accepted the video, because the error branch
            // returns first. The files are saved relative to WebRootPath.
            video.Files.SaveTo(_webHostEnvironment.WebRootPath);
            return Ok(result);
        }

        /// <summary>
        /// Update a existing video
        /// </summary>
        /// <param name="video">video with values will be update</param>
        [HttpPut("Update")]
        [ApiAuthorize(Policy = "Video_Manage")]
        public IActionResult Update([FromBody]VideoApiRequestContext video)
        {
            var result = _videoService.Update(video.Video);
            if (result.HasError)
            {
                return BadRequest(result);
            }
            // The order matches Create: files are written only when the update succeeded.
            video.Files.SaveTo(_webHostEnvironment.WebRootPath);
            return Ok(result);
        }
        /// <summary>
        /// Make a video publish.
        /// </summary>
        /// <param name="id">PK</param>
        [HttpPut("Publish/{id}")]
        [ApiAuthorize(Policy = "Video_Publish")]
        public IActionResult Publish(int id)
        {
            // Publish returns the video or null, and null becomes a 404 rather than an error
            // response.
            var video = _videoService.Publish(id);
            if (video != null)
            {
                return Ok(video);
            }
            return NotFound();
        }


        /// <summary>
        /// Delete a video by video ID.
        /// </summary>
        /// <param name="id">PK</param>
        [HttpDelete("Delete/{id}")]
        [ApiAuthorize(Policy = "Video_Manage")]
        public IActionResult Delete(int id)
        {
            // The response is 200 whatever the service does with the id, unless the call throws.
            _videoService.Delete(id);
            return Ok();
        }
    }
}
