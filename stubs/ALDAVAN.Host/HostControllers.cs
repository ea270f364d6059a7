// Stand-in for the CMS host's web site: the page pipeline, a plain admin (JSON, behind the admin
// token) for cultures, pages and widgets that raises the CMS events, and the sitemap.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ALDAVAN.Event;
using ALDAVAN.Extensions;
using ALDAVAN.MultiLanguage;
using ALDAVAN.Page;
using ALDAVAN.Sitemap.Service;
using ALDAVAN.Widget;
using Easy.Cache;
using Easy.Mvc.Authorize;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;

namespace ALDAVAN.Sitemap.Service
{
    /// <summary>Paths that the sitemap leaves out.</summary>
    public interface IBlockUrlService
    {
        HashSet<string> GetAll();
    }
}

namespace ALDAVAN.Controllers
{
    public class WidgetViewModel
    {
        public string PartialView { get; set; }
        public object Model { get; set; }
    }

    public class PageViewModel
    {
        public PageEntity Page { get; set; }
        public List<WidgetViewModel> Widgets { get; set; }
    }

    /// <summary>
    /// Shows a published page whose URL is the request path, or the path less one trailing
    /// "….html" segment. Route values: "path" is the page's path ("/v"), "html" the trailing
    /// segment ("post-1.html") when there is one.
    /// </summary>
    public class PageController : Controller
    {
        public IActionResult Index()
        {
            var pageService = HttpContext.RequestServices.GetService(typeof(IPageService)) as IPageService;
            var path = Request.Path.Value.TrimEnd('/');
            string html = null;
            var page = pageService.Get(m => m.Url == "~" + (path.Length == 0 ? "/" : path) && m.IsPublish).FirstOrDefault();
            var lastSlash = path.LastIndexOf('/');
            if (page == null && path.EndsWith(".html", StringComparison.OrdinalIgnoreCase) && lastSlash > 0)
            {
                html = path.Substring(lastSlash + 1);
                path = path.Substring(0, lastSlash);
                page = pageService.Get(m => m.Url == "~" + path && m.IsPublish).FirstOrDefault();
            }
            if (page == null)
            {
                return NotFound();
            }
            RouteData.Values["path"] = path.Length == 0 ? "/" : path;
            RouteData.Values["html"] = html;
            var applicationContext = HttpContext.RequestServices.GetService(typeof(CMSApplicationContext)) as CMSApplicationContext;
            applicationContext.CurrentPage = page;
            var partService = HttpContext.RequestServices.GetService(typeof(IWidgetBasePartService)) as IWidgetBasePartService;
            var activator = HttpContext.RequestServices.GetService(typeof(IWidgetActivator)) as IWidgetActivator;
            var widgets = new List<WidgetViewModel>();
            foreach (var part in partService.Get(m => m.PageId == page.ID).OrderBy(m => m.Position))
            {
                var service = activator.Create(part);
                var widget = service.GetWidget(part);
                var model = service.Display(new WidgetDisplayContext { Widget = widget, ActionContext = ControllerContext });
                if (HttpContext.Items[ActionContextExtend.WidgetResultKey] is IActionResult result)
                {
                    return result;
                }
                widgets.Add(new WidgetViewModel { PartialView = widget.PartialView, Model = model });
            }
            return View(new PageViewModel { Page = page, Widgets = widgets });
        }
    }

    [DefaultAuthorize]
    [Route("HostAdmin/[action]")]
    public class HostAdminController : Controller
    {
        private readonly IPageService _pageService;
        private readonly IWidgetBasePartService _widgetBasePartService;
        private readonly IWidgetActivator _widgetActivator;
        private readonly IEventManager _eventManager;
        private readonly ISignals _signals;
        private readonly IApplicationContextAccessor _applicationContextAccessor;

        public HostAdminController(IPageService pageService, IWidgetBasePartService widgetBasePartService, IWidgetActivator widgetActivator, IEventManager eventManager, ISignals signals, IApplicationContextAccessor applicationContextAccessor)
        {
            _applicationContextAccessor = applicationContextAccessor;
            _pageService = pageService;
            _widgetBasePartService = widgetBasePartService;
            _widgetActivator = widgetActivator;
            _eventManager = eventManager;
            _signals = signals;
        }

        [HttpPost]
        public IActionResult AddCulture([FromBody] Culture culture, [FromServices] ICultureService cultureService)
        {
            cultureService.Add(culture);
            return Json(culture);
        }

        [HttpPost]
        public IActionResult AddPage([FromBody] PageEntity page)
        {
            page.ID = Guid.NewGuid().ToString("N");
            if (page.CultureID == 0)
            {
                page.CultureID = _applicationContextAccessor.Current.CurrentCulture.CultureID;
            }
            page.Url = Easy.Helper.Url.ToVirtualPath(page.Url);
            var result = _pageService.Add(page);
            return result.HasError ? BadRequest(result) : Json(page);
        }

