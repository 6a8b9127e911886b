// Stand-in for SharePoint's search index and query processor (not SharePoint API): runs FullText SQL over the farm's webs and list items, read through the object model.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.Office.Server.Search.Administration;

namespace Microsoft.Office.Server.Search.Query
{
    /// <summary>SELECT props FROM Scope() [WHERE ...] [ORDER BY prop [ASC|DESC], ...]; WHERE takes AND, OR, parentheses,
    /// CONTAINS([column | (columns) | *,] 'terms'), prop = / &lt;&gt; / LIKE 'literal' and "Scope" = 'name'.</summary>
    internal class FullTextSql
    {
        /// <summary>One crawled entry: a web or a list item.</summary>
        private class Doc
        {
            internal Dictionary<string, object> Fields;
            internal string Text;
            internal long Rank;
        }

        private readonly SearchContext context;
        private readonly List<string> tokens;
        private int pos;
        private readonly List<ManagedProperty> select = new List<ManagedProperty>();
        private readonly List<KeyValuePair<ManagedProperty, bool>> order = new List<KeyValuePair<ManagedProperty, bool>>();
        private readonly Func<Doc, bool> where = d => true;

        internal static DataTable Execute(FullTextSqlQuery query)
        {
            return new FullTextSql(SearchContext.GetContext(query.Site), query.QueryText).Run(query.Site, query.RowLimit);
        }

        private FullTextSql(SearchContext context, string text)
        {
            this.context = context;
            tokens = Regex.Matches(text ?? "", @"'(?:[^']|'')*'|""[^""]*""|<>|!=|[\w.]+|\S").Cast<Match>().Select(m => m.Value).ToList();
            Expect("SELECT");
            do select.Add(Property(Name())); while (Accept(","));
            Expect("FROM");
            Expect("SCOPE");
            Expect("(");
            Expect(")");
            if (Accept("WHERE")) where = Or();
            if (Accept("ORDER"))
            {
                Expect("BY");
                do
                {
                    ManagedProperty p = Property(Name());
                    bool desc = Accept("DESC");
                    if (!desc) Accept("ASC");
                    order.Add(new KeyValuePair<ManagedProperty, bool>(p, desc));
                } while (Accept(","));
            }
            if (pos < tokens.Count) throw Malformed();
        }

        private DataTable Run(SPSite site, int rowLimit)
        {
            // Without ORDER BY the best ranked come first.
            IOrderedEnumerable<Doc> hits = Crawl(site).Where(where).ToList().OrderByDescending(d => order.Count == 0 ? d.Rank : 0);
            Comparer<object> comparer = Comparer<object>.Create(Compare);
            foreach (KeyValuePair<ManagedProperty, bool> o in order)
            {
                ManagedProperty p = o.Key;
                hits = o.Value ? hits.ThenByDescending(d => Value(p, d), comparer) : hits.ThenBy(d => Value(p, d), comparer);
            }
            DataTable table = new DataTable();
            foreach (ManagedProperty p in select) table.Columns.Add(p.Name, p.DataType);
            foreach (Doc d in hits.Take(rowLimit)) table.Rows.Add(select.Select(p => Value(p, d) ?? DBNull.Value).ToArray());
            return table;
        }

