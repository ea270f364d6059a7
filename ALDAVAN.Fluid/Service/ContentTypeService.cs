/*
 * Manages ContentType records whose ContentSchema holds a serialized ExtendPropertyCollection.
 * GetSchema deserializes a type's schema by ID. Validate adds a ContentSchema error for any item
 * whose schema fails to deserialize, so a failing schema is reported as a validation error.
 */
using Easy;
using Easy.Constant;
using Easy.Extend;
using Easy.RepositoryPattern;
using System;
using ALDAVAN.Fluid.Models;

namespace ALDAVAN.Fluid.Service
{
    public class ContentTypeService : ServiceBase<ContentType>, IContentTypeService
    {
        private readonly ILocalize _localize;
        public ContentTypeService(IApplicationContext applicationContext, CMSDbContext dbContext, ILocalize localize)
            : base(applicationContext, dbContext)
        {
            _localize = localize;
        }

        /// <summary>
        /// An unknown typeId yields an empty collection. The error string from Deserialize is
        /// discarded here, so the caller receives whatever Deserialize returns.
        /// </summary>
        public Easy.Models.ExtendPropertyCollection GetSchema(int typeId)
        {
            var typeData = this.Get(typeId);
            if (typeData == null)
            {
                return new Easy.Models.ExtendPropertyCollection();
            }
            string error;
            return Easy.Models.ExtendPropertyCollection.Deserialize(typeData.ContentSchema, out error);
        }

        protected override ErrorOr<ContentType> Validate(ContentType item)
        {
            var result = base.Validate(item);
            // Both an error reported through the out parameter and an exception thrown by
            // Deserialize end up as a ContentSchema error added to the base validation result.
            try
            {
                string error;
                Easy.Models.ExtendPropertyCollection.Deserialize(item.ContentSchema, out error);
                if (error.IsNotNullAndWhiteSpace())
                {
                    throw new Exception(error);
                }
            }
            catch (Exception e)
            {
                result.AddError(nameof(ContentType.ContentSchema), e.Message);
            }
            return result;
        }
    }
}