        [HttpPost]
        public IActionResult UpdatePage([FromBody] PageEntity page)
        {
            var old = _pageService.Get(page.ID);
            if (old == null)
            {
                return NotFound();
            }
            page.Url = Easy.Helper.Url.ToVirtualPath(page.Url);
            var result = _pageService.Update(page);
            if (!result.HasError && old.Url != page.Url)
            {
                UrlChanged(page, old.Url);
            }
            return result.HasError ? BadRequest(result) : Json(page);
        }

        private void UrlChanged(PageEntity page, string oldUrl)
        {
            _signals.Trigger("PageUrlChanged");
            _eventManager.Trigger("ALDAVAN.Events.OnPageUrlChanged", page, oldUrl);
        }

        [HttpPost("{id}")]
        public IActionResult PublishPage(string id)
        {
            var page = _pageService.Get(id);
            if (page == null)
            {
                return NotFound();
            }
            page.IsPublish = true;
            page.PublishDate = DateTime.Now;
            _pageService.Update(page);
            _eventManager.Trigger("ALDAVAN.Events.OnPagePublished", page);
            return Json(page);
        }

        /// <summary>Changes a page's URL; the URL-changed event carries the old one.</summary>
        [HttpPost("{id}")]
        public IActionResult MovePage(string id, string url)
        {
            var page = _pageService.Get(id);
            if (page == null)
            {
                return NotFound();
            }
            var oldUrl = page.Url;
            page.Url = Easy.Helper.Url.ToVirtualPath(url);
            _pageService.Update(page);
            UrlChanged(page, oldUrl);
            return Json(page);
        }

        [HttpPost("{id}")]
        public IActionResult DeletePage(string id)
        {
            var page = _pageService.Get(id);
            if (page == null)
            {
                return NotFound();
            }
            foreach (var part in _widgetBasePartService.Get(m => m.PageId == id))
            {
                _widgetActivator.Create(part).DeleteWidget(part.ID);
            }
            _pageService.Remove(page);
            _eventManager.Trigger("ALDAVAN.Events.OnPageDeleted", page);
            return Json(page);
        }

        /// <summary>The widget's type is ViewModelTypeName in AssemblyName; its service is ServiceTypeName.</summary>
        private static WidgetBase ToWidget(JObject json)
        {
            var type = Type.GetType($"{json.Value<string>("ViewModelTypeName")}, {json.Value<string>("AssemblyName")}", true);
            return (WidgetBase)json.ToObject(type);
        }

        [HttpPost]
        public IActionResult AddWidget([FromBody] JObject json)
        {
            var widget = ToWidget(json);
            _widgetActivator.Create(widget).AddWidget(widget);
            return Json(widget);
        }

        [HttpPost]
        public IActionResult UpdateWidget([FromBody] JObject json)
        {
            var widget = ToWidget(json);
            _eventManager.Trigger("ALDAVAN.Events.OnWidgetUpdating", widget);
            _widgetActivator.Create(widget).UpdateWidget(widget);
            _eventManager.Trigger("ALDAVAN.Events.OnWidgetUpdated", widget);
            return Json(widget);
        }

        [HttpGet("{id}")]
        public IActionResult GetWidget(string id)
        {
            var part = _widgetBasePartService.Get(id);
            if (part == null)
            {
                return NotFound();
            }
            return Json(_widgetActivator.Create(part).GetWidget(part));
        }

        [HttpPost("{id}")]
        public IActionResult DeleteWidget(string id)
        {
            var part = _widgetBasePartService.Get(id);
            if (part == null)
            {
                return NotFound();
            }
            _widgetActivator.Create(part).DeleteWidget(id);
            return Json(part);
        }
    }

    /// <summary>Published pages, less the paths that the IBlockUrlServices block.</summary>
    public class SitemapController : Controller
    {
        [Route("sitemap.xml")]
        public IActionResult Index([FromServices] IPageService pageService, [FromServices] IEnumerable<IBlockUrlService> blockUrlServices, [FromServices] IHostOptionProvider hostOptionProvider)
        {
            var blocked = new HashSet<string>(blockUrlServices.SelectMany(m => m.GetAll()), StringComparer.OrdinalIgnoreCase);
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><urlset xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\">");
            foreach (var page in pageService.Get(m => m.IsPublish))
            {
                var path = Easy.Helper.Url.ToAbsolutePath(page.Url);
                if (!blocked.Contains(path))
                {
                    xml.Append("<url><loc>").Append(System.Security.SecurityElement.Escape(hostOptionProvider.ToAbsoluteUri(path).ToString())).Append("</loc></url>");
                }
            }
            return Content(xml.Append("</urlset>").ToString(), "application/xml");
        }
    }
}
