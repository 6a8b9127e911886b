/*
 * Tests SearchHelper against the object model directly. They cover how its properties build the
 * query text, how search terms are checked, split and given wildcards, and what Search returns
 * from the farm when filtered by web scope, named scopes, content types, order and row limit. Rows
 * turns the relevant-results table into one "a|b|c" string per row, so whole result sets compare
 * as string arrays in order. The expected strings keep the helper's exact spacing, including
 * double spaces.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.Office.Server.Search.Query;
using Xunit;

namespace MOSSTools.Tests
{
    /// <summary>Search library (002), through the object model.</summary>
    public class SearchHelperTests
    {
        private const string Url = "http://localhost:8088";

        [Fact]
        public void ToStringBuildsTheQueryWithOneWhere()
        {
            SearchHelper helper = new SearchHelper
            {
                SelectProperties = "Title, Path", WebUrl = Url + "/Docs", WebScope = WebScopeEnum.SelectedWebSubSites, Scopes = "All Sites,O'Neil",
                ContentTypes = "Document", SearchTerms = "CONTAINS('x')", ExtraWhereClause = "Author='a'", OrderBy = "Rank DESC"
            };
            // Worked: SelectedWebSubSites gives Path LIKE 'url%'. Each comma-separated scope
            // becomes "scope"='name', joined by or, with an apostrophe doubled. Content types go
            // in parentheses. SearchTerms and ExtraWhereClause follow with and, and OrderBy gets
            // an "Order by" prefix.
            Assert.Equal("Select Title, Path From Scope() Where Path LIKE 'http://localhost:8088/Docs%'  and (\"scope\"='All Sites' or \"scope\"='O''Neil')"
                + "  and (ContentType='Document') and CONTAINS('x') and Author='a' Order by Rank DESC", helper.ToString());
            helper = new SearchHelper { SelectProperties = "Title", WebUrl = Url, WebScope = WebScopeEnum.SelectedWeb, OrderBy = " order by Title" };
            // SelectedWeb compares Path with the URL exactly. An OrderBy that already starts with
            // "order by" is kept as given, without a second prefix.
            Assert.Equal("Select Title From Scope() Where Path='http://localhost:8088'  order by Title", helper.ToString());
            helper = new SearchHelper { SelectProperties = "Title", ContentTypes = "Item" };
            // Without WebUrl, the Where clause starts directly with the content-type group.
            Assert.Equal("Select Title From Scope() Where  (ContentType='Item')", helper.ToString());
            // With no filters there is no Where at all, just a trailing space.
            Assert.Equal("Select Title From Scope() ", new SearchHelper { SelectProperties = "Title" }.ToString());
        }

        [Fact]
        public void SearchTermsAreCheckedSplitAndWildCarded()
        {
            // A quoted phrase is one term. "Or" as the last word is accepted, but "or" or "AND"
            // between words makes the terms unparsable.
            Assert.True(SearchHelper.IsSearchTermsParsable("foo \"a b\" Or"));
            Assert.False(SearchHelper.IsSearchTermsParsable("foo or bar"));
            Assert.False(SearchHelper.IsSearchTermsParsable("foo AND bar"));
            // Runs of spaces separate terms and are dropped. The quotes stay with their phrase.
            Assert.Equal(new[] { "foo", "\"a b\"", "bar" }, SearchHelper.ParseSearchTerms("foo  \"a b\" bar"));
            // An unclosed quote takes the rest of the input, trailing space included, as one term.
            Assert.Equal(new[] { "x", "\"open end " }, SearchHelper.ParseSearchTerms("x \"open end "));
            Assert.Equal(new[] { "a", "b" }, SearchHelper.ParseSearchTerms(" a  b "));
            // Each bare term is quoted with a trailing *, a term already ending in * is left bare,
            // phrases stay as they are, and an apostrophe is doubled. The column list "(Title" is
            // closed to "(Title)".
            Assert.Equal("CONTAINS((Title), '\"foo*\" \"a b\" ba* \"O''Neil*\"')", SearchHelper.AddWildCards("foo \"a b\" ba* O'Neil", "(Title"));
            // Terms containing "or" are not wildcarded; they go inside CONTAINS unchanged.
            Assert.Equal("CONTAINS((Title), 'x or y')", SearchHelper.AddWildCards("x or y", "(Title)"));
            // A column list without parentheses is wrapped in them.
            Assert.Equal("CONTAINS((Title, FileName), '\"x*\"')", SearchHelper.AddWildCards("x", "Title, FileName"));
            // A quoted input containing "or" comes back exactly as given, without CONTAINS.
            Assert.Equal("\"x\" or y", SearchHelper.AddWildCards("\"x\" or y", "(Title"));
            Assert.Equal("  ", SearchHelper.AddWildCards("  ", "(Title"));
            // AddWildCards passes blank and null input through, while the two parsing methods
            // below throw ArgumentNullException for empty or null.
            Assert.Null(SearchHelper.AddWildCards(null, "(Title"));
            Assert.Throws<ArgumentNullException>(() => SearchHelper.IsSearchTermsParsable(""));
            Assert.Throws<ArgumentNullException>(() => SearchHelper.ParseSearchTerms(null));
        }

        [Fact]
        public void SearchReturnsTheMatchingFarmItems()
        {
            SearchHelper helper = new SearchHelper { WebUrl = Url, SelectProperties = "Title, Path, ContentType", OrderBy = "Title" };
            // "budg" becomes a prefix match over Title and FileName.
            helper.SearchTerms = SearchHelper.AddWildCards("budg", "(Title, FileName");
            DataTable table = SearchHelper.GetDataTableFromResultTable(SearchHelper.Search(helper)[ResultType.RelevantResults]);
            // The table is named after the method that built it, and its columns follow the
            // SelectProperties order.
            Assert.Equal("GetDataTableFromResultTable", table.TableName);
            Assert.Equal(new[] { "Title", "Path", "ContentType" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            string budget = "Budget|" + Url + "/SiteDirectory/elnoza/Versioned Lib2/Budget.txt|Document";
            // Two hits: the Budget.txt document and the task "Review budget", ordered by Title.
            Assert.Equal(new[] { budget, "Review budget|" + Url + "/Lists/Tasks/1_.000|Task" }, Rows(helper));
            helper.WebUrl = Url + "/SiteDirectory";
            helper.WebScope = WebScopeEnum.SelectedWebSubSites;
            // Limiting the search to /SiteDirectory and its subsites drops the task, whose path is
            // under /Lists.
            Assert.Equal(new[] { budget }, Rows(helper));
            helper.WebScope = WebScopeEnum.AllSites;
            helper.Scopes = "Docs,Site Directory";
            Assert.Equal(new[] { budget }, Rows(helper));
            // An explicit statement replaces the helper's own query, so only Title comes back.
            Assert.Equal(new[] { "Charter" }, Rows(helper, "Select Title From Scope() Where CONTAINS('charter')"));
            helper.CultureName = "no-such-culture";
            // ThrowsAny also accepts exception types derived from ArgumentException.
            Assert.ThrowsAny<ArgumentException>(() => SearchHelper.Search(helper));
        }

        [Fact]
        public void SearchFiltersContentTypesOrdersAndLimits()
        {
            SearchHelper helper = new SearchHelper { WebUrl = Url, SelectProperties = "Title, ContentType", ContentTypes = "Task,Document", OrderBy = "Title DESC" };
            string[] all = Rows(helper);
            Assert.Contains("Review budget|Task", all);
            // More than three rows come back, and every row is a Task or a Document.
            Assert.True(all.Length > 3 && all.All(r => r.EndsWith("|Task") || r.EndsWith("|Document")));
            // "Title DESC" orders the rows by title, descending and case-insensitive.
            Assert.Equal(all.OrderByDescending(r => r.Split('|')[0], StringComparer.OrdinalIgnoreCase), all);
            helper.RowLimit = 2;
            // RowLimit 2 returns the first two rows of the unlimited result.
            Assert.Equal(all.Take(2), Rows(helper));
        }

        private static string[] Rows(SearchHelper helper, string sql = null)
        {
            // The statement in sql, if given, replaces the query built from the helper.
            DataTable table = SearchHelper.GetDataTableFromResultTable(SearchHelper.Search(helper, sql, null)[ResultType.RelevantResults]);
            return table.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        [Fact]
        public void SearchSettingsComeSorted()
        {
            // Managed property names come back sorted alphabetically, as do the scopes and content
            // sources below.
            Assert.Equal(new[] { "Author", "ContentType", "Created", "FileName", "Path", "Rank", "Title", "Write" }, SearchHelper.GetManagedProperties(Url + "/Docs"));
            Assert.Equal(new[] { "All Sites", "Docs", "Site Directory" }, SearchHelper.GetScopes(Url, null));
            Assert.Equal(new[] { "Business Data", "File Shares", "Local Office SharePoint Server sites" }, SearchHelper.GetContentSources(Url));
        }
    }
}
