// Stand-in for the CMS host's parts that the Video plug-in calls beyond the core: integrated
// queries answered by provider name, API files, extend field values, jsTree nodes and the "lang" route
// constraint, and the SEO keywords of a content item.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Easy.Models;
using Easy.Mvc.Authorize;
using Easy.RepositoryPattern;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace ALDAVAN
{
    public static class VideoHostPartsExtend
    {
        public static IServiceCollection AddVideoHostParts(this IServiceCollection services)
        {
            services.AddScoped<ExtendField.IExtendFieldValueService, ExtendField.ExtendFieldValueService>();
            services.Configure<RouteOptions>(options => options.ConstraintMap["lang"] = typeof(Router.LangRouteConstraint));
            return services;
        }
    }

    /// <summary>The SEO fields of a content item, as a keyword tool updates them.</summary>
    public class Keywords
    {
        public int ID { get; set; }
        public string Url { get; set; }
        public string Title { get; set; }
        public string MetaKeyWords { get; set; }
        public string MetaDescription { get; set; }
    }
}

namespace ALDAVAN.IntegratedQuery
{
    public interface IIntegratedQueryProvider
    {
        string Name { get; }
        IEnumerable<object> Query();
    }

    /// <summary>Answers a query with the rows of the provider's service.</summary>
    public abstract class QueryProviderBase<T> : IIntegratedQueryProvider where T : class
    {
        protected QueryProviderBase(IService<T> providerService) => ProviderService = providerService;
        protected IService<T> ProviderService { get; }
        public abstract string Name { get; }
        public virtual IEnumerable<object> Query() => ProviderService.Get().ToList();
    }

    /// <summary>The host's query by provider name: /IntegratedQuery/{name}.</summary>
    [DefaultAuthorize]
    public class IntegratedQueryController : Controller
    {
        [HttpGet("IntegratedQuery/{name}")]
        public IActionResult Query(string name, [FromServices] IEnumerable<IIntegratedQueryProvider> providers)
        {
            var provider = providers.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
            return provider == null ? NotFound() : Json(provider.Query());
        }
    }
}

namespace ALDAVAN.Api
{
    /// <summary>A file sent with an API call: its path under the web root and its bytes in base64.</summary>
    public class ApiFile
    {
        public string FileName { get; set; }
        public string Content { get; set; }
    }

    public static class ApiFileExtend
    {
        public static void SaveTo(this IEnumerable<ApiFile> files, string rootPath)
        {
            foreach (var file in files ?? Enumerable.Empty<ApiFile>())
            {
                var path = Path.Combine(rootPath ?? "wwwroot", file.FileName.TrimStart('~', '/', '\\'));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, Convert.FromBase64String(file.Content ?? string.Empty));
            }
        }
    }
}

namespace ALDAVAN.ExtendField
{
    /// <summary>The extend field values of one object, kept as JSON.</summary>
    [DataTable("CMS_ExtendFieldValue")]
    public class ExtendFieldValue
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int ID { get; set; }
        public string Owner { get; set; }
        public string Properties { get; set; }
    }

    public interface IExtendFieldValueService
    {
        void FillExtendValue(IExtendAbleObject item);
        void FillExtendValue(IEnumerable<IExtendAbleObject> items);
        void SaveExtendValue(IExtendAbleObject item);
        void RemoveExtendValue(IExtendAbleObject item);
    }

    /// <summary>Values are owned by the object's type and ID.</summary>
    public class ExtendFieldValueService : IExtendFieldValueService
    {
        private readonly CMSDbContext _dbContext;
        public ExtendFieldValueService(CMSDbContext dbContext) => _dbContext = dbContext;

        private static string Owner(IExtendAbleObject item) => item.GetType().FullName + ":" + item.GetType().GetProperty("ID")?.GetValue(item);

        public void FillExtendValue(IExtendAbleObject item)
        {
            if (item != null)
            {
                FillExtendValue(new[] { item });
            }
        }

        public void FillExtendValue(IEnumerable<IExtendAbleObject> items)
        {
            var owners = items.ToDictionary(Owner);
            var values = _dbContext.Set<ExtendFieldValue>().Where(m => owners.Keys.Contains(m.Owner)).ToList();
            foreach (var value in values)
            {
                owners[value.Owner].Properties = JsonConvert.DeserializeObject<ExtendPropertyCollection>(value.Properties);
            }
        }

        public void SaveExtendValue(IExtendAbleObject item)
        {
            if (item.Properties == null)
            {
                return;
            }
            var owner = Owner(item);
            var value = _dbContext.Set<ExtendFieldValue>().FirstOrDefault(m => m.Owner == owner) ?? new ExtendFieldValue { Owner = owner };
            value.Properties = item.Properties.Serialize();
            _dbContext.Update(value);
            _dbContext.SaveChanges();
            _dbContext.ChangeTracker.Clear();
        }

        public void RemoveExtendValue(IExtendAbleObject item)
        {
            var owner = Owner(item);
            _dbContext.Set<ExtendFieldValue>().Where(m => m.Owner == owner).ExecuteDelete();
        }
    }
}

namespace Easy.ViewPort.jsTree
{
    public class Node
    {
        public string ID { get; set; }
        public string Text { get; set; }
        public List<Node> Children { get; set; }
    }

    /// <summary>Builds jsTree nodes from flat rows, keeping the rows' order.</summary>
    public class Tree<T>
    {
        private IEnumerable<T> _source = Enumerable.Empty<T>();

        public Tree<T> Source(IEnumerable<T> source)
        {
            _source = source;
            return this;
        }

        public List<Node> ToNode(Func<T, string> id, Func<T, string> text, Func<T, string> parentId, string rootId)
        {
            var byParent = _source.ToLookup(parentId);
            List<Node> Children(string parent) => byParent[parent].Select(m => new Node { ID = id(m), Text = text(m), Children = Children(id(m)) }).ToList();
            return Children(rootId);
        }
    }
}

namespace ALDAVAN.Router
{
    /// <summary>Matches the URL code or culture code of an active culture.</summary>
    public class LangRouteConstraint : IRouteConstraint
    {
        public bool Match(HttpContext httpContext, IRouter route, string routeKey, RouteValueDictionary values, RouteDirection routeDirection)
        {
            var code = values[routeKey]?.ToString();
            if (string.IsNullOrEmpty(code) || httpContext == null)
            {
                return !string.IsNullOrEmpty(code);
            }
            return httpContext.RequestServices.GetRequiredService<MultiLanguage.ICultureService>().GetActiveCulture()
                .Any(m => string.Equals(m.UrlCode, code, StringComparison.OrdinalIgnoreCase) || string.Equals(m.CultureCode, code, StringComparison.OrdinalIgnoreCase));
        }
    }
}
