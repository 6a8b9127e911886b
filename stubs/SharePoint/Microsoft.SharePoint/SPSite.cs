// Stand-in for Microsoft.SharePoint.SPSite, SPWeb and SPWebCollection: site collections and webs of the farm file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public partial class SPSite : IDisposable
    {
        internal readonly XElement Element;
        private readonly string path;

        internal SPSite(XElement element)
        {
            Element = element;
            path = Store.Attr(element, "Url");
        }

        public SPSite(string requestUrl)
        {
            path = Store.PathOf(requestUrl);
            Element = Store.SiteFor(path);
            if (Element == null) throw new FileNotFoundException("The Web application at " + requestUrl + " could not be found.");
        }

        public SPSite(Guid id)
        {
            Element = Store.Content.Elements("Site").FirstOrDefault(s => Store.Guid(s, "Id") == id);
            if (Element == null) throw new FileNotFoundException("The site with the id " + id + " could not be found.");
            path = Store.Attr(Element, "Url");
        }

        public Guid ID { get { return Store.Guid(Element, "Id"); } }
        internal string ServerRelativeUrl { get { return Store.Attr(Element, "Url"); } }
        public string Url { get { return Store.FullUrl(ServerRelativeUrl); } }
        public SPWeb RootWeb { get { return Store.Web(Element.Element("Web")); } }
        public SPWebCollection AllWebs { get { return new SPWebCollection(() => Element.Descendants("Web")); } }
        public SPRecycleBinItemCollection RecycleBin { get { return new SPRecycleBinItemCollection(Element, false); } }
        internal SPUserCollection SiteUsers { get { return new SPUserCollection(Element, () => Store.Section(Element, "Users", "User")); } }
        internal IEnumerable<XElement> GroupElements { get { return Store.Section(Element, "Groups", "Group"); } }

        public SPWeb OpenWeb()
        {
            return Store.Web(Store.WebFor(Element, path));
        }

        /// <summary>
        /// A missing web throws here. SharePoint's OpenWeb(string) instead returns an SPWeb whose
        /// Exists is false.
        /// </summary>
        public SPWeb OpenWeb(string strUrl)
        {
            string p = Store.Resolve(strUrl, ServerRelativeUrl);
            XElement web = Element.Descendants("Web").FirstOrDefault(w => Store.Attr(w, "Url").Equals(p, StringComparison.OrdinalIgnoreCase));
            if (web == null) throw new FileNotFoundException("There is no Web named \"" + p + "\".");
            return Store.Web(web);
        }

        public SPWeb OpenWeb(Guid gWebId)
        {
            XElement web = Element.Descendants("Web").FirstOrDefault(w => Store.Guid(w, "Id") == gWebId);
            if (web == null) throw new FileNotFoundException("There is no Web with the id " + gWebId + ".");
            return Store.Web(web);
        }

        public void Delete()
        {
            Element.Remove();
        }

        /// <summary>
        /// Empty in this stub. SharePoint's SPSite.Dispose releases the site collection's
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public partial class SPWeb : ISecurableObject, IDisposable
    {
        internal readonly XElement Element;
        private Hashtable properties;

        internal SPWeb(XElement element)
        {
            Element = element;
        }

        public Guid ID { get { return Store.Guid(Element, "Id"); } }
        public string Title { get { return Store.Attr(Element, "Title"); } }
        public string ServerRelativeUrl { get { return Store.Attr(Element, "Url"); } }
        public string Url { get { return Store.FullUrl(ServerRelativeUrl); } }
        public string Name { get { string u = ServerRelativeUrl; return u.Substring(u.LastIndexOf('/') + 1); } }
        public uint Language { get { string l = Store.Attr(Element, "Language"); return l == null ? 1033u : uint.Parse(l); } }
        public bool IsRootWeb { get { return Element.Parent.Name == "Site"; } }
        public SPSite Site { get { return Store.Site(Store.SiteOf(Element)); } }
        internal SPWeb ParentWeb { get { return IsRootWeb ? null : Store.Web(Element.Parent); } }
        public SPWebCollection Webs { get { return new SPWebCollection(() => Element.Elements("Web")); } }
        public SPListCollection Lists { get { return new SPListCollection(this); } }
        public SPFieldCollection Fields { get { return new SPFieldCollection(Element, null); } }
        public SPFieldCollection AvailableFields { get { return new SPFieldCollection(Element, null, true); } }
        public SPContentTypeCollection ContentTypes { get { return new SPContentTypeCollection(Element, false); } }
        public SPContentTypeCollection AvailableContentTypes { get { return new SPContentTypeCollection(Element, true); } }
        public SPEventReceiverDefinitionCollection EventReceivers { get { return new SPEventReceiverDefinitionCollection(Element); } }
        public SPFieldTypeDefinitionCollection FieldTypeDefinitionCollection { get { return new SPFieldTypeDefinitionCollection(); } }
        public SPListTemplateCollection ListTemplates { get { return new SPListTemplateCollection(); } }
        public SPRecycleBinItemCollection RecycleBin { get { return new SPRecycleBinItemCollection(Element, true); } }
        public SPAlertCollection Alerts { get { return new SPAlertCollection(this, null); } }
        public SPRoleAssignmentCollection RoleAssignments { get { return new SPRoleAssignmentCollection(Element); } }

        /// <summary>
        /// SiteUsers and AllUsers give the same site-wide user list in this stub. In SharePoint,
        /// AllUsers covers only users who are members of the web or have browsed it, so the two
        /// lists differ.
        /// </summary>
        public SPUserCollection SiteUsers { get { return Site.SiteUsers; } }
        public SPUserCollection AllUsers { get { return Site.SiteUsers; } }

        /// <summary>Whether a role assignment that applies to this web (its own, or one it inherits) names the principal.</summary>
        private bool HasRights(XElement principal)
        {
            XElement section = RoleAssignments.Section;
            return section != null && section.Elements("RoleAssignment").Any(r => Store.Attr(r, "Principal") == Store.Attr(principal, "ID"));
        }

        /// <summary>Users given rights on this web.</summary>
        public SPUserCollection Users
        {
            get
            {
                XElement site = Store.SiteOf(Element);
                return new SPUserCollection(site, () => Store.Section(site, "Users", "User").Where(HasRights));
            }
        }

        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(Store.SiteOf(Element), () => Site.GroupElements); } }

        /// <summary>Groups given rights on this web.</summary>
        public SPGroupCollection Groups
        {
            get
            {
                return new SPGroupCollection(Store.SiteOf(Element), () => Site.GroupElements.Where(HasRights));
            }
        }

        public Hashtable AllProperties
        {
            get
            {
                if (properties == null) properties = PropertyBag.Read(Element);
                return properties;
            }
        }

        public SPList GetCatalog(SPListTemplateType typeCatalog)
        {
            XElement list = Store.SiteOf(Element).Element("Web").Elements("List").FirstOrDefault(l => Store.Int(l, "ServerTemplate") == (int)typeCatalog);
            if (list == null) throw new ArgumentException("No catalog of type " + typeCatalog + ".");
            return Store.List(list);
        }

        /// <summary>The folder at an absolute, server-relative or web-relative url (a list's root folder or a folder item).</summary>
        public SPFolder GetFolder(string strUrl)
        {
            string p = Store.Resolve(strUrl, ServerRelativeUrl);
            foreach (XElement list in Store.SiteOf(Element).Descendants("List"))
            {
                if (Store.Attr(list, "Url").Equals(p, StringComparison.OrdinalIgnoreCase)) return SPFolder.Root(list);
                XElement item = list.Elements("Item").FirstOrDefault(i => Store.Int(i, "FSObjType") == 1 && Store.Attr(i, "FileRef").Equals(p, StringComparison.OrdinalIgnoreCase));
                if (item != null) return SPFolder.Of(item);
            }
            // A missing folder throws here. SharePoint's GetFolder instead returns an SPFolder
            // whose Exists is false.
            throw new FileNotFoundException("The folder " + p + " does not exist.");
        }

        /// <summary>The file (or list item attachment) at an absolute, server-relative or web-relative url.</summary>
        public SPFile GetFile(string strUrl)
        {
            string p = Store.Resolve(strUrl, ServerRelativeUrl);
            foreach (XElement list in Store.SiteOf(Element).Descendants("List"))
            {
                XElement item = list.Elements("Item").FirstOrDefault(i => Store.Int(i, "FSObjType") != 1 && Caml.FileRef(i).Equals(p, StringComparison.OrdinalIgnoreCase));
                if (item != null && Store.List(list).BaseType == SPBaseType.DocumentLibrary) return Store.Item(item).File;
                XElement attachment = list.Elements("Item").Elements("Attachment").FirstOrDefault(a => Store.PathOf(Store.Item(a.Parent).Attachments.UrlPrefix + Store.Attr(a, "Name")).Equals(p, StringComparison.OrdinalIgnoreCase));
                if (attachment != null) return Store.Get(attachment, x => new SPFile(x));
            }
            // A missing file throws here. SharePoint's GetFile instead returns an SPFile whose
            // Exists is false.
            throw new FileNotFoundException("The file " + p + " does not exist.");
        }

        public DataTable GetSiteData(SPSiteDataQuery query)
        {
            return query.Run(this);
        }

        public string ProcessBatchData(string strBatchData)
        {
            return Batch.Process(this, strBatchData);
        }

        /// <summary>
        /// Only the property bag is saved here. SharePoint's Update also saves the web's other
        /// changed settings.
        /// </summary>
        public void Update()
        {
            if (properties != null) PropertyBag.Write(Element, properties);
        }

        public void Delete()
        {
            if (Element.Elements("Web").Any()) throw new InvalidOperationException("Error deleting Web site \"" + ServerRelativeUrl + "\". You can't delete a site that has subsites.");
            Element.Remove();
        }

        /// <summary>
        /// Empty in this stub. SharePoint's SPWeb.Dispose releases the web's resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public partial class SPWebCollection : SPBaseCollection<SPWeb>
    {
        private readonly Func<IEnumerable<XElement>> source;

        internal SPWebCollection(Func<IEnumerable<XElement>> source)
        {
            this.source = source;
        }

        internal override IEnumerable<SPWeb> All { get { return source().Select(Store.Web); } }

        public SPWeb this[Guid id]
        {
            get
            {
                SPWeb web = All.FirstOrDefault(w => w.ID == id);
                if (web == null) throw new ArgumentException("There is no Web with the id " + id + ".");
                return web;
            }
        }

        /// <summary>By web name (the last part of its url) or title.</summary>
        public SPWeb this[string name]
        {
            get
            {
                SPWeb web = All.FirstOrDefault(w => w.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    ?? All.FirstOrDefault(w => string.Equals(w.Title, name, StringComparison.OrdinalIgnoreCase));
                if (web == null) throw new ArgumentException("There is no Web named \"" + name + "\".");
                return web;
            }
        }
    }

    /// <summary>Stand-in helper: property bags stored as Properties/Property elements (Key, Value, Type).</summary>
    internal static class PropertyBag
    {
        internal static Hashtable Read(XElement owner)
        {
            Hashtable table = new Hashtable();
            foreach (XElement p in Store.Section(owner, "Properties", "Property"))
            {
                string v = Store.Attr(p, "Value");
                switch (Store.Attr(p, "Type"))
                {
                    case "Int32": table[Store.Attr(p, "Key")] = int.Parse(v); break;
                    case "DateTime": table[Store.Attr(p, "Key")] = DateTime.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "Boolean": table[Store.Attr(p, "Key")] = bool.Parse(v); break;
                    default: table[Store.Attr(p, "Key")] = v; break;
                }
            }
            return table;
        }

        internal static void Write(XElement owner, Hashtable table)
        {
            XElement section = Store.EnsureSection(owner, "Properties");
            section.RemoveNodes();
            foreach (DictionaryEntry e in table)
            {
                if (e.Value == null) continue;
                XElement p = new XElement("Property", new XAttribute("Key", e.Key), new XAttribute("Type", e.Value.GetType().Name));
                Store.Set(p, "Value", e.Value is DateTime ? ((DateTime)e.Value).ToString("o") : e.Value);
                section.Add(p);
            }
        }
    }
}
