// Stand-in for the CMS host's pages and widgets: the stored base part of every widget, widgets with
// their own table (BasicWidget) or kept inside the base part (SimpleWidgetBase), their services,
// and the results a widget sets for the page.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Easy;
using Easy.Extend;
using Easy.Models;
using Easy.RepositoryPattern;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace ALDAVAN.Page
{
    /// <summary>
    /// Before any save, each widget service runs WidgetPart.Name, which gives an empty ID a new
    /// GUID and records the service's type and assembly, so that WidgetActivator can later find the
    /// service again by reflection and dependency injection. WidgetService saves its own row first
    /// and, only if that succeeds, a base part with null ExtendData; on read it takes PartialView
    /// from the base part. SimpleWidgetService saves just the base part, with the whole widget
    /// serialized into ExtendData, and on read deserializes it and copies the base fields back
    /// over. Widget results share one HttpContext.Items key, so a later call replaces an earlier
    /// one.
    /// </summary>
    [DataTable("CMS_Page")]
    public class PageEntity : EditorEntity
    {
        [Key]
        public string ID { get; set; }
        /// <summary>Kept as "~/path".</summary>
        public string Url { get; set; }
        public string MetaKeyWorlds { get; set; }
        public string MetaDescription { get; set; }
        public bool IsPublish { get; set; }
        public DateTime? PublishDate { get; set; }
        public int CultureID { get; set; }

        public void ConfigSEO(string title, string keywords, string description)
        {
            Title = title;
            MetaKeyWorlds = keywords;
            MetaDescription = description;
        }
    }

    public interface IPageService : IService<PageEntity>
    {
    }

    public class PageService : ServiceBase<PageEntity>, IPageService
    {
        public PageService(IApplicationContext applicationContext, CMSDbContext dbContext) : base(applicationContext, dbContext)
        {
        }
    }
}

namespace ALDAVAN.Widget
{
    public abstract class WidgetBase : EditorEntity
    {
        [Key]
        public string ID { get; set; }
        public string WidgetName { get; set; }
        public int? Position { get; set; }
        public string PageId { get; set; }
        public string ZoneId { get; set; }
        public string PartialView { get; set; }
        public string AssemblyName { get; set; }
        public string ServiceTypeName { get; set; }
        public string ViewModelTypeName { get; set; }

        /// <summary>Copies the fields that every widget has onto another widget.</summary>
        public void CopyBaseTo(WidgetBase target)
        {
            foreach (var property in typeof(WidgetBase).GetProperties().Where(p => p.CanWrite))
            {
                property.SetValue(target, property.GetValue(this));
            }
        }
    }

    /// <summary>The stored part of every widget; a SimpleWidgetBase widget is kept in ExtendData.</summary>
    [DataTable("CMS_WidgetBase")]
    public class WidgetBasePart : WidgetBase
    {
        public string ExtendData { get; set; }
    }

    public abstract class BasicWidget : WidgetBase
    {
    }

    public abstract class SimpleWidgetBase : WidgetBase
    {
    }

    public class WidgetDisplayContext
    {
        public WidgetBase Widget { get; set; }
        public ActionContext ActionContext { get; set; }
    }

    /// <summary>What the host asks of every widget service.</summary>
    public interface IWidgetPartDriver
    {
        void AddWidget(WidgetBase widget);
        void UpdateWidget(WidgetBase widget);
        void DeleteWidget(string widgetId);
        WidgetBase GetWidget(WidgetBase basePart);
        object Display(WidgetDisplayContext widgetDisplayContext);
    }

    public interface IWidgetActivator
    {
        IWidgetPartDriver Create(WidgetBase widget);
    }

    /// <summary>Creates the service that a widget's part names (ServiceTypeName in AssemblyName).</summary>
    public class WidgetActivator : IWidgetActivator
    {
        private readonly IServiceProvider _serviceProvider;
        public WidgetActivator(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;

        public IWidgetPartDriver Create(WidgetBase widget)
        {
            var type = Type.GetType($"{widget.ServiceTypeName}, {widget.AssemblyName}", true);
            return (IWidgetPartDriver)ActivatorUtilities.GetServiceOrCreateInstance(_serviceProvider, type);
        }
    }

    public interface IWidgetBasePartService : IService<WidgetBasePart>
    {
        IEnumerable<TWidget> GetAllWidgets<TService, TWidget>() where TService : IWidgetPartDriver where TWidget : WidgetBase;
        void UpdateWidgets(params WidgetBase[] widgets);
    }

    public class WidgetBasePartService : ServiceBase<WidgetBasePart>, IWidgetBasePartService
    {
        private readonly IServiceProvider _serviceProvider;
        public WidgetBasePartService(IApplicationContext applicationContext, CMSDbContext dbContext, IServiceProvider serviceProvider) : base(applicationContext, dbContext)
        {
            _serviceProvider = serviceProvider;
        }

        public IEnumerable<TWidget> GetAllWidgets<TService, TWidget>() where TService : IWidgetPartDriver where TWidget : WidgetBase
        {
            var service = ActivatorUtilities.GetServiceOrCreateInstance<TService>(_serviceProvider);
            return Get(m => m.ServiceTypeName == typeof(TService).FullName).Select(m => (TWidget)service.GetWidget(m)).ToList();
        }

        public void UpdateWidgets(params WidgetBase[] widgets)
        {
            var activator = _serviceProvider.GetRequiredService<IWidgetActivator>();
            foreach (var widget in widgets)
            {
                activator.Create(widget).UpdateWidget(widget);
            }
        }
    }

