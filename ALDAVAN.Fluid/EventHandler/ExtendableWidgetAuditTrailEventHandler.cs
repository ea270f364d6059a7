/*
 * Writes an audit-trail entry describing how an ExtendableWidget's property schema changed when
 * the widget is updated. Handle reacts to two named events in turn: on the updating event it
 * reloads the widget and keeps it in _oldWidget, and on the updated event it reloads again and
 * diffs the two PropertySchema strings. The diff parses each schema into a keyed property
 * collection and walks properties by key, nested child rows by position and options by Value. It
 * appends FieldChange entries whose Sequence is their index in the list. Because the handler holds
 * state, both events for one update must reach the same instance, updating first.
 */
using Easy;
using Easy.AuditTrail;
using Easy.Extend;
using Easy.RepositoryPattern;
using System;
using System.Collections.Generic;
using Easy.Models;
using System.Linq;
using ALDAVAN.Event;
using ALDAVAN.Fluid.Models;
using ALDAVAN.Widget;

namespace ALDAVAN.Fluid.EventHandler
{
    public sealed class ExtendableWidgetAuditTrailEventHandler : IEventHandler
    {
        private readonly IAuditTrailService _auditTrailService;
        private readonly IWidgetActivator _widgetActivator;
        private readonly IWidgetBasePartService _widgetBasePartService;
        private readonly ILocalize _localize;
        /// <summary>
        /// Snapshot taken on the updating event and read on the updated event; it stays set until
        /// the next updating event replaces it.
        /// </summary>
        private ExtendableWidget _oldWidget;

        public ExtendableWidgetAuditTrailEventHandler(IAuditTrailService auditTrailService, IWidgetActivator widgetActivator, IWidgetBasePartService widgetBasePartService, ILocalize localize)
        {
            _auditTrailService = auditTrailService;
            _widgetActivator = widgetActivator;
            _widgetBasePartService = widgetBasePartService;
            _localize = localize;
        }

        public void Handle(object entity, EventArg e)
        {
            // Events for any other entity type are ignored.
            if (!(entity is ExtendableWidget widget))
                return;

            if (e.Name == "ALDAVAN.Events.OnWidgetUpdating")
            {
                // Capture old state before update via the widget service
                _oldWidget = GetFullWidget(widget);
            }
            else if (e.Name == "ALDAVAN.Events.OnWidgetUpdated")
            {
                // Reloaded after the save, so set against the snapshot it shows what this update
                // changed.
                var newWidget = GetFullWidget(widget);
                AuditPropertiesUpdate(newWidget);
            }
        }

        private ExtendableWidget GetFullWidget(ExtendableWidget widget)
        {
            // Loads the base part by ID from the store instead of using the event's entity, then
            // lets the activator's widget service build the full widget from it; the as-cast
            // yields null for a widget that is not an ExtendableWidget.
            var basePart = _widgetBasePartService.Get(widget.ID);
            return _widgetActivator.Create(basePart).GetWidget(basePart) as ExtendableWidget;
        }

        private void AuditPropertiesUpdate(ExtendableWidget newWidget)
        {
            // No snapshot (no updating event seen) or a failed reload means nothing is audited.
            if (_oldWidget == null || newWidget == null)
                return;

            var oldSchema = _oldWidget.PropertySchema;
            var newSchema = newWidget.PropertySchema;

            var changes = ComparePropertySchema(oldSchema, newSchema);

            // An update that leaves the schema unchanged writes no audit entry.
            if (!changes.Any())
                return;

            _auditTrailService.AuditUpdate(typeof(ExtendableWidget), newWidget.ID, changes);
        }

        private List<FieldChange> ComparePropertySchema(string oldSchema, string newSchema)
        {
            var changes = new List<FieldChange>();

            var oldProperties = ParseSchema(oldSchema);
            var newProperties = ParseSchema(newSchema);

            // Parse failures arrive here as null, so a malformed old schema makes every new
            // property look added, and a malformed new one makes every old property look deleted.
            if (oldProperties == null && newProperties == null)
                return changes;

            // Each new top-level property is logged once as added; its options and children are
            // not itemised.
            if (oldProperties == null && newProperties != null)
            {
                foreach (var prop in newProperties)
                {
                    AddSchemaChanges(null, prop.Value, prop.Key, changes, false);
                }
                return changes;
            }

            if (oldProperties != null && newProperties == null)
            {
                foreach (var prop in oldProperties)
                {
                    AddSchemaChanges(prop.Value, null, prop.Key, changes, true);
                }
                return changes;
            }

            // Keys from both sides, so a property present in only one schema is still visited and
            // reported as added or deleted.
            var propertyNames = oldProperties.Keys.Union(newProperties.Keys).Distinct();

            foreach (var propertyName in propertyNames)
            {
                var hasOldProp = oldProperties.ContainsKey(propertyName);
                var hasNewProp = newProperties.ContainsKey(propertyName);

                if (hasOldProp && hasNewProp)
                {
                    var oldProp = oldProperties[propertyName];
                    var newProp = newProperties[propertyName];
                    CompareSchemaProperty(oldProp, newProp, propertyName, changes);
                }
                else if (hasOldProp)
                {
                    var oldProp = oldProperties[propertyName];
                    AddSchemaChanges(oldProp, null, propertyName, changes, true);
                }
                else if (hasNewProp)
                {
                    var newProp = newProperties[propertyName];
                    AddSchemaChanges(null, newProp, propertyName, changes, false);
                }
            }

            return changes;
        }

