// Stand-in for the CMS host's data layer: an EF Core context on SQLite that maps every [DataTable]
// entity of the loaded ALDAVAN assemblies, the generic service base, and culture-aware services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Easy;
using Easy.Models;
using Easy.RepositoryPattern;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Easy.RepositoryPattern
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DataTableAttribute : Attribute
    {
        public DataTableAttribute(string name) => Name = name;
        public string Name { get; }
    }

    public class Pagination
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; } = 20;
        public long RecordCount { get; set; }
    }

    public interface IService<T> where T : class
    {
        IQueryable<T> Get();
        T Get(params object[] primaryKey);
        IList<T> Get(Expression<Func<T, bool>> filter);
        IList<T> Get(Expression<Func<T, bool>> filter, Pagination pagination);
        int Count(Expression<Func<T, bool>> filter);
        ErrorOr<T> Add(T item);
        void AddRange(params T[] items);
        ErrorOr<T> Update(T item);
        void UpdateRange(params T[] items);
        void Remove(params object[] primaryKey);
        void Remove(T item);
        void Remove(Expression<Func<T, bool>> filter);
        void RemoveRange(params T[] items);
    }

    /// <summary>
    /// Reads do not track; each write saves at once and then forgets what it tracked, so an entity
    /// read earlier in the request never clashes with the one being saved.
    /// </summary>
    public abstract class ServiceBase<T> : IService<T> where T : class
    {
        protected ServiceBase(IApplicationContext applicationContext, DbContext dbContext)
        {
            ApplicationContext = applicationContext;
            DbContext = (ALDAVAN.CMSDbContext)dbContext;
        }

        public IApplicationContext ApplicationContext { get; }
        public ALDAVAN.CMSDbContext DbContext { get; }
        public DbSet<T> CurrentDbSet => DbContext.Set<T>();

        public virtual IQueryable<T> Get() => CurrentDbSet;

        public virtual T Get(params object[] primaryKey)
        {
            var keys = DbContext.Model.FindEntityType(typeof(T)).FindPrimaryKey().Properties;
            var parameter = Expression.Parameter(typeof(T), "m");
            Expression body = null;
            for (int i = 0; i < keys.Count; i++)
            {
                var value = Convert.ChangeType(primaryKey[i], keys[i].ClrType);
                var equal = Expression.Equal(Expression.Property(parameter, keys[i].PropertyInfo), Expression.Constant(value, keys[i].ClrType));
                body = body == null ? equal : Expression.AndAlso(body, equal);
            }
            return CurrentDbSet.FirstOrDefault(Expression.Lambda<Func<T, bool>>(body, parameter));
        }

        public virtual IList<T> Get(Expression<Func<T, bool>> filter)
            => (filter == null ? CurrentDbSet : CurrentDbSet.Where(filter)).ToList();

        public virtual IList<T> Get(Expression<Func<T, bool>> filter, Pagination pagination)
        {
            var query = filter == null ? CurrentDbSet : CurrentDbSet.Where(filter);
            pagination.RecordCount = query.Count();
            return query.Skip(pagination.PageIndex * pagination.PageSize).Take(pagination.PageSize).ToList();
        }

        public virtual int Count(Expression<Func<T, bool>> filter)
            => filter == null ? CurrentDbSet.Count() : CurrentDbSet.Count(filter);

        protected virtual ErrorOr<T> Validate(T item)
        {
            var result = new ErrorOr<T>();
            var results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
            if (!System.ComponentModel.DataAnnotations.Validator.TryValidateObject(item, new System.ComponentModel.DataAnnotations.ValidationContext(item), results, true))
            {
                foreach (var error in results)
                {
                    result.AddError(error.MemberNames.FirstOrDefault(), error.ErrorMessage);
                }
            }
            return result;
        }

        public virtual ErrorOr<T> Add(T item)
        {
            var result = Validate(item);
            if (result.HasError)
            {
                return result;
            }
            if (item is EditorEntity entity)
            {
                entity.CreateDate = entity.LastUpdateDate = DateTime.Now;
            }
            CurrentDbSet.Add(item);
            SaveChanges();
            return result;
        }

        public virtual void AddRange(params T[] items)
        {
            CurrentDbSet.AddRange(items);
            SaveChanges();
        }

        public virtual ErrorOr<T> Update(T item)
        {
            var result = Validate(item);
            if (result.HasError)
            {
                return result;
            }
            if (item is EditorEntity entity)
            {
                entity.LastUpdateDate = DateTime.Now;
            }
            CurrentDbSet.Update(item);
            SaveChanges();
            return result;
        }

        public virtual void UpdateRange(params T[] items)
        {
            CurrentDbSet.UpdateRange(items);
            SaveChanges();
        }

        public virtual void Remove(params object[] primaryKey)
        {
            var item = Get(primaryKey);
            if (item != null)
            {
                Remove(item);
            }
        }

        public virtual void Remove(T item)
        {
            CurrentDbSet.Remove(item);
            SaveChanges();
        }

        public virtual void Remove(Expression<Func<T, bool>> filter) => RemoveRange(Get(filter).ToArray());

        public virtual void RemoveRange(params T[] items)
        {
            CurrentDbSet.RemoveRange(items);
            SaveChanges();
        }

        public void BeginTransaction(Action action)
        {
            if (DbContext.Database.CurrentTransaction != null)
            {
                action();
                return;
            }
            using (var transaction = DbContext.Database.BeginTransaction())
            {
                action();
                transaction.Commit();
            }
        }

        protected void SaveChanges()
        {
            DbContext.SaveChanges();
        }
    }
}

