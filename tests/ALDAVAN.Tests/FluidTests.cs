/*
 * Drives the Fluid plugin's admin pages for content groups, types and templates through the shared
 * test host over HTTP, then checks what was stored by resolving the services directly. Form builds
 * url-encoded bodies from alternating keys and values. Use opens a fresh DI scope for each lookup,
 * so every check reads what the requests committed. EditId pulls a new record's ID from the
 * redirect that a "Save" answers with. The remaining tests cover default templates read from disk,
 * content values found by URL and culture, and refusals for anonymous and view-only users. Tests
 * share the "host" collection fixture, so they tell their rows apart by distinct titles or GUIDs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using ALDAVAN.Fluid;
using ALDAVAN.Fluid.Models;
using ALDAVAN.Fluid.Service;
using ALDAVAN.Widget;
using Easy.Models;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ALDAVAN.Tests
{
    /// <summary>Fluid's content admin through the WebHost.</summary>
    [Collection("host")]
    public class FluidTests
    {
        private readonly HostFixture _host;
        public FluidTests(HostFixture host) => _host = host;

        /// <summary>
        /// Pairs are read as key, value, key, value. Form("Title", "x", "ActionType", "Save") gives
        /// the two fields Title=x and ActionType=Save. With an odd count, Length / 2 rounds down,
        /// so the last key is dropped.
        /// </summary>
        internal static FormUrlEncodedContent Form(params string[] pairs)
            => new FormUrlEncodedContent(Enumerable.Range(0, pairs.Length / 2).Select(i => new KeyValuePair<string, string>(pairs[2 * i], pairs[2 * i + 1])));

        /// <summary>
        /// The scope is disposed before the result is returned, so use must materialize what it
        /// returns (as Single() or ToArray() do). A lazy query would otherwise run against a
        /// disposed scope.
        /// </summary>
        internal static TResult Use<TService, TResult>(HostFixture host, Func<TService, TResult> use)
        {
            using (var scope = host.Services.CreateScope())
            {
                return use(scope.ServiceProvider.GetRequiredService<TService>());
            }
        }

        /// <summary>
        /// Instance shorthand bound to this class's fixture; FluidViewTests calls the static
        /// overload with its own host.
        /// </summary>
        private TResult Use<TService, TResult>(Func<TService, TResult> use) => Use(_host, use);

        /// <summary>The ID of a redirect to ".../Edit/{id}".</summary>
        private static int EditId(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            return int.Parse(response.Headers.Location.OriginalString.Split('/').Last());
        }

        [Fact]
        public async Task ContentGroupsAreListedCreatedEditedAndDeleted()
        {
            var admin = _host.Admin();
            // A successful create with ActionType "Save" redirects to the new record's Edit page,
            // which is where the ID comes from.
            var id = EditId(await admin.PostAsync("/ContentGroup/Create", Form("Title", "News group", "ActionType", "Save")));
            Assert.Contains("News group", await admin.GetStringAsync("/ContentGroup"));

            // The response is not checked; the rename is verified through the service instead.
            await admin.PostAsync("/ContentGroup/Edit", Form("ID", id.ToString(), "Title", "Sport group", "ActionType", "SaveAndClose"));
            Assert.Equal("Sport group", Use<IContentGroupService, ContentGroup>(s => s.Get(id)).Title);

            // Delete takes its ID from the route and is posted with no body.
            await admin.PostAsync($"/ContentGroup/Delete/{id}", null);
            Assert.Null(Use<IContentGroupService, ContentGroup>(s => s.Get(id)));
        }

        [Fact]
        public async Task ContentTypesStoreOnlySchemasThatParse()
        {
            var admin = _host.Admin();
            // The create form starts the schema textarea with an empty JSON object.
            Assert.Contains("{}</textarea>", await admin.GetStringAsync("/ContentType/Create"));

            const string badSchema = "{ not json";
            string error;
            // The same parser is run on the bad schema so the test knows the exact message the
            // page should show, without hard-coding it. The page renders it HTML-encoded, hence
            // the Encode below.
            ExtendPropertyCollection.Deserialize(badSchema, out error);
            var bad = await admin.PostAsync("/ContentType/Create", Form("Title", "Bad type", "ContentSchema", badSchema, "ActionType", "Save"));
            // A refused create re-renders the form with 200 instead of redirecting, and nothing is
            // stored.
            Assert.Equal(HttpStatusCode.OK, bad.StatusCode);
            Assert.Contains(HtmlEncoder.Default.Encode(error), await bad.Content.ReadAsStringAsync());
            Assert.Equal(0, Use<IContentTypeService, int>(s => s.Count(m => m.Title == "Bad type")));

            const string schema = "{\"Name\":{\"DisplayName\":\"Name\",\"FieldType\":\"TextBox\"}}";
            var id = EditId(await admin.PostAsync("/ContentType/Create", Form("Title", "Article type", "ContentSchema", schema, "ActionType", "Save")));
            Assert.Equal("TextBox", Use<IContentTypeService, ExtendPropertyCollection>(s => s.GetSchema(id))["Name"].FieldType);
            // An unknown type ID gives an empty schema collection rather than null.
            Assert.Empty(Use<IContentTypeService, ExtendPropertyCollection>(s => s.GetSchema(-1)));

            Assert.Contains("Article type", await admin.GetStringAsync($"/ContentType/Copy/{id}"));
            // The copy form still carries the source ID, yet saving creates a new record; the next
            // asserts check the ID differs and the schema text is kept exactly.
            var copyId = EditId(await admin.PostAsync($"/ContentType/Copy/{id}", Form("ID", id.ToString(), "Title", "Article type copy", "ContentSchema", schema, "ActionType", "Save")));
            Assert.NotEqual(id, copyId);
            Assert.Equal(schema, Use<IContentTypeService, ContentType>(s => s.Get(copyId)).ContentSchema);

            await admin.PostAsync($"/ContentType/Delete/{copyId}", null);
            Assert.Null(Use<IContentTypeService, ContentType>(s => s.Get(copyId)));
        }

        [Fact]
        public async Task ContentTemplatesCompileTheirLiquidBeforeTheyAreStored()
        {
            var admin = _host.Admin();
            // An unclosed if block must be refused before storing.
            var bad = await admin.PostAsync("/ContentTemplate/Create", Form("Title", "Bad template", "Template", "{% if x %}kept text", "ActionType", "Save"));
            var page = await bad.Content.ReadAsStringAsync();
            Assert.Contains("kept text", page);
            // The search starts at the validation message, so the match can't come from the typed
            // template, which has no endif. If the marker were missing, IndexOf gives -1 and
            // Substring throws.
            Assert.Contains("{% endif %}", WebUtility.HtmlDecode(page.Substring(page.IndexOf("field-validation-error"))));
            Assert.Equal(0, Use<IContentTemplateService, int>(s => s.Count(m => m.Title == "Bad template")));

            var closed = await admin.PostAsync("/ContentTemplate/Create", Form("Title", "Good template", "Template", "<b>{{ Model.Title }}</b>", "ActionType", "SaveAndClose"));
            // SaveAndClose redirects to the list, not to Edit. The ID is therefore found by title,
            // and Single fails if another test stored the same title.
            Assert.Equal("/ContentTemplate", closed.Headers.Location.OriginalString);
            var id = Use<IContentTemplateService, ContentTemplate>(s => s.Get(m => m.Title == "Good template").Single()).ID;

            // Saving an edit redirects back to the same record's Edit page.
            Assert.Equal(id, EditId(await admin.PostAsync("/ContentTemplate/Edit", Form("ID", id.ToString(), "Title", "Good template", "Template", "<i>{{ Model.Title }}</i>", "ActionType", "Save"))));
            // An unterminated output tag is refused with 200, and the last valid template stays
            // stored.
            var badEdit = await admin.PostAsync("/ContentTemplate/Edit", Form("ID", id.ToString(), "Title", "Good template", "Template", "{{ Model.Title ", "ActionType", "Save"));
            Assert.Equal(HttpStatusCode.OK, badEdit.StatusCode);
            Assert.Equal("<i>{{ Model.Title }}</i>", Use<IContentTemplateService, ContentTemplate>(s => s.Get(id)).Template);

            var copyId = EditId(await admin.PostAsync($"/ContentTemplate/Copy/{id}", Form("ID", id.ToString(), "Title", "Copied template", "Template", "copy", "ActionType", "Save")));
            Assert.NotEqual(id, copyId);
        }

        [Fact]
        public async Task ATemplateThatAWidgetUsesCannotBeDeleted()
        {
            var template = new ContentTemplate { Title = "Used template", Template = "used" };
            // template.ID is read after Add, so Add must set the key on the passed object.
            Use<IContentTemplateService, object>(s => s.Add(template));
            // A widget part whose PartialView is "FluidView-" plus a template ID counts as using
            // that template.
            var part = new WidgetBasePart { ID = Guid.NewGuid().ToString("N"), Title = "User", PartialView = "FluidView-" + template.ID };
            Use<IWidgetBasePartService, object>(s => s.Add(part));

            // The refusal comes back as a page whose body holds the message, and the template
            // stays in place.
            var refused = await (await _host.Admin().PostAsync($"/ContentTemplate/Delete/{template.ID}", null)).Content.ReadAsStringAsync();
            Assert.Contains("The template is being used, could not delete", refused);
            Assert.NotNull(Use<IContentTemplateService, ContentTemplate>(s => s.Get(template.ID)));

            // Once the part points at another view, nothing uses the template and the same delete
            // goes through.
            part.PartialView = "Widget.Own";
            Use<IWidgetBasePartService, object>(s => s.Update(part));
            await _host.Admin().PostAsync($"/ContentTemplate/Delete/{template.ID}", null);
            Assert.Null(Use<IContentTemplateService, ContentTemplate>(s => s.Get(template.ID)));
        }

        [Fact]
        public async Task ATemplateKeepsApplyToOnItsFormsSoTheResetGivesTheWidgetItsView()
        {
            var admin = _host.Admin();
            var part = new WidgetBasePart { ID = Guid.NewGuid().ToString("N"), Title = "Own", PartialView = "Widget.Own" };
            Use<IWidgetBasePartService, object>(s => s.Add(part));
            await admin.Submit($"/ContentTemplate/EditOnline?widgetId={part.ID}", "/ContentTemplate/EditOnline", ("Template", "online"));
            // EditOnline stores a template for the widget and points the part at it. "FluidView-7"
            // would give 7 here.
            var id = int.Parse(Use<IWidgetBasePartService, WidgetBasePart>(s => s.Get(part.ID)).PartialView.Split('-').Last());

            EditId(await admin.Submit($"/ContentTemplate/Edit/{id}", "/ContentTemplate/Edit", ("Template", "edited"), ("ActionType", "Save")));
            var copyId = EditId(await admin.Submit($"/ContentTemplate/Copy/{id}", $"/ContentTemplate/Copy/{id}", ("Title", "copied"), ("ActionType", "Save")));
            // ApplyTo ("Widget.Own", the part's view before the online edit) survives both the
            // edit form and the copy form.
            Assert.Equal("Widget.Own", Use<IContentTemplateService, ContentTemplate>(s => s.Get(copyId)).ApplyTo);
            // ResetTemplate answers the text "true" and puts the part's own view back.
            Assert.Equal("true", await admin.GetStringAsync($"/ContentTemplate/ResetTemplate?widgetId={part.ID}"));
            Assert.Equal("Widget.Own", Use<IWidgetBasePartService, WidgetBasePart>(s => s.Get(part.ID)).PartialView);
        }

        [Fact]
        public void DefaultTemplatesAreReadFromThePluginFolder()
        {
            // GetDefaultTemplate reads "{name}.liquid" from the plugin's Liquid folder. The folder
            // is created here because it may not exist in the test output.
            var folder = Path.Combine(PluginBase.GetPath<FluidPlug>(), "Liquid");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Widget.Default.liquid"), "<p>{{ Model.Title }}</p>");
            Assert.Equal("<p>{{ Model.Title }}</p>", Use<IContentTemplateService, string>(s => s.GetDefaultTemplate("Widget.Default")));
            // A name with no file gives an empty string, not null.
            Assert.Equal(string.Empty, Use<IContentTemplateService, string>(s => s.GetDefaultTemplate("Widget.None")));
        }

        [Fact]
        public void ContentValuesKeepTheirPropertiesAndAreFoundByUrlInTheirCulture()
        {
            // One scope for the whole test, so the same service and tracked entities are used for
            // add, update and lookup.
            using (var scope = _host.Services.CreateScope())
            {
                var service = scope.ServiceProvider.GetRequiredService<IContentValueService>();
                var value = new ContentValue { Title = "Entry", Url = "~/entries/one", CultureID = 1, Properties = new ExtendPropertyCollection { ["Name"] = new ExtendProperty { DisplayName = "Name", Value = "First" } } };
                Assert.False(service.Add(value).HasError);
                // Content holds the stored form of Properties, so the property value shows up in
                // it.
                Assert.Contains("First", service.Get(value.ID).Content);

                value.Properties["Name"].Value = "Second";
                service.Update(value);
                var other = new ContentValue { Title = "Entry", Url = "~/entries/one", CultureID = 2, Properties = new ExtendPropertyCollection() };
                service.Add(other);

                // The same URL is stored for cultures 1 and 2. GetByUrl picks the row of the asked
                // culture, and culture 3 with no row gives null.
                Assert.Contains("Second", service.GetByUrl("~/entries/one", 1).Content);
                Assert.Equal(other.ID, service.GetByUrl("~/entries/one", 2).ID);
                Assert.Null(service.GetByUrl("~/entries/one", 3));
            }
        }

        [Fact]
        public async Task AdminActionsAreRefusedWithoutTheToken()
        {
            var anonymous = _host.Anonymous();
            foreach (var url in new[] { "/ContentGroup", "/ContentGroup/Create", "/ContentType", "/ContentType/Edit/1", "/ContentType/Copy/1", "/ContentTemplate", "/ContentTemplate/Create", "/ContentTemplate/EditOnline?widgetId=x", "/ContentTemplate/ResetTemplate?widgetId=x" })
            {
                // Each admin GET answers 401 directly rather than redirecting to a login page.
                Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync(url)).StatusCode);
            }
            foreach (var url in new[] { "/ContentGroup/Create", "/ContentGroup/Delete/1", "/ContentType/Create", "/ContentType/Delete/1", "/ContentTemplate/Create", "/ContentTemplate/Edit", "/ContentTemplate/Delete/1", "/ContentTemplate/EditOnline" })
            {
                Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.PostAsync(url, Form("ID", "1", "Title", "x"))).StatusCode);
            }
            // A user who may only view is refused copies too.
            using var viewOnly = _host.WithWebHostBuilder(b => b.ConfigureTestServices(s => s.AddSingleton<Easy.Mvc.Authorize.IAuthorizer, ViewOnly>()));
            // Redirects are not followed, so 401 or 403 is seen as the status itself.
            var viewer = viewOnly.CreateClient(new Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            Assert.Equal(HttpStatusCode.OK, (await viewer.GetAsync("/ContentGroup")).StatusCode);
            // Copy needs more than view permission, also on the VideoType and VideoGallery
            // controllers, so each post gets 403 while the list page above gets 200.
            foreach (var url in new[] { "/ContentGroup/Copy/1", "/VideoType/Copy/1", "/VideoGallery/Copy/1" })
            {
                Assert.Equal(HttpStatusCode.Forbidden, (await viewer.PostAsync(url, Form("ID", "1", "Title", "x"))).StatusCode);
            }
        }

        private class ViewOnly : Easy.Mvc.Authorize.IAuthorizer
        {
            /// <summary>
            /// A null permission is allowed, as is any name ending in "_View". For example,
            /// "ContentGroup_View" passes and "ContentGroup_Edit" does not.
            /// </summary>
            public bool Authorize(string permission) => permission == null || permission.EndsWith("_View");
        }
    }
}