        /// <summary>Every web of the web application and every item of its visible lists, as the crawler sees them.</summary>
        private IEnumerable<Doc> Crawl(SPSite site)
        {
            // The content is read live at query time in this stub, so changes show in the results
            // at once, whereas SharePoint returns only what its last crawl put in the index.
            foreach (SPSite s in site.WebApplication.Sites)
            {
                foreach (SPWeb web in s.AllWebs)
                {
                    yield return NewDoc(web.Url, null, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "Title", web.Title } });
                    foreach (SPList list in web.Lists)
                    {
                        if (list.Hidden || list.NoCrawl) continue;
                        foreach (SPListItem item in list.Items)
                        {
                            Dictionary<string, object> fields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                            foreach (SPField field in item.Fields) fields[field.InternalName] = item[field.InternalName];
                            foreach (ManagedProperty p in context.ManagedProperties)
                            {
                                // Built-in fields (Created, Modified, Author, FileLeafRef) a property is mapped to.
                                if (fields.ContainsKey(p.Field)) continue;
                                try { fields[p.Field] = item[p.Field]; }
                                catch (ArgumentException) { }
                            }
                            yield return NewDoc(web.Url + "/" + item.Url, item.ContentType == null ? null : item.ContentType.Name, fields);
                        }
                    }
                }
            }
        }

        private static Doc NewDoc(string path, string contentType, Dictionary<string, object> fields)
        {
            Doc d = new Doc { Fields = fields, Text = string.Join(" ", fields.Values) };
            fields["Path"] = path;
            fields["ContentType"] = contentType;
            return d;
        }

        private Func<Doc, bool> Or()
        {
            Func<Doc, bool> left = And();
            while (Accept("OR"))
            {
                Func<Doc, bool> l = left, r = And();
                left = d => l(d) | r(d);
            }
            return left;
        }

        private Func<Doc, bool> And()
        {
            Func<Doc, bool> left = Predicate();
            while (Accept("AND"))
            {
                Func<Doc, bool> l = left, r = Predicate();
                left = d => l(d) & r(d);
            }
            return left;
        }

        private Func<Doc, bool> Predicate()
        {
            if (Accept("("))
            {
                Func<Doc, bool> e = Or();
                Expect(")");
                return e;
            }
            if (Accept("CONTAINS")) return Contains();
            string name = Name();
            if (name.Equals("Scope", StringComparison.OrdinalIgnoreCase))
            {
                Expect("=");
                string scopeName = Literal();
                Scope scope = context.Scopes.FirstOrDefault(s => s.Name.Equals(scopeName, StringComparison.OrdinalIgnoreCase));
                return d => scope != null && (scope.Url == null || (Uri.UnescapeDataString(new Uri((string)d.Fields["Path"]).AbsolutePath).TrimEnd('/') + "/")
                    .StartsWith(scope.Url.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase));
            }
            ManagedProperty p = Property(name);
            if (Accept("LIKE"))
            {
                Regex like = new Regex("^" + Regex.Escape(Literal()).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return d => like.IsMatch(Convert.ToString(Value(p, d), CultureInfo.InvariantCulture));
            }
            string op = Next();
            if (op != "=" && op != "<>" && op != "!=") throw Malformed();
            object value = To(p, Literal());
            return d => (Compare(Value(p, d), value) == 0) == (op == "=");
        }

        private Func<Doc, bool> Contains()
        {
            Expect("(");
            List<ManagedProperty> columns = new List<ManagedProperty>();
            if (!Peek().StartsWith("'"))
            {
                bool list = Accept("(");
                do
                {
                    if (!Accept("*")) columns.Add(Property(Name()));
                } while (list && Accept(","));
                if (list) Expect(")");
                Expect(",");
            }
            Func<string[], long> condition = Condition(Literal());
            Expect(")");
            return d =>
            {
                string text = columns.Count == 0 ? d.Text : string.Join(" ", columns.Select(c => Value(c, d)));
                long hits = condition(Words(text));
                // In this stub, rank is the number of term hits, added up over the CONTAINS
                // predicates a document is checked against, and it is 0 for every document when
                // the query has no CONTAINS. SharePoint works out relevance rank in its own way.
                d.Rank += hits;
                return hits > 0;
            };
        }

        /// <summary>Terms ("phrases", prefix* terms, words) joined by AND, OR or blanks (AND); gives the number of hits, 0 when it fails.</summary>
        private static Func<string[], long> Condition(string text)
        {
            List<List<Func<string[], long>>> any = new List<List<Func<string[], long>>> { new List<Func<string[], long>>() };
            foreach (Match m in Regex.Matches(text, @"""[^""]*""\*?|[^\s""]+"))
            {
                if (m.Value.Equals("OR", StringComparison.OrdinalIgnoreCase)) any.Add(new List<Func<string[], long>>());
                else if (!m.Value.Equals("AND", StringComparison.OrdinalIgnoreCase)) any[any.Count - 1].Add(Term(m.Value));
            }
            if (any.Any(all => all.Count == 0)) throw Malformed();
            return words => any.Sum(all =>
            {
                long[] hits = all.Select(t => t(words)).ToArray();
                return hits.All(h => h > 0) ? hits.Sum() : 0;
            });
        }

        private static Func<string[], long> Term(string term)
        {
            bool prefix = term.TrimEnd('"').EndsWith("*");
            string[] w = Words(term);
            if (w.Length == 0) throw Malformed();
            return words =>
            {
                long n = 0;
                for (int i = 0; i + w.Length <= words.Length; i++)
                {
                    int j = 0;
                    while (j < w.Length && (words[i + j] == w[j] || prefix && j == w.Length - 1 && words[i + j].StartsWith(w[j], StringComparison.Ordinal))) j++;
                    if (j == w.Length) n++;
                }
                return n;
            };
        }

        private static string[] Words(string text)
        {
            return Regex.Matches(text ?? "", @"\w+").Cast<Match>().Select(m => m.Value.ToLowerInvariant()).ToArray();
        }

        private static object Value(ManagedProperty p, Doc d)
        {
            object v;
            if (p.Field.Equals("Rank", StringComparison.OrdinalIgnoreCase)) v = d.Rank;
            else d.Fields.TryGetValue(p.Field, out v);
            return To(p, v);
        }

        private static object To(ManagedProperty p, object v)
        {
            if (v == null || v is DBNull || "".Equals(v)) return null;
            return p.DataType == typeof(string) ? Convert.ToString(v, CultureInfo.InvariantCulture) : Convert.ChangeType(v, p.DataType, CultureInfo.InvariantCulture);
        }

        private static int Compare(object a, object b)
        {
            if (a == null || b == null) return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            return a is string ? string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase) : ((IComparable)a).CompareTo(b);
        }

        private ManagedProperty Property(string name)
        {
            ManagedProperty p = context.ManagedProperties.FirstOrDefault(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (p == null) throw new InvalidOperationException("Property doesn't exist or is used in a manner inconsistent with schema settings: " + name);
            return p;
        }

        private string Peek()
        {
            return pos < tokens.Count ? tokens[pos] : "";
        }

        private string Next()
        {
            if (pos >= tokens.Count) throw Malformed();
            return tokens[pos++];
        }

        private bool Accept(string token)
        {
            if (!Peek().Equals(token, StringComparison.OrdinalIgnoreCase)) return false;
            pos++;
            return true;
        }

        private void Expect(string token)
        {
            if (!Accept(token)) throw Malformed();
        }

        /// <summary>A property name, plain or in double quotes.</summary>
        private string Name()
        {
            string t = Next();
            if (t.Length > 1 && t.StartsWith("\"")) return t.Trim('"');
            if (!Regex.IsMatch(t, @"^[A-Za-z_][\w.]*$")) throw Malformed();
            return t;
        }

        private string Literal()
        {
            string t = Next();
            if (t.Length > 1 && t.StartsWith("'")) return t.Substring(1, t.Length - 2).Replace("''", "'");
            if (!Regex.IsMatch(t, @"^\d[\d.]*$")) throw Malformed();
            return t;
        }

        private static Exception Malformed()
        {
            return new InvalidOperationException("Your query is malformed. Please rephrase your query.");
        }
    }
}
