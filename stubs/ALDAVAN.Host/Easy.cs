// Stand-in for the CMS host's Easy core library: results with errors, localization, string and
// URL helpers, constants, cache and signals, Ajax results and the Razor page base. Only what the
// plug-ins call.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;

namespace Easy
{
    public class Error
    {
        public Error(string key, string message)
        {
            Key = key;
            Message = message;
        }
        public string Key { get; set; }
        public string Message { get; set; }
    }

    public class ErrorOr<T>
    {
        public List<Error> Errors { get; } = new List<Error>();
        public bool HasError => Errors.Count > 0;
        public void AddError(string key, string message) => Errors.Add(new Error(key, message));
        public static implicit operator ErrorOr<T>(Error error)
        {
            var result = new ErrorOr<T>();
            result.Errors.Add(error);
            return result;
        }
    }

    public static class ModelStateExtend
    {
        public static void Merge<T>(this ModelStateDictionary modelState, ErrorOr<T> result)
        {
            foreach (var error in result.Errors)
            {
                modelState.AddModelError(error.Key ?? string.Empty, error.Message ?? string.Empty);
            }
        }
    }

    public interface ILocalize
    {
        string Get(string key);
    }

    /// <summary>The key itself unless the setting Translations:{key} gives a translation.</summary>
    public class Localize : ILocalize
    {
        private readonly IConfiguration _configuration;
        public Localize(IConfiguration configuration) => _configuration = configuration;
        public string Get(string key) => _configuration["Translations:" + key] ?? key;
    }

    public interface IApplicationContext
    {
    }

    public static class ApplicationContextExtend
    {
        public static ALDAVAN.CMSApplicationContext Current(this IApplicationContext applicationContext)
            => applicationContext as ALDAVAN.CMSApplicationContext;
    }

    public static class ServiceLocator
    {
        public static IServiceProvider RootProvider { get; set; }
        public static T GetService<T>()
        {
            var provider = RootProvider?.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? RootProvider;
            return provider.GetService<T>();
        }
    }

    public enum DataStatus
    {
        Deleted = 0,
        Actived = 1,
        InActive = 2
    }
}

namespace Easy.Constant
{
    [Flags]
    public enum ActionType
    {
        Save = 1,
        SaveAndClose = 2,
        Publish = 4,
        Delete = 8
    }

    public enum RecordStatus
    {
        Active = 1,
        Inactive = 2
    }

    public enum SourceType
    {
        Dictionary,
        ViewData
    }
}

namespace Easy.Extend
{
    public static class StringExtend
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);
        public static bool IsNotNullAndWhiteSpace(this string value) => !string.IsNullOrWhiteSpace(value);
        public static string FormatWith(this string format, params object[] args) => string.Format(format, args);
        public static string ToVirtualPath(this string path) => Helper.Url.ToVirtualPath(path);
    }

    public static class EnumerableExtend
    {
        public static void Each<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}

namespace Easy.Helper
{
    public static class Url
    {
        /// <summary>"/a" and "a" give "~/a"; "~/a" and absolute URLs stay.</summary>
        public static string ToVirtualPath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.StartsWith("~/") || path.Contains("://"))
            {
                return path;
            }
            return "~/" + path.TrimStart('/');
        }

        /// <summary>"~/a" gives "/a".</summary>
        public static string ToAbsolutePath(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("~/"))
            {
                return path;
            }
            return path.Substring(1);
        }
    }
}

namespace Easy.LINQ.Query
{
    public enum Operators
    {
        Equal,
        Contains
    }

    public static class ExpressionExtend
    {
        public static Expression<Func<T, bool>> AndAlso<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            if (left == null) return right;
            if (right == null) return left;
            var body = new ParameterReplacer(right.Parameters[0], left.Parameters[0]).Visit(right.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, body), left.Parameters);
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly ParameterExpression _to;
            public ParameterReplacer(ParameterExpression from, ParameterExpression to)
            {
                _from = from;
                _to = to;
            }
            protected override Expression VisitParameter(ParameterExpression node) => node == _from ? _to : node;
        }
    }
}

namespace Easy.Cache
{
    public interface ICacheManager<T>
    {
        TItem GetOrCreate<TItem>(string key, Func<ICacheEntry, TItem> factory);
        void Remove(string key);
    }

    /// <summary>Memory cache with keys kept apart per owner type.</summary>
    public class CacheManager<T> : ICacheManager<T>
    {
        private readonly IMemoryCache _memoryCache;
        public CacheManager(IMemoryCache memoryCache) => _memoryCache = memoryCache;
        public TItem GetOrCreate<TItem>(string key, Func<ICacheEntry, TItem> factory)
            => _memoryCache.GetOrCreate(typeof(T).FullName + key, factory);
        public void Remove(string key) => _memoryCache.Remove(typeof(T).FullName + key);
    }

    public static class CacheEntryExtend
    {
        public static ICacheEntry AddExpirationToken(this ICacheEntry entry, IChangeToken token)
            => CacheEntryExtensions.AddExpirationToken(entry, token);
    }

    public interface ISignals
    {
        IChangeToken When(string name);
        void Trigger(string name);
    }

    public class Signals : ISignals
    {
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _tokens = new ConcurrentDictionary<string, CancellationTokenSource>();
        public IChangeToken When(string name) => new CancellationChangeToken(_tokens.GetOrAdd(name, n => new CancellationTokenSource()).Token);
        public void Trigger(string name)
        {
            if (_tokens.TryRemove(name, out var source))
            {
                source.Cancel();
            }
        }
    }
}

namespace Easy.Mvc
{
    public enum AjaxStatus
    {
        Normal = 1,
        Error = 2
    }

    public class AjaxResult
    {
        public AjaxResult(AjaxStatus status, string message)
        {
            Status = status;
            Message = message;
        }
        public AjaxStatus Status { get; set; }
        public string Message { get; set; }
    }
}

namespace Easy.Mvc.RazorPages
{
    public abstract class EasyRazorPage<TModel> : RazorPage<TModel>
    {
    }
}
