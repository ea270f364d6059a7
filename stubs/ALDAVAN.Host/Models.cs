// Stand-in for the CMS host's base models, extend-field schemas and form metadata. Only what the
// plug-ins call.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using Easy.Constant;
using Newtonsoft.Json;

namespace Easy.Models
{
    public class EditorEntity
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public int? Status { get; set; }
        public string CreateBy { get; set; }
        public string CreatebyName { get; set; }
        public DateTime? CreateDate { get; set; }
        public string LastUpdateBy { get; set; }
        public string LastUpdateByName { get; set; }
        public DateTime? LastUpdateDate { get; set; }
        [NotMapped]
        public ActionType ActionType { get; set; }
    }

    public class ExtendPropertyOption
    {
        public string DisplayText { get; set; }
        public string Value { get; set; }
    }

    public class ExtendProperty
    {
        public string DisplayName { get; set; }
        public string FieldType { get; set; }
        public bool IsRequired { get; set; }
        public List<ExtendPropertyOption> FieldOptions { get; set; }
        public List<ExtendPropertyCollection> Children { get; set; }
        public object Value { get; set; }
    }

    /// <summary>Fields by name, kept as JSON.</summary>
    public class ExtendPropertyCollection : Dictionary<string, ExtendProperty>
    {
        /// <summary>Gives null and the parser's message in error when the JSON does not parse.</summary>
        public static ExtendPropertyCollection Deserialize(string json, out string error)
        {
            error = null;
            try
            {
                return JsonConvert.DeserializeObject<ExtendPropertyCollection>(json ?? string.Empty) ?? new ExtendPropertyCollection();
            }
            catch (JsonException ex)
            {
                error = ex.Message;
                return null;
            }
        }

        public string Serialize() => JsonConvert.SerializeObject(this);
    }

    public interface IExtendAbleObject
    {
        ExtendPropertyCollection Properties { get; set; }
    }
}

namespace Easy.MetaData
{
    /// <summary>How a form shows one property; each call records its setting and returns itself.</summary>
    public class ViewPortDescriptor
    {
        public ViewPortDescriptor(string name) => Name = name;
        public string Name { get; }
        public string TemplateName { get; set; }
        public bool IsHidden { get; set; }
        public bool IsRequired { get; set; }
        public int OrderIndex { get; set; }
        public string Pattern { get; set; }
        public Dictionary<string, object> Settings { get; } = new Dictionary<string, object>();

        private ViewPortDescriptor As(string template)
        {
            TemplateName = template;
            return this;
        }
        public ViewPortDescriptor AsHidden()
        {
            IsHidden = true;
            return As("Hidden");
        }
        public ViewPortDescriptor AsTextBox() => As("TextBox");
        public ViewPortDescriptor AsTextArea() => As("TextArea");
        public ViewPortDescriptor AsDropDownList() => As("DropDownList");
        public ViewPortDescriptor AsCheckBox() => As("CheckBox");
        public ViewPortDescriptor AsListEditor() => As("ListEditor");
        public ViewPortDescriptor AsMultipleSelectTree(string action, string controller)
        {
            Settings["TreeSource"] = controller + "/" + action;
            return As("MultipleSelectTree");
        }
        public ViewPortDescriptor AsWidgetTemplateChooser() => As("WidgetTemplateChooser");
        public ViewPortDescriptor PageSelector()
        {
            Settings["PageSelector"] = true;
            return this;
        }
        public ViewPortDescriptor InnerUrl()
        {
            Settings["InnerUrl"] = true;
            return this;
        }
        public ViewPortDescriptor Required()
        {
            IsRequired = true;
            return this;
        }
        public ViewPortDescriptor Order(int order)
        {
            OrderIndex = order;
            return this;
        }
        public ViewPortDescriptor RegularExpression(string pattern)
        {
            Pattern = pattern;
            return this;
        }
        public ViewPortDescriptor Range(int min, int max)
        {
            Settings["Range"] = new[] { min, max };
            return this;
        }
        public ViewPortDescriptor DataSource(string key, SourceType sourceType)
        {
            Settings["DataSource"] = key;
            Settings["SourceType"] = sourceType;
            return this;
        }
        public ViewPortDescriptor DataSource(SourceType sourceType)
        {
            Settings["SourceType"] = sourceType;
            return this;
        }
        public ViewPortDescriptor DataSource(Func<Dictionary<string, string>> source)
        {
            Settings["DataSource"] = source;
            return this;
        }
    }

    public abstract class ViewMetaData<T>
    {
        public Dictionary<string, ViewPortDescriptor> ViewPortDescriptors { get; } = new Dictionary<string, ViewPortDescriptor>();

        protected ViewMetaData()
        {
            ViewConfigure();
        }

        protected abstract void ViewConfigure();

        protected ViewPortDescriptor ViewConfig(Expression<Func<T, object>> expression)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            var name = ((MemberExpression)body).Member.Name;
            if (!ViewPortDescriptors.TryGetValue(name, out var descriptor))
            {
                ViewPortDescriptors[name] = descriptor = new ViewPortDescriptor(name);
            }
            return descriptor;
        }
    }
}

namespace ALDAVAN.MetaData
{
    public abstract class WidgetMetaData<T> : Easy.MetaData.ViewMetaData<T> where T : ALDAVAN.Widget.WidgetBase
    {
        private int _order = 100;
        protected int NextOrder() => ++_order;

        protected override void ViewConfigure()
        {
            ViewConfig(m => m.ID).AsHidden();
            ViewConfig(m => m.PageId).AsHidden();
            ViewConfig(m => m.ZoneId).AsDropDownList().Required();
            ViewConfig(m => m.Title).AsTextBox().Order(NextOrder());
            ViewConfig(m => m.PartialView).AsDropDownList().Order(NextOrder());
        }
    }
}