        private ExtendPropertyCollection ParseSchema(string schema)
        {
            // Null and empty schemas are treated the same as an unparseable one.
            if (string.IsNullOrEmpty(schema))
                return null;

            try
            {
                string error;
                // The error text from Deserialize is discarded; callers only learn whether a
                // collection came back.
                return ExtendPropertyCollection.Deserialize(schema, out error);
            }
            catch
            {
                return null;
            }
        }

        private void CompareSchemaProperty(ExtendProperty oldProp, ExtendProperty newProp, string propertyName, List<FieldChange> changes, string parentDisplayName = null)
        {
            // The label prefers the old display name, so a renamed property is reported under its
            // previous name; under a parent it becomes, for example, Address.City.
            var displayName = oldProp?.DisplayName ?? newProp?.DisplayName ?? propertyName;
            var fullDisplayName = parentDisplayName != null ? $"{parentDisplayName}.{displayName}" : displayName;

            // Ordinal comparison makes a case-only change, such as Text to text, count as a
            // change. ChangeType is Added when the old value is null, Deleted when the new one is
            // null, otherwise Changed.
            if (!string.Equals(oldProp?.FieldType, newProp?.FieldType, StringComparison.Ordinal))
            {
                changes.Add(new FieldChange
                {
                    Sequence = changes.Count,
                    FieldDisplayName = $"{fullDisplayName} ({_localize.Get("field_type")})",
                    ChangeType = oldProp?.FieldType == null ? (int)ChangeType.ItemAdded : (newProp?.FieldType == null ? (int)ChangeType.ItemDeleted : (int)ChangeType.ItemChanged),
                    OldValue = oldProp?.FieldType,
                    NewValue = newProp?.FieldType
                });
            }

            if (!string.Equals(oldProp?.DisplayName, newProp?.DisplayName, StringComparison.Ordinal))
            {
                changes.Add(new FieldChange
                {
                    Sequence = changes.Count,
                    FieldDisplayName = $"{fullDisplayName} ({_localize.Get("display_name")})",
                    ChangeType = oldProp?.DisplayName == null ? (int)ChangeType.ItemAdded : (newProp?.DisplayName == null ? (int)ChangeType.ItemDeleted : (int)ChangeType.ItemChanged),
                    OldValue = oldProp?.DisplayName,
                    NewValue = newProp?.DisplayName
                });
            }

            // Compared as nullable bools and always logged as Changed, with the flags as text such
            // as False and True.
            if (oldProp?.IsRequired != newProp?.IsRequired)
            {
                changes.Add(new FieldChange
                {
                    Sequence = changes.Count,
                    FieldDisplayName = $"{fullDisplayName} ({_localize.Get("required_field")})",
                    ChangeType = (int)ChangeType.ItemChanged,
                    OldValue = oldProp?.IsRequired.ToString(),
                    NewValue = newProp?.IsRequired.ToString()
                });
            }

            // Missing option lists become empty so the three passes below need no null checks;
            // options are matched by Value only.
            var oldOptions = oldProp?.FieldOptions ?? new List<ExtendPropertyOption>();
            var newOptions = newProp?.FieldOptions ?? new List<ExtendPropertyOption>();

            // Example: old options [Red=1] and new [Crimson=1, Blue=2] give one added entry Blue=2
            // here, none in the deleted pass, and one changed entry from Red=1 to Crimson=1 in the
            // third pass.
            foreach (var option in newOptions.Where(n => !oldOptions.Any(o => o.Value == n.Value)).ToList())
            {
                changes.Add(new FieldChange
                {
                    Sequence = changes.Count,
                    FieldDisplayName = $"{fullDisplayName} ({_localize.Get("field_options")})",
                    ChangeType = (int)ChangeType.ItemAdded,
                    NewValue = $"{option.DisplayText}={option.Value}"
                });
            }

            foreach (var option in oldOptions.Where(o => !newOptions.Any(n => n.Value == o.Value)).ToList())
            {
                changes.Add(new FieldChange
                {
                    Sequence = changes.Count,
                    FieldDisplayName = $"{fullDisplayName} ({_localize.Get("field_options")})",
                    ChangeType = (int)ChangeType.ItemDeleted,
                    OldValue = $"{option.DisplayText}={option.Value}"
                });
            }

            foreach (var option in newOptions.Where(n =>
            {
                // With duplicate Values only the first old option carrying that Value is compared.
                var oldOpt = oldOptions.FirstOrDefault(o => o.Value == n.Value);
                return oldOpt != null && oldOpt.DisplayText != n.DisplayText;
            }).ToList())
            {
                var oldOption = oldOptions.First(o => o.Value == option.Value);
                changes.Add(new FieldChange
                {
                    Sequence = changes.Count,
                    FieldDisplayName = $"{fullDisplayName} ({_localize.Get("field_options")})",
                    ChangeType = (int)ChangeType.ItemChanged,
                    OldValue = $"{oldOption.DisplayText}={oldOption.Value}",
                    NewValue = $"{option.DisplayText}={option.Value}"
                });
            }

            // Child rows get displayName, not fullDisplayName, as their parent, so a nested label
            // carries only its immediate parent's name, such as Item.Title rather than
            // Section.Item.Title.
            if (oldProp?.Children != null || newProp?.Children != null)
            {
                CompareSchemaChildren(oldProp?.Children, newProp?.Children, displayName, changes);
            }
        }

