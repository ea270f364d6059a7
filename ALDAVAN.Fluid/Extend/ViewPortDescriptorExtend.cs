using Easy.MetaData;

namespace ALDAVAN.Fluid.Extend
{
    public static class ViewPortDescriptorExtend
    {
        /// <summary>
        /// Edits the property (an ExtendPropertyCollection as JSON) with the field editor.
        /// </summary>
        public static ViewPortDescriptor AsFieldEditor(this ViewPortDescriptor descriptor)
        {
            descriptor.TemplateName = "FieldEditor";
            return descriptor;
        }
    }
}