namespace ALDAVAN
{
    public class CMSDbContext : DbContext
    {
        public CMSDbContext(DbContextOptions<CMSDbContext> options) : base(options)
        {
            ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
        }

        /// <summary>Forgets what it saved, also for a plug-in that attaches and saves through the context itself.</summary>
        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            var count = base.SaveChanges(acceptAllChangesOnSuccess);
            ChangeTracker.Clear();
            return count;
        }

        public DbSet<ALDAVAN.Page.PageEntity> Page { get; set; }
        public DbSet<ALDAVAN.Widget.WidgetBasePart> WidgetBasePart { get; set; }
        public DbSet<ALDAVAN.MultiLanguage.Culture> Culture { get; set; }

        /// <summary>The assemblies whose [DataTable] classes and EF configurations are mapped.</summary>
        public static IEnumerable<Assembly> EntityAssemblies()
            => AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.StartsWith("ALDAVAN", StringComparison.Ordinal));

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            foreach (var assembly in EntityAssemblies())
            {
                foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
                {
                    var table = type.GetCustomAttribute<DataTableAttribute>(false);
                    if (table != null)
                    {
                        modelBuilder.Entity(type).ToTable(table.Name);
                    }
                }
                modelBuilder.ApplyConfigurationsFromAssembly(assembly);
            }
        }
    }
}

