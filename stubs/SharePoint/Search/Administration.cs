// Stand-in for Microsoft.Office.Server.Search.Administration: the search settings (managed properties, scopes, content sources) of the farm file's <Search> section.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint;
using SharePointStandIn;

namespace Microsoft.Office.Server.Search.Administration
{
    public class SearchContext
    {
        private static SearchContext current;
        internal readonly List<ManagedProperty> ManagedProperties;
        internal readonly List<Scope> Scopes;
        internal readonly List<ContentSource> ContentSources;

        static SearchContext()
        {
            Farm.Reset += delegate { current = null; };
        }

        private SearchContext(XElement search)
        {
            ManagedProperties = search.Descendants("ManagedProperty").Select(e => new ManagedProperty(e)).ToList();
            Scopes = search.Descendants("Scope").Select(e => new Scope(e)).ToList();
            ContentSources = search.Descendants("ContentSource").Select(e => new ContentSource(e)).ToList();
        }

        /// <summary>The farm has one search service, so every site gets the same context.</summary>
        public static SearchContext GetContext(SPSite site)
        {
            // The site is ignored here, unlike SharePoint, which uses the search service of the
            // site's web application; the context is read once and kept until the farm resets.
            if (current == null) current = new SearchContext(Farm.Document.Root.Element("Search"));
            return current;
        }
    }

    public class Schema
    {
        private readonly SearchContext context;

        public Schema(SearchContext context)
        {
            this.context = context;
        }

        public ManagedPropertyCollection AllManagedProperties
        {
            get { return new ManagedPropertyCollection(context.ManagedProperties); }
        }
    }

    public class ManagedProperty
    {
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>
        {
            { "Text", typeof(string) }, { "Integer", typeof(long) }, { "DateTime", typeof(DateTime) }
        };

        internal ManagedProperty(XElement e)
        {
            Name = (string)e.Attribute("Name");
            Field = (string)e.Attribute("Field") ?? Name;
            DataType = types[(string)e.Attribute("Type") ?? "Text"];
        }

        public string Name { get; private set; }
        /// <summary>The crawled field (internal name) the property is mapped to.</summary>
        internal string Field { get; private set; }
        internal Type DataType { get; private set; }
    }

    public class ManagedPropertyCollection : SPBaseCollection<ManagedProperty>
    {
        private readonly IEnumerable<ManagedProperty> items;
        internal ManagedPropertyCollection(IEnumerable<ManagedProperty> items) { this.items = items; }
        internal override IEnumerable<ManagedProperty> All { get { return items; } }
    }

    public class Scopes
    {
        private readonly SearchContext context;

        public Scopes(SearchContext context)
        {
            this.context = context;
        }

        public ScopeCollection AllScopes
        {
            get { return new ScopeCollection(context.Scopes); }
        }
    }

    public class Scope
    {
        internal Scope(XElement e)
        {
            Name = (string)e.Attribute("Name");
            Url = (string)e.Attribute("Url");
        }

        public string Name { get; private set; }
        /// <summary>Web address rule: the server-relative url the scope's items lie under (none: all content).</summary>
        internal string Url { get; private set; }
    }

    public class ScopeCollection : SPBaseCollection<Scope>
    {
        private readonly IEnumerable<Scope> items;
        internal ScopeCollection(IEnumerable<Scope> items) { this.items = items; }
        internal override IEnumerable<Scope> All { get { return items; } }
    }

    public class Content
    {
        private readonly SearchContext context;

        public Content(SearchContext context)
        {
            this.context = context;
        }

        public ContentSourceCollection ContentSources
        {
            get { return new ContentSourceCollection(context.ContentSources); }
        }
    }

    public class ContentSource
    {
        internal ContentSource(XElement e)
        {
            Name = (string)e.Attribute("Name");
        }

        public string Name { get; private set; }
    }

    public class ContentSourceCollection : SPBaseCollection<ContentSource>
    {
        private readonly IEnumerable<ContentSource> items;
        internal ContentSourceCollection(IEnumerable<ContentSource> items) { this.items = items; }
        internal override IEnumerable<ContentSource> All { get { return items; } }
    }
}