        private void CompareSchemaChildren(List<ExtendPropertyCollection> oldChildren, List<ExtendPropertyCollection> newChildren, string parentFieldName, List<FieldChange> changes)
        {
            if (oldChildren == null)
                oldChildren = new List<ExtendPropertyCollection>();
            if (newChildren == null)
                newChildren = new List<ExtendPropertyCollection>();

            // Rows are paired by position: old 3 rows against new 2 compares rows 0 and 1 property
            // by property and reports every property of row 2 as deleted. A row inserted at the
            // front therefore shows as changes in each later row plus one added row.
            var maxIndex = Math.Max(oldChildren.Count, newChildren.Count);

            for (int i = 0; i < maxIndex; i++)
            {
                var hasOldChild = i < oldChildren.Count;
                var hasNewChild = i < newChildren.Count;

                if (hasOldChild && hasNewChild)
                {
                    var oldChild = oldChildren[i];
                    var newChild = newChildren[i];

                    var childPropertyNames = oldChild.Keys.Union(newChild.Keys).Distinct();

                    foreach (var propertyName in childPropertyNames)
                    {
                        var hasOldProp = oldChild.ContainsKey(propertyName);
                        var hasNewProp = newChild.ContainsKey(propertyName);

                        if (hasOldProp && hasNewProp)
                        {
                            var oldProp = oldChild[propertyName];
                            var newProp = newChild[propertyName];
                            CompareSchemaProperty(oldProp, newProp, propertyName, changes, parentFieldName);
                        }
                        else if (hasOldProp)
                        {
                            var oldProp = oldChild[propertyName];
                            AddSchemaChanges(oldProp, null, propertyName, changes, true, parentFieldName);
                        }
                        else if (hasNewProp)
                        {
                            var newProp = newChild[propertyName];
                            AddSchemaChanges(null, newProp, propertyName, changes, false, parentFieldName);
                        }
                    }
                }
                else if (hasOldChild)
                {
                    var oldChild = oldChildren[i];
                    foreach (var propertyName in oldChild.Keys)
                    {
                        var oldProp = oldChild[propertyName];
                        AddSchemaChanges(oldProp, null, propertyName, changes, true, parentFieldName);
                    }
                }
                else if (hasNewChild)
                {
                    var newChild = newChildren[i];
                    foreach (var propertyName in newChild.Keys)
                    {
                        var newProp = newChild[propertyName];
                        AddSchemaChanges(null, newProp, propertyName, changes, false, parentFieldName);
                    }
                }
            }
        }

        /// <summary>
        /// Records a whole property appearing or disappearing as a single entry whose value is its
        /// display name; unlike CompareSchemaProperty it does not itemise field type, options or
        /// children.
        /// </summary>
        private void AddSchemaChanges(ExtendProperty oldProp, ExtendProperty newProp, string propertyName, List<FieldChange> changes, bool isDeletion, string parentDisplayName = null)
        {
            var displayName = oldProp?.DisplayName ?? newProp?.DisplayName ?? propertyName;

            var fullDisplayName = parentDisplayName != null ? $"{parentDisplayName}.{displayName}" : displayName;

            if (isDeletion)
            {
                changes.Add(new FieldChange
                {
                    Sequence = changes.Count,
                    FieldDisplayName = fullDisplayName ?? "",
                    ChangeType = (int)ChangeType.ItemDeleted,
                    OldValue = displayName
                });
            }
            else
            {
                changes.Add(new FieldChange
                {
                    Sequence = changes.Count,
                    FieldDisplayName = fullDisplayName ?? "",
                    ChangeType = (int)ChangeType.ItemAdded,
                    NewValue = displayName
                });
            }
        }
    }
}
