/*
 * Exercises the Video plug-in through its admin forms, its JSON API and its services, on the
 * shared host. VideoTestHelper adds extension methods that create cultures, video types and videos
 * through the admin forms. Each new ID is parsed from the redirect Location header, which the
 * fixture's non-redirecting clients expose. Entities are read back through services resolved in a
 * fresh DI scope. Every test makes its names with Unique, so rows left by other tests in the
 * shared database never clash with the name checks. Recorder stands in for the event manager and
 * authorizer to record events and deny the publish right.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ALDAVAN.Event;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.Service;
using Easy.Constant;
using Easy.Mvc.Authorize;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ALDAVAN.Tests
{
    /// <summary>Requests and services shared by the Video tests.</summary>
    public static class VideoTestHelper
    {
        /// <summary>
        /// The prefix is followed by the first 8 hex digits of a new GUID, which is enough to keep
        /// names apart between tests.
        /// </summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Each tuple becomes one url-encoded field, in the given order; repeated keys are allowed.
        /// </summary>
        public static Task<HttpResponseMessage> PostForm(this HttpClient client, string url, params (string, string)[] fields)
            => client.PostAsync(url, new FormUrlEncodedContent(fields.Select(m => new KeyValuePair<string, string>(m.Item1, m.Item2))));

        /// <summary>
        /// Serialized with Newtonsoft, which keeps the C# property names as written (e.g.
        /// "CultureID"). The body is sent as UTF-8 application/json.
        /// </summary>
        public static Task<HttpResponseMessage> SendJson(this HttpClient client, HttpMethod method, string url, object body)
            => client.SendAsync(new HttpRequestMessage(method, url) { Content = new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json") });

        /// <summary>
        /// Parses the body whatever its shape, object or array, so callers can index it as either.
        /// </summary>
        public static async Task<JToken> ReadJson(this HttpResponseMessage response) => JToken.Parse(await response.Content.ReadAsStringAsync());

        /// <summary>Adds a culture whose code, URL code and title are the given code; gives its ID.</summary>
        public static async Task<int> AddCulture(this HttpClient admin, string code)
            => (int)(await (await admin.SendJson(HttpMethod.Post, "/HostAdmin/AddCulture", new { CultureCode = code, UrlCode = code, Title = code })).ReadJson())["cultureID"];

        /// <summary>Runs an action with the plug-in's services of one scope.</summary>
        public static void InScope(this HostFixture host, Action<IServiceProvider> action)
        {
            // Scoped services resolved inside are disposed when the action returns, so the action
            // must copy out anything it needs, as GetVideo does.
            using (var scope = host.Services.CreateScope())
            {
                action(scope.ServiceProvider);
            }
        }

        public static async Task<int> AddVideoType(this HostFixture host, string title, int parentId = 0, int? displayOrder = null)
        {
            var response = await host.Admin().PostForm("/VideoType/Create", ("Title", title), ("Name", title), ("ParentID", parentId.ToString()),
                ("DisplayOrder", displayOrder?.ToString() ?? ""), ("CultureID", "1"), ("ActionType", "Save"));
            // The last path segment of the redirect after saving is parsed as the new ID; a
            // response with no Location header would throw here.
            return int.Parse(response.Headers.Location.ToString().Split('/').Last());
        }

        /// <summary>Adds a video through the admin form; answers its ID.</summary>
        public static async Task<int> AddVideo(this HostFixture host, string name, int typeId, string action = "Publish", string status = "1")
        {
            // By default the video is published with status "1". Its keywords and description are
            // built from the name, so each video's metadata is unique too.
            var response = await host.Admin().PostForm("/Video/Create", ("Title", name + " title"), ("Name", name), ("VideoUrl", "/v.mp4"), ("CultureID", "1"),
                ("Status", status), ("VideoTypeIDs", typeId.ToString()), ("MetaKeyWords", name + " keys"), ("MetaDescription", name + " text"), ("ActionType", action));
            return int.Parse(response.Headers.Location.ToString().Split('/').Last());
        }

        /// <summary>Posts the form of a page as a browser would (inputs, checked boxes, textareas), with the given fields changed.</summary>
        public static async Task<HttpResponseMessage> Submit(this HttpClient client, string page, string action, params (string, string)[] changes)
        {
            // Inputs are matched except checkboxes that are not checked, which the negative
            // lookahead skips. Name and optional value are captured, and an input with no value is
            // sent empty. For textareas, the text up to the first '<' is captured, with one
            // leading newline dropped. The pattern needs name to come before value in each tag.
            var fields = Regex.Matches(await client.GetStringAsync(page), "<input(?![^>]*\"checkbox\"(?![^>]*checked))[^>]*? name=\"([^\"]*)\"(?:[^>]*? value=\"([^\"]*)\")?|<textarea[^>]*? name=\"([^\"]*)\"[^>]*>\\n?([^<]*)")
                .Select(m => m.Groups[1].Success ? (m.Groups[1].Value, m.Groups[2].Value) : (m.Groups[3].Value, m.Groups[4].Value))
                .Where(m => changes.All(c => c.Item1 != m.Item1)).Select(m => (m.Item1, WebUtility.HtmlDecode(m.Item2)));
            return await client.PostForm(action, fields.Concat(changes).ToArray());
        }

        public static VideoEntity GetVideo(this HostFixture host, int id)
        {
            // Stays null when the service finds no video, which the delete checks rely on.
            VideoEntity video = null;
            host.InScope(s => video = s.GetRequiredService<IVideoService>().Get(id));
            return video;
        }
    }

    [Collection("host")]
    public class VideoTests
    {
        private readonly HostFixture _host;
        public VideoTests(HostFixture host) => _host = host;

        [Fact]
        public async Task VideoAdminCreatesListsEditsCopiesAndDeletes()
        {
            var admin = _host.Admin();
            var typeId = await _host.AddVideoType(VideoTestHelper.Unique("type"));
            var name = VideoTestHelper.Unique("video");
            var id = await _host.AddVideo(name, typeId);
            var video = _host.GetVideo(id);
            // The default "Publish" action sets IsPublish on the created video.
            Assert.True(video.IsPublish);
            Assert.Equal(new[] { typeId }, video.VideoTypeIDs);

            // The list takes a column filter: the search value of the VideoTypeIDs column limits
            // rows to that type. The new unique type makes exactly one row come back.
            var list = await (await admin.PostForm("/Video/GetList", ("Columns[0].Data", "VideoTypeIDs"), ("Columns[0].Search.Value", typeId.ToString()))).ReadJson();
            var row = Assert.Single(list["data"]);
            Assert.Equal(name, (string)row["name"]);
            Assert.Equal(typeId, (int)row["videoTypeIDs"][0]);

            var edit = await admin.PostForm($"/Video/Edit/{id}?ReturnUrl=/Video/Select", ("ID", id.ToString()), ("ContentID", id.ToString()), ("CultureID", "1"),
                ("Title", "changed"), ("Name", name), ("VideoUrl", "/v/x.mp4"), ("Status", "1"), ("VideoTypeIDs", typeId.ToString()), ("ActionType", "Save"));
            // A local ReturnUrl is followed after saving.
            Assert.Equal("/Video/Select", edit.Headers.Location.ToString());
            var away = await admin.PostForm($"/Video/Edit/{id}?ReturnUrl=http://elsewhere.example/", ("ID", id.ToString()), ("ContentID", id.ToString()), ("CultureID", "1"),
                ("Title", "changed"), ("Name", name), ("VideoUrl", "/v/x.mp4"), ("Status", "1"), ("VideoTypeIDs", typeId.ToString()), ("ActionType", "Save"));
            // A ReturnUrl on another host is not followed; the redirect goes back to the video's
            // edit page instead.
            Assert.Equal($"/Video/Edit/{id}", away.Headers.Location.ToString());
            Assert.Equal("changed", _host.GetVideo(id).Title);

            var copy = await admin.GetStringAsync($"/Video/Copy/{id}");
            // The copy form is prefilled with the title plus " - Copy".
            Assert.Contains("value=\"changed - Copy\"", copy);
            var copied = await admin.PostForm("/Video/Copy", ("Title", "changed - Copy"), ("VideoUrl", "/v/x.mp4"), ("CultureID", "1"), ("Status", "1"), ("ActionType", "Save"));
            var copyId = int.Parse(copied.Headers.Location.ToString().Split('/').Last());
            Assert.NotEqual(id, copyId);
            // Posting the copy creates a new video, and the Save action leaves it unpublished.
            Assert.False(_host.GetVideo(copyId).IsPublish);

            // The JSON delete answers status 1 on success.
            Assert.Equal(1, (int)(await (await admin.PostAsync($"/Video/Delete/{copyId}", null)).ReadJson())["status"]);
            Assert.Null(_host.GetVideo(copyId));
            // ActionType Delete on the edit form removes the video and redirects to the list.
            var removed = await admin.PostForm($"/Video/Edit/{id}", ("ID", id.ToString()), ("ContentID", id.ToString()), ("ActionType", "Delete"));
            Assert.Equal("/Video", removed.Headers.Location.ToString());
            Assert.Null(_host.GetVideo(id));
            Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/Video/Select")).StatusCode);
        }

        [Fact]
        public async Task VideoFormIsShownAgainOnAnErrorAndRefusedWithoutToken()
        {
            var admin = _host.Admin();
            var typeId = await _host.AddVideoType(VideoTestHelper.Unique("type"));
            var name = VideoTestHelper.Unique("video");
            await _host.AddVideo(name, typeId);

            var again = await admin.PostForm("/Video/Create", ("Title", "kept title"), ("Name", name), ("VideoUrl", "/v/a.mp4"), ("CultureID", "1"), ("ActionType", "Save"));
            var html = await again.Content.ReadAsStringAsync();
            Assert.Equal(HttpStatusCode.OK, again.StatusCode);
            // A second video with the same name is refused: the form is shown again with 200, the
            // error, and the posted title kept.
            Assert.Contains("Name already exists", html);
            Assert.Contains("kept title", html);

            var noUrl = await (await admin.PostForm("/Video/Create", ("Title", "t"), ("Name", VideoTestHelper.Unique("n")), ("CultureID", "1"), ("ActionType", "Save"))).Content.ReadAsStringAsync();
            // Without a VideoUrl the validation message is bound to the VideoUrl field.
            Assert.Contains("data-valmsg-for=\"VideoUrl\" data-valmsg-replace=\"true\">Please upload video or input video code", noUrl);

            var anonymous = _host.Anonymous();
            // Both the admin list and a type delete answer 401 without the admin header.
            Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("/Video")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.PostAsync("/VideoType/Delete/1", null)).StatusCode);
        }

        /// <summary>
        /// Records each triggered event with the "ALDAVAN.Events." prefix stripped, and grants
        /// every permission except Video_Publish.
        /// </summary>
        private class Recorder : IEventManager, IAuthorizer
        {
            public List<string> Events { get; } = new List<string>();
            public void Trigger(string eventName, object entity, object data = null) => Events.Add(eventName.Replace("ALDAVAN.Events.", ""));
            public bool Authorize(string permission) => permission != "Video_Publish";
        }

        [Fact]
        public void VideoServiceRaisesEventsChecksNamesPerCultureAndNeedsPublishRight()
        {
            var recorder = new Recorder();
            _host.InScope(services =>
            {
                // ActivatorUtilities takes the other constructor arguments from the scope, but
                // fills the IEventManager and IAuthorizer parameters with the recorder.
                var service = ActivatorUtilities.CreateInstance<VideoService>(services, (IEventManager)recorder, (IAuthorizer)recorder);
                var name = VideoTestHelper.Unique("video");
                var video = new VideoEntity { Name = name, VideoCode = "code", CultureID = 1, ActionType = ActionType.Publish };
                Assert.False(service.Add(video, new MultiLanguage.CultureFlag()).HasError);
                // The Publish action is asked for, but the denied Video_Publish right leaves the
                // video unpublished.
                Assert.False(video.IsPublish);
                // An empty ContentID is set to the new ID as a string.
                Assert.Equal(video.ID.ToString(), video.ContentID);

                // The same name in the same culture fails with an error keyed "Name". As the event
                // list below shows, the refused add raises no events.
                Assert.Equal("Name", service.Add(new VideoEntity { Name = name, VideoCode = "code", CultureID = 1 }).Errors.Single().Key);
                var other = new VideoEntity { Name = name, VideoCode = "code", CultureID = 2 };
                // The same name is accepted in another culture.
                Assert.False(service.Add(other).HasError);
                Assert.False(service.Update(video).HasError);
                service.Publish(video.ID);
                // Publish by ID sets IsPublish even though the authorizer denies Video_Publish.
                Assert.True(service.Get(video.ID).IsPublish);
                service.Remove(video);
                service.Remove(other);
                // Three Add calls are made but only two adding/added pairs appear, since the
                // refused one raised none. Each of the two removes raises its own deleting/deleted
                // pair.
                Assert.Equal(new[] { "OnVideoAdding", "OnVideoAdded", "OnVideoAdding", "OnVideoAdded", "OnVideoUpdating", "OnVideoUpdated", "OnVideoPublished",
                    "OnVideoDeleting", "OnVideoDeleted", "OnVideoDeleting", "OnVideoDeleted" }, recorder.Events);
            });
        }

        [Fact]
        public async Task VideoTypeAdminTreeCreateEditMoveDelete()
        {
            var admin = _host.Admin();
            var root = await _host.AddVideoType(VideoTestHelper.Unique("root"));
            var a = await _host.AddVideoType("a", root);
            // Only b has a DisplayOrder (1); a and c are left without one.
            var b = await _host.AddVideoType("b", root, 1);
            var c = await _host.AddVideoType("c", root);
            // Create with a ParentID query prefills the form's ParentID.
            Assert.Contains($"name=\"ParentID\" value=\"{root}\"", await admin.GetStringAsync($"/VideoType/Create?ParentID={root}"));

            var tree = await (await admin.GetAsync("/VideoType/GetVideoTypeTree")).ReadJson();
            var node = tree.Single(m => (string)m["id"] == root.ToString());
            // b comes first by its DisplayOrder; a and c follow in creation order.
            Assert.Equal(new[] { b, a, c }.Select(m => m.ToString()), node["children"].Select(m => (string)m["id"]));

            // Moving c to position 0 under the same parent puts it before b and a.
            var moved = await (await admin.PostAsync($"/VideoType/Move?id={c}&parentId={root}&position=0", null)).ReadJson();
            Assert.Equal(1, (int)moved["status"]);
            tree = await (await admin.GetAsync("/VideoType/GetVideoTypeTree")).ReadJson();
            Assert.Equal(new[] { c, b, a }.Select(m => m.ToString()), tree.Single(m => (string)m["id"] == root.ToString())["children"].Select(m => (string)m["id"]));
            var failed = await (await admin.PostAsync($"/VideoType/Move?id=-5&parentId={root}&position=0", null)).ReadJson();
            // An unknown ID gives status 2 and a message instead of an error response.
            Assert.Equal(2, (int)failed["status"]);
            Assert.Equal("Video type is not exist", (string)failed["message"]);

            var edited = await admin.PostForm($"/VideoType/Edit/{a}", ("ID", a.ToString()), ("ContentID", a.ToString()), ("CultureID", "1"), ("Title", "a2"), ("ParentID", root.ToString()), ("ActionType", "SaveAndClose"));
            // SaveAndClose redirects to the type list rather than back to the edit form.
            Assert.Equal("/VideoType", edited.Headers.Location.ToString());
            _host.InScope(s => Assert.Equal("a2", s.GetRequiredService<IVideoTypeService>().Get(a).Title));
            Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/VideoType/Select?selected=1")).StatusCode);
            await admin.PostAsync($"/VideoType/Delete/{a}", null);
            _host.InScope(s => Assert.Null(s.GetRequiredService<IVideoTypeService>().Get(a)));
        }

        [Fact]
        public async Task VideoGalleryAdminTitlesFromTheCurrentCultureAndIntegratedQueries()
        {
            var admin = _host.Admin();
            var typeId = await _host.AddVideoType(VideoTestHelper.Unique("type"));
            var name = VideoTestHelper.Unique("video");
            var videoId = await _host.AddVideo(name, typeId);
            var title = VideoTestHelper.Unique("gallery");
            // The gallery is created with one video row, referring to the video by ID.
            var created = await admin.PostForm("/VideoGallery/Create", ("Title", title), ("Status", "1"), ("Videos[0].Video.VideoID", videoId.ToString()), ("Videos[0].Status", "1"), ("ActionType", "Save"));
            var id = int.Parse(created.Headers.Location.ToString().Split('/').Last());
            Assert.Contains(title, await admin.GetStringAsync("/VideoGallery"));
            // The edit form shows the title of the video in its row.
            Assert.Contains(_host.GetVideo(videoId).Title, await admin.GetStringAsync($"/VideoGallery/Edit/{id}"));

            await admin.PostForm($"/VideoGallery/Edit/{id}", ("ID", id.ToString()), ("Title", title + "2"), ("Status", "1"), ("ActionType", "Save"));
            _host.InScope(s => Assert.Equal(title + "2", s.GetRequiredService<IVideoGalleryService>().Get(id).Title));
            // The IntegratedQuery endpoints return JSON lists of videos, video types and
            // galleries.
            Assert.Contains(await (await admin.GetAsync("/IntegratedQuery/Videos")).ReadJson(), m => (string)m["name"] == name);
            Assert.Contains(await (await admin.GetAsync("/IntegratedQuery/VideoTypes")).ReadJson(), m => (int)m["id"] == typeId);
            Assert.Contains(await (await admin.GetAsync("/IntegratedQuery/VideoGalleries")).ReadJson(), m => (string)m["title"] == title + "2");
            // An unknown list name gives 404.
            Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("/IntegratedQuery/Nothing")).StatusCode);
            // ActionType Delete on the gallery edit form removes the gallery.
            await admin.PostForm($"/VideoGallery/Edit/{id}", ("ID", id.ToString()), ("ActionType", "Delete"));
            _host.InScope(s => Assert.Null(s.GetRequiredService<IVideoGalleryService>().Get(id)));
        }

        [Fact]
        public async Task VideoApiGetsCreatesPublishesAndDeletes()
        {
            var admin = _host.Admin();
            var anonymous = _host.Anonymous();
            var typeId = await _host.AddVideoType(VideoTestHelper.Unique("type"));
            var name = VideoTestHelper.Unique("api");
            var file = VideoTestHelper.Unique("upload") + ".txt";
            // Builds a create request whose video has the given type IDs and carries one file; its
            // content is base64 text, written under the web root at FileName.
            object Body(int[] types) => new { Video = new { Title = "api", Name = name, VideoUrl = "/a.mp4", CultureID = 1, VideoTypeIDs = types }, Files = new[] { new { FileName = "/video-tests/" + file, Content = "aGk=" } } };

            var refused = await admin.SendJson(HttpMethod.Post, "/api/video/Create", Body(new[] { -1 }));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            // The first error is keyed VideoTypeID when a type ID does not exist.
            Assert.Equal("VideoTypeID", (string)(await refused.ReadJson())["errors"][0]["key"]);
            // With no WebRootPath, the relative "wwwroot" folder is checked.
            var webRoot = _host.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath ?? "wwwroot";
            // A refused create writes no file.
            Assert.False(File.Exists(Path.Combine(webRoot, "video-tests", file)));

            Assert.Equal(HttpStatusCode.OK, (await admin.SendJson(HttpMethod.Post, "/api/video/Create", Body(new[] { typeId }))).StatusCode);
            Assert.Equal("hi", File.ReadAllText(Path.Combine(webRoot, "video-tests", file)));
            // The test deletes the written file, so the web root holds no test files afterwards.
            File.Delete(Path.Combine(webRoot, "video-tests", file));
            var video = await (await admin.GetAsync($"/api/video/GetByName/{name}")).ReadJson();
            var id = (int)video["id"];
            // A video that is not yet published answers 404 to an anonymous Get.
            Assert.Equal(HttpStatusCode.NotFound, (await anonymous.GetAsync($"/api/video/Get/{id}")).StatusCode);

            Assert.Equal(HttpStatusCode.OK, (await admin.PutAsync($"/api/video/Publish/{id}", null)).StatusCode);
            // Publishing an unknown ID answers 404.
            Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsync("/api/video/Publish/-1", null)).StatusCode);
            // Once published, the video can be read anonymously, here with the culture code "en"
            // in the route.
            Assert.Equal(name, (string)(await (await anonymous.GetAsync($"/api/video/Get/en/{id}")).ReadJson())["name"]);
            Assert.Equal(HttpStatusCode.OK, (await anonymous.GetAsync($"/api/video/GetByName/en/{name}")).StatusCode);
            // A name that does not exist answers 404.
            Assert.Equal(HttpStatusCode.NotFound, (await anonymous.GetAsync($"/api/video/GetByName/{name}x")).StatusCode);

            var update = new { Video = new { ID = id, ContentID = id.ToString(), Title = "updated", Name = name, VideoUrl = "/a.mp4", CultureID = 1, IsPublish = true, VideoTypeIDs = new[] { typeId } } };
            Assert.Equal(HttpStatusCode.OK, (await admin.SendJson(HttpMethod.Put, "/api/video/Update", update)).StatusCode);
            Assert.Equal("updated", _host.GetVideo(id).Title);
            Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/api/video/Delete/{id}")).StatusCode);
            // After delete, even the admin gets 404.
            Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/api/video/Get/{id}")).StatusCode);
        }

        [Fact]
        public async Task SavingAVideoOnItsEditFormKeepsWhatTheFormDoesNotShow()
        {
            var id = await _host.AddVideo(VideoTestHelper.Unique("video"), await _host.AddVideoType(VideoTestHelper.Unique("type")));
            _host.InScope(s =>
            {
                var service = s.GetRequiredService<IVideoService>();
                var stored = service.Get(id);
                // CreateBy and the counter are set straight through the service, since the edit
                // form carries neither.
                stored.CreateBy = "ann";
                service.Update(stored);
                service.IncreaseCount(stored);
            });
            var video = _host.GetVideo(id);
            await _host.Admin().Submit($"/Video/Edit/{id}", $"/Video/Edit/{id}", ("Title", "saved"), ("ActionType", "Save"));
            var saved = _host.GetVideo(id);
            // Submitting the form with only Title changed saves the title and keeps the video
            // published.
            Assert.Equal(("saved", true), (saved.Title, saved.IsPublish));
            // PublishDate, CreateDate, CreateBy and the Counter of 1 from the one IncreaseCount
            // call all keep their stored values.
            Assert.Equal((video.PublishDate, 1, video.CreateDate, "ann"), (saved.PublishDate, saved.Counter, saved.CreateDate, saved.CreateBy));
        }

        [Fact]
        public async Task AVideoTranslationIsAddedInTheAskedCulture()
        {
            var admin = _host.Admin();
            var code = VideoTestHelper.Unique("c");
            var culture = await admin.AddCulture(code);
            var name = VideoTestHelper.Unique("video");
            var id = await _host.AddVideo(name, await _host.AddVideoType(VideoTestHelper.Unique("type")));
            // Opening Create with ContentID and CultureID prefills the form from the original
            // video in the new culture. The posted form then adds a translation instead of a new
            // video.
            var added = await admin.Submit($"/Video/Create?ContentID={id}&CultureID={culture}", "/Video/Create", ("Title", "translated"), ("ActionType", "Save"));
            var translation = _host.GetVideo(int.Parse(added.Headers.Location.ToString().Split('/').Last()));
            // The translation points to the original through ContentID, uses the new culture and
            // keeps the original Name.
            Assert.Equal((id.ToString(), culture, name), (translation.ContentID, translation.CultureID, translation.Name));
            // The API gives the translated title for that culture code under the original's ID.
            Assert.Equal("translated", (string)(await (await admin.GetAsync($"/api/video/Get/{code}/{id}")).ReadJson())["title"]);
            // The original stays in culture 1 with its own title.
            Assert.Equal((1, name + " title"), (_host.GetVideo(id).CultureID, _host.GetVideo(id).Title));
        }

        [Fact]
        public async Task AVideoTypeTranslationIsAddedInTheAskedCulture()
        {
            var admin = _host.Admin();
            var culture = await admin.AddCulture(VideoTestHelper.Unique("c"));
            var title = VideoTestHelper.Unique("type");
            var id = await _host.AddVideoType(title);
            // The same translation flow as for videos: Create with ContentID and CultureID
            // prefills the form from the original type.
            var added = await admin.Submit($"/VideoType/Create?ContentID={id}&CultureID={culture}", "/VideoType/Create", ("Title", "translated"), ("ActionType", "Save"));
            _host.InScope(s =>
            {
                var types = s.GetRequiredService<IVideoTypeService>();
                var translation = types.Get(int.Parse(added.Headers.Location.ToString().Split('/').Last()));
                Assert.Equal((id.ToString(), culture, "translated"), (translation.ContentID, translation.CultureID, translation.Title));
                // The original type keeps culture 1 and its own title.
                Assert.Equal((1, title), (types.Get(id).CultureID, types.Get(id).Title));
            });
        }

        [Fact]
        public async Task TheGalleryFormsBlankRowAddsOnlyAGivenVideo()
        {
            var admin = _host.Admin();
            var videoId = await _host.AddVideo(VideoTestHelper.Unique("video"), await _host.AddVideoType(VideoTestHelper.Unique("type")));
            // The create form's blank video row is posted empty, and the gallery is still created.
            var created = await admin.Submit("/VideoGallery/Create", "/VideoGallery/Create", ("Title", "blank"), ("ActionType", "Save"));
            var edit = created.Headers.Location.ToString();
            await admin.Submit(edit, edit, ("ActionType", "Save"));
            // Saving the edit form unchanged, with its blank row, adds no video.
            _host.InScope(s => Assert.Empty(s.GetRequiredService<IVideoGalleryService>().Get(int.Parse(edit.Split('/').Last())).Videos));
            await admin.Submit(edit, edit, ("Videos[0].Video.VideoID", videoId.ToString()), ("ActionType", "Save"));
            // Filling in the VideoID of the blank row adds exactly that one video.
            _host.InScope(s => Assert.Equal(videoId, s.GetRequiredService<IVideoGalleryService>().Get(int.Parse(edit.Split('/').Last())).Videos.Single().Video.VideoID));
        }

        [Fact]
        public async Task DetailPageWithoutAnIdGoesToAnUnnamedLatestVideoByItsId()
        {
            var admin = _host.Admin();
            var path = "/" + VideoTestHelper.Unique("d");
            var page = (string)(await (await admin.SendJson(HttpMethod.Post, "/HostAdmin/AddPage", new { Url = path, Title = "page" })).ReadJson())["id"];
            await admin.PostAsync("/HostAdmin/PublishPage/" + page, null);
            await admin.SendJson(HttpMethod.Post, "/HostAdmin/AddWidget", new { AssemblyName = "ALDAVAN.Video", ViewModelTypeName = "ALDAVAN.Video.Models.VideoDetailWidget",
                ServiceTypeName = "ALDAVAN.Video.Service.VideoDetailWidgetService", PageId = page, ZoneId = "main", PartialView = "Widget.VideoDetail" });
            // An empty name makes the detail URL use the ID.
            var id = await _host.AddVideo("", await _host.AddVideoType(VideoTestHelper.Unique("type")));

            var latest = await _host.Anonymous().GetAsync(path);
            // The page has no video ID in its path, so the detail widget redirects to the latest
            // video.
            Assert.Equal(HttpStatusCode.Redirect, latest.StatusCode);
            Assert.Equal($"{path}/post-{id}.html", latest.Headers.Location.ToString());
            // The title is the empty name plus " title", so the heading shows " title".
            Assert.Contains("<h1> title</h1>", await _host.Anonymous().GetStringAsync(latest.Headers.Location.ToString()));
        }

        [Fact]
        public void VideoTypeApiServiceChecksTheParent()
        {
            _host.InScope(s =>
            {
                var api = s.GetRequiredService<IVideoTypeApiService>();
                var name = VideoTestHelper.Unique("type");
                // A ParentID of -1 points to no type, so the create is refused with a single
                // "Parent is not exist" error.
                var orphan = api.Create(new VideoType { Title = name, Name = name, ParentID = -1, CultureID = 1 });
                Assert.Equal("Parent is not exist", orphan.Errors.Single().Message);
                var parent = new VideoType { Title = name, Name = name, CultureID = 1 };
                // A successful Create sets parent.ID, which the child then uses.
                Assert.False(api.Create(parent).HasError);
                var child = new VideoType { Title = name + "c", Name = name + "c", ParentID = parent.ID, CultureID = 1 };
                Assert.False(api.Create(child).HasError);
                child.ParentID = -1;
                // Changing the parent to one that does not exist fails the update.
                Assert.True(api.Update(child).HasError);
                // The stored child still has its first parent after the failed update.
                Assert.Equal(parent.ID, api.GetByName(name + "c", 1).ParentID);
                Assert.Equal(name, api.Get(parent.ID, 1).Name);
                api.Delete(child.ID);
                // After Delete, Get by ID and culture returns null.
                Assert.Null(api.Get(child.ID, 1));
            });
        }
    }
}
