// Stand-in for Microsoft.SharePoint.SPContentType, SPContentTypeId, SPContentTypeCollection and SPXmlDocumentCollection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public struct SPContentTypeId
    {
        private readonly string id;

        public SPContentTypeId(string id)
        {
            if (id == null || !Regex.IsMatch(id, "^0x([0-9A-Fa-f]{2})*$")) throw new ArgumentException("Invalid content type id \"" + id + "\".", "id");
            this.id = id.ToUpperInvariant().Replace("0X", "0x");
        }

        public override string ToString() { return id; }
        public override bool Equals(object obj) { return obj is SPContentTypeId && ((SPContentTypeId)obj).id == id; }
        public override int GetHashCode() { return id == null ? 0 : id.GetHashCode(); }
        public static bool operator ==(SPContentTypeId a, SPContentTypeId b) { return a.Equals(b); }
        public static bool operator !=(SPContentTypeId a, SPContentTypeId b) { return !a.Equals(b); }
    }

    /// <summary>A content type; its state is its schema element (ContentType ID Name Group ... with FieldRefs).</summary>
    public partial class SPContentType
    {
        internal readonly XElement Element;
        private XElement scope;

        internal SPContentType(XElement element)
        {
            Element = element;
        }

        /// <summary>A new content type below the parent, not yet added to the collection.</summary>
        public SPContentType(SPContentType parentContentType, SPContentTypeCollection collection, string name)
        {
            Element = new XElement("ContentType", new XAttribute("ID", parentContentType.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant()),
                new XAttribute("Name", name), new XAttribute("Group", "Custom Content Types"),
                new XElement(parentContentType.Element.Element("FieldRefs") ?? new XElement("FieldRefs")));
            scope = collection.Owner;
        }

        internal static SPContentType Of(XElement e) { return Store.Get(e, x => new SPContentType(x)); }

        internal XElement Scope { get { return Element.Parent != null ? Element.Parent.Parent : scope; } }
        private bool B(string name) { return Store.Bool(Element, name); }

        public SPContentTypeId Id { get { return new SPContentTypeId(Store.Attr(Element, "ID")); } }
        public string Name { get { return Store.Attr(Element, "Name"); } }
        public string Description { get { return Store.Attr(Element, "Description") ?? ""; } set { Store.Set(Element, "Description", value); } }
        public string Group { get { return Store.Attr(Element, "Group") ?? ""; } set { Store.Set(Element, "Group", value); } }
        public string DispFormUrl { get { return Store.Attr(Element, "DispFormUrl") ?? ""; } set { Store.Set(Element, "DispFormUrl", value); } }
        public string EditFormUrl { get { return Store.Attr(Element, "EditFormUrl") ?? ""; } set { Store.Set(Element, "EditFormUrl", value); } }
        public string NewFormUrl { get { return Store.Attr(Element, "NewFormUrl") ?? ""; } set { Store.Set(Element, "NewFormUrl", value); } }
        public bool Hidden { get { return B("Hidden"); } set { Store.Set(Element, "Hidden", value); } }
        public bool ReadOnly { get { return B("ReadOnly"); } set { Store.Set(Element, "ReadOnly", value); } }
        public bool Sealed { get { return B("Sealed"); } set { Store.Set(Element, "Sealed", value); } }
        public int Version { get { return Store.Int(Element, "Version"); } }
        public string SchemaXml { get { return Element.ToString(SaveOptions.DisableFormatting); } }
        public SPList ParentList { get { return Scope.Name == "List" ? Store.List(Scope) : null; } }
        public SPWeb ParentWeb { get { return Store.Web(Store.WebOf(Scope)); } }
        public SPFieldCollection Fields { get { return new SPFieldCollection(Scope, this); } }
        public SPFieldLinkCollection FieldLinks { get { return new SPFieldLinkCollection(Element); } }
        public SPEventReceiverDefinitionCollection EventReceivers { get { return new SPEventReceiverDefinitionCollection(Element); } }
        public SPXmlDocumentCollection XmlDocuments { get { return new SPXmlDocumentCollection(Element); } }

        /// <summary>The nearest content type whose id begins this one's.</summary>
        public SPContentType Parent
        {
            get
            {
                string id = Id.ToString();
                IEnumerable<SPContentType> pool = ParentWeb.AvailableContentTypes;
                if (ParentList != null) pool = ParentList.ContentTypes.Concat(pool);
                return pool.Where(c => id.StartsWith(c.Id.ToString()) && id.Length > c.Id.ToString().Length)
                    .OrderByDescending(c => c.Id.ToString().Length).FirstOrDefault();
            }
        }

        /// <summary>Content types of the site collection derived from this one.</summary>
        internal IEnumerable<XElement> Children
        {
            get
            {
                string id = Id.ToString();
                return Store.SiteOf(Scope).Descendants("ContentType").Where(c => c != Element && Store.Attr(c, "ID").StartsWith(id, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Empty, because the setters write straight into the schema element. In SharePoint,
        /// changes to a content type are saved only when Update is called.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>With updateChildren, the children get this one's field links and event receivers too.</summary>
        public void Update(bool updateChildren)
        {
            Update(updateChildren, false);
        }

        /// <summary>
        /// throwOnSealedOrReadOnly is ignored, and sealed or read-only children are updated like
        /// any other child, whereas in SharePoint that flag decides whether such a child makes the
        /// call throw. With updateChildren false nothing happens here, while SharePoint still saves
        /// this content type.
        /// </summary>
        public void Update(bool updateChildren, bool throwOnSealedOrReadOnly)
        {
            if (!updateChildren) return;
            foreach (XElement child in Children.ToList())
            {
                foreach (string section in new[] { "FieldRefs", "EventReceivers" })
                {
                    XElement target = Store.EnsureSection(child, section);
                    // Only links and receivers that the child lacks are copied, and the child's
                    // existing or extra ones are left as they are. SharePoint's push down also
                    // carries changed and removed field links to the children.
                    foreach (XElement e in Store.Section(Element, section, null).ToList())
                        if (!target.Elements().Any(t => (string)t.Attribute("ID") == (string)e.Attribute("ID") && (string)t.Attribute("Id") == (string)e.Attribute("Id")))
                            target.Add(new XElement(e));
                }
            }
        }

        /// <summary>Gives each child content type a copy (Parent = the original's Id) of this one's workflow associations.</summary>
        public void UpdateWorkflowAssociationsOnChildren()
        {
            XElement workflows = Store.EnsureSection(SharePointStandIn.Farm.Document.Root, "Workflows");
            List<XElement> own = workflows.Elements("Association").Where(a => (string)a.Attribute("ContentType") == Id.ToString()).ToList();
            workflows.Elements("Association").Where(a => own.Any(o => (string)a.Attribute("Parent") == (string)o.Attribute("Id"))).Remove();
            foreach (XElement child in Children.ToList())
            {
                XElement scope = child.Parent.Parent;
                foreach (XElement a in own)
                {
                    XElement copy = new XElement(a);
                    copy.SetAttributeValue("Parent", (string)a.Attribute("Id"));
                    copy.SetAttributeValue("Id", Guid.NewGuid());
                    copy.SetAttributeValue("ContentType", Store.Attr(child, "ID"));
                    copy.SetAttributeValue("List", scope.Name == "List" ? Store.Attr(scope, "Id") : null);
                    copy.SetAttributeValue("Web", scope.Name == "Web" ? Store.Attr(scope, "Url") : null);
                    workflows.Add(copy);
                }
            }
        }

        public void Delete()
        {
            if (Children.Any()) throw new InvalidOperationException("The content type is in use.");
            Element.Remove();
        }
    }

    /// <summary>The content types of a web (with its parents' when "available") or of a list.</summary>
    public partial class SPContentTypeCollection : SPBaseCollection<SPContentType>
    {
        internal readonly XElement Owner;
        private readonly bool available;

        internal SPContentTypeCollection(XElement owner, bool available)
        {
            Owner = owner;
            this.available = available;
        }

        internal override IEnumerable<SPContentType> All
        {
            get
            {
                IEnumerable<XElement> owners = available ? Owner.AncestorsAndSelf("Web") : new[] { Owner };
                return owners.SelectMany(o => Store.Section(o, "ContentTypes", "ContentType")).Select(SPContentType.Of);
            }
        }

        public SPContentType this[SPContentTypeId id]
        {
            get { return All.FirstOrDefault(c => c.Id == id); }
        }

        public SPContentType this[string name]
        {
            get { return All.FirstOrDefault(c => c.Name == name); }
        }

        /// <summary>A new content type is added as it is; a list gets its own copy of an existing one (with its columns).</summary>
        public SPContentType Add(SPContentType contentType)
        {
            if (All.Any(c => c.Id == contentType.Id || c.Name == contentType.Name))
                throw new InvalidOperationException("A duplicate content type \"" + contentType.Name + "\" was found.");
            XElement element = contentType.Element;
            if (element.Parent != null)
            {
                element = new XElement(element);
                if (Owner.Name == "List") element.SetAttributeValue("ID", contentType.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant());
            }
            if (Owner.Name == "List")
            {
                SPFieldCollection fields = new SPFieldCollection(Owner, null);
                foreach (SPField f in contentType.Fields.Where(f => !fields.ContainsField(f.InternalName)).ToList()) fields.Add(f);
            }
            Store.EnsureSection(Owner, "ContentTypes").Add(element);
            return Store.Get(element, x => element == contentType.Element ? contentType : new SPContentType(x));
        }

        public void Delete(SPContentTypeId id)
        {
            SPContentType ct = this[id];
            if (ct == null) throw new ArgumentException("The content type " + id + " does not exist.");
            ct.Delete();
        }
    }

    /// <summary>The XML documents of a content type by namespace (XmlDocuments/XmlDocument NamespaceURI).</summary>
    public partial class SPXmlDocumentCollection
    {
        private readonly XElement contentType;

        internal SPXmlDocumentCollection(XElement contentType)
        {
            this.contentType = contentType;
        }

        public string this[string namespaceURI]
        {
            get
            {
                XElement d = Store.Section(contentType, "XmlDocuments", "XmlDocument").FirstOrDefault(x => Store.Attr(x, "NamespaceURI") == namespaceURI);
                return d == null ? null : string.Concat(d.Nodes());
            }
        }

        public void Delete(string namespaceURI)
        {
            Store.Section(contentType, "XmlDocuments", "XmlDocument").Where(x => Store.Attr(x, "NamespaceURI") == namespaceURI).ToList().ForEach(x => x.Remove());
        }
    }
}
