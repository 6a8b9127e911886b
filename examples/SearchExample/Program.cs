// Example of the search library (002): searches a site and its subsites for terms and prints the query and the rows found.
using System;
using System.Data;
using System.Net;
using Microsoft.Office.Server.Search.Query;

namespace SearchExample
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: SearchExample <site url> <search terms>");
                return 1;
            }

            SearchHelper helper = new SearchHelper();
            helper.WebUrl = args[0];
            helper.WebScope = WebScopeEnum.SelectedWebSubSites;
            helper.SelectProperties = "Title, Path, ContentType, Rank";
            helper.SearchTerms = SearchHelper.AddWildCards(string.Join(" ", args, 1, args.Length - 1), "(Title, FileName");
            helper.OrderBy = "Rank DESC";
            Console.WriteLine(helper.ToString());

            DataTable table = SearchHelper.GetDataTableFromResultTable(SearchHelper.Search(helper)[ResultType.RelevantResults]);
            foreach (DataRow row in table.Rows)
                Console.WriteLine(string.Join(" | ", row.ItemArray));
            Console.WriteLine("{0} rows", table.Rows.Count);

            // The same query through search.asmx of the site's server (start stubs/SharePointServer first).
            table = SearchHelperWS.Search(helper, CredentialCache.DefaultCredentials);
            Console.WriteLine("{0} rows through the web service", table.Rows.Count);
            return 0;
        }
    }
}
