// Stand-in for Microsoft.SharePoint event receivers, recycle bin, forms, views, list templates and SPBuiltInFieldId.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>An event receiver (EventReceivers/EventReceiver Id Class Assembly Type SequenceNumber); a new one is saved by Update.</summary>
    public partial class SPEventReceiverDefinition
    {
        internal readonly XElement Element;
        private readonly XElement owner;

        internal SPEventReceiverDefinition(XElement element, XElement owner)
        {
            Element = element;
            this.owner = owner;
        }

        public Guid Id { get { return Store.Guid(Element, "Id"); } }
        public string Assembly { get { return Store.Attr(Element, "Assembly"); } set { Store.Set(Element, "Assembly", value); } }
        public string Class { get { return Store.Attr(Element, "Class"); } set { Store.Set(Element, "Class", value); } }
        public int SequenceNumber { get { return Store.Int(Element, "SequenceNumber"); } set { Store.Set(Element, "SequenceNumber", value); } }

        public SPEventReceiverType Type
        {
            get { return (SPEventReceiverType)Enum.Parse(typeof(SPEventReceiverType), Store.Attr(Element, "Type") ?? "InvalidReceiver"); }
            set { Store.Set(Element, "Type", value); }
        }

        public void Update()
        {
            if (Element.Parent == null) Store.EnsureSection(owner, "EventReceivers").Add(Element);
        }

        public void Delete()
        {
            if (Element.Parent != null) Element.Remove();
        }
    }

    public partial class SPEventReceiverDefinitionCollection : SPBaseCollection<SPEventReceiverDefinition>
    {
        private readonly XElement owner;

        internal SPEventReceiverDefinitionCollection(XElement owner)
        {
            this.owner = owner;
        }

        internal override IEnumerable<SPEventReceiverDefinition> All
        {
            get { return Store.Section(owner, "EventReceivers", "EventReceiver").Select(e => Store.Get(e, x => new SPEventReceiverDefinition(x, owner))); }
        }

        public SPEventReceiverDefinition this[Guid eventReceiverId]
        {
            get
            {
                SPEventReceiverDefinition d = All.FirstOrDefault(e => e.Id == eventReceiverId);
                if (d == null) throw new ArgumentException("The event receiver " + eventReceiverId + " does not exist.");
                return d;
            }
        }

        public SPEventReceiverDefinition Add()
        {
            XElement e = new XElement("EventReceiver", new XAttribute("Id", Guid.NewGuid()));
            return Store.Get(e, x => new SPEventReceiverDefinition(x, owner));
        }
    }

    /// <summary>Deleted things kept in a web's RecycleBin (Item Title Stage="1" or "2"); a web's bin is its first stage, a site's bin is every stage of every web.</summary>
    public partial class SPRecycleBinItemCollection
    {
        private readonly XElement scope;
        private readonly bool webBin;

        internal SPRecycleBinItemCollection(XElement scope, bool webBin)
        {
            this.scope = scope;
            this.webBin = webBin;
        }

        private List<XElement> Items
        {
            get
            {
                IEnumerable<XElement> items = webBin ? Store.Section(scope, "RecycleBin", "Item") : scope.Descendants("RecycleBin").Elements("Item");
                return items.Where(i => !webBin || Store.Int(i, "Stage") != 2).ToList();
            }
        }

        public void MoveAllToSecondStage()
        {
            Items.ForEach(i => Store.Set(i, "Stage", 2));
        }

        public void DeleteAll()
        {
            Items.ForEach(i => i.Remove());
        }
    }

    public partial class SPForm
    {
        private readonly XElement element;

        internal SPForm(XElement element)
        {
            this.element = element;
        }

        public PAGETYPE Type { get { return (PAGETYPE)Enum.Parse(typeof(PAGETYPE), Store.Attr(element, "Type")); } }
        public string Url { get { return Store.Attr(element, "Url"); } }
    }

    public partial class SPFormCollection : SPBaseCollection<SPForm>
    {
        private readonly XElement list;

        internal SPFormCollection(XElement list)
        {
            this.list = list;
        }

        internal override IEnumerable<SPForm> All { get { return Store.Section(list, "Forms", "Form").Select(f => Store.Get(f, x => new SPForm(x))); } }
    }

    public partial class SPView
    {
        private readonly XElement element;

        internal SPView(XElement element)
        {
            this.element = element;
        }

        public string Title { get { return Store.Attr(element, "Title"); } }
        public string Url { get { return Store.Attr(element, "Url"); } }
    }

    public partial class SPViewCollection : SPBaseCollection<SPView>
    {
        private readonly XElement list;

        internal SPViewCollection(XElement list)
        {
            this.list = list;
        }

        internal override IEnumerable<SPView> All { get { return Store.Section(list, "Views", "View").Select(v => Store.Get(v, x => new SPView(x))); } }
    }

    public partial class SPListTemplate
    {
        internal SPListTemplate(string name, SPListTemplateType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public SPListTemplateType Type { get; private set; }
    }

    /// <summary>The list templates of the farm (one language), by name; the indexer throws for an unknown name.</summary>
    public partial class SPListTemplateCollection : SPBaseCollection<SPListTemplate>
    {
        private static readonly string[] names = { "Custom List:100", "Document Library:101", "Survey:102", "Links:103", "Announcements:104",
            "Contacts:105", "Calendar:106", "Tasks:107", "Discussion Board:108", "Picture Library:109", "Form Library:115", "Wiki Page Library:119", "Issue Tracking:1100" };

        internal SPListTemplateCollection()
        {
        }

        /// <summary>
        /// The templates are a fixed set of thirteen English names and types, whatever the farm
        /// holds, unlike SharePoint, which lists the web's own templates, named in the web's
        /// language and including any custom ones.
        /// </summary>
        internal override IEnumerable<SPListTemplate> All
        {
            get { return names.Select(n => new SPListTemplate(n.Split(':')[0], (SPListTemplateType)int.Parse(n.Split(':')[1]))); }
        }

        public SPListTemplate this[string strTemplateName]
        {
            get
            {
                SPListTemplate t = All.FirstOrDefault(x => x.Name == strTemplateName);
                if (t == null) throw new ArgumentException("The list template \"" + strTemplateName + "\" does not exist.");
                return t;
            }
        }
    }

    public static class SPBuiltInFieldId
    {
        public static readonly Guid File_x0020_Size = new Guid("{6e5f5a11-0b2a-4d3c-9f1e-3c1a2b4d5e01}");
        public static readonly Guid FileSizeDisplay = new Guid("{6e5f5a11-0b2a-4d3c-9f1e-3c1a2b4d5e02}");
    }
}