namespace ALDAVAN.MultiLanguage
{
    [DataTable("CMS_Culture")]
    public class Culture
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int CultureID { get; set; }
        public string CultureCode { get; set; }
        public string UrlCode { get; set; }
        public string Title { get; set; }
        public string Domain { get; set; }
        public bool IsActive { get; set; } = true;
    }

    /// <summary>Settings section Culture: IsEnable, and CultureMode (1: URL code, 2: domain).</summary>
    public class CultureSetting
    {
        public bool IsEnable { get; set; }
        public int CultureMode { get; set; }
        public bool UseUrlCode() => IsEnable && CultureMode == 1;
    }

    public interface ICultureService : IService<Culture>
    {
        IEnumerable<Culture> GetActiveCulture();
    }

    public class CultureService : ServiceBase<Culture>, ICultureService
    {
        public CultureService(IApplicationContext applicationContext, CMSDbContext dbContext) : base(applicationContext, dbContext)
        {
        }
        public IEnumerable<Culture> GetActiveCulture() => Get(m => m.IsActive);
    }

    /// <summary>A row of content in one culture; translations share ContentID, the first row's ID.</summary>
    public interface ILocalizeEntity
    {
        int ID { get; set; }
        string ContentID { get; set; }
        int CultureID { get; set; }
    }

    /// <summary>The other cultures that a saved item is also written to, as chosen on the form.</summary>
    public class CultureFlag
    {
        public int[] CultureIDs { get; set; }

        /// <summary>Puts the chosen cultures back on the model state of a redisplayed form; the
        /// stand-in's forms keep them on this bound object, so nothing is to be moved.</summary>
        public void Resotre(object entity)
        {
        }
    }

    public interface ILocalizeService<T> : IService<T> where T : class, ILocalizeEntity
    {
        ErrorOr<T> Add(T item, CultureFlag cultureFlag);
        ErrorOr<T> Update(T item, CultureFlag cultureFlag);
        T GetByCulture(int id);
        T GetByCultureId(int cultureId, int id);
    }

    public abstract class LocalizeService<T> : ServiceBase<T>, ILocalizeService<T> where T : class, ILocalizeEntity
    {
        protected LocalizeService(IApplicationContext applicationContext, DbContext dbContext) : base(applicationContext, dbContext)
        {
        }

        private int CurrentCultureID => ApplicationContext.Current()?.CurrentCulture?.CultureID ?? 0;

        public override T Get(params object[] primaryKey) => FulfillRelation(base.Get(primaryKey));

        public override ErrorOr<T> Add(T item)
        {
            if (item.CultureID == 0)
            {
                item.CultureID = CurrentCultureID;
            }
            var result = base.Add(item);
            if (result.HasError)
            {
                return result;
            }
            if (string.IsNullOrEmpty(item.ContentID))
            {
                item.ContentID = item.ID.ToString();
                base.Update(item);
            }
            SaveRelation(item);
            return result;
        }

        public override ErrorOr<T> Update(T item)
        {
            if (string.IsNullOrEmpty(item.ContentID))
            {
                item.ContentID = item.ID.ToString();
            }
            var result = base.Update(item);
            if (!result.HasError)
            {
                SaveRelation(item);
            }
            return result;
        }

        public virtual ErrorOr<T> Add(T item, CultureFlag cultureFlag)
        {
            var result = Add(item);
            if (!result.HasError)
            {
                WriteCultures(item, cultureFlag);
            }
            return result;
        }

        public virtual ErrorOr<T> Update(T item, CultureFlag cultureFlag)
        {
            var result = Update(item);
            if (!result.HasError)
            {
                WriteCultures(item, cultureFlag);
            }
            return result;
        }

        /// <summary>Writes the item's values to each other flagged culture, adding the row that is missing.</summary>
        private void WriteCultures(T item, CultureFlag cultureFlag)
        {
            foreach (var cultureId in (cultureFlag?.CultureIDs ?? new int[0]).Where(c => c != item.CultureID).Distinct())
            {
                var copy = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(item));
                var existing = Get(m => m.ContentID == item.ContentID && m.CultureID == cultureId).FirstOrDefault();
                copy.ID = existing?.ID ?? 0;
                copy.CultureID = cultureId;
                if (existing == null)
                {
                    Add(copy);
                }
                else
                {
                    Update(copy);
                }
            }
        }

        public virtual T GetByCulture(int id) => GetByCultureId(CurrentCultureID, id);

        public virtual T GetByCultureId(int cultureId, int id)
        {
            var item = base.Get(id);
            if (item == null)
            {
                return null;
            }
            return FulfillRelation(Get(m => m.ContentID == item.ContentID && m.CultureID == cultureId).FirstOrDefault());
        }

        public override void Remove(T item)
        {
            RemoveRelation(item);
            base.Remove(item);
        }

        protected virtual void SaveRelation(T item)
        {
        }

        protected virtual T FulfillRelation(T item) => item;

        protected virtual void RemoveRelation(T item)
        {
        }
    }
}
