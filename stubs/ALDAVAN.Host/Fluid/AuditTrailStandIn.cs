// Stand-in for the CMS host's audit trail: a store of field changes per entity, and a host admin
// endpoint that reads them back. Only what the plug-ins call.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Easy;
using Easy.Mvc.Authorize;
using Easy.RepositoryPattern;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Easy.AuditTrail
{
    public enum ChangeType
    {
        ItemAdded = 1,
        ItemDeleted = 2,
        ItemChanged = 3
    }

    public class FieldChange
    {
        public int Sequence { get; set; }
        public string FieldDisplayName { get; set; }
        public int ChangeType { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }

    /// <summary>One audited update of an entity; its field changes are kept as JSON.</summary>
    [DataTable("CMS_AuditTrail")]
    public class AuditTrailEntry
    {
        [Key]
        public int ID { get; set; }
        public string EntityType { get; set; }
        public string EntityId { get; set; }
        public string Changes { get; set; }
        public DateTime CreateDate { get; set; }
    }

    public interface IAuditTrailService : IService<AuditTrailEntry>
    {
        void AuditUpdate(Type entityType, object id, IEnumerable<FieldChange> changes);
    }

    public class AuditTrailService : ServiceBase<AuditTrailEntry>, IAuditTrailService
    {
        public AuditTrailService(IApplicationContext applicationContext, ALDAVAN.CMSDbContext dbContext) : base(applicationContext, dbContext)
        {
        }

        public void AuditUpdate(Type entityType, object id, IEnumerable<FieldChange> changes)
        {
            Add(new AuditTrailEntry
            {
                EntityType = entityType.FullName,
                EntityId = id?.ToString(),
                Changes = JsonConvert.SerializeObject(changes),
                CreateDate = DateTime.Now
            });
        }
    }

    /// <summary>Host admin: GET /HostAdmin/AuditTrail?entityId=... lists the entries of an entity.</summary>
    [DefaultAuthorize]
    public class AuditTrailController : Controller
    {
        private readonly IAuditTrailService _auditTrailService;
        public AuditTrailController(IAuditTrailService auditTrailService) => _auditTrailService = auditTrailService;

        [HttpGet("HostAdmin/AuditTrail")]
        public IActionResult Index(string entityId)
        {
            var entries = _auditTrailService.Get(m => m.EntityId == entityId).OrderBy(m => m.ID)
                .Select(m => new { m.ID, m.EntityType, m.EntityId, m.CreateDate, Changes = JsonConvert.DeserializeObject<List<FieldChange>>(m.Changes) });
            return Json(entries);
        }
    }
}
