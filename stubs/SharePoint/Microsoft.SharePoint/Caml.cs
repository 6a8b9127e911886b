// Stand-in for the CAML engine behind SPList.GetItems(SPQuery), SPWeb.GetSiteData(SPSiteDataQuery) and SPWeb.ProcessBatchData.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public partial class SPSiteDataQuery
    {
        public string Lists { get; set; }
        public string Webs { get; set; }
        public string Query { get; set; }
        public string ViewFields { get; set; }
        public uint RowLimit { get; set; }
        /// <summary>
        /// Nothing here reads QueryThrottleMode, so this stub applies no list view threshold, while
        /// in SharePoint the mode decides whether a query over a large list is throttled.
        /// </summary>
        public SPQueryThrottleOption QueryThrottleMode { get; set; }

        /// <summary>Rows (ListId, WebId, ID and the view fields) of the items matching Query in the chosen lists of the chosen webs.</summary>
        internal DataTable Run(SPWeb web)
        {
            XElement webs = Caml.Single(Webs), lists = Caml.Single(Lists);
            string scope = (string)webs.Attribute("Scope");
            IEnumerable<XElement> webElements = scope == "SiteCollection" ? Store.SiteOf(web.Element).Descendants("Web")
                : scope == "Recursive" ? web.Element.DescendantsAndSelf("Web") : new[] { web.Element };
            List<Guid> ids = lists.Elements("List").Select(l => new Guid((string)l.Attribute("ID"))).ToList();
            string baseType = (string)lists.Attribute("BaseType") ?? "0", template = (string)lists.Attribute("ServerTemplate");
            bool hidden = Store.Bool(lists, "Hidden");
            IEnumerable<XElement> listElements = webElements.SelectMany(w => w.Elements("List")).Where(l => ids.Count > 0 ? ids.Contains(Store.Guid(l, "Id"))
                : Store.Attr(l, "BaseType") == baseType && (hidden || !Store.Bool(l, "Hidden")) && (template == null || Store.Attr(l, "ServerTemplate") == template));

            DataTable table = new DataTable();
            table.Columns.Add("ListId", typeof(string));
            table.Columns.Add("WebId", typeof(string));
            table.Columns.Add("ID", typeof(string));
            List<XElement> fields = Caml.Parse(ViewFields).Elements("FieldRef").ToList();
            foreach (XElement f in fields)
            {
                string name = (string)f.Attribute("Name") ?? (string)f.Attribute("ID");
                if (!table.Columns.Contains(name)) table.Columns.Add(name, typeof(string));
            }
            foreach (XElement list in listElements)
            {
                foreach (XElement item in Caml.Query(list, list.Elements("Item"), Query, 0))
                {
                    if (RowLimit > 0 && table.Rows.Count >= RowLimit) return table;
                    DataRow row = table.NewRow();
                    row["ListId"] = Store.Guid(list, "Id").ToString("B").ToUpperInvariant();
                    row["WebId"] = Store.Guid(Store.WebOf(list), "Id").ToString("B").ToUpperInvariant();
                    row["ID"] = Store.Attr(item, "ID");
                    foreach (XElement f in fields)
                    {
                        string name = (string)f.Attribute("Name") ?? (string)f.Attribute("ID");
                        string key = Caml.Key(list, f);
                        row[name] = key == "FileRef" ? Store.Attr(item, "ID") + ";#" + Caml.FileRef(item).TrimStart('/') : Convert.ToString(Caml.Value(item, key), CultureInfo.InvariantCulture);
                    }
                    table.Rows.Add(row);
                }
            }
            return table;
        }
    }

    /// <summary>Stand-in helper: CAML Where (Eq, Neq, Gt, Lt, Geq, Leq, Contains, BeginsWith, IsNull, IsNotNull, And, Or), OrderBy and folder scopes over a list's items.</summary>
    internal static class Caml
    {
        private static readonly string[] builtIn = { "ID", "UniqueId", "FileRef", "FileLeafRef", "FileDirRef", "FSObjType", "File_x0020_Size", "FileSizeDisplay",
            "Title", "ContentType", "Created", "Modified", "Author", "Editor" };

        internal static bool IsBuiltIn(string name) { return builtIn.Contains(name); }

        internal static XElement Parse(string xml)
        {
            return XElement.Parse("<Root>" + (xml ?? "") + "</Root>");
        }

        internal static XElement Single(string xml)
        {
            return Parse(xml).Elements().FirstOrDefault() ?? new XElement("Empty");
        }

        /// <summary>Server-relative url of an item (list items: their list url and "ID_.000").</summary>
        internal static string FileRef(XElement item)
        {
            return Store.Attr(item, "FileRef") ?? Store.Attr(Store.ListOf(item), "Url") + "/" + Store.Attr(item, "ID") + "_.000";
        }

        internal static string WebRelative(XElement e, string path)
        {
            string web = Store.Attr(Store.WebOf(e), "Url");
            return web == "/" ? path.TrimStart('/') : path.Substring(Math.Min(path.Length, web.Length + 1));
        }

        internal static object Value(XElement item, string name)
        {
            string r = FileRef(item);
            switch (name)
            {
                case "ID": return Store.Int(item, "ID");
                case "FileRef": return r;
                case "FileLeafRef": return r.Substring(r.LastIndexOf('/') + 1);
                case "FileDirRef": return r.Substring(0, r.LastIndexOf('/'));
                case "FSObjType": return Store.Int(item, "FSObjType");
                case "File_x0020_Size":
                case "FileSizeDisplay":
                    return Store.Int(Store.ListOf(item), "BaseType") == 1 && Store.Int(item, "FSObjType") != 1 ? (object)Files.Data(Files.Versions(item).Last()).Length : null;
                default: return Store.Attr(item, name);
            }
        }

        /// <summary>The internal name a FieldRef names (by Name, or by ID among the list's fields).</summary>
        internal static string Key(XElement list, XElement fieldRef)
        {
            string id = (string)fieldRef.Attribute("ID") ?? (string)fieldRef.Attribute("Name");
            Guid g;
            if (Guid.TryParse(id, out g))
            {
                if (g == SPBuiltInFieldId.File_x0020_Size) return "File_x0020_Size";
                if (g == SPBuiltInFieldId.FileSizeDisplay) return "FileSizeDisplay";
                XElement f = Store.Section(list, "Fields", "Field").FirstOrDefault(x => Store.Guid(x, "ID") == g);
                if (f != null) return Store.Attr(f, "Name");
            }
            return (string)fieldRef.Attribute("Name");
        }

        internal static IEnumerable<XElement> Run(XElement list, SPQuery query)
        {
            string path = query.Folder != null ? query.Folder.ServerRelativeUrl : Store.Attr(list, "Url");
            string scope = (string)Single("<View " + (query.ViewAttributes ?? "") + "/>").Attribute("Scope") ?? "";
            IEnumerable<XElement> items = list.Elements("Item").Where(i =>
            {
                string r = FileRef(i);
                bool folder = Store.Int(i, "FSObjType") == 1;
                if (scope.StartsWith("Recursive", StringComparison.OrdinalIgnoreCase))
                    return Store.IsUnder(r, path) && r != path && (!folder || scope.Equals("RecursiveAll", StringComparison.OrdinalIgnoreCase));
                return r.Substring(0, r.LastIndexOf('/')).Equals(path, StringComparison.OrdinalIgnoreCase) && (!folder || !scope.Equals("FilesOnly", StringComparison.OrdinalIgnoreCase));
            });
            // Passing 0 means no row limit, so this stub returns every matching item at once,
            // unlike SharePoint, where SPQuery.RowLimit caps each page of items.
            return Query(list, items, query.Query, 0);
        }

        internal static IEnumerable<XElement> Query(XElement list, IEnumerable<XElement> items, string caml, uint rowLimit)
        {
            XElement root = Parse(caml);
            if (root.Element("Query") != null) root = root.Element("Query");
            XElement where = root.Element("Where"), orderBy = root.Element("OrderBy");
            if (where != null && where.Elements().Any()) items = items.Where(i => Match(list, where.Elements().First(), i));
            List<XElement> result = items.OrderBy(i => Store.Int(i, "ID")).ToList();
            if (orderBy != null)
            {
                IOrderedEnumerable<XElement> sorted = null;
                foreach (XElement f in orderBy.Elements("FieldRef"))
                {
                    string key = Key(list, f);
                    bool desc = "FALSE".Equals((string)f.Attribute("Ascending"), StringComparison.OrdinalIgnoreCase);
                    Func<XElement, IComparable> sel = i => Sortable(Value(i, key));
                    sorted = sorted == null ? (desc ? result.OrderByDescending(sel) : result.OrderBy(sel)) : (desc ? sorted.ThenByDescending(sel) : sorted.ThenBy(sel));
                }
                if (sorted != null) result = sorted.ToList();
            }
            return rowLimit > 0 ? result.Take((int)rowLimit) : result;
        }

        private static IComparable Sortable(object v)
        {
            if (v == null) return "";
            double d;
            DateTime t;
            string s = Convert.ToString(v, CultureInfo.InvariantCulture);
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return string.Format(CultureInfo.InvariantCulture, "{0,30:F6}", d);
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out t)) return t.ToString("s");
            return s.ToLowerInvariant();
        }

        private static bool Match(XElement list, XElement c, XElement item)
        {
            string op = c.Name.LocalName;
            if (op == "And") return c.Elements().All(x => Match(list, x, item));
            if (op == "Or") return c.Elements().Any(x => Match(list, x, item));
            XElement fieldRef = c.Element("FieldRef");
            if (fieldRef == null) throw new ArgumentException("Cannot complete this action. The CAML element " + op + " has no FieldRef.");
            object raw = Value(item, Key(list, fieldRef));
            string v = raw == null ? null : Convert.ToString(raw, CultureInfo.InvariantCulture);
            if (op == "IsNull") return string.IsNullOrEmpty(v);
            if (op == "IsNotNull") return !string.IsNullOrEmpty(v);
            XElement value = c.Element("Value");
            string type = value == null ? "Text" : (string)value.Attribute("Type") ?? "Text";
            string w = value == null ? "" : value.Value;
            if (op == "Neq") return v == null || Compare(v, w, type) != 0;
            if (v == null) return false;
            switch (op)
            {
                case "Eq": return Compare(v, w, type) == 0;
                case "Gt": return Compare(v, w, type) > 0;
                case "Lt": return Compare(v, w, type) < 0;
                case "Geq": return Compare(v, w, type) >= 0;
                case "Leq": return Compare(v, w, type) <= 0;
                case "Contains": return v.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith": return v.StartsWith(w, StringComparison.OrdinalIgnoreCase);
                // CAML elements that SharePoint understands but this stub lacks, such as In,
                // Includes, NotIncludes, DateRangesOverlap and Membership, land here and throw.
                default: throw new ArgumentException("Cannot complete this action. Unknown CAML element " + op + ".");
            }
        }

        private static int Compare(string a, string b, string type)
        {
            switch (type)
            {
                case "Number": case "Counter": case "Integer": case "Currency":
                    return double.Parse(a, CultureInfo.InvariantCulture).CompareTo(double.Parse(b, CultureInfo.InvariantCulture));
                // Dates are compared with their time of day, and the Value text must parse.
                // SharePoint ignores the time unless IncludeTimeValue is TRUE and accepts a Today
                // element with OffsetDays, which here gives empty text and a FormatException.
                case "DateTime":
                    return DateTime.Parse(a, CultureInfo.InvariantCulture).CompareTo(DateTime.Parse(b, CultureInfo.InvariantCulture));
                case "Boolean":
                    return Bool(a).CompareTo(Bool(b));
                default:
                    return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static bool Bool(string s) { return s == "1" || s.Equals("TRUE", StringComparison.OrdinalIgnoreCase); }
    }

    /// <summary>Stand-in helper: runs the Delete methods of a batch and answers with a Results fragment.</summary>
    internal static class Batch
    {
        internal static string Process(SPWeb web, string batch)
        {
            XElement root = XDocument.Parse(batch).Root;
            StringBuilder sb = new StringBuilder("<Results>");
            int n = 0;
            // The Batch element's OnError attribute is not read, so every Method runs and gets a
            // Result, whereas SharePoint stops at the first failure when OnError is Return.
            foreach (XElement method in root.Elements("Method"))
            {
                string id = (string)method.Attribute("ID") ?? n.ToString();
                n++;
                Func<string, string> var = name => method.Elements("SetVar").Where(v => (string)v.Attribute("Name") == name).Select(v => v.Value).FirstOrDefault();
                string cmd = var("Cmd");
                int code = 0;
                string error = null;
                try
                {
                    // Only Delete is carried out. SharePoint's ProcessBatchData also creates and
                    // updates items with the New and Update commands, which here end as an error
                    // Result.
                    if (cmd != "Delete") throw new NotSupportedException("Command " + cmd + " is not supported.");
                    SPList list = web.Lists[new Guid(method.Element("SetList").Value.Trim())];
                    list.GetItemById(int.Parse(var("ID"))).Delete();
                }
                catch (Exception ex)
                {
                    code = -2147023673;
                    error = ex.Message;
                }
                XElement result = new XElement("Result", new XAttribute("ID", id + "," + cmd), new XAttribute("Code", code));
                if (error != null) result.Add(new XElement("ErrorText", error));
                sb.Append(result.ToString(SaveOptions.DisableFormatting));
            }
            return sb.Append("</Results>").ToString();
        }
    }
}
