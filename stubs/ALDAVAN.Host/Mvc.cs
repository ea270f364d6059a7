// Stand-in for the CMS host's MVC layer: the sign-in stand-in, permission checks and the admin
// controller base with its data-table list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Threading.Tasks;
using Easy;
using Easy.Constant;
using Easy.Mvc;
using Easy.LINQ.Query;
using Easy.Models;
using Easy.RepositoryPattern;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Easy.Mvc.Authorize
{
    public interface IAuthorizer
    {
        bool Authorize(string permission);
    }

    /// <summary>A permission is granted when the signed-in user carries it as a claim.</summary>
    public class Authorizer : IAuthorizer
    {
        public const string PermissionClaim = "permission";
        private readonly IHttpContextAccessor _httpContextAccessor;
        public Authorizer(IHttpContextAccessor httpContextAccessor) => _httpContextAccessor = httpContextAccessor;

        public bool Authorize(string permission)
        {
            var user = _httpContextAccessor.HttpContext?.User;
            return user?.Identity?.IsAuthenticated == true && (permission == null || user.HasClaim(PermissionClaim, permission));
        }
    }

    /// <summary>
    /// Sign-in stand-in: a request that carries the admin token (setting Admin:Token) in the
    /// X-Admin-Token header or the AdminToken cookie is signed in with every registered permission.
    /// </summary>
    public class AdminTokenSignInMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly string _token;
        private readonly string[] _permissions;
        public AdminTokenSignInMiddleware(RequestDelegate next, IConfiguration configuration, PermissionRegistry permissions)
        {
            _next = next;
            _token = configuration["Admin:Token"];
            _permissions = permissions.Permissions.ToArray();
        }

        public Task Invoke(HttpContext context)
        {
            string token = context.Request.Headers["X-Admin-Token"];
            token ??= context.Request.Cookies["AdminToken"];
            if (!string.IsNullOrEmpty(_token) && token == _token)
            {
                var claims = _permissions.Select(m => new Claim(Authorizer.PermissionClaim, m)).Append(new Claim(ClaimTypes.Name, "admin"));
                context.User = new ClaimsPrincipal(new ClaimsIdentity(claims, "AdminToken"));
            }
            return _next(context);
        }
    }

    public class PermissionRegistry
    {
        public HashSet<string> Permissions { get; } = new HashSet<string>();
    }

    /// <summary>Refuses an anonymous request (401) and one without the policy's permission (403).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class DefaultAuthorizeAttribute : Attribute, IAuthorizationFilter
    {
        public string Policy { get; set; }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            var authorizer = context.HttpContext.RequestServices.GetRequiredService<IAuthorizer>();
            if (!authorizer.Authorize(null))
            {
                context.Result = new UnauthorizedResult();
            }
            else if (Policy != null && !authorizer.Authorize(Policy))
            {
                context.Result = new StatusCodeResult(StatusCodes.Status403Forbidden);
            }
        }
    }

    public class ApiAuthorizeAttribute : DefaultAuthorizeAttribute
    {
    }
}

namespace Easy.Mvc.Controllers
{
    public class DataTableSearch
    {
        public string Value { get; set; }
    }

    public class DataTableColumn
    {
        public string Data { get; set; }
        public DataTableSearch Search { get; set; } = new DataTableSearch();
    }

