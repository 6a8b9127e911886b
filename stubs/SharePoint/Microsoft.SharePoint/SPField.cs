// Stand-in for Microsoft.SharePoint.SPField, its typed subclasses, SPFieldCollection, SPFieldLink(Collection) and field type definitions.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>A column; its state is its schema element (Field ID Name StaticName DisplayName Type Group ...).</summary>
    public partial class SPField
    {
        internal readonly XElement Element;

        internal SPField(XElement element)
        {
            Element = element;
        }

        internal static SPField Of(XElement e)
        {
            return Store.Get(e, x =>
            {
                switch (Store.Attr(x, "Type"))
                {
                    case "Text": return new SPFieldText(x);
                    case "Note": return new SPFieldMultiLineText(x);
                    case "Number": return new SPFieldNumber(x);
                    case "DateTime": return new SPFieldDateTime(x);
                    case "Choice": return new SPFieldChoice(x);
                    case "MultiChoice": return new SPFieldMultiChoice(x);
                    case "Lookup": case "LookupMulti": return new SPFieldLookup(x);
                    case "User": case "UserMulti": return new SPFieldUser(x);
                    case "URL": return new SPFieldUrl(x);
                    default: return new SPField(x);
                }
            });
        }

        internal bool B(string name) { return Store.Bool(Element, name); }

        public Guid Id { get { return Store.Guid(Element, "ID"); } }
        public string InternalName { get { return Store.Attr(Element, "Name"); } }
        public string StaticName { get { return Store.Attr(Element, "StaticName") ?? InternalName; } }
        public string Title { get { return Store.Attr(Element, "DisplayName") ?? InternalName; } set { Store.Set(Element, "DisplayName", value); } }
        public string Description { get { return Store.Attr(Element, "Description") ?? ""; } set { Store.Set(Element, "Description", value); } }
        public string Group { get { return Store.Attr(Element, "Group") ?? ""; } set { Store.Set(Element, "Group", value); } }
        public bool Hidden { get { return B("Hidden"); } set { Store.Set(Element, "Hidden", value); } }
        public bool Required { get { return B("Required"); } set { Store.Set(Element, "Required", value); } }
        public bool Sealed { get { return B("Sealed"); } set { Store.Set(Element, "Sealed", value); } }
        public bool ReadOnlyField { get { return B("ReadOnly"); } }
        public string DefaultValue { get { return (string)Element.Element("Default"); } }
        public string TypeAsString { get { return Store.Attr(Element, "Type"); } }
        public string SchemaXml { get { return Element.ToString(SaveOptions.DisableFormatting); } }

        public SPFieldType Type
        {
            get
            {
                SPFieldType t;
                string s = TypeAsString ?? "";
                if (s == "UserMulti") return SPFieldType.User;
                if (s == "LookupMulti") return SPFieldType.Lookup;
                return Enum.TryParse(s, out t) ? t : SPFieldType.Invalid;
            }
        }

        /// <summary>
        /// Empty, because the setters write straight into the schema element. In SharePoint, a
        /// column's changes are saved only by Update.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>Pushes this column's schema to the list columns made from it.</summary>
        public void Update(bool pushChangesToLists)
        {
            if (!pushChangesToLists || Element.Parent.Parent.Name != "Web") return;
            foreach (XElement f in Element.Parent.Parent.Descendants("List").SelectMany(l => Store.Section(l, "Fields", "Field")).Where(f => Store.Guid(f, "ID") == Id).ToList())
            {
                f.ReplaceAttributes(Element.Attributes());
                f.ReplaceNodes(Element.Nodes());
            }
        }

        /// <summary>
        /// The element is removed with no check of Sealed or ReadOnly, while SharePoint refuses to
        /// delete a sealed column.
        /// </summary>
        public void Delete()
        {
            if (Element.Parent != null) Element.Remove();
        }
    }

    public partial class SPFieldText : SPField
    {
        internal SPFieldText(XElement e) : base(e) { }
        public int MaxLength { get { string m = Store.Attr(Element, "MaxLength"); return m == null ? 255 : int.Parse(m); } }
    }

    public partial class SPFieldMultiLineText : SPField
    {
        internal SPFieldMultiLineText(XElement e) : base(e) { }
        public bool RichText { get { return B("RichText"); } }
        public SPRichTextMode RichTextMode { get { string m = Store.Attr(Element, "RichTextMode"); return m == null ? SPRichTextMode.Compatible : (SPRichTextMode)Enum.Parse(typeof(SPRichTextMode), m); } }
        public bool UnlimitedLengthInDocumentLibrary { get { return B("UnlimitedLengthInDocumentLibrary"); } }
    }

    public partial class SPFieldNumber : SPField
    {
        internal SPFieldNumber(XElement e) : base(e) { }
        public SPNumberFormatTypes DisplayFormat { get { string d = Store.Attr(Element, "Decimals"); return d == null ? SPNumberFormatTypes.Automatic : (SPNumberFormatTypes)int.Parse(d); } }
        public double MaximumValue { get { string m = Store.Attr(Element, "Max"); return m == null ? double.MaxValue : double.Parse(m, System.Globalization.CultureInfo.InvariantCulture); } }
        public double MinimumValue { get { string m = Store.Attr(Element, "Min"); return m == null ? double.MinValue : double.Parse(m, System.Globalization.CultureInfo.InvariantCulture); } }
        public bool ShowAsPercentage { get { return B("Percentage"); } }
    }

    public partial class SPFieldDateTime : SPField
    {
        internal SPFieldDateTime(XElement e) : base(e) { }
        public SPDateTimeFieldFormatType DisplayFormat { get { return Store.Attr(Element, "Format") == "DateOnly" ? SPDateTimeFieldFormatType.DateOnly : SPDateTimeFieldFormatType.DateTime; } }
    }

    public partial class SPFieldMultiChoice : SPField
    {
        internal SPFieldMultiChoice(XElement e) : base(e) { }

        public StringCollection Choices
        {
            get
            {
                StringCollection choices = new StringCollection();
                choices.AddRange(Element.Elements("CHOICES").Elements("CHOICE").Select(c => c.Value).ToArray());
                return choices;
            }
        }

        public bool FillInChoice { get { return B("FillInChoice"); } }
    }

    public partial class SPFieldChoice : SPFieldMultiChoice
    {
        internal SPFieldChoice(XElement e) : base(e) { }
        public SPChoiceFormatType EditFormat { get { return Store.Attr(Element, "Format") == "RadioButtons" ? SPChoiceFormatType.RadioButtons : SPChoiceFormatType.Dropdown; } }
    }

    public partial class SPFieldLookup : SPField
    {
        internal SPFieldLookup(XElement e) : base(e) { }
        public bool AllowMultipleValues { get { return B("Mult") || TypeAsString.EndsWith("Multi"); } }
        public string LookupField { get { return Store.Attr(Element, "ShowField") ?? "Title"; } }
        public string LookupList { get { return Store.Attr(Element, "List") ?? ""; } set { Store.Set(Element, "List", value); } }
        public Guid LookupWebId { get { return Store.Guid(Element, "WebId"); } }
    }

    public partial class SPFieldUser : SPFieldLookup
    {
        internal SPFieldUser(XElement e) : base(e) { }
        public int SelectionGroup { get { return Store.Int(Element, "UserSelectionScope"); } }
        public SPFieldUserSelectionMode SelectionMode { get { return Store.Attr(Element, "UserSelectionMode") == "PeopleAndGroups" ? SPFieldUserSelectionMode.PeopleAndGroups : SPFieldUserSelectionMode.PeopleOnly; } }
    }

    public partial class SPFieldUrl : SPField
    {
        internal SPFieldUrl(XElement e) : base(e) { }
        public SPUrlFieldFormatType DisplayFormat { get { return Store.Attr(Element, "Format") == "Image" ? SPUrlFieldFormatType.Image : SPUrlFieldFormatType.Hyperlink; } }
    }

    /// <summary>The columns of a web (with its parents' when "available"), of a list, or of a content type (its field links).</summary>
    public partial class SPFieldCollection : SPBaseCollection<SPField>
    {
        private readonly XElement owner;
        private readonly SPContentType contentType;
        private readonly bool available;

        internal SPFieldCollection(XElement owner, SPContentType contentType, bool available = false)
        {
            this.owner = owner;
            this.contentType = contentType;
            this.available = available;
        }

        internal override IEnumerable<SPField> All
        {
            get
            {
                if (contentType != null)
                {
                    List<SPField> pool = contentType.ParentList != null ? contentType.ParentList.Fields.ToList() : contentType.ParentWeb.AvailableFields.ToList();
                    return Store.Section(contentType.Element, "FieldRefs", "FieldRef")
                        .Select(r => pool.FirstOrDefault(f => f.Id == Store.Guid(r, "ID")) ?? pool.FirstOrDefault(f => f.InternalName == Store.Attr(r, "Name")))
                        .Where(f => f != null);
                }
                IEnumerable<XElement> owners = available ? owner.AncestorsAndSelf("Web") : new[] { owner };
                return owners.SelectMany(o => Store.Section(o, "Fields", "Field")).Select(SPField.Of);
            }
        }

        public SPField this[Guid id]
        {
            get
            {
                SPField f = All.FirstOrDefault(x => x.Id == id);
                if (f == null) throw new ArgumentException("Value does not fall within the expected range.");
                return f;
            }
        }

        /// <summary>By display name (then internal name); throws when missing.</summary>
        public SPField this[string strDisplayName]
        {
            // This falls back to the internal and static names through GetField, whereas
            // SharePoint's string indexer looks up only the display name.
            get { return GetField(strDisplayName); }
        }

        public bool ContainsField(string strName)
        {
            return All.Any(f => f.InternalName == strName || f.StaticName == strName || f.Title == strName);
        }

        public SPField GetField(string strName)
        {
            SPField f = All.FirstOrDefault(x => x.Title == strName) ?? All.FirstOrDefault(x => x.InternalName == strName || x.StaticName == strName);
            if (f == null) throw new ArgumentException("Value does not fall within the expected range.");
            return f;
        }

        public SPField GetFieldByInternalName(string strName)
        {
            SPField f = All.FirstOrDefault(x => x.InternalName == strName);
            if (f == null) throw new ArgumentException("Value does not fall within the expected range.");
            return f;
        }

        public SPField TryGetFieldByStaticName(string staticName)
        {
            return All.FirstOrDefault(x => x.StaticName == staticName);
        }

        /// <summary>Adds a copy of a column (from another list or web) to this one; returns its internal name.</summary>
        public string Add(SPField field)
        {
            return AddFieldAsXml(field.SchemaXml);
        }

        public string AddFieldAsXml(string strXml)
        {
            XElement field = XElement.Parse(strXml);
            if (field.Name != "Field") throw new ArgumentException("The schema is not a Field element.");
            // Only spaces are encoded when the name comes from DisplayName, so "Due Date" gives
            // Due_x0020_Date. SharePoint also encodes other special characters and caps the length
            // of the internal name.
            string name = Store.Attr(field, "Name") ?? Store.Attr(field, "StaticName") ?? (Store.Attr(field, "DisplayName") ?? "").Replace(" ", "_x0020_");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("The field has no name.");
            if (All.Any(f => f.InternalName == name)) throw new ArgumentException("A duplicate field name \"" + name + "\" was found.");
            if (Store.Attr(field, "ID") == null) field.SetAttributeValue("ID", Guid.NewGuid().ToString("B"));
            field.SetAttributeValue("Name", name);
            if (Store.Attr(field, "StaticName") == null) field.SetAttributeValue("StaticName", name);
            if (Store.Attr(field, "DisplayName") == null) field.SetAttributeValue("DisplayName", name);
            Store.EnsureSection(owner, "Fields").Add(field);
            return name;
        }
    }

    public partial class SPFieldLink
    {
        internal readonly XElement Element;

        public SPFieldLink(SPField field)
        {
            Element = new XElement("FieldRef", new XAttribute("ID", field.Id.ToString("B")), new XAttribute("Name", field.InternalName));
        }

        public string DisplayName { set { Store.Set(Element, "DisplayName", value); } }
        public bool Hidden { set { Store.Set(Element, "Hidden", value); } }
        public bool Required { set { Store.Set(Element, "Required", value); } }
    }

    public partial class SPFieldLinkCollection
    {
        private readonly XElement contentType;

        internal SPFieldLinkCollection(XElement contentType)
        {
            this.contentType = contentType;
        }

        public void Add(SPFieldLink fieldLink)
        {
            XElement refs = Store.EnsureSection(contentType, "FieldRefs");
            if (!refs.Elements("FieldRef").Any(r => Store.Attr(r, "ID") == Store.Attr(fieldLink.Element, "ID")))
                refs.Add(new XElement(fieldLink.Element));
        }
    }

    public partial class SPFieldTypeDefinition
    {
        internal SPFieldTypeDefinition(string typeName)
        {
            TypeName = typeName;
        }

        internal string TypeName { get; private set; }
    }

    /// <summary>The field types of the farm: every SPFieldType name plus UserMulti and LookupMulti; null for any other name.</summary>
    public partial class SPFieldTypeDefinitionCollection
    {
        internal SPFieldTypeDefinitionCollection()
        {
        }

        public SPFieldTypeDefinition this[string typeName]
        {
            get
            {
                SPFieldType t;
                bool known = typeName == "UserMulti" || typeName == "LookupMulti" || (Enum.TryParse(typeName, out t) && t != SPFieldType.Invalid && !typeName.All(char.IsDigit));
                return known ? new SPFieldTypeDefinition(typeName) : null;
            }
        }
    }
}
