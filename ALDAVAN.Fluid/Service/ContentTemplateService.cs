/*
 * Manages ContentTemplate records and registers each template's Fluid source with the template
 * parser under the key "FluidView-{ID}". Add and Update first compile the template through
 * CompileTemplate and save only when that succeeds; otherwise they return the compile error.
 * Remove refuses to delete a template while any widget part's PartialView names the same key.
 * GetDefaultTemplate reads a starter .liquid file from the plugin's Liquid folder.
 */
using System;
using System.Linq;
using Easy;
using Easy.Extend;
using Easy.RepositoryPattern;
using ALDAVAN.Fluid.Models;
using ALDAVAN.Widget;
using System.IO;
using System.Text;
using ALDAVAN.Fluid.FluidEngine;

namespace ALDAVAN.Fluid.Service
{
    public class ContentTemplateService : ServiceBase<ContentTemplate>, IContentTemplateService
    {
        readonly IWidgetBasePartService _widgetBasePartService;
        readonly IFluidTemplateParser _fluidTemplateParser;
        readonly ILocalize _localize;
        public ContentTemplateService(IApplicationContext applicationContext,
            IWidgetBasePartService widgetBasePartService,
            ILocalize localize,
              CMSDbContext dbContext, IFluidTemplateParser fluidTemplateParser)
            : base(applicationContext, dbContext)
        {
            _widgetBasePartService = widgetBasePartService;
            _localize = localize;
            _fluidTemplateParser = fluidTemplateParser;
        }
        public override ErrorOr<ContentTemplate> Add(ContentTemplate item)
        {
            // Any preset ID is cleared before saving. Compilation runs before base.Add, so the
            // parser key for a new item is built from this cleared value, giving "FluidView-0".
            if (item.ID > 0)
            {
                item.ID = 0;
            }
			 var result = CompileTemplate(item);
            if (result.HasError)
            {
                return result;
            }
            return base.Add(item);
        }

        /// <summary>
        /// Registers item.Template with the parser under "FluidView-{ID}". Any exception thrown
        /// while doing so becomes an ErrorOr carrying a "Template" error with the exception
        /// message, and an empty ErrorOr means success.
        /// </summary>
        private ErrorOr<ContentTemplate> CompileTemplate(ContentTemplate item)
        {
            try
            {
                _fluidTemplateParser.UpdateFluidTemplate($"FluidView-{item.ID}", key =>
                {
                    return item.Template;
                });

            }
            catch (Exception ex)
            {
                return new Error("Template", ex.Message);
            }
            return new ErrorOr<ContentTemplate>();
        }

        public override ErrorOr<ContentTemplate> Update(ContentTemplate item)
        {
			 var result = CompileTemplate(item);
            if (result.HasError)
            {
                return result;
            }
            return base.Update(item);
        }

        /// <summary>
        /// Returns the text of &lt;plugin path&gt;/Liquid/&lt;applyTo&gt;.liquid read as UTF-8, so
        /// applyTo "Article" reads Liquid/Article.liquid. A missing file yields an empty string
        /// rather than an error.
        /// </summary>
        public string GetDefaultTemplate(string applyTo)
        {
            var filePath = Path.Combine(PluginBase.GetPath<FluidPlug>(), "Liquid", applyTo + ".liquid");
            if (System.IO.File.Exists(filePath))
            {
                return System.IO.File.ReadAllText(filePath, System.Text.Encoding.UTF8);
            }
            return string.Empty;
        }

		public override void Remove(ContentTemplate item)
		{
			// This "FluidView-{0}" pattern has to stay identical to the key used in
			// CompileTemplate, or a template that is in use would not be detected here.
			if (_widgetBasePartService.Count(m => m.PartialView == "FluidView-{0}".FormatWith(item.ID)) > 0)
            {
                throw new Exception(_localize.Get("The template is being used, could not delete"));
			}
			base.Remove(item);
		}

    }
}
