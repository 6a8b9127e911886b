// Stand-in helper (not SharePoint API): the one object store over the farm file's <Content> section.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SharePointStandIn;

namespace Microsoft.SharePoint
{
    internal static class Store
    {
        private static readonly Dictionary<(XElement, Type), object> cache = new Dictionary<(XElement, Type), object>();

        static Store()
        {
            Farm.Reset += delegate { cache.Clear(); };
        }

        internal static XElement Content
        {
            get { return Farm.Document.Root.Element("Content"); }
        }

        internal static string WebAppUrl
        {
            get { return (string)Content.Attribute("WebApplication") ?? "http://localhost:8088"; }
        }

        /// <summary>The one object that stands for an element (the same instance each time).</summary>
        internal static T Get<T>(XElement e, Func<XElement, T> make) where T : class
        {
            if (e == null) return null;
            object o;
            // SharePoint builds a new object on each lookup; this stub caches one per element and
            // type, so two lookups give the same reference.
            if (!cache.TryGetValue((e, typeof(T)), out o))
            {
                o = make(e);
                cache[(e, typeof(T))] = o;
            }
            return (T)o;
        }

        internal static SPSite Site(XElement e) { return Get(e, x => new SPSite(x)); }
        internal static SPWeb Web(XElement e) { return Get(e, x => new SPWeb(x)); }
        internal static SPList List(XElement e)
        {
            return Get<SPList>(e, x => Int(x, "BaseType") == 1 ? new SPDocumentLibrary(x) : new SPList(x));
        }
        internal static SPListItem Item(XElement e) { return Get(e, x => new SPListItem(x)); }

        internal static string Attr(XElement e, string name)
        {
            return (string)e.Attribute(name);
        }

        internal static bool Bool(XElement e, string name)
        {
            string v = (string)e.Attribute(name);
            return v != null && (v.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || v == "1");
        }

        internal static int Int(XElement e, string name)
        {
            int v;
            int.TryParse((string)e.Attribute(name), out v);
            return v;
        }

        internal static Guid Guid(XElement e, string name)
        {
            string v = (string)e.Attribute(name);
            return string.IsNullOrEmpty(v) ? System.Guid.Empty : new Guid(v);
        }

        internal static void Set(XElement e, string name, object value)
        {
            if (value is bool) value = (bool)value ? "TRUE" : "FALSE";
            if (value is DateTime) value = ((DateTime)value).ToString("s");
            e.SetAttributeValue(name, value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>Child elements of a section (e.g. Fields/Field), creating nothing.</summary>
        internal static IEnumerable<XElement> Section(XElement e, string section, string name)
        {
            XElement s = e.Element(section);
            return s == null ? Enumerable.Empty<XElement>() : name == null ? s.Elements() : s.Elements(name);
        }

        internal static XElement EnsureSection(XElement e, string section)
        {
            XElement s = e.Element(section);
            if (s == null) e.Add(s = new XElement(section));
            return s;
        }

        /// <summary>Server-relative path of an absolute or server-relative url: "/" or "/a/b" (no trailing slash).</summary>
        internal static string PathOf(string url)
        {
            url = (url ?? "").Trim();
            int scheme = url.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                int slash = url.IndexOf('/', scheme + 3);
                url = slash < 0 ? "/" : url.Substring(slash);
            }
            int q = url.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) url = url.Substring(0, q);
            url = Uri.UnescapeDataString(url).TrimEnd('/');
            if (!url.StartsWith("/")) url = "/" + url;
            return url;
        }

        /// <summary>Server-relative path of an absolute, server-relative or (to basePath) relative url.</summary>
        internal static string Resolve(string url, string basePath)
        {
            return url.StartsWith("/") || url.Contains("://") ? PathOf(url) : PathOf(Combine(basePath, url));
        }

        internal static bool IsUnder(string path, string parent)
        {
            return parent == "/" || path.Equals(parent, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(parent + "/", StringComparison.OrdinalIgnoreCase);
        }

        internal static string Combine(string parent, string name)
        {
            return parent == "/" ? "/" + name : parent + "/" + name;
        }

        internal static string FullUrl(string path)
        {
            return WebAppUrl + (path == "/" ? "" : path);
        }

        /// <summary>The site collection whose url is the longest prefix of the path.</summary>
        internal static XElement SiteFor(string path)
        {
            return Content.Elements("Site").Where(s => IsUnder(path, Attr(s, "Url")))
                .OrderByDescending(s => Attr(s, "Url").Length).FirstOrDefault();
        }

        /// <summary>The web at, or nearest above, the path.</summary>
        internal static XElement WebFor(XElement site, string path)
        {
            return site.Descendants("Web").Where(w => IsUnder(path, Attr(w, "Url")))
                .OrderByDescending(w => Attr(w, "Url").Length).FirstOrDefault();
        }

        internal static int NextId(IEnumerable<XElement> elements, string attr)
        {
            return elements.Select(x => Int(x, attr)).DefaultIfEmpty(0).Max() + 1;
        }

        internal static XElement SiteOf(XElement e) { return e.AncestorsAndSelf("Site").FirstOrDefault(); }
        internal static XElement WebOf(XElement e) { return e.AncestorsAndSelf("Web").FirstOrDefault(); }
        internal static XElement ListOf(XElement e) { return e.AncestorsAndSelf("List").FirstOrDefault(); }
    }

    /// <summary>Stand-in helper: a live view over elements of the store, enumerable with foreach.</summary>
    public abstract class SPBaseCollection<T> : IEnumerable<T>
    {
        internal abstract IEnumerable<T> All { get; }

        public int Count
        {
            get { return All.Count(); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return All.ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
