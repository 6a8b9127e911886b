// Stand-in for SharePoint's SOAP web services (Lists, Webs, SiteData, search.asmx), answered from the farm file.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.Office.Server.Search.Administration;
using Microsoft.Office.Server.Search.Query;

namespace SharePointServer
{
    public static class Server
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Sp = "http://schemas.microsoft.com/sharepoint/soap/";
        private static readonly XNamespace Rs = "urn:schemas-microsoft-com:rowset";
        private static readonly XNamespace Z = "#RowsetSchema";
        private static HttpListener listener;

        private static void Main(string[] args)
        {
            Console.WriteLine("SharePoint web services at {0}/_vti_bin/", Start(args.Length > 0 ? int.Parse(args[0]) : 8088));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Serves on the port (0 picks a free one); returns the web application's url.</summary>
        public static string Start(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            HttpListener current = new HttpListener();
            current.Prefixes.Add("http://localhost:" + port + "/");
            current.Start();
            listener = current;
            new Thread(() => Serve(current)) { IsBackground = true }.Start();
            return "http://localhost:" + port;
        }

        public static void Stop()
        {
            listener.Close();
        }

        private static void Serve(HttpListener current)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = current.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        // Any site path under the web application works: /Docs/_vti_bin/Lists.asmx is the Docs web.
        private static void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            int at = path.IndexOf("/_vti_bin/", StringComparison.OrdinalIgnoreCase);
            string webUrl = context.Request.Url.GetLeftPart(UriPartial.Authority) + path.Substring(0, at);
            XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
            XElement response;
            try
            {
                SPSite site = new SPSite(webUrl);
                object result = Operation(path.Substring(at + 10).ToLowerInvariant() + "/" + call.Name.LocalName, call, site, site.OpenWeb());
                response = new XElement(call.Name + "Response", result);
                context.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                ListMissingException missing = ex as ListMissingException;
                response = new XElement(Soap + "Fault",
                    new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", "Exception of type 'Microsoft.SharePoint.SoapServer.SoapServerException' was thrown."),
                    new XElement("detail",
                        new XElement(Sp + "errorstring", ex.Message),
                        missing == null ? null : new XElement(Sp + "errorcode", "0x82000006")));
                context.Response.StatusCode = 500;
            }
            XDocument envelope = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", response)));
            context.Response.ContentType = "text/xml; charset=utf-8";
            using (XmlWriter writer = XmlWriter.Create(context.Response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                envelope.Save(writer);
            }
            context.Response.Close();
        }

        private static object Operation(string operation, XElement call, SPSite site, SPWeb web)
        {
            XNamespace ns = call.Name.Namespace;
            XName result = ns + (call.Name.LocalName + "Result");
            switch (operation)
            {
                case "lists.asmx/GetListCollection":
                    // List elements carry only these six attributes here; SharePoint's Lists
                    // service also sends others, such as Name and DefaultViewUrl.
                    return new XElement(result, new XElement(Sp + "Lists", web.Lists.Cast<SPList>().Select(list => new XElement(Sp + "List",
                        new XAttribute("ID", list.ID.ToString("B").ToUpper()),
                        new XAttribute("Title", list.Title),
                        new XAttribute("BaseType", (int)list.BaseType),
                        new XAttribute("ServerTemplate", (int)list.BaseTemplate),
                        new XAttribute("ItemCount", list.ItemCount),
                        new XAttribute("Hidden", list.Hidden ? "True" : "False")))));
                case "lists.asmx/GetListItems":
                    return new XElement(result, ListItems(call, site, web));
                case "webs.asmx/GetWeb":
                    SPWeb other = new SPSite((string)call.Element(ns + "webUrl")).OpenWeb();
                    return new XElement(result, new XElement(Sp + "Web", new XAttribute("Title", other.Title), new XAttribute("Url", other.Url)));
                case "webs.asmx/GetColumns":
                    return new XElement(result, new XElement(Sp + "Fields", web.Fields.Cast<SPField>().Select(field => InSharePointNamespace(field.SchemaXml))));
                case "webs.asmx/GetContentTypes":
                    return new XElement(result, new XElement(Sp + "ContentTypes", web.ContentTypes.Cast<SPContentType>().Select(type => new XElement(Sp + "ContentType",
                        new XAttribute("ID", type.Id.ToString()),
                        new XAttribute("Name", type.Name),
                        new XAttribute("Group", type.Group)))));
                case "sitedata.asmx/GetWeb":
                    return new object[] { new XElement(result, 0), new XElement(ns + "sWebMetadata", new XElement(ns + "Title", web.Title)) };
                case "search.asmx/GetSearchMetadata":
                    SearchContext searchContext = SearchContext.GetContext(site);
                    DataSet metadata = new DataSet("Metadata");
                    metadata.Tables.Add(NameTable("ManagedProperties", new Schema(searchContext).AllManagedProperties.Cast<ManagedProperty>().Select(p => p.Name)));
                    metadata.Tables.Add(NameTable("Scopes", new Scopes(searchContext).AllScopes.Cast<Scope>().Select(s => s.Name)));
                    return new XElement(result, DataSetXml(metadata));
                case "search.asmx/QueryEx":
                    return new XElement(result, DataSetXml(Query(site, (string)call.Element(ns + "queryXml"))));
            }
            throw new NotSupportedException(operation);
        }

        private static XElement ListItems(XElement call, SPSite site, SPWeb web)
        {
            XNamespace ns = call.Name.Namespace;
            string webId = (string)call.Element(ns + "webID");
            if (!string.IsNullOrEmpty(webId))
            {
                web = site.OpenWeb(new Guid(webId));
            }
            SPList list = null;
            try
            {
                list = web.Lists[(string)call.Element(ns + "listName")];
            }
            catch (ArgumentException)
            {
            }
            if (list == null)
            {
                throw new ListMissingException();
            }
            SPQuery query = new SPQuery();
            XElement caml = call.Element(ns + "query");
            query.Query = caml == null || !caml.HasElements ? "" : string.Concat(caml.Elements().First().Nodes());
            // Names that are no field of the list are dropped; without any, the default view's Title.
            List<string> names = new List<string> { "ID" };
            XElement viewFields = call.Element(ns + "viewFields");
            if (viewFields != null)
            {
                names.AddRange(viewFields.Descendants().Where(e => e.Name.LocalName == "FieldRef").Select(e => (string)e.Attribute("Name"))
                    .Where(name => name != "ID" && list.Fields.ContainsField(name)));
            }
            if (names.Count == 1)
            {
                names.Add("Title");
            }
            // rowLimit and queryOptions in the call are never read, so every item the CAML query
            // matches comes back in one response. SharePoint's Lists service caps the rows at
            // rowLimit and pages on with ListItemCollectionPositionNext.
            SPListItemCollection items = list.GetItems(query);
            return new XElement(Sp + "listitems",
                new XAttribute(XNamespace.Xmlns + "rs", Rs), new XAttribute(XNamespace.Xmlns + "z", Z),
                new XElement(Rs + "data", new XAttribute("ItemCount", items.Count),
                    items.Cast<SPListItem>().Select(item => new XElement(Z + "row",
                        names.Select(name => name == "ID" ? item.ID : item[name]).Select((value, i) => value == null ? null : new XAttribute("ows_" + names[i], value))))));
        }

        private static DataSet Query(SPSite site, string queryXml)
        {
            // The packet is read leniently: callers use the xsi prefix without declaring it.
            XmlNamespaceManager namespaces = new XmlNamespaceManager(new NameTable());
            namespaces.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            XElement packet = XElement.Load(XmlReader.Create(new StringReader(queryXml), null, new XmlParserContext(null, namespaces, null, XmlSpace.None)));
            XNamespace ns = packet.Name.Namespace;
            FullTextSqlQuery query = new FullTextSqlQuery(site);
            XElement text = packet.Descendants(ns + "QueryText").First();
            query.QueryText = (string)text;
            if ((string)text.Attribute("type") == "STRING")
            {
                // A keyword query: an item must contain each of its words.
                query.QueryText = "SELECT Title, Path, Author, Write, Rank FROM Scope() WHERE CONTAINS('"
                    + string.Join(" ", Regex.Matches(query.QueryText, @"\w+").Cast<Match>().Select(m => "\"" + m.Value + "\"")) + "')";
            }
            query.RowLimit = (int)packet.Descendants(ns + "Count").First();
            ResultTableCollection results = new SearchExecutor().ExecuteQuery(query);
            DataTable relevant = new DataTable("RelevantResults");
            relevant.Load(results[ResultType.RelevantResults], LoadOption.OverwriteChanges);
            DataSet dataSet = new DataSet("Results");
            dataSet.Tables.Add(relevant);
            return dataSet;
        }

        private static DataTable NameTable(string name, IEnumerable<string> names)
        {
            DataTable table = new DataTable(name);
            table.Columns.Add("Name");
            foreach (string value in names)
            {
                table.Rows.Add(value);
            }
            return table;
        }

        // A DataSet travels as its schema followed by a diffgram.
        private static object[] DataSetXml(DataSet dataSet)
        {
            StringWriter schema = new StringWriter();
            StringWriter data = new StringWriter();
            dataSet.WriteXmlSchema(schema);
            dataSet.WriteXml(data, XmlWriteMode.DiffGram);
            return new object[] { XElement.Parse(schema.ToString()), XElement.Parse(data.ToString()) };
        }

        private static XElement InSharePointNamespace(string schemaXml)
        {
            XElement element = XElement.Parse(schemaXml);
            foreach (XElement e in element.DescendantsAndSelf())
            {
                e.Name = Sp + e.Name.LocalName;
            }
            return element;
        }

        private class ListMissingException : Exception
        {
            public ListMissingException()
                : base("List does not exist.\n\nThe page you selected contains a list that does not exist.  It may have been deleted by another user.")
            {
            }
        }
    }
}