    internal static class WidgetPart
    {
        public static void Name(WidgetBase widget, Type serviceType, Type widgetType)
        {
            if (widget.ID.IsNullOrEmpty())
            {
                widget.ID = Guid.NewGuid().ToString("N");
            }
            widget.ServiceTypeName = serviceType.FullName;
            widget.AssemblyName = serviceType.Assembly.GetName().Name;
            widget.ViewModelTypeName = widgetType.FullName;
        }

        public static WidgetBasePart ToPart(WidgetBase widget, string extendData)
        {
            var part = new WidgetBasePart();
            widget.CopyBaseTo(part);
            part.ExtendData = extendData;
            return part;
        }
    }

    /// <summary>A widget with its own table; its base part is kept beside it.</summary>
    public abstract class WidgetService<T> : ServiceBase<T>, IWidgetPartDriver where T : WidgetBase
    {
        protected WidgetService(IWidgetBasePartService widgetBasePartService, IApplicationContext applicationContext, DbContext dbContext)
            : base(applicationContext, dbContext)
        {
            WidgetBasePartService = widgetBasePartService;
        }

        public IWidgetBasePartService WidgetBasePartService { get; }

        public override ErrorOr<T> Add(T item)
        {
            WidgetPart.Name(item, GetType(), typeof(T));
            var result = base.Add(item);
            if (!result.HasError)
            {
                WidgetBasePartService.Add(WidgetPart.ToPart(item, null));
                SaveRelation(item);
            }
            return result;
        }

        public override ErrorOr<T> Update(T item)
        {
            WidgetPart.Name(item, GetType(), typeof(T));
            var result = base.Update(item);
            if (!result.HasError)
            {
                WidgetBasePartService.Update(WidgetPart.ToPart(item, null));
                SaveRelation(item);
            }
            return result;
        }

        public virtual void AddWidget(WidgetBase widget) => Add((T)widget);

        public virtual void UpdateWidget(WidgetBase widget) => Update((T)widget);

        public virtual void DeleteWidget(string widgetId)
        {
            var item = Get(widgetId);
            if (item != null)
            {
                RemoveRelation(item);
                Remove(item);
            }
            WidgetBasePartService.Remove(widgetId);
        }

        public virtual WidgetBase GetWidget(WidgetBase widget)
        {
            var item = Get(widget.ID);
            if (item != null)
            {
                // The base part's view wins: a widget template online changes only the base part.
                item.PartialView = widget.PartialView;
                FulfillRelation(item);
            }
            return item;
        }

        public virtual WidgetBase GetDefault(WidgetBase widget) => widget;

        public virtual object Display(WidgetDisplayContext widgetDisplayContext) => widgetDisplayContext.Widget;

        protected virtual void SaveRelation(T item)
        {
        }

        protected virtual void FulfillRelation(T item)
        {
        }

        protected virtual void RemoveRelation(T item)
        {
        }
    }

    /// <summary>A widget kept as JSON in its base part.</summary>
    public abstract class SimpleWidgetService<T> : IWidgetPartDriver where T : SimpleWidgetBase
    {
        protected SimpleWidgetService(IWidgetBasePartService widgetBasePartService, IApplicationContext applicationContext, DbContext dbContext)
        {
            WidgetBasePartService = widgetBasePartService;
            ApplicationContext = applicationContext;
            DbContext = (CMSDbContext)dbContext;
        }

        public IWidgetBasePartService WidgetBasePartService { get; }
        public IApplicationContext ApplicationContext { get; }
        public CMSDbContext DbContext { get; }

        public virtual ErrorOr<T> Add(T item)
        {
            WidgetPart.Name(item, GetType(), typeof(T));
            return WidgetBasePartService.Add(WidgetPart.ToPart(item, JsonConvert.SerializeObject(item))).HasError ? new Error("ID", "Widget not saved") : new ErrorOr<T>();
        }

        public virtual ErrorOr<T> Update(T item)
        {
            WidgetPart.Name(item, GetType(), typeof(T));
            return WidgetBasePartService.Update(WidgetPart.ToPart(item, JsonConvert.SerializeObject(item))).HasError ? new Error("ID", "Widget not saved") : new ErrorOr<T>();
        }

        public virtual void AddWidget(WidgetBase widget) => Add((T)widget);

        public virtual void UpdateWidget(WidgetBase widget) => Update((T)widget);

        public virtual void DeleteWidget(string widgetId) => WidgetBasePartService.Remove(widgetId);

        public virtual WidgetBase GetWidget(WidgetBase widget)
        {
            var part = widget as WidgetBasePart ?? WidgetBasePartService.Get(widget.ID);
            if (part == null)
            {
                return null;
            }
            var item = JsonConvert.DeserializeObject<T>(part.ExtendData ?? "{}");
            part.CopyBaseTo(item);
            return item;
        }

        public virtual object Display(WidgetDisplayContext widgetDisplayContext) => widgetDisplayContext.Widget;
    }
}

namespace ALDAVAN.Extensions
{
    /// <summary>Results a widget sets while it is displayed; the page answers with the first one.</summary>
    public static class ActionContextExtend
    {
        public const string WidgetResultKey = "ALDAVAN.WidgetResult";

        public static void NotFoundResult(this ActionContext actionContext)
            => actionContext.HttpContext.Items[WidgetResultKey] = new NotFoundResult();

        public static void RedirectTo(this ActionContext actionContext, string url, bool permanent)
            => actionContext.HttpContext.Items[WidgetResultKey] = new RedirectResult(url, permanent);

        public static string GetUrlWithHost(this HttpContext httpContext, string url)
            => $"{httpContext.Request.Scheme}://{httpContext.Request.Host}{Easy.Helper.Url.ToAbsolutePath(url)}";
    }
}
