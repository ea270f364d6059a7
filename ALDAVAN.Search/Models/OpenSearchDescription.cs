/*
 * Object model for an OpenSearch description document, mapped by XmlSerializer attributes. Each of
 * the four classes maps to one element: the document, its image, a URL template and a template
 * parameter. Members named in lower case keep that spelling because XmlSerializer uses the member
 * name as the XML attribute name. Null reference members are left out of the output, while the
 * byte width and height are always written, as 0 when unset.
 */
using System;
using System.Xml.Serialization;

namespace ALDAVAN.Search.Models
{
    /// <summary>
    /// Root element. IsNullable false means a null instance is not written as an xsi:nil root.
    /// Child elements take the root's namespace unless a member sets its own.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://a9.com/-/spec/opensearch/1.1/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://a9.com/-/spec/opensearch/1.1/", IsNullable = false)]
    public class OpenSearchDescription
    {

        /// <summary>
        /// Backing fields only; each property below reads and writes its field with no checks, so
        /// any value, null included, is accepted.
        /// </summary>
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
        /// With no wrapper element, each array entry is written as its own Url element directly
        /// under the root. This lets one description list several templates, for example one for
        /// result pages and one for suggestions.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Url")]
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
        /// The only member placed in a different namespace, so it serializes with its own namespace
        /// declaration rather than the OpenSearch one.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.mozilla.org/2006/browser/search/")]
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
    /// Image element: the element text is the image location, and its size and MIME type are
    /// carried as attributes.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://a9.com/-/spec/opensearch/1.1/")]
    public class OpenSearchDescriptionImage
    {

        /// <summary>
        /// byte limits width and height to 0 through 255; larger numbers cannot be assigned without
        /// an explicit cast, which wraps them.
        /// </summary>
        private byte widthField;

        private byte heightField;

        private string typeField;

        private string valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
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

        [System.Xml.Serialization.XmlAttributeAttribute()]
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

        [System.Xml.Serialization.XmlAttributeAttribute()]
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
        /// XmlText makes Value the text content of the Image element instead of a child element or
        /// attribute.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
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
    /// One URL template: type names the MIME type of the results, and template holds the search URL
    /// with placeholders that the client fills in.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://a9.com/-/spec/opensearch/1.1/")]
    public class OpenSearchDescriptionUrl
    {

        private OpenSearchDescriptionUrlParam[] paramField;

        private string typeField;

        private string templateField;

        /// <summary>
        /// Written as repeated Param child elements of this Url with no wrapper, each carrying a
        /// name and a value attribute.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Param")]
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

        [System.Xml.Serialization.XmlAttributeAttribute()]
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

        [System.Xml.Serialization.XmlAttributeAttribute()]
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
    /// A single name/value pair. Both are attributes, so it serializes as an empty Param element
    /// carrying them.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://a9.com/-/spec/opensearch/1.1/")]
    public class OpenSearchDescriptionUrlParam
    {
        private string nameField;

        private string valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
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

        [System.Xml.Serialization.XmlAttributeAttribute()]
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
