/*
 * Maps an OpenSearch 1.1 description document onto classes for XmlSerializer. The root and its
 * children use the OpenSearch 1.1 namespace, while SearchForm alone is placed in a separate
 * Mozilla search namespace. Image, Url and Param are nested element types. The lowercase property
 * names are kept because XmlSerializer writes a member's name as its XML name unless an attribute
 * overrides it, so renaming them changes the output. Reference-typed properties left null are
 * omitted when written.
 */
using System;
using System.Xml.Serialization;

namespace ALDAVAN.Search.Models
{
    /// <summary>
    /// XmlRoot makes this type the document element, in the same namespace as its child elements.
    /// </summary>
    [Serializable()]
    [XmlType(AnonymousType = true, Namespace = "http://a9.com/-/spec/opensearch/1.1/")]
    [XmlRoot(Namespace = "http://a9.com/-/spec/opensearch/1.1/", IsNullable = false)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class OpenSearchDescription
    {

        private string shortNameField;

        private string descriptionField;

        private string inputEncodingField;

        private OpenSearchDescriptionImage imageField;

        private OpenSearchDescriptionUrl[] urlField;

        private string searchFormField;

        public string ShortName
        {
            get
            {
                return this.shortNameField;
            }
            set
            {
                this.shortNameField = value;
            }
        }

        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        public string InputEncoding
        {
            get
            {
                return this.inputEncodingField;
            }
            set
            {
                this.inputEncodingField = value;
            }
        }

        public OpenSearchDescriptionImage Image
        {
            get
            {
                return this.imageField;
            }
            set
            {
                this.imageField = value;
            }
        }

        /// <summary>
        /// Written as one "Url" element per array entry, directly under the root with no wrapping
        /// element. A null or empty array writes none.
        /// </summary>
        [XmlElement("Url")]
        public OpenSearchDescriptionUrl[] Url
        {
            get
            {
                return this.urlField;
            }
            set
            {
                this.urlField = value;
            }
        }

        /// <summary>
        /// Only this element is qualified with the Mozilla namespace. Every other member keeps the
        /// OpenSearch one.
        /// </summary>
        [XmlElement(Namespace = "http://www.mozilla.org/2006/browser/search/")]
        public string SearchForm
        {
            get
            {
                return this.searchFormField;
            }
            set
            {
                this.searchFormField = value;
            }
        }
    }

    /// <summary>
    /// Written as the Image element, with width, height and type as attributes and Value as the
    /// element's text content.
    /// </summary>
    [Serializable()]
    [XmlType(AnonymousType = true, Namespace = "http://a9.com/-/spec/opensearch/1.1/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class OpenSearchDescriptionImage
    {

        /// <summary>
        /// A byte limits width and height to 0–255. Being a value type, an unset size is still
        /// written as 0 rather than left out.
        /// </summary>
        private byte widthField;

        private byte heightField;

        private string typeField;

        private string valueField;

        [XmlAttribute()]
        public byte width
        {
            get
            {
                return this.widthField;
            }
            set
            {
                this.widthField = value;
            }
        }

        [XmlAttribute()]
        public byte height
        {
            get
            {
                return this.heightField;
            }
            set
            {
                this.heightField = value;
            }
        }

        [XmlAttribute()]
        public string type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        /// <summary>
        /// XmlText places this string as the element's own content instead of a child element.
        /// </summary>
        [XmlText()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    /// <summary>
    /// One search URL: type and template are attributes, and each Param is a child element.
    /// </summary>
    [Serializable()]
    [XmlType(AnonymousType = true, Namespace = "http://a9.com/-/spec/opensearch/1.1/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class OpenSearchDescriptionUrl
    {

        private OpenSearchDescriptionUrlParam[] paramField;

        private string typeField;

        private string templateField;

        /// <summary>
        /// Written as one "Param" element per array entry, with no wrapper element.
        /// </summary>
        [XmlElement("Param")]
        public OpenSearchDescriptionUrlParam[] Param
        {
            get
            {
                return this.paramField;
            }
            set
            {
                this.paramField = value;
            }
        }

        [XmlAttribute()]
        public string type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        [XmlAttribute()]
        public string template
        {
            get
            {
                return this.templateField;
            }
            set
            {
                this.templateField = value;
            }
        }
    }

    /// <summary>
    /// A name and value pair written as two attributes of a Param element.
    /// </summary>
    [Serializable()]
    [XmlType(AnonymousType = true, Namespace = "http://a9.com/-/spec/opensearch/1.1/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class OpenSearchDescriptionUrlParam
    {

        private string nameField;

        private string valueField;

        [XmlAttribute()]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [XmlAttribute()]
        public string value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