    public class DataTableCondition
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public Operators Operator { get; set; }
    }

    /// <summary>A data-table list request: paging, per-column searches and added conditions.</summary>
    public class DataTableOption
    {
        public int Draw { get; set; }
        public int Start { get; set; }
        public int Length { get; set; } = 20;
        public List<DataTableColumn> Columns { get; set; } = new List<DataTableColumn>();
        public List<DataTableCondition> Conditions { get; } = new List<DataTableCondition>();

        public void AppendCondition(string name, string value, Operators op)
            => Conditions.Add(new DataTableCondition { Name = name, Value = value, Operator = op });

        /// <summary>
        /// Each column search on a text property matches by containing the value, on another
        /// property by equality; conditions apply with their own operator.
        /// </summary>
        public Expression<Func<T, bool>> AsExpression<T>()
        {
            var parameter = Expression.Parameter(typeof(T), "m");
            Expression body = Expression.Constant(true);
            var conditions = Columns.Where(m => !string.IsNullOrWhiteSpace(m.Search?.Value) && !string.IsNullOrEmpty(m.Data))
                .Select(m => new DataTableCondition { Name = m.Data, Value = m.Search.Value, Operator = Operators.Contains })
                .Concat(Conditions);
            foreach (var condition in conditions)
            {
                var property = typeof(T).GetProperties().FirstOrDefault(p => string.Equals(p.Name, condition.Name, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                {
                    continue;
                }
                var member = Expression.Property(parameter, property);
                Expression test;
                if (property.PropertyType == typeof(string))
                {
                    test = condition.Operator == Operators.Contains
                        ? Expression.Call(member, typeof(string).GetMethod("Contains", new[] { typeof(string) }), Expression.Constant(condition.Value))
                        : Expression.Equal(member, Expression.Constant(condition.Value));
                }
                else
                {
                    var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    var value = type.IsEnum ? Enum.Parse(type, condition.Value) : Convert.ChangeType(condition.Value, type);
                    test = Expression.Equal(member, Expression.Constant(value, property.PropertyType));
                }
                body = Expression.AndAlso(body, test);
            }
            return Expression.Lambda<Func<T, bool>>(body, parameter);
        }
    }

    /// <summary>
    /// Admin CRUD for one entity: Index, Create, Edit, Copy, Delete and GetList, with the saving
    /// rules of ActionType (save, save and close, delete).
    /// </summary>
    public abstract class BasicController<TEntity, TPrimarykey, TService> : Controller
        where TEntity : class, new()
        where TService : IService<TEntity>
    {
        protected BasicController(TService service) => Service = service;

        public TService Service { get; }

        private static object GetKey(TEntity entity) => typeof(TEntity).GetProperty("ID")?.GetValue(entity);

        public virtual IActionResult Index() => View(Service.Get().ToList());

        protected virtual TEntity CreateInstance() => new TEntity();

        public virtual IActionResult Create() => View(CreateInstance());

        [HttpPost]
        public virtual IActionResult Create(TEntity entity)
        {
            if (ModelState.IsValid)
            {
                var result = Service.Add(entity);
                if (result.HasError)
                {
                    ModelState.Merge(result);
                    return View(entity);
                }
                if (entity is EditorEntity editor && editor.ActionType.HasFlag(ActionType.SaveAndClose))
                {
                    return RedirectToAction("Index");
                }
                return RedirectToAction("Edit", new { Id = GetKey(entity) });
            }
            return View(entity);
        }

        public virtual IActionResult Edit(TPrimarykey Id) => View(Service.Get(Id));

        [HttpPost]
        public virtual IActionResult Edit(TEntity entity)
        {
            var editor = entity as EditorEntity;
            if (editor != null && editor.ActionType.HasFlag(ActionType.Delete))
            {
                Service.Remove(entity);
                return RedirectToAction("Index");
            }
            if (ModelState.IsValid)
            {
                var result = Service.Update(entity);
                if (result.HasError)
                {
                    ModelState.Merge(result);
                    return View(entity);
                }
                if (editor != null && editor.ActionType.HasFlag(ActionType.SaveAndClose))
                {
                    return RedirectToAction("Index");
                }
                return RedirectToAction("Edit", new { Id = GetKey(entity) });
            }
            return View(entity);
        }

        public virtual IActionResult Copy(TPrimarykey Id) => View("Create", Service.Get(Id));

        /// <summary>Adds the posted copy as a new entity through Create.</summary>
        [HttpPost]
        public virtual IActionResult Copy(TEntity entity)
        {
            var key = typeof(TEntity).GetProperty("ID");
            if (key != null && key.PropertyType.IsValueType)
            {
                key.SetValue(entity, Activator.CreateInstance(key.PropertyType));
            }
            var result = Create(entity);
            if (result is ViewResult view)
            {
                view.ViewName = "Create";
            }
            return result;
        }

        /// <summary>Answers an AjaxResult; a refused delete carries the error's message.</summary>
        [HttpPost]
        public virtual IActionResult Delete(TPrimarykey id)
        {
            try
            {
                Service.Remove(id);
                return Json(new AjaxResult(AjaxStatus.Normal, string.Empty));
            }
            catch (Exception ex)
            {
                return Json(new AjaxResult(AjaxStatus.Error, ex.Message));
            }
        }

        protected virtual Expression<Func<TEntity, bool>> CreateGetListExpression(DataTableOption query) => query.AsExpression<TEntity>();

        protected virtual IList<TEntity> FulfillListResults(IList<TEntity> entities) => entities;

        [HttpPost]
        public virtual IActionResult GetList(DataTableOption query)
        {
            var pagination = new Pagination { PageIndex = query.Length > 0 ? query.Start / query.Length : 0, PageSize = query.Length > 0 ? query.Length : 20 };
            var rows = FulfillListResults(Service.Get(CreateGetListExpression(query), pagination));
            return Json(new { draw = query.Draw, recordsTotal = pagination.RecordCount, recordsFiltered = pagination.RecordCount, data = rows });
        }
    }
}
