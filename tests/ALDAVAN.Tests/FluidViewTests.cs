/*
 * Renders the Fluid plugin's views under two extra hosts that write a theme to disk before
 * starting, one with the Liquid view engine switched on and one with it off. The shared host is
 * used for view paths, online widget templates, the widget schema audit and content-list links.
 * LiquidThemeHost writes the theme files, then roots both the Fluid file provider and Razor
 * runtime compilation at the same site folder; RazorThemeHost only flips the switch. The two theme
 * hosts belong to one collection with parallelization disabled, so their tests run one at a time.
 * Widget tests drive the host's admin API with JSON bodies and read the results back through
 * scoped services.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ALDAVAN.Fluid;
using ALDAVAN.Fluid.Models;
using ALDAVAN.Fluid.Service;
using ALDAVAN.Fluid.ViewEngine;
using ALDAVAN.Widget;
using Easy.RepositoryPattern;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor.RuntimeCompilation;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ALDAVAN.Tests
{
    /// <summary>
    /// The WebHost with the current theme's views in a temporary folder, the Liquid view engine on.
    /// </summary>
    public class LiquidThemeHost : HostFixture
    {
        /// <summary>
        /// Passed to the host as the setting "True" or "False" through ToString below; the Razor
        /// host overrides it.
        /// </summary>
        protected virtual bool FluidViewEngine => true;
        public string SiteRoot => Path.Combine(Folder, "site");

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            base.ConfigureWebHost(builder);
            var views = Path.Combine(SiteRoot, "wwwroot", "themes", "Default", "Views");
            // Lists the type titles and reads the controller name from route data, so the test can
            // tell this view rendered rather than the plugin's Razor one.
            Write(Path.Combine(views, "ContentType", "Index.liquid"), "Liquid types:{% for type in Model %} [{{ type.Title }}]{% endfor %} of {{ ViewContext.RouteData.controller }}");
            // An unclosed if block, used to show that a broken theme view still answers, with its
            // parse error in the page.
            Write(Path.Combine(views, "ContentTemplate", "Index.liquid"), "{% if Model %}never closed");
            // Prints True only when the theme view gets EasyRazorPage<dynamic> as its base page
            // type, showing the theme imports apply to a view outside the plugin.
            Write(Path.Combine(views, "ContentGroup", "Index.cshtml"), "<p>Theme groups: @(this is EasyRazorPage<dynamic>) @Model.Count</p>");
            // Kept at the site root, outside Views, and rendered directly by
            // LiquidViewsSeeTheFirstPaginationOfTheModelAndTheModelState.
            Write(Path.Combine(SiteRoot, "Paged.liquid"), "page {{ Pagin.PageIndex }} of {{ Pagin.PageCount }} ({{ Pagin.RecordCount }}) {{ ModelState.Title }}");
            builder.UseSetting("ViewEngineOptions:FluidViewEngine", FluidViewEngine.ToString());
            builder.ConfigureTestServices(services =>
            {
                // Both engines look in SiteRoot. The Liquid engine finds the .liquid files there,
                // and Razor compiles the .cshtml theme view from there at runtime.
                services.Configure<FluidViewEngineOptions>(options => options.FileProvider = new PhysicalFileProvider(SiteRoot));
#pragma warning disable ASPDEPR003 // runtime compilation is how the WebHost compiles theme views
                services.Configure<MvcRazorRuntimeCompilationOptions>(options => options.FileProviders.Add(new PhysicalFileProvider(SiteRoot)));
#pragma warning restore ASPDEPR003
            });
        }

        private static void Write(string path, string text)
        {
            // Creates the missing folders first, since WriteAllText does not.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }

    /// <summary>The same theme views with the Liquid view engine off.</summary>
    public class RazorThemeHost : LiquidThemeHost
    {
        protected override bool FluidViewEngine => false;
    }

    /// <summary>
    /// Each fixture is built once for the collection. Disabling parallelization keeps the tests of
    /// the two hosts from running at the same time.
    /// </summary>
    [CollectionDefinition("fluid-themes", DisableParallelization = true)]
    public class FluidThemeCollection : ICollectionFixture<LiquidThemeHost>, ICollectionFixture<RazorThemeHost>
    {
    }

    /// <summary>Theme views in Liquid and Razor.</summary>
    [Collection("fluid-themes")]
    public class FluidThemeViewTests
    {
        private readonly LiquidThemeHost _liquid;
        private readonly RazorThemeHost _razor;

        public FluidThemeViewTests(LiquidThemeHost liquid, RazorThemeHost razor)
        {
            _liquid = liquid;
            _razor = razor;
        }

        [Fact]
        public async Task ThemeLiquidViewsRenderOnlyWithTheSwitchOn()
        {
            await _liquid.Admin().PostAsync("/ContentType/Create", FluidTests.Form("Title", "Liquid type", "ContentSchema", "{}", "ActionType", "Save"));
            // Equal rather than Contains: the page is only the theme template's output, with just
            // the type this test added on this host.
            Assert.Equal("Liquid types: [Liquid type] of ContentType", await _liquid.Admin().GetStringAsync("/ContentType"));
            // The broken theme view's answer contains the parse error naming the missing endif.
            Assert.Contains("{% endif %}", await _liquid.Admin().GetStringAsync("/ContentTemplate"));

            // With the switch off, the .liquid file is ignored and the plugin's own Razor view
            // renders.
            Assert.Contains("<h1>ContentType</h1>", await _razor.Admin().GetStringAsync("/ContentType"));
        }

        [Fact]
        public async Task ThemeRazorViewsOverrideThePluginsViewsWithTheThemeImports()
        {
            // The theme's .cshtml wins under both hosts. 0 is the group count on a host where no
            // test adds groups.
            Assert.Contains("<p>Theme groups: True 0</p>", await _razor.Admin().GetStringAsync("/ContentGroup"));
            Assert.Contains("<p>Theme groups: True 0</p>", await _liquid.Admin().GetStringAsync("/ContentGroup"));
        }

        [Fact]
        public async Task PublishedPagesShowTheirWidgetsWithTheSwitchOn()
        {
            var admin = _liquid.Admin();
            // AddPage answers JSON with the new page's "id", which PublishPage and the widget's
            // PageId need.
            var pageId = (string)JObject.Parse(await (await admin.PostAsync("/HostAdmin/AddPage", new StringContent("{\"Url\":\"/find\"}", Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync())["id"];
            await admin.PostAsync($"/HostAdmin/PublishPage/{pageId}", null);
            var widget = new { ViewModelTypeName = typeof(Search.Models.SearchWidget).FullName, ServiceTypeName = typeof(Search.Service.SearchWidgetService).FullName, AssemblyName = "ALDAVAN.Search", PageId = pageId, PartialView = "Widget.Search" };
            await admin.PostAsync("/HostAdmin/AddWidget", new StringContent(JsonConvert.SerializeObject(widget), Encoding.UTF8, "application/json"));

            // An anonymous request to the published page shows the search widget's form, so
            // widgets render with the Liquid engine on.
            Assert.Contains("<form method=\"get\" action=\"/SiteSearch/Search\">", await _liquid.Anonymous().GetStringAsync("/find"));
        }

        [Fact]
        public async Task LiquidViewsSeeTheFirstPaginationOfTheModelAndTheModelState()
        {
            using (var scope = _liquid.Services.CreateScope())
            {
                var services = scope.ServiceProvider;
                var http = new DefaultHttpContext { RequestServices = services };
                // No request runs here, so the accessor is pointed at the hand-made context as
                // well as RequestServices.
                services.GetRequiredService<IHttpContextAccessor>().HttpContext = http;
                var rendering = services.GetRequiredService<IFluidRendering>();
                var viewData = new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary())
                {
                    Model = new { None = (Pagination)null, Page = new Pagination { PageIndex = 2, PageSize = 10, RecordCount = 25 }, Other = new Pagination() }
                };
                var actionContext = new ActionContext(http, new RouteData(), new ActionDescriptor(), viewData.ModelState);
                // The view prints ModelState.Title as this error message.
                actionContext.ModelState.AddModelError("Title", "Title is required");
                // The output goes to TextWriter.Null because RenderAsync returns the rendered
                // text.
                var context = new Microsoft.AspNetCore.Mvc.Rendering.ViewContext(actionContext,
                    new FluidView("/Paged.liquid", rendering), viewData, services.GetRequiredService<ITempDataDictionaryFactory>().GetTempData(http), TextWriter.Null, new HtmlHelperOptions());
                Assert.Equal("page 2 of 3 (25) Title is required", await rendering.RenderAsync("/Paged.liquid", context));
            }
        }
    }

    /// <summary>View locations, widget templates online, the widget schema audit and content list links.</summary>
    [Collection("host")]
    public class FluidViewTests
    {
        private readonly HostFixture _host;
        public FluidViewTests(HostFixture host) => _host = host;

        private TResult Use<TService, TResult>(Func<TService, TResult> use) => FluidTests.Use(_host, use);

        /// <summary>
        /// Sends body as JSON and parses the answer as a JSON object, so an HTML or empty answer
        /// throws here.
        /// </summary>
        private static async Task<JObject> PostJson(HttpClient client, string url, object body)
        {
            var response = await client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        private async Task<string> AddPublishedPage(HttpClient admin, string url)
        {
            // The page is published so that anonymous requests to its URL render it.
            var pageId = (string)(await PostJson(admin, "/HostAdmin/AddPage", new { Title = "Page " + url, Url = url }))["id"];
            await admin.PostAsync($"/HostAdmin/PublishPage/{pageId}", null);
            return pageId;
        }

        /// <summary>
        /// Has the shape AddWidget and UpdateWidget bind. The type and assembly names tie the part
        /// to ExtendableWidgetService, and PropertySchema is the JSON the audit compares.
        /// </summary>
        private static object ExtendableWidget(string id, string pageId, string schema) => new
        {
            ID = id,
            PageId = pageId,
            ZoneId = "main",
            Title = "Extendable",
            PartialView = "Widget.Extendable",
            PropertySchema = schema,
            ViewModelTypeName = typeof(ExtendableWidget).FullName,
            ServiceTypeName = typeof(ExtendableWidgetService).FullName,
            AssemblyName = typeof(ExtendableWidget).Assembly.GetName().Name
        };

        private string PartialViewOf(string widgetId) => Use<IWidgetBasePartService, WidgetBasePart>(s => s.Get(widgetId)).PartialView;

        [Fact]
        public void ThemeLocationFormatsCoverTheThemeTheAreaTheControllerAndForLiquidTheSharedFolder()
        {
            var formats = Use<IThemeViewLocationFormatService, string[]>(s => s.GetViewLocationFormats(".liquid").ToArray());
            // Following the MVC placeholders ({0} view, {1} controller, {2} area), Liquid gets the
            // theme root, then area/controller, then controller, then the shared theme's Views
            // folder.
            Assert.Equal(new[] { "Default/Views/{0}", "Default/Views/{2}/{1}/{0}", "Default/Views/{1}/{0}", "Shared/Views/{0}" }.Select(m => $"/wwwroot/themes/{m}.liquid"), formats);
            // Razor gets three formats: the Liquid list without the shared-theme entry.
            Assert.Equal(3, Use<IThemeViewLocationFormatService, int>(s => s.GetViewLocationFormats(".cshtml").Count()));
        }

        [Fact]
        public void LiquidPathsResolveAgainstTheExecutingView()
        {
            var engine = (FluidViewEngine)_host.Services.GetRequiredService<IFluidViewEngine>();
            // A bare relative name is resolved in the executing view's folder.
            Assert.Equal("/Views/Page/_Part.liquid", engine.GetAbsolutePath("/Views/Page/Index.liquid", "_Part.liquid"));
            // "~/" is made app-relative without a leading slash.
            Assert.Equal("Views/Part.liquid", engine.GetAbsolutePath("/Views/Page/Index.liquid", "~/Views/Part.liquid"));
            // With no executing view, the name is resolved from the root.
            Assert.Equal("/_Part.liquid", engine.GetAbsolutePath(null, "_Part.liquid"));
            // A name without the .liquid extension is left as given, and the next asserts show
            // GetView then fails.
            Assert.Equal("Part", engine.GetAbsolutePath("/Views/Page/Index.liquid", "Part"));
            Assert.Equal("/Views/Page/_Part.liquid", ((FluidView)engine.GetView("/Views/Page/Index.liquid", "_Part.liquid", false).View).Path);
            Assert.False(engine.GetView("/Views/Page/Index.liquid", "Part", false).Success);
            // A .cshtml path is not served by this engine.
            Assert.False(engine.GetView(null, "~/Views/Page/Index.cshtml", true).Success);
        }

        [Fact]
        public async Task WidgetTemplatesAreEditedOnlineAndReset()
        {
            var admin = _host.Admin();
            var pageId = await AddPublishedPage(admin, "/online-template");
            var widgetId = Guid.NewGuid().ToString("N");
            await PostJson(admin, "/HostAdmin/AddWidget", ExtendableWidget(widgetId, pageId, "{}"));
            var folder = Path.Combine(PluginBase.GetPath<FluidPlug>(), "Liquid");
            Directory.CreateDirectory(folder);
            // The default template for the widget's view, which EditOnline offers while the widget
            // has no template of its own.
            File.WriteAllText(Path.Combine(folder, "Widget.Extendable.liquid"), "default {{ Model.Title }}");

            Assert.Contains("default {{ Model.Title }}", await admin.GetStringAsync($"/ContentTemplate/EditOnline?widgetId={widgetId}"));

            // Invalid Liquid is answered with JSON errors keyed "Template", and the part keeps its
            // view.
            var refused = JObject.Parse(await (await admin.PostAsync("/ContentTemplate/EditOnline", FluidTests.Form("widgetId", widgetId, "Title", "Online", "Template", "{% if x %}"))).Content.ReadAsStringAsync());
            Assert.Equal("Template", (string)refused["errors"][0]["key"]);
            Assert.Equal("Widget.Extendable", PartialViewOf(widgetId));

            // A valid template is stored. The part moves to "FluidView-{id}", and the public page
            // renders the widget's Title through it.
            var saved = JObject.Parse(await (await admin.PostAsync("/ContentTemplate/EditOnline", FluidTests.Form("widgetId", widgetId, "Title", "Online", "Template", "<em>Liquid {{ Model.Title }}</em>"))).Content.ReadAsStringAsync());
            Assert.Empty(saved["errors"]);
            Assert.StartsWith("FluidView-", PartialViewOf(widgetId));
            Assert.Contains("<em>Liquid Extendable</em>", await _host.Anonymous().GetStringAsync("/online-template"));

            // Reset answers "true" and returns the part to the view it had before.
            Assert.Equal("true", await admin.GetStringAsync($"/ContentTemplate/ResetTemplate?widgetId={widgetId}"));
            Assert.Equal("Widget.Extendable", PartialViewOf(widgetId));
        }

        private async Task<JArray> UpdateAndReadAudit(HttpClient admin, string widgetId, string pageId, string schema)
        {
            // Posts the update, then reads the widget's audit entries as a JSON array.
            await PostJson(admin, "/HostAdmin/UpdateWidget", ExtendableWidget(widgetId, pageId, schema));
            return JArray.Parse(await admin.GetStringAsync($"/HostAdmin/AuditTrail?entityId={widgetId}"));
        }

        [Fact]
        public async Task ChangingAnExtendableWidgetsSchemaWritesOneAuditEntry()
        {
            var admin = _host.Admin();
            var widgetId = Guid.NewGuid().ToString("N");
            await PostJson(admin, "/HostAdmin/AddWidget", ExtendableWidget(widgetId, "audit-page", "{\"Name\":{\"DisplayName\":\"Name\",\"FieldType\":\"TextBox\"}}"));
            const string changed = "{\"Name\":{\"DisplayName\":\"Name\",\"FieldType\":\"TextArea\"}}";

            // Changing one field's type writes one entry, labelled with the field's display name
            // and the changed attribute.
            var entries = await UpdateAndReadAudit(admin, widgetId, "audit-page", changed);
            Assert.Single(entries);
            Assert.Equal("Name (field_type)", (string)entries[0]["changes"][0]["fieldDisplayName"]);
            // Posting the same schema again adds no entry, so the count stays one.
            Assert.Single(await UpdateAndReadAudit(admin, widgetId, "audit-page", changed));
        }

        [Fact]
        public async Task SchemaAuditListsAddedDeletedAndChangedFieldsOptionsAndChildren()
        {
            var admin = _host.Admin();
            var widgetId = Guid.NewGuid().ToString("N");
            var before = new
            {
                Name = new { DisplayName = "Name", FieldType = "TextBox", IsRequired = false },
                Old = new { DisplayName = "Old field", FieldType = "TextBox" },
                Color = new { DisplayName = "Color", FieldType = "Dropdown", FieldOptions = new[] { new { DisplayText = "Red", Value = "1" }, new { DisplayText = "Blue", Value = "2" }, new { DisplayText = "Pink", Value = "4" } } },
                Items = new { DisplayName = "Items", FieldType = "List", Children = new[] { new { Text = new { DisplayName = "Text", FieldType = "TextBox" } } } }
            };
            var after = new
            {
                Name = new { DisplayName = "Full name", FieldType = "TextArea", IsRequired = true },
                Color = new { DisplayName = "Color", FieldType = "Dropdown", FieldOptions = new[] { new { DisplayText = "Red", Value = "1" }, new { DisplayText = "Navy", Value = "2" }, new { DisplayText = "Green", Value = "3" } } },
                Items = new { DisplayName = "Items", FieldType = "List", Children = new[] { new { Text = new { DisplayName = "Text", FieldType = "TextArea" } } } },
                New = new { DisplayName = "New field", FieldType = "TextBox" }
            };
            await PostJson(admin, "/HostAdmin/AddWidget", ExtendableWidget(widgetId, "audit-page", JsonConvert.SerializeObject(before)));

            // Name changes three attributes, Old is removed, options of Color change, a child of
            // Items changes type, and New is added.
            var changes = (await UpdateAndReadAudit(admin, widgetId, "audit-page", JsonConvert.SerializeObject(after))).Single()["changes"];
            // Each line is "name changeType old>new". Change types seen here are 1 for added, 2
            // for deleted and 3 for changed. Options are matched by Value: 3 is added, Pink=4 is
            // removed, and Value 2 changes text Blue>Navy. The unchanged Red=1 is not listed. A
            // child is named by its path, as Items.Text.
            Assert.Equal(new[]
            {
                "Name (field_type) 3 TextBox>TextArea", "Name (display_name) 3 Name>Full name", "Name (required_field) 3 False>True",
                "Old field 2 Old field>", "Color (field_options) 1 >Green=3", "Color (field_options) 2 Pink=4>", "Color (field_options) 3 Blue=2>Navy=2",
                "Items.Text (field_type) 3 TextBox>TextArea", "New field 1 >New field"
            }, changes.Select(m => $"{m["fieldDisplayName"]} {m["changeType"]} {m["oldValue"]}>{m["newValue"]}"));
            // Sequence numbers run from 0 to 8 in the order of the list above.
            Assert.Equal(Enumerable.Range(0, 9), changes.Select(m => (int)m["sequence"]));
        }

        [Fact]
        public async Task ContentListDetailLinksFollowAMovedPage()
        {
            var ids = Enumerable.Range(0, 4).Select(i => Guid.NewGuid().ToString("N")).ToArray();
            var urls = new[] { "~/catalog", "~/catalog/detail", "~/catalogue", "~/other" };
            // Four records stored directly with distinct detail URLs. The lambda returns null only
            // because Use needs a result.
            Use<IFluidContentListWidgetDataService, object>(s =>
            {
                s.AddRange(ids.Select((id, i) => new FluidContentListWidgetData { ID = id, DetailPageUrl = urls[i] }).ToArray());
                return null;
            });
            var admin = _host.Admin();
            var pageId = await AddPublishedPage(admin, "/catalog");

            // Moving /catalog to /shop rewrites "~/catalog" and "~/catalog/detail". "~/catalogue",
            // which only shares the text prefix, and "~/other" are untouched.
            await admin.PostAsync($"/HostAdmin/MovePage/{pageId}?url=/shop", null);
            Assert.Equal(new[] { "~/shop", "~/shop/detail", "~/catalogue", "~/other" }, ids.Select(id => Use<IFluidContentListWidgetDataService, string>(s => s.Get(id).DetailPageUrl)));
        }
    }
}
