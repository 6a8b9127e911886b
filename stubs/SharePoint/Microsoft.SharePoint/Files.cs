// Stand-in for Microsoft.SharePoint.SPFile, SPFolder, SPFileVersion and their collections: files are library items with versions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public partial class SPFile
    {
        internal readonly XElement Element;

        internal SPFile(XElement item)
        {
            Element = item;
        }

        internal bool IsAttachment { get { return Element.Name == "Attachment"; } }
        public SPListItem Item { get { return Store.Item(IsAttachment ? Element.Parent : Element); } }
        public string Name { get { return IsAttachment ? Store.Attr(Element, "Name") : Item.Name; } }
        public string Url { get { return IsAttachment ? Caml.WebRelative(Element, Store.PathOf(Item.Attachments.UrlPrefix + Name)) : Item.Url; } }
        public SPFileVersionCollection Versions { get { return new SPFileVersionCollection(Element); } }
        public SPEventReceiverDefinitionCollection EventReceivers { get { return new SPEventReceiverDefinitionCollection(Element); } }

        public SPCustomizedPageStatus CustomizedPageStatus
        {
            get
            {
                string s = Store.Attr(Element, "PageStatus");
                return s == null ? SPCustomizedPageStatus.None : (SPCustomizedPageStatus)Enum.Parse(typeof(SPCustomizedPageStatus), s);
            }
        }

        public byte[] OpenBinary()
        {
            return Files.Data(IsAttachment ? Element : Files.Versions(Element).Last());
        }

        /// <summary>Copies the current version to a new file at the url (absolute, server- or web-relative).</summary>
        public void CopyTo(string strNewUrl)
        {
            XElement copy = new XElement(Element);
            copy.Elements("Version").Where(v => v != copy.Elements("Version").Last()).ToList().ForEach(v => v.Remove());
            Place(copy, strNewUrl, false);
            copy.SetAttributeValue("UniqueId", Guid.NewGuid());
        }

        /// <summary>Moves the file, with its versions, to the url.</summary>
        public void MoveTo(string strNewUrl)
        {
            XElement moved = new XElement(Element);
            Place(moved, strNewUrl, true);
            Element.Remove();
        }

        /// <summary>Adds the item at the url's folder; a move within its list keeps the item's ID.</summary>
        private void Place(XElement item, string url, bool move)
        {
            string path = Store.Resolve(url, Store.Attr(Store.WebOf(Element), "Url"));
            SPFolder folder = Item.Web.GetFolder(path.Substring(0, path.LastIndexOf('/')));
            if (folder.ListElement.Elements("Item").Any(i => Caml.FileRef(i).Equals(path, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException("A file with the name " + path + " already exists.");
            if (!move || folder.ListElement != Store.ListOf(Element)) item.SetAttributeValue("ID", Store.NextId(folder.ListElement.Elements("Item"), "ID"));
            item.SetAttributeValue("FileRef", path);
            folder.ListElement.Add(item);
        }

        /// <summary>Drops the customized content: the page goes back to its definition.</summary>
        public void RevertContentStream()
        {
            if (CustomizedPageStatus == SPCustomizedPageStatus.Customized)
            {
                Store.Set(Element, "PageStatus", SPCustomizedPageStatus.Uncustomized);
                XElement current = Files.Versions(Element).Last();
                current.SetAttributeValue("Data", null);
                current.SetAttributeValue("Text", Store.Attr(Element, "DefinitionText") ?? "");
            }
        }

        public void Delete()
        {
            // For an attachment, Item is the parent list item, so in this stub deleting an
            // attachment file deletes the whole item with all of its attachments, unlike
            // SharePoint, which removes only that attachment file.
            Item.Delete();
        }
    }

    public partial class SPFileVersion
    {
        internal readonly XElement Element;

        internal SPFileVersion(XElement version)
        {
            Element = version;
        }

        public byte[] OpenBinary()
        {
            return Files.Data(Element);
        }
    }

    /// <summary>The file's earlier versions; the current one is not among them.</summary>
    public partial class SPFileVersionCollection : SPBaseCollection<SPFileVersion>
    {
        private readonly XElement item;

        internal SPFileVersionCollection(XElement item)
        {
            this.item = item;
        }

        internal override IEnumerable<SPFileVersion> All
        {
            get
            {
                List<XElement> versions = Files.Versions(item).ToList();
                return versions.Take(versions.Count - 1).Select(v => Store.Get(v, x => new SPFileVersion(x)));
            }
        }

        public SPFileVersion GetVersionFromID(int iVersionId)
        {
            return All.FirstOrDefault(v => Store.Int(v.Element, "Id") == iVersionId);
        }
    }

    public partial class SPFileCollection : SPBaseCollection<SPFile>
    {
        private readonly SPFolder folder;

        internal SPFileCollection(SPFolder folder)
        {
            this.folder = folder;
        }

        internal override IEnumerable<SPFile> All
        {
            get
            {
                if (folder.IsAttachments) return folder.Element.Elements("Attachment").Select(a => Store.Get(a, x => new SPFile(x)));
                return folder.Children(0).Select(i => Store.Item(i).File).Where(f => f != null);
            }
        }

        /// <summary>Adds a file to this folder; at the url of an existing file it adds a version (versioned library) or replaces the content.</summary>
        public SPFile Add(string urlOfFile, byte[] file, SPUser createdBy, SPUser modifiedBy, DateTime timeCreated, DateTime timeLastModified)
        {
            string path = Store.Resolve(urlOfFile, folder.ServerRelativeUrl);
            if (!path.Substring(0, path.LastIndexOf('/')).Equals(folder.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The file " + path + " is not in the folder " + folder.ServerRelativeUrl + ".");
            XElement list = folder.ListElement;
            XElement item = list.Elements("Item").FirstOrDefault(i => Caml.FileRef(i).Equals(path, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                item = new XElement("Item", new XAttribute("ID", Store.NextId(list.Elements("Item"), "ID")), new XAttribute("UniqueId", Guid.NewGuid()),
                    new XAttribute("FSObjType", 0), new XAttribute("FileRef", path), new XAttribute("ContentType", (string)list.Descendants("ContentType").Select(c => c.Attribute("Name")).FirstOrDefault() ?? "Document"));
                Store.Set(item, "Created", timeCreated);
                Store.Set(item, "Author", createdBy == null ? 0 : createdBy.ID);
                list.Add(item);
            }
            else if (!Store.Bool(list, "EnableVersioning"))
            {
                item.Elements("Version").Remove();
            }
            Files.AddVersion(item, file, modifiedBy == null ? 0 : modifiedBy.ID, timeLastModified);
            return Store.Item(item).File;
        }
    }

    public partial class SPFolder
    {
        internal readonly XElement Element;

        /// <summary>A list's Attachments folder (on the list element) or an item's folder in it (on the item element).</summary>
        internal readonly bool IsAttachments;

        private SPFolder(XElement element, bool isAttachments = false)
        {
            Element = element;
            IsAttachments = isAttachments;
        }

        internal static SPFolder Root(XElement list) { return Store.Get(list, x => new SPFolder(x)); }
        internal static SPFolder Of(XElement item) { return Store.Get(item, x => new SPFolder(x)); }
        internal static SPFolder AttachmentsOf(XElement element) { return new SPFolder(element, true); }

        internal bool IsRoot { get { return Element.Name == "List"; } }
        internal XElement ListElement { get { return Store.ListOf(Element); } }

        public string ServerRelativeUrl
        {
            get
            {
                if (IsAttachments) return Store.Attr(ListElement, "Url") + "/Attachments" + (IsRoot ? "" : "/" + Store.Attr(Element, "ID"));
                return IsRoot ? Store.Attr(Element, "Url") : Caml.FileRef(Element);
            }
        }
        public string Name { get { string u = ServerRelativeUrl; return u.Substring(u.LastIndexOf('/') + 1); } }
        public string Url { get { return Caml.WebRelative(Element, ServerRelativeUrl); } }
        public SPListItem Item { get { return IsRoot || IsAttachments ? null : Store.Item(Element); } }
        public SPDocumentLibrary DocumentLibrary { get { return Store.List(ListElement) as SPDocumentLibrary; } }
        public Guid ParentListId { get { return Store.Guid(ListElement, "Id"); } }
        public SPWeb ParentWeb { get { return Store.Web(Store.WebOf(Element)); } }
        public SPFileCollection Files { get { return new SPFileCollection(this); } }
        public SPFolderCollection SubFolders { get { return new SPFolderCollection(this); } }

        private Hashtable properties;
        public Hashtable Properties
        {
            get
            {
                if (properties == null) properties = PropertyBag.Read(Element);
                return properties;
            }
        }

        /// <summary>The items directly in this folder (FSObjType 0 files/items, 1 folders, -1 both).</summary>
        internal IEnumerable<XElement> Children(int type)
        {
            string path = ServerRelativeUrl;
            return ListElement.Elements("Item").Where(i =>
            {
                string r = Caml.FileRef(i);
                return (type < 0 || Store.Int(i, "FSObjType") == type) && r.Substring(0, r.LastIndexOf('/')).Equals(path, StringComparison.OrdinalIgnoreCase);
            });
        }

        public void Update()
        {
            if (properties != null) PropertyBag.Write(Element, properties);
        }

        public void Delete()
        {
            if (IsAttachments) (IsRoot ? Element.Elements("Item").Elements("Attachment") : Element.Elements("Attachment")).Remove();
            else if (IsRoot) Element.Remove();
            else Item.Delete();
        }
    }

    public partial class SPFolderCollection : SPBaseCollection<SPFolder>
    {
        private readonly SPFolder folder;

        internal SPFolderCollection(SPFolder folder)
        {
            this.folder = folder;
        }

        /// <summary>A list's root folder also holds Attachments, with a folder for each item that has attachments.</summary>
        internal override IEnumerable<SPFolder> All
        {
            get
            {
                if (folder.IsAttachments)
                    return folder.IsRoot ? folder.Element.Elements("Item").Where(i => i.Elements("Attachment").Any()).Select(SPFolder.AttachmentsOf) : Enumerable.Empty<SPFolder>();
                IEnumerable<SPFolder> folders = folder.Children(1).Select(SPFolder.Of);
                return folder.IsRoot && Store.List(folder.Element).BaseType != SPBaseType.DocumentLibrary ? folders.Concat(new[] { SPFolder.AttachmentsOf(folder.Element) }) : folders;
            }
        }
    }

    /// <summary>Stand-in helper: versions are Version elements of an item (Id = 512 * major + minor, Created, Author, Text or base64 Data).</summary>
    internal static class Files
    {
        internal static IEnumerable<XElement> Versions(XElement item)
        {
            if (!item.Elements("Version").Any())
                item.Add(new XElement("Version", new XAttribute("Id", 512), new XAttribute("Created", Store.Attr(item, "Created") ?? "2010-01-01T00:00:00"),
                    new XAttribute("Author", Store.Attr(item, "Author") ?? "1")));
            return item.Elements("Version");
        }

        internal static byte[] Data(XElement version)
        {
            string data = Store.Attr(version, "Data");
            return data != null ? Convert.FromBase64String(data) : Encoding.UTF8.GetBytes(Store.Attr(version, "Text") ?? "");
        }

        /// <summary>Adds the next major version; null bytes keep the content of the current one.</summary>
        internal static void AddVersion(XElement item, byte[] bytes, int author, DateTime created)
        {
            XElement last = item.Elements("Version").LastOrDefault();
            XElement version = new XElement("Version", new XAttribute("Id", last == null ? 512 : (Store.Int(last, "Id") / 512 + 1) * 512));
            Store.Set(version, "Created", created);
            Store.Set(version, "Author", author);
            if (bytes != null) Store.Set(version, "Data", Convert.ToBase64String(bytes));
            else if (last != null) version.Add(last.Attribute("Data") ?? last.Attribute("Text"));
            item.Add(version);
            Store.Set(item, "Modified", created);
            Store.Set(item, "Editor", author);
        }
    }
}
