// Stand-in for SharePoint's web navigation: quick launch and top navigation bar nodes with their properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SharePointStandIn;

namespace Microsoft.SharePoint.Navigation
{
    /// <summary>A web's navigation: the &lt;Web Url&gt; element of the farm's Navigation section, holding nested &lt;Node&gt; elements.</summary>
    public class SPNavigation
    {
        internal const int QuickLaunchId = 1025;
        internal const int TopNavigationBarId = 1002;
        private readonly XElement element;

        private SPNavigation(XElement element)
        {
            this.element = element;
        }

        internal static SPNavigation For(string webUrl)
        {
            XElement section = Store.EnsureSection(Farm.Document.Root, "Navigation");
            XElement e = section.Elements("Web").FirstOrDefault(w => string.Equals(Store.Attr(w, "Url"), webUrl, StringComparison.OrdinalIgnoreCase));
            if (e == null) section.Add(e = new XElement("Web", new XAttribute("Url", webUrl)));
            return Store.Get(e, x => new SPNavigation(x));
        }

        internal SPNavigationNode Node(XElement e)
        {
            return Store.Get(e, x => new SPNavigationNode(this, x));
        }

        internal int NextId()
        {
            return Math.Max(2000, Store.NextId(element.Descendants("Node"), "Id"));
        }

        private SPNavigationNodeCollection Root(int id, string title)
        {
            SPNavigationNode root = GetNodeById(id);
            if (root == null)
            {
                XElement e = new XElement("Node", new XAttribute("Id", id), new XAttribute("Title", title));
                element.Add(e);
                root = Node(e);
            }
            return root.Children;
        }

        public SPNavigationNodeCollection QuickLaunch
        {
            get { return Root(QuickLaunchId, "Quick launch"); }
        }

        public SPNavigationNodeCollection TopNavigationBar
        {
            get { return Root(TopNavigationBarId, "SharePoint Top Navigation Bar"); }
        }

        /// <summary>Null when the web has no node with that id.</summary>
        public SPNavigationNode GetNodeById(int id)
        {
            XElement e = element.Descendants("Node").FirstOrDefault(n => Store.Int(n, "Id") == id);
            return e == null ? null : Node(e);
        }
    }

    public class SPNavigationNode
    {
        private SPNavigation navigation;
        private XElement element;
        private string title;
        private string url;
        private bool isExternal;
        private Hashtable properties;

        public SPNavigationNode(string title, string url, bool isExternal)
        {
            this.title = title;
            this.url = url;
            this.isExternal = isExternal;
        }

        internal SPNavigationNode(SPNavigation navigation, XElement element)
        {
            this.navigation = navigation;
            this.element = element;
            title = Store.Attr(element, "Title");
            url = Store.Attr(element, "Url") ?? "";
            isExternal = Store.Bool(element, "IsExternal");
        }

        public int Id
        {
            get { return element == null ? 0 : Store.Int(element, "Id"); }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        public bool IsExternal
        {
            get { return isExternal; }
        }

        public bool IsVisible
        {
            get { return element == null || Store.Attr(element, "IsVisible") == null || Store.Bool(element, "IsVisible"); }
        }

        /// <summary>The node above; the quick launch and top bar nodes for the nodes of those menus.</summary>
        public SPNavigationNode Parent
        {
            get { return element == null || element.Parent.Name != "Node" ? null : navigation.Node(element.Parent); }
        }

        public SPNavigationNodeCollection Children
        {
            get { return new SPNavigationNodeCollection(this); }
        }

        /// <summary>The node's property bag; saved by Update.</summary>
        public Hashtable Properties
        {
            get
            {
                if (properties == null) properties = element == null ? new Hashtable() : PropertyBag.Read(element);
                return properties;
            }
        }

        internal XElement Element
        {
            get { return element; }
        }

        internal SPNavigation Navigation
        {
            get { return navigation; }
        }

        /// <summary>Gives a new node its element in a web's navigation.</summary>
        internal void Attach(SPNavigation navigation, XElement element)
        {
            this.navigation = navigation;
            this.element = element;
            Store.Get(element, x => this);
            Update();
        }

        public void Update()
        {
            Store.Set(element, "Title", title);
            Store.Set(element, "Url", url);
            Store.Set(element, "IsExternal", isExternal);
            if (properties != null) PropertyBag.Write(element, properties);
        }

        public void Delete()
        {
            element.Remove();
        }

        /// <summary>Moves the node into the collection, after previousSibling (first when it is null).</summary>
        public void Move(SPNavigationNodeCollection collection, SPNavigationNode previousSibling)
        {
            element.Remove();
            if (previousSibling == null) collection.Owner.Element.AddFirst(element);
            else previousSibling.Element.AddAfterSelf(element);
        }

        public void MoveToFirst(SPNavigationNodeCollection collection)
        {
            Move(collection, null);
        }
    }

    public class SPNavigationNodeCollection : SPBaseCollection<SPNavigationNode>
    {
        private readonly SPNavigationNode owner;

        internal SPNavigationNodeCollection(SPNavigationNode owner)
        {
            this.owner = owner;
        }

        internal SPNavigationNode Owner
        {
            get { return owner; }
        }

        internal override IEnumerable<SPNavigationNode> All
        {
            get { return owner.Element.Elements("Node").Select(owner.Navigation.Node); }
        }

        public SPNavigationNode this[int index]
        {
            get { return All.ElementAt(index); }
        }

        public SPNavigationNode AddAsLast(SPNavigationNode node)
        {
            XElement e = new XElement("Node", new XAttribute("Id", owner.Navigation.NextId()));
            owner.Element.Add(e);
            node.Attach(owner.Navigation, e);
            return node;
        }
    }
}
