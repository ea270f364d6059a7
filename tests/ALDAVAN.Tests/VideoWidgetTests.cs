/*
 * Integration tests that drive the hosted site over HTTP to check the video widgets end to end. An
 * admin client creates pages and widgets through the HostAdmin endpoints, and the host fixture
 * seeds video types and videos. An anonymous client then fetches the public pages, and the
 * assertions read the returned HTML, status codes, redirects and each video's stored counter. A
 * few tests resolve services inside a host scope to call the URL and widget services directly.
 * Every name goes through VideoTestHelper.Unique, so tests that share the host collection cannot
 * collide on paths or video names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ALDAVAN.MultiLanguage;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.Service;
using ALDAVAN.Widget;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ALDAVAN.Tests
{
    /// <summary>
    /// Runs in the shared "host" collection, so all tests use one HostFixture and its database and
    /// must not depend on a clean state.
    /// </summary>
    [Collection("host")]
    public class VideoWidgetTests
    {
        private readonly HostFixture _host;
        private readonly HttpClient _admin;
        public VideoWidgetTests(HostFixture host)
        {
            _host = host;
            _admin = host.Admin();
        }

        /// <summary>
        /// Creates a page at the given URL and publishes it, because the anonymous client can only
        /// render published pages. Returns the new page id that AddWidget needs.
        /// </summary>
        private async Task<string> AddPage(string url)
        {
            var page = await (await _admin.SendJson(HttpMethod.Post, "/HostAdmin/AddPage", new { Url = url, Title = "page " + url })).ReadJson();
            await _admin.PostAsync("/HostAdmin/PublishPage/" + (string)page["id"], null);
            return (string)page["id"];
        }

        /// <summary>Adds a widget of the given model type (its service and view follow the names).</summary>
        private async Task<string> AddWidget(string type, string pageId, object fields)
        {
            // The caller's fields become the widget's model properties, and the plumbing fields
            // are added on top. For example, type "VideoDetailWidget" gives service
            // "ALDAVAN.Video.Service.VideoDetailWidgetService" and partial view
            // "Widget.VideoDetail", which is the value the template-reset test expects back.
            var json = JObject.FromObject(fields);
            json["AssemblyName"] = "ALDAVAN.Video";
            json["ViewModelTypeName"] = "ALDAVAN.Video.Models." + type;
            json["ServiceTypeName"] = "ALDAVAN.Video.Service." + type + "Service";
            json["PageId"] = pageId;
            // Every widget goes into the "main" zone, so several widgets added to one page all
            // render in the same response.
            json["ZoneId"] = "main";
            json["PartialView"] = "Widget." + type.Replace("Widget", "");
            return (string)(await (await _admin.SendJson(HttpMethod.Post, "/HostAdmin/AddWidget", json)).ReadJson())["id"];
        }

        [Fact]
        public async Task DetailWidgetRedirectsShowsCountsAndRefuses()
        {
            var typeId = await _host.AddVideoType(VideoTestHelper.Unique("type"));
            var path = "/" + VideoTestHelper.Unique("d");
            await AddWidget("VideoDetailWidget", await AddPage(path), new { });
            // The hidden video is added with "Save" and the inactive one with status "2"; later
            // the test expects both to give 404.
            var hidden = await _host.AddVideo(VideoTestHelper.Unique("hidden"), typeId, "Save");
            var inactive = await _host.AddVideo(VideoTestHelper.Unique("inactive"), typeId, status: "2");
            var names = new List<string>();
            var ids = new List<int>();
            // The three visible videos are added in order, so names[2] is the newest and names[1]
            // has a neighbour on each side.
            for (int i = 0; i < 3; i++)
            {
                names.Add(VideoTestHelper.Unique("v" + i));
                ids.Add(await _host.AddVideo(names[i], typeId));
            }
            var anonymous = _host.Anonymous();

            // A post-{id} URL must answer 301 with the name-based URL, so each video has one
            // canonical address.
            var post = await anonymous.GetAsync($"{path}/post-{ids[1]}.html");
            Assert.Equal(HttpStatusCode.MovedPermanently, post.StatusCode);
            Assert.Equal($"{path}/{names[1]}.html", post.Headers.Location.ToString());
            // Reads the counter before the view. A null counter counts as 0, so the check below is
            // counter + 1 after exactly one page view.
            var counter = _host.GetVideo(ids[1]).Counter ?? 0;
            var html = await anonymous.GetStringAsync($"{path}/{names[1]}.html");
            Assert.Contains($"<title>{names[1]} title</title>", html);
            Assert.Contains($"content=\"{names[1]} keys\"", html);
            Assert.Contains($"content=\"{names[1]} text\"", html);
            // The detail page for names[1] must link to both neighbours, names[0] and names[2].
            Assert.Contains($"href=\"{path}/{names[0]}.html\"", html);
            Assert.Contains($"href=\"{path}/{names[2]}.html\"", html);
            // The 301 redirect above did not raise the counter, because only one increment is
            // expected in total.
            Assert.Equal(counter + 1, _host.GetVideo(ids[1]).Counter);

            Assert.Equal(HttpStatusCode.NotFound, (await anonymous.GetAsync($"{path}/post-{hidden}.html")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await anonymous.GetAsync($"{path}/post-{inactive}.html")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await anonymous.GetAsync($"{path}/nothing-by-this-name.html")).StatusCode);
            // The bare page path answers with a temporary 302 to the newest video, names[2], not a
            // permanent redirect.
            var latest = await anonymous.GetAsync(path);
            Assert.Equal(HttpStatusCode.Redirect, latest.StatusCode);
            Assert.Equal($"{path}/{names[2]}.html", latest.Headers.Location.ToString());
            // In design view the same path renders the newest video directly instead of
            // redirecting.
            Assert.Contains($"<title>{names[2]} title</title>", await anonymous.GetStringAsync(path + "?ViewType=design"));
        }

        [Fact]
        public void DetailWidgetWithoutAnyVideoIsNotFound()
        {
            _host.InScope(s =>
            {
                // Culture id int.MaxValue is assumed to match no video, so the service finds
                // nothing to show.
                s.GetRequiredService<CMSApplicationContext>().CurrentCulture = new Culture { CultureID = int.MaxValue };
                var service = ActivatorUtilities.CreateInstance<VideoDetailWidgetService>(s);
                var httpContext = new DefaultHttpContext();
                var routeData = new RouteData();
                routeData.Values["path"] = "/nowhere";
                var context = new WidgetDisplayContext { Widget = new VideoDetailWidget(), ActionContext = new ActionContext(httpContext, routeData, new ActionDescriptor()) };
                // On a miss, Display returns null and leaves a NotFoundResult in HttpContext.Items
                // under WidgetResultKey for the page pipeline to return.
                Assert.Null(service.Display(context));
                Assert.IsType<NotFoundResult>(httpContext.Items[Extensions.ActionContextExtend.WidgetResultKey]);
            });
        }

        [Fact]
        public async Task SpecialDetailWidgetShowsByIdElseByName()
        {
            var typeId = await _host.AddVideoType(VideoTestHelper.Unique("type"));
            var byId = VideoTestHelper.Unique("id");
            var byName = VideoTestHelper.Unique("name");
            var id = await _host.AddVideo(byId, typeId);
            await _host.AddVideo(byName, typeId);
            var path = "/" + VideoTestHelper.Unique("s");
            var page = await AddPage(path);
            // The first widget has both VideoId and VideoName, and it must show the video with
            // that id. The second falls back to the name, and the third names no existing video.
            await AddWidget("VideoSpecialDetailWidget", page, new { VideoId = id, VideoName = byName });
            await AddWidget("VideoSpecialDetailWidget", page, new { VideoName = byName });
            await AddWidget("VideoSpecialDetailWidget", page, new { VideoName = "no-such-video" });

            var html = await _host.Anonymous().GetStringAsync(path);
            Assert.Contains(byId + " title", html);
            Assert.Contains(byName + " title", html);
            // Counts the "video-detail" blocks by splitting, which gives one more piece than there
            // are matches. Exactly 2 means the widget with the unknown name rendered nothing.
            Assert.Equal(2, html.Split("class=\"video-detail\"").Length - 1);
            // A counter of 1 shows that only the id-based widget displayed this video.
            Assert.Equal(1, _host.GetVideo(id).Counter);
        }

        [Fact]
        public async Task OneVideoInADetailAndASpecialDetailWidgetIsCountedTwice()
        {
            var name = VideoTestHelper.Unique("both");
            var id = await _host.AddVideo(name, await _host.AddVideoType(VideoTestHelper.Unique("type")));
            var path = "/" + VideoTestHelper.Unique("f");
            var page = await AddPage(path);
            await AddWidget("VideoDetailWidget", page, new { });
            await AddWidget("VideoSpecialDetailWidget", page, new { VideoId = id });

            var html = await _host.Anonymous().GetStringAsync($"{path}/{name}.html");
            Assert.Contains("class=\"video-detail\"", html);
            Assert.Contains($"<h2>{name} title</h2>", html);
            // Each widget that displays the video raises its counter, so one request gives 2.
            Assert.Equal(2, _host.GetVideo(id).Counter);
        }

        [Fact]
        public async Task WidgetTemplatesOnlineShowOnWidgetsWithTheirOwnTable()
        {
            var name = VideoTestHelper.Unique("online");
            await _host.AddVideo(name, await _host.AddVideoType(VideoTestHelper.Unique("type")));
            var path = "/" + VideoTestHelper.Unique("o");
            var widget = await AddWidget("VideoDetailWidget", await AddPage(path), new { });
            // Reads the widget's current partial view name back from the admin API, so each
            // template switch can be checked.
            async Task<string> PartialView() => (string)(await (await _admin.GetAsync("/HostAdmin/GetWidget/" + widget)).ReadJson())["partialView"];

            // Saving an online Liquid template points the widget at a generated "FluidView-" view,
            // which then renders the template with the current video.
            await _admin.PostForm("/ContentTemplate/EditOnline", ("widgetId", widget), ("Title", "Online"), ("Template", "<em>Liquid {{ Model.Current.Title }}</em>"));
            Assert.StartsWith("FluidView-", await PartialView());
            Assert.Contains($"<em>Liquid {name} title</em>", await _host.Anonymous().GetStringAsync($"{path}/{name}.html"));

            // ResetTemplate answers the literal "true" and puts back the default view name derived
            // in AddWidget.
            Assert.Equal("true", await _admin.GetStringAsync($"/ContentTemplate/ResetTemplate?widgetId={widget}"));
            Assert.Equal("Widget.VideoDetail", await PartialView());
            Assert.DoesNotContain("<em>Liquid", await _host.Anonymous().GetStringAsync($"{path}/{name}.html"));
        }

        [Fact]
        public async Task TopListTypeAndGalleryWidgetsOnAPage()
        {
            var typeName = VideoTestHelper.Unique("type");
            var typeId = await _host.AddVideoType(typeName);
            var names = new List<string>();
            var ids = new List<int>();
            for (int i = 0; i < 3; i++)
            {
                names.Add(VideoTestHelper.Unique("v" + i));
                ids.Add(await _host.AddVideo(names[i], typeId));
            }
            var hidden = await _host.AddVideo(VideoTestHelper.Unique("hidden"), typeId, "Save");
            // The gallery lists videos in the order names[2], names[0], names[1], hidden. names[1]
            // has item status "2", and the hidden video is in the gallery but not published.
            var gallery = await _admin.PostForm("/VideoGallery/Create", ("Title", "g"), ("Status", "1"),
                ("Videos[0].Video.VideoID", ids[2].ToString()), ("Videos[0].Status", "1"), ("Videos[1].Video.VideoID", ids[0].ToString()), ("Videos[1].Status", "1"),
                ("Videos[2].Video.VideoID", ids[1].ToString()), ("Videos[2].Status", "2"), ("Videos[3].Video.VideoID", hidden.ToString()), ("Videos[3].Status", "1"), ("ActionType", "Save"));
            // The id of the new gallery is the last segment of the Location header that Create
            // redirects to.
            var galleryId = int.Parse(gallery.Headers.Location.ToString().Split('/').Last());

            var top = "/" + VideoTestHelper.Unique("top");
            var topPage = await AddPage(top);
            // With Tops = 2 and newest first, only names[2] and names[1] are expected, and
            // names[0] is left out.
            var topWidget = await AddWidget("VideoTopWidget", topPage, new { VideoTypeIDs = new[] { typeId }, Tops = 2, DetailPageUrl = "~/d", Title = "tops" });
            await AddWidget("VideoTypeWidget", topPage, new { VideoTypeIDs = new[] { typeId }, TargetPage = "~/videos" });
            await AddWidget("VideoGalleryWidget", topPage, new { VideoGalleryId = galleryId, DetailPageUrl = "~/g" });
            // Gallery id -1 matches nothing, and the widget must still render an empty list
            // instead of failing.
            await AddWidget("VideoGalleryWidget", topPage, new { VideoGalleryId = -1, DetailPageUrl = "~/missing" });
            var html = await _host.Anonymous().GetStringAsync(top);
            Assert.Contains($"href=\"/d/{names[2]}.html\"", html);
            Assert.Contains($"href=\"/d/{names[1]}.html\"", html);
            Assert.DoesNotContain($"href=\"/d/{names[0]}.html\"", html);
            Assert.Contains($"href=\"/videos?type={typeId}\">{typeName}</a>", html);
            // Gallery items keep their configured order rather than date order, so names[2] comes
            // before names[0].
            Assert.True(html.IndexOf($"/g/{names[2]}.html") < html.IndexOf($"/g/{names[0]}.html"));
            Assert.DoesNotContain($"/g/{names[1]}.html", html);
            Assert.DoesNotContain("/g/hidden", html);
            // Carriage returns are removed first so the empty-list markup compares the same on any
            // line-ending setting.
            Assert.Contains("<ul class=\"video-gallery\">\n</ul>", html.Replace("\r", ""));
            // Adding the top widget also stores its type ids in the widget-to-video-type relation.
            _host.InScope(s => Assert.Equal(new[] { typeId }, s.GetRequiredService<IWidgetVideoTypeRelationService>().GetVideoTypesByWidgetID(topWidget)));

            var list = "/" + VideoTestHelper.Unique("list");
            var listPage = await AddPage(list);
            // Page size 2 puts the two newest videos on page one and names[0] on page two, so a
            // "?p=2" link must appear.
            await AddWidget("VideoListWidget", listPage, new { VideoTypeIDs = new[] { typeId }, DetailPageUrl = "~/d", IsPageable = true, PageSize = 2 });
            await AddWidget("VideoTopWidget", listPage, new { VideoTypeIDs = new[] { typeId }, DetailPageUrl = "~/t" });
            var first = await _host.Anonymous().GetStringAsync(list);
            Assert.Contains($"/d/{names[2]}.html", first);
            Assert.DoesNotContain($"/d/{names[0]}.html", first);
            Assert.Contains("href=\"?p=2\"", first);
            // A top widget with no Tops value still reaches names[0], the third video, so its
            // default limit must be above 2.
            Assert.Contains($"/t/{names[0]}.html", first);
            var second = await _host.Anonymous().GetStringAsync(list + "?p=2");
            Assert.Contains($"/d/{names[0]}.html", second);
            Assert.DoesNotContain($"/d/{names[2]}.html", second);
        }

        [Fact]
        public async Task PublicUrlsDetailPagesAndSitemap()
        {
            var typeId = await _host.AddVideoType(VideoTestHelper.Unique("type"));
            var name = VideoTestHelper.Unique("named");
            var named = await _host.AddVideo(name, typeId);
            var path = "/" + VideoTestHelper.Unique("p");
            var listPage = await AddPage(path + "list");
            await AddPage(path);
            // Two widgets point at the same detail page, and a third has no detail page. A single
            // public URL below shows that duplicates are merged and that widgets without a detail
            // page add none.
            await AddWidget("VideoListWidget", listPage, new { VideoTypeIDs = new[] { typeId }, DetailPageUrl = "~" + path });
            await AddWidget("VideoListWidget", listPage, new { VideoTypeIDs = new[] { typeId }, DetailPageUrl = "~" + path });
            await AddWidget("VideoListWidget", listPage, new { VideoTypeIDs = new[] { typeId } });

            _host.InScope(s =>
            {
                var urls = s.GetRequiredService<IVideoUrlService>();
                var video = s.GetRequiredService<IVideoService>().Get(named);
                Assert.Equal(new[] { $"~{path}/{name}.html" }, urls.GetPublicUrl(video));
                // A blank name cannot form a name-based URL, so the URL falls back to post-{id}.
                video.Name = " ";
                Assert.Equal(new[] { $"~{path}/post-{named}.html" }, urls.GetPublicUrl(video));
                Assert.Single(urls.GetAllPublicUrls(), m => m.Video.ID == named && m.Url == $"~{path}/{name}.html");
                Assert.Contains("~" + path, urls.GetDetailPages());

                // A context with cultures enabled and CultureMode "1" makes the URL service put
                // the culture code first, giving "~/en" before the page path.
                var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["Culture:IsEnable"] = "true", ["Culture:CultureMode"] = "1" }).Build();
                var context = new CMSApplicationContext(s.GetRequiredService<IHttpContextAccessor>(), configuration, s);
                var coded = ActivatorUtilities.CreateInstance<VideoUrlService>(s, (IApplicationContextAccessor)new ApplicationContextAccessor(context));
                Assert.Equal(new[] { $"~/en{path}/{name}.html" }, coded.GetPublicUrl(named));
                Assert.Single(coded.GetAllPublicUrls(), m => m.Video.ID == named && m.Url == $"~/en{path}/{name}.html");
            });

            // The sitemap must list the list page but not the bare detail page, which only renders
            // with a video name after it.
            var sitemap = await _host.Anonymous().GetStringAsync("/sitemap.xml");
            Assert.Contains(path + "list</loc>", sitemap);
            Assert.DoesNotContain(path + "</loc>", sitemap);
        }

        [Fact]
        public async Task WidgetLinksFollowAMovedPage()
        {
            var old = "/" + VideoTestHelper.Unique("m");
            var moved = old + "new";
            var page = await AddPage(old);
            // The type id 1 and gallery id 1 only fill required fields; this test reads stored
            // widget settings and never renders the page.
            var list = await AddWidget("VideoListWidget", page, new { VideoTypeIDs = new[] { 1 }, DetailPageUrl = "~" + old });
            var other = await AddWidget("VideoListWidget", page, new { VideoTypeIDs = new[] { 1 }, DetailPageUrl = "~" + old + "x" });
            var top = await AddWidget("VideoTopWidget", page, new { VideoTypeIDs = new[] { 1 }, DetailPageUrl = "~" + old + "x", MoreLink = "~" + old + "/more" });
            var gallery = await AddWidget("VideoGalleryWidget", page, new { VideoGalleryId = 1, DetailPageUrl = "~" + old + "/sub" });
            var bareTop = await AddWidget("VideoTopWidget", page, new { VideoTypeIDs = new[] { 1 }, DetailPageUrl = "~" + old });

            // Moving the page must rewrite widget links that equal the old URL or start with it
            // followed by "/".
            Assert.Equal(HttpStatusCode.OK, (await _admin.PostAsync($"/HostAdmin/MovePage/{page}?url={moved}", null)).StatusCode);
            async Task<JToken> Widget(string id) => await (await _admin.GetAsync("/HostAdmin/GetWidget/" + id)).ReadJson();
            Assert.Equal("~" + moved, (string)(await Widget(list))["detailPageUrl"]);
            // "~old" + "x" only shares a prefix with the old URL without being under it, so it
            // must stay unchanged.
            Assert.Equal("~" + old + "x", (string)(await Widget(other))["detailPageUrl"]);
            var topWidget = await Widget(top);
            Assert.Equal("~" + old + "x", (string)topWidget["detailPageUrl"]);
            // The detail and more links of the same widget are rewritten separately: the "x"
            // detail link stays while the "/more" link moves.
            Assert.Equal("~" + moved + "/more", (string)topWidget["moreLink"]);
            Assert.Equal("~" + moved + "/sub", (string)(await Widget(gallery))["detailPageUrl"]);
            Assert.Equal("~" + moved, (string)(await Widget(bareTop))["detailPageUrl"]);
        }
    }
}
