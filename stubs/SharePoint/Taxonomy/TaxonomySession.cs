// Stand-in for SharePoint's managed metadata: taxonomy session, term stores, groups, term sets and terms.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SharePointStandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomySession
    {
        private readonly SPSite site;

        public TaxonomySession(SPSite site)
        {
            this.site = site;
        }

        internal static IEnumerable<XElement> StoreElements
        {
            get { return Store.EnsureSection(Farm.Document.Root, "Taxonomy").Elements("TermStore"); }
        }

        public TermStoreCollection TermStores
        {
            get { return new TermStoreCollection(); }
        }

        /// <summary>The store marked Default; null when there is none.</summary>
        public TermStore DefaultSiteCollectionTermStore
        {
            get { return TermStores.FirstOrDefault(s => Store.Bool(s.Element, "Default")); }
        }

        /// <summary>The farm's terms are read live, so there is nothing cached to refresh.</summary>
        public void UpdateCache()
        {
        }
    }

    public class TermStoreCollection : SPBaseCollection<TermStore>
    {
        internal override IEnumerable<TermStore> All
        {
            get { return TaxonomySession.StoreElements.Select(e => Store.Get(e, x => new TermStore(x))); }
        }

        public TermStore this[int index]
        {
            get { return All.ElementAt(index); }
        }
    }

    public class TermStore
    {
        internal readonly XElement Element;
        private readonly List<Term> changed = new List<Term>();

        internal TermStore(XElement element)
        {
            Element = element;
        }

        /// <summary>The group of the site collection, created when it has none yet.</summary>
        public Group GetSiteCollectionGroup(SPSite currentSite)
        {
            XElement e = Element.Elements("Group").FirstOrDefault(g => string.Equals(Store.Attr(g, "SiteCollection"), currentSite.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase));
            if (e == null)
            {
                Element.Add(e = new XElement("Group", new XAttribute("Id", Guid.NewGuid()),
                    new XAttribute("Name", "Site Collection - " + currentSite.Url.Substring(currentSite.Url.IndexOf("//") + 2).Replace(':', '-').Replace('/', '-')),
                    new XAttribute("SiteCollection", currentSite.ServerRelativeUrl)));
            }
            return Store.Get(e, x => new Group(x, this));
        }

        internal void Changed(Term term)
        {
            if (!changed.Contains(term)) changed.Add(term);
        }

        /// <summary>Saves the changed terms.</summary>
        public void CommitAll()
        {
            // Here only term names set through Name are held until this call, while SharePoint's
            // CommitAll commits every pending change of the store; groups made by
            // GetSiteCollectionGroup go into the farm document at once.
            foreach (Term term in changed) term.Save();
            changed.Clear();
        }
    }

    public class Group
    {
        private readonly XElement element;
        private readonly TermStore termStore;

        internal Group(XElement element, TermStore termStore)
        {
            this.element = element;
            this.termStore = termStore;
        }

        public TermSetCollection TermSets
        {
            get { return new TermSetCollection(element, termStore); }
        }
    }

    public class TermSetCollection : SPBaseCollection<TermSet>
    {
        private readonly XElement group;
        private readonly TermStore termStore;

        internal TermSetCollection(XElement group, TermStore termStore)
        {
            this.group = group;
            this.termStore = termStore;
        }

        internal override IEnumerable<TermSet> All
        {
            get { return group.Elements("TermSet").Select(e => Store.Get(e, x => new TermSet(x, termStore))); }
        }
    }

    public class TermSet
    {
        private readonly XElement element;
        private readonly TermStore termStore;

        internal TermSet(XElement element, TermStore termStore)
        {
            this.element = element;
            this.termStore = termStore;
        }

        public string Name
        {
            get { return Store.Attr(element, "Name"); }
        }

        public TermCollection Terms
        {
            get { return new TermCollection(element, termStore); }
        }
    }

    public class TermCollection : SPBaseCollection<Term>
    {
        private readonly XElement parent;
        private readonly TermStore termStore;

        internal TermCollection(XElement parent, TermStore termStore)
        {
            this.parent = parent;
            this.termStore = termStore;
        }

        internal override IEnumerable<Term> All
        {
            get { return parent.Elements("Term").Select(e => Store.Get(e, x => new Term(x, termStore))); }
        }
    }

    public class Term
    {
        private readonly XElement element;
        private readonly TermStore termStore;
        private string name;

        internal Term(XElement element, TermStore termStore)
        {
            this.element = element;
            this.termStore = termStore;
            name = Store.Attr(element, "Name");
        }

        public Guid Id
        {
            get { return Store.Guid(element, "Id"); }
        }

        /// <summary>The term's label; a change is saved by TermStore.CommitAll.</summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                termStore.Changed(this);
            }
        }

        public IDictionary<string, string> LocalCustomProperties
        {
            get { return element.Elements("CustomProperty").ToDictionary(p => Store.Attr(p, "Name"), p => Store.Attr(p, "Value")); }
        }

        public TermCollection Terms
        {
            get { return new TermCollection(element, termStore); }
        }

        public int TermsCount
        {
            get { return element.Elements("Term").Count(); }
        }

        public TermStore TermStore
        {
            get { return termStore; }
        }

        internal void Save()
        {
            Store.Set(element, "Name", name);
        }
    }
}
