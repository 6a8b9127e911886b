// Stand-in for Microsoft.SharePoint.SPList, SPDocumentLibrary, SPListCollection, SPListItem and their collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public partial class SPList : ISecurableObject
    {
        internal readonly XElement Element;

        internal SPList(XElement element)
        {
            Element = element;
        }

        private bool B(string name) { return Store.Bool(Element, name); }

        public Guid ID { get { return Store.Guid(Element, "Id"); } }
        public string Title { get { return Store.Attr(Element, "Title"); } }
        // The forms show lists in combo boxes without a DisplayMember.
        public override string ToString() { return Title; }
        public string Description { get { return Store.Attr(Element, "Description") ?? ""; } }
        public SPBaseType BaseType { get { return (SPBaseType)Store.Int(Element, "BaseType"); } }
        public SPListTemplateType BaseTemplate { get { return (SPListTemplateType)Store.Int(Element, "ServerTemplate"); } }
        public Guid TemplateFeatureId { get { return Store.Guid(Element, "FeatureId"); } }
        public bool Hidden { get { return B("Hidden"); } }
        public bool AllowEveryoneViewItems { get { return B("AllowEveryoneViewItems"); } set { Store.Set(Element, "AllowEveryoneViewItems", value); } }
        public bool ContentTypesEnabled { get { return B("ContentTypesEnabled"); } set { Store.Set(Element, "ContentTypesEnabled", value); } }
        public bool EnableAttachments { get { return B("EnableAttachments"); } set { Store.Set(Element, "EnableAttachments", value); } }
        public bool EnableFolderCreation { get { return B("EnableFolderCreation"); } set { Store.Set(Element, "EnableFolderCreation", value); } }
        public bool EnableMinorVersions { get { return B("EnableMinorVersions"); } set { Store.Set(Element, "EnableMinorVersions", value); } }
        public bool EnableModeration { get { return B("EnableModeration"); } set { Store.Set(Element, "EnableModeration", value); } }
        public bool EnableSyndication { get { return B("EnableSyndication"); } set { Store.Set(Element, "EnableSyndication", value); } }
        public bool EnableVersioning { get { return B("EnableVersioning"); } set { Store.Set(Element, "EnableVersioning", value); } }
        public bool ForceCheckout { get { return B("ForceCheckout"); } set { Store.Set(Element, "ForceCheckout", value); } }
        public bool NoCrawl { get { return B("NoCrawl"); } set { Store.Set(Element, "NoCrawl", value); } }
        public bool OnQuickLaunch { get { return B("OnQuickLaunch"); } set { Store.Set(Element, "OnQuickLaunch", value); } }
        public int MajorVersionLimit { get { return Store.Int(Element, "MajorVersionLimit"); } }
        public DraftVisibilityType DraftVersionVisibility { get { return (DraftVisibilityType)Store.Int(Element, "DraftVersionVisibility"); } set { Store.Set(Element, "DraftVersionVisibility", (int)value); } }
        public SPWeb ParentWeb { get { return Store.Web(Store.WebOf(Element)); } }
        public SPFolder RootFolder { get { return SPFolder.Root(Element); } }
        public SPFieldCollection Fields { get { return new SPFieldCollection(Element, null); } }
        public SPContentTypeCollection ContentTypes { get { return new SPContentTypeCollection(Element, false); } }
        public SPEventReceiverDefinitionCollection EventReceivers { get { return new SPEventReceiverDefinitionCollection(Element); } }
        public SPFormCollection Forms { get { return new SPFormCollection(Element); } }
        public SPViewCollection Views { get { return new SPViewCollection(Element); } }
        public SPRoleAssignmentCollection RoleAssignments { get { return new SPRoleAssignmentCollection(Element); } }
        public int ItemCount { get { return Element.Elements("Item").Count(); } }

        /// <summary>Every item of the list in all folders, folders excluded.</summary>
        public SPListItemCollection Items { get { return new SPListItemCollection(() => Element.Elements("Item").Where(i => Store.Int(i, "FSObjType") != 1)); } }
        public SPListItemCollection Folders { get { return new SPListItemCollection(() => Element.Elements("Item").Where(i => Store.Int(i, "FSObjType") == 1)); } }

        public string SchemaXml
        {
            get { return new XElement("List", Element.Attributes(), Element.Element("Fields")).ToString(SaveOptions.DisableFormatting); }
        }

        public SPListItem GetItemById(int id)
        {
            XElement item = Element.Elements("Item").FirstOrDefault(i => Store.Int(i, "ID") == id);
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return Store.Item(item);
        }

        public SPListItem GetItemByUniqueId(Guid uniqueId)
        {
            XElement item = Element.Elements("Item").FirstOrDefault(i => Store.Guid(i, "UniqueId") == uniqueId);
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return Store.Item(item);
        }

        /// <summary>A new item in the folder, saved (and given its ID) by Update.</summary>
        public SPListItem AddItem(string folderUrl, SPFileSystemObjectType underlyingObjectType)
        {
            XElement item = new XElement("Item", new XAttribute("FSObjType", (int)underlyingObjectType), new XAttribute("Folder", Store.PathOf(folderUrl)));
            return Store.Get(item, x => new SPListItem(x, Element));
        }

        public SPListItemCollection GetItems(SPQuery query)
        {
            return new SPListItemCollection(() => Caml.Run(Element, query));
        }

        public void Update()
        {
            RootFolder.Update();
        }

        public void Update(bool bFromMigration)
        {
            Update();
        }

        public void Delete()
        {
            Element.Remove();
        }

        internal static bool IsLibraryTemplate(int template)
        {
            return new[] { 101, 109, 110, 111, 113, 114, 115, 116, 119, 850, 851 }.Contains(template);
        }
    }

    public partial class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(XElement element) : base(element)
        {
        }
    }

    public partial class SPListCollection : SPBaseCollection<SPList>
    {
        private readonly SPWeb web;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        internal override IEnumerable<SPList> All { get { return web.Element.Elements("List").Select(Store.List); } }

        public SPList this[Guid uniqueID]
        {
            get
            {
                SPList list = All.FirstOrDefault(l => l.ID == uniqueID);
                if (list == null) throw new ArgumentException("List does not exist. The page you selected contains a list that does not exist.");
                return list;
            }
        }

        public SPList this[string strListName]
        {
            get
            {
                SPList list = All.FirstOrDefault(l => string.Equals(l.Title, strListName, StringComparison.OrdinalIgnoreCase));
                if (list == null) throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + web.Url + "'.");
                return list;
            }
        }

        public Guid Add(string title, string description, string url, string featureId, int templateType, string docTemplateType)
        {
            Guid id = Guid.NewGuid();
            string path = Store.Resolve(url, web.ServerRelativeUrl);
            if (web.Element.Elements("List").Any(l => Store.Attr(l, "Url").Equals(path, StringComparison.OrdinalIgnoreCase) || string.Equals(Store.Attr(l, "Title"), title, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
            // The new list gets only a Title column and no content types, and docTemplateType is
            // never used. SharePoint gives a new list its standard columns and the content type of
            // its template.
            XElement list = new XElement("List", new XAttribute("Id", id.ToString()), new XAttribute("Title", title),
                new XAttribute("Description", description ?? ""), new XAttribute("Url", path),
                new XAttribute("BaseType", SPList.IsLibraryTemplate(templateType) ? 1 : 0), new XAttribute("ServerTemplate", templateType),
                new XAttribute("FeatureId", featureId ?? ""),
                new XElement("Fields", new XElement("Field", new XAttribute("ID", "{c0a80001-0000-4000-8000-000000000001}"), new XAttribute("Name", "Title"),
                    new XAttribute("StaticName", "Title"), new XAttribute("DisplayName", "Title"), new XAttribute("Type", "Text"), new XAttribute("Group", "_Hidden"))));
            web.Element.Add(list);
            return id;
        }
    }

    public partial class SPListItem : ISecurableObject
    {
        internal readonly XElement Element;
        private Hashtable properties;

        private readonly XElement newInList;

        internal SPListItem(XElement element, XElement newInList = null)
        {
            Element = element;
            this.newInList = newInList;
        }

        internal XElement ListElement { get { return Store.ListOf(Element) ?? newInList; } }
        internal bool IsFolder { get { return Store.Int(Element, "FSObjType") == 1; } }
        internal string FileRef { get { return Caml.FileRef(Element); } }

        public int ID { get { return Store.Int(Element, "ID"); } }
        public string Title { get { return Store.Attr(Element, "Title"); } }
        public string Name { get { string r = FileRef; return r.Substring(r.LastIndexOf('/') + 1); } }
        public string Url { get { return Caml.WebRelative(Element, FileRef); } }
        public SPList ParentList { get { return Store.List(ListElement); } }
        public SPWeb Web { get { return Store.Web(Store.WebOf(ListElement)); } }
        public SPFieldCollection Fields { get { return ParentList.Fields; } }
        public SPAttachmentCollection Attachments { get { return new SPAttachmentCollection(Element); } }
        public SPRoleAssignmentCollection RoleAssignments { get { return new SPRoleAssignmentCollection(Element); } }
        public SPListItemVersionCollection Versions { get { return new SPListItemVersionCollection(this); } }

        public SPFile File
        {
            get { return ParentList.BaseType == SPBaseType.DocumentLibrary && !IsFolder ? Store.Get(Element, x => new SPFile(x)) : null; }
        }

        public SPContentType ContentType
        {
            get
            {
                string name = Store.Attr(Element, "ContentType");
                SPContentTypeCollection cts = ParentList.ContentTypes;
                return cts.FirstOrDefault(c => c.Name == name) ?? cts.FirstOrDefault();
            }
        }

        /// <summary>The item's values by internal name.</summary>
        public Hashtable Properties
        {
            get
            {
                // The table is built from every attribute of the item element and kept until a
                // value is set through the string indexer. Writes into the table itself are never
                // saved here, unlike SharePoint, where Update saves the item's property bag.
                if (properties == null)
                {
                    properties = new Hashtable();
                    foreach (XAttribute a in Element.Attributes()) properties[a.Name.LocalName] = a.Value;
                }
                return properties;
            }
        }

        /// <summary>A value by internal name, static name or display name.</summary>
        public object this[string fieldName]
        {
            get { return Caml.Value(Element, InternalName(fieldName)); }
            set { Store.Set(Element, InternalName(fieldName), value); properties = null; }
        }

        public object this[Guid fieldId]
        {
            get { return this[ParentList.Fields[fieldId].InternalName]; }
        }

        private string InternalName(string name)
        {
            SPField field = ParentList.Fields.FirstOrDefault(f => f.InternalName == name)
                ?? ParentList.Fields.FirstOrDefault(f => f.StaticName == name || f.Title == name);
            if (field != null) return field.InternalName;
            if (Caml.IsBuiltIn(name)) return name;
            throw new ArgumentException("Value does not fall within the expected range.");
        }

        /// <summary>Saves the values already written: a new item gets its ID; an item of a versioned list gets a new version.</summary>
        public void Update()
        {
            if (Element.Parent == null)
            {
                int id = Store.NextId(newInList.Elements("Item"), "ID");
                string folder = (string)Element.Attribute("Folder");
                Element.SetAttributeValue("Folder", null);
                Element.SetAttributeValue("ID", id);
                Element.SetAttributeValue("UniqueId", Guid.NewGuid());
                if (!folder.Equals(Store.Attr(newInList, "Url"), StringComparison.OrdinalIgnoreCase)) Element.SetAttributeValue("FileRef", folder + "/" + id + "_.000");
                // A new item always gets author 1, and no Update here sets Modified or Editor.
                // SharePoint stamps a new item with the current user and time, and stamps Modified
                // and Editor again on each later Update.
                Store.Set(Element, "Created", DateTime.Now);
                Store.Set(Element, "Author", 1);
                newInList.Add(Element);
            }
            else if (ParentList.EnableVersioning) NewVersion(1);
        }

        private void NewVersion(int author)
        {
            Files.Versions(Element).ToList();
            Files.AddVersion(Element, null, author, DateTime.Now);
        }

        /// <summary>Saves the values already written without a new version or new Modified/Editor.</summary>
        public void SystemUpdate(bool incrementListItemVersion)
        {
            if (incrementListItemVersion && ParentList.EnableVersioning) NewVersion(Store.Int(Element, "Editor"));
        }

        public void CopyTo(string destinationUrl)
        {
            if (string.IsNullOrEmpty(destinationUrl)) throw new ArgumentException("Value cannot be null or empty.", "destinationUrl");
            throw new NotSupportedException("Copying an item to another url is not supported by the stand-in.");
        }

        /// <summary>Deletes the item (a folder with everything in it).</summary>
        public void Delete()
        {
            string path = FileRef;
            if (IsFolder)
                foreach (XElement i in ListElement.Elements("Item").Where(i => i != Element && Store.IsUnder(Caml.FileRef(i), path)).ToList()) i.Remove();
            Element.Remove();
        }
    }

    public partial class SPListItemCollection : SPBaseCollection<SPListItem>
    {
        private readonly Func<IEnumerable<XElement>> source;
        private List<SPListItem> items;

        internal SPListItemCollection(Func<IEnumerable<XElement>> source)
        {
            this.source = source;
        }

        internal override IEnumerable<SPListItem> All
        {
            get
            {
                if (items == null) items = source().Select(Store.Item).ToList();
                return items;
            }
        }

        public SPListItem this[int index]
        {
            get { return All.ElementAt(index); }
        }
    }

    public partial class SPAttachmentCollection : SPBaseCollection<string>
    {
        private readonly XElement item;

        internal SPAttachmentCollection(XElement item)
        {
            this.item = item;
        }

        internal override IEnumerable<string> All { get { return item.Elements("Attachment").Select(a => Store.Attr(a, "Name")); } }

        public string UrlPrefix { get { return Store.FullUrl(Store.Attr(Store.ListOf(item), "Url")) + "/Attachments/" + Store.Attr(item, "ID") + "/"; } }
    }

    public partial class SPQuery
    {
        public string Query { get; set; }
        public string ViewAttributes { get; set; }
        public string ViewFields { get; set; }
        public SPFolder Folder { get; set; }
    }

    public partial class SPListItemVersion
    {
        internal readonly SPListItem item;
        internal readonly XElement Element;

        internal SPListItemVersion(SPListItem item, XElement version)
        {
            this.item = item;
            Element = version;
        }

        public SPListItem ListItem { get { return item; } }
        public int VersionId { get { return Store.Int(Element, "Id"); } }
        public string VersionLabel { get { return (VersionId / 512) + "." + (VersionId % 512); } }
        public bool IsCurrentVersion { get { return Element == Files.Versions(item.Element).Last(); } }
        public DateTime Created { get { return DateTime.Parse(Store.Attr(Element, "Created"), System.Globalization.CultureInfo.InvariantCulture); } }
        public SPFieldUserValue CreatedBy { get { return new SPFieldUserValue(item.Web, Store.Int(Element, "Author")); } }
        public SPFileLevel Level { get { return VersionId % 512 == 0 ? SPFileLevel.Published : SPFileLevel.Draft; } }
        public SPFieldCollection Fields { get { return item.Fields; } }
        public string Url { get { return IsCurrentVersion ? item.Url : "_vti_history/" + VersionId + "/" + item.Url; } }

        /// <summary>A value as it was in this version (Title, Created, Author), else the item's value.</summary>
        public object this[string fieldName]
        {
            get { return Store.Attr(Element, fieldName) ?? item[fieldName]; }
        }

        public void Delete()
        {
            if (IsCurrentVersion) throw new InvalidOperationException("You cannot delete the current version.");
            Element.Remove();
        }
    }

    /// <summary>The item's versions, the newest first.</summary>
    public partial class SPListItemVersionCollection : SPBaseCollection<SPListItemVersion>
    {
        private readonly SPListItem item;

        internal SPListItemVersionCollection(SPListItem item)
        {
            this.item = item;
        }

        internal override IEnumerable<SPListItemVersion> All
        {
            get { return Files.Versions(item.Element).Reverse().Select(v => Store.Get(v, x => new SPListItemVersion(item, x))); }
        }

        public SPListItemVersion this[int index]
        {
            get { return All.ElementAt(index); }
        }
    }

    public partial class SPFieldUserValue
    {
        private readonly SPWeb web;
        private readonly int id;

        internal SPFieldUserValue(SPWeb web, int id)
        {
            this.web = web;
            this.id = id;
        }

        public SPUser User { get { return web.SiteUsers.FirstOrDefault(u => u.ID == id); } }
    }
}
