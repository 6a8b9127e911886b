using System;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Data;
using Microsoft.Office.Server.Search.Query;
using Microsoft.SharePoint;
using Microsoft.Office.Server.Search.Administration;


/// <summary>
/// This class makes it easier to work with the search API. It does not handle validation of fieldnames against the search schema.
/// It uses the SharePoint server object model.
/// </summary>

public class SearchHelper
{
    public const string DOUBLE_QUOTES = "\"";
    public const string SINGLE_QUOTE = "'";


    public SearchHelper()
    { }

    private string _webUrl;
    /// <summary>
    /// The url to the root of the sharepoint site
    /// </summary>
    public string WebUrl
    {
        get { return _webUrl; }
        set { _webUrl = value; }
    }

    private WebScopeEnum _webScope;
    /// <summary>
    /// Defines the scope of the web in the search. This selects the web url option in the search query.
    /// <see cref="WebScopeEnum"/>
    /// </summary>
    public WebScopeEnum WebScope
    {
        get { return _webScope; }
        set { _webScope = value; }
    }

    private string _searchTerms;
    /// <summary>
    /// The terms to search for.
    /// </summary>
    public string SearchTerms
    {
        get { return _searchTerms; }
        set { _searchTerms = value; }
    }

    private string _selectProperties;
    /// <summary>
    /// The fields to select for the results to the search
    /// </summary>
    public string SelectProperties
    {
        get { return _selectProperties; }
        set { _selectProperties = value; }
    }

    private string _extraWhereClause;
    /// <summary>
    /// Allows you to add extra where criteria to the search.
    /// </summary>
    public string ExtraWhereClause
    {
        get { return _extraWhereClause; }
        set { _extraWhereClause = value; }
    }

    private string _contentTypes;
    /// <summary>
    /// Allows you to search against the Content Types of the documents.
    /// </summary>
    public string ContentTypes
    {
        get { return _contentTypes; }
        set { _contentTypes = value; }
    }

    private string _orderBy;
    /// <summary>
    /// The field name(s) to specify the sorting order of the results.
    /// For multiple fields separate by a comma, and use DESC or ASC to specify 
    /// descending or ascending order.
    /// </summary>
    public string OrderBy
    {
        get { return _orderBy; }
        set { _orderBy = value; }
    }

    private string _scopes;
    /// <summary>
    /// This allows selecting of any defined scopes in the search engine.
    /// </summary>
    public string Scopes
    {
        get { return _scopes; }
        set { _scopes = value; }
    }

    private bool _trimDuplicates;
    /// <summary>
    /// It is recommended to keep this off (false). Can cause performance issues.
    /// </summary>
    public bool TrimDuplicates
    {
        get { return _trimDuplicates; }
        set { _trimDuplicates = value; }
    }

    private bool _enableStemming;
    public bool EnableStemming
    {
        get { return _enableStemming; }
        set { _enableStemming = value; }
    }

    private string _cultureName;
    public string CultureName
    {
        get { return _cultureName; }
        set { _cultureName = value; }
    }

    private int _rowLimit = 99999;
    /// <summary>
    /// The number of rows to return. By default this is 99999.
    /// </summary>
    public int RowLimit
    {
        get { return _rowLimit; }
        set { _rowLimit = value; }
    }

    /// <summary>
    /// Generates a query string based on the parameters of this SearchHelper object
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        bool addAnd = false;

        // The select list is inserted as is, so a null or empty SelectProperties yields "Select
        // From Scope()". Every later clause decides its own leading " and" from addAnd, so the
        // first predicate added carries no connector.
        sb.AppendFormat("Select {0} From Scope() ", _selectProperties);

        // The Where keyword is inserted here once a predicate has been written.
        int where = sb.Length;
        switch (_webScope)
        {
            case WebScopeEnum.AllSites:
                break;
            case WebScopeEnum.SelectedWeb:
                // Quotes in the url are doubled, so a url like a'b becomes 'a''b' and stays one
                // literal.
                sb.AppendFormat("{0} Path='{1}'", (addAnd ? " and" : string.Empty), EscapeLiteral(_webUrl));
                addAnd = true;
                break;
            case WebScopeEnum.SelectedWebSubSites:
                // LIKE with a trailing % matches the web's own path and every path below it.
                sb.AppendFormat("{0} Path LIKE '{1}%'", (addAnd ? " and" : string.Empty), EscapeLiteral(_webUrl));
                addAnd = true;
                break;
            default:
                break;
        }

        // Items are split on commas but not trimmed, so "A, B" produces the literal ' B' with its
        // leading space.
        if (!String.IsNullOrEmpty(this._scopes))
        {
            string[] scopes = this._scopes.Split(',');
            // Split never returns null or an empty array, so this test always passes once the
            // string is non-empty.
            if (scopes != null && scopes.Length > 0)
            {
                // The format has a space before the connector, so when addAnd is true the text
                // gets two spaces before "and".
                sb.AppendFormat(" {0} (", (addAnd ? " and" : string.Empty));
                for (int x = 0; x < scopes.Length; x++)
                {
                    // Names are joined with "or" inside one set of parentheses, for example "A,B"
                    // gives ("scope"='A' or "scope"='B').
                    if (x < (scopes.Length - 1))
                        sb.AppendFormat("{1}scope{1}='{0}' or ", EscapeLiteral(scopes[x]), DOUBLE_QUOTES);
                    else
                        sb.AppendFormat("{1}scope{1}='{0}'", EscapeLiteral(scopes[x]), DOUBLE_QUOTES);
                }
                sb.Append(")");
                addAnd = true;
            }
        }

        // Same shape as the scopes clause: comma-separated, untrimmed, OR-joined and escaped.
        if (!String.IsNullOrEmpty(this._contentTypes))
        {
            string[] contentTypes = this._contentTypes.Split(',');
            if (contentTypes != null && contentTypes.Length > 0)
            {
                sb.AppendFormat(" {0} (", (addAnd ? " and" : string.Empty));
                for (int x = 0; x < contentTypes.Length; x++)
                {
                    if (x < (contentTypes.Length - 1))
                        sb.AppendFormat("ContentType='{0}' or ", EscapeLiteral(contentTypes[x]));
                    else
                        sb.AppendFormat("ContentType='{0}'", EscapeLiteral(contentTypes[x]));
                }
                sb.Append(")");
                addAnd = true;
            }
        }

        // Search terms and the extra where clause are added verbatim without escaping, so the
        // caller must supply valid query syntax such as a CONTAINS predicate.
        if (!String.IsNullOrEmpty(this._searchTerms))
        {
            sb.AppendFormat("{0} {1}", (addAnd ? " and" : string.Empty), this._searchTerms);
            addAnd = true;
        }

        if (!String.IsNullOrEmpty(this._extraWhereClause))
        {
            sb.AppendFormat("{0} {1}", (addAnd ? " and" : string.Empty), this._extraWhereClause);
            addAnd = true;
        }

        if (addAnd)
            sb.Insert(where, "Where");

        // A value that already begins with "order by" is used as is, so the keyword is never
        // doubled. Otherwise the keyword is added, for example "Rank DESC" gives " Order by Rank
        // DESC".
        if (!String.IsNullOrEmpty(this._orderBy))
        {
            if (this._orderBy.Trim().StartsWith("order by", StringComparison.InvariantCultureIgnoreCase))
                sb.AppendFormat(" {0}", this._orderBy);
            else
                sb.AppendFormat(" Order by {0}", this._orderBy);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Doubles each single quote so the value stays inside one quoted literal, for example O'Neil
    /// becomes O''Neil. Null passes through as null.
    /// </summary>
    private static string EscapeLiteral(string value)
    {
        return value == null ? null : value.Replace(SINGLE_QUOTE, SINGLE_QUOTE + SINGLE_QUOTE);
    }

    /// <summary>
    /// Gets a string[] array of managed property names. These are the field names to use in the SearchHelper object.
    /// Uses public credentials to access the server. Does not validate if the use can access the service. 
    /// <see cref="GetManagedProperties(string,ICredentials)"/>
    /// </summary>
    /// <param name="url">The url to the root of the sharepoint site</param>
    /// <returns></returns>
    public static string[] GetManagedProperties(string url)
    {
        return GetManagedProperties(url, CredentialCache.DefaultCredentials);
    }
    /// <summary>
    /// Gets a string[] array of managed property names. These are the field names to use in the SearchHelper object. 
    /// This makes use of a Search configured on the server at root web with the url specified.
    /// </summary>
    /// <param name="url">The url to the root of the sharepoint site</param>
    /// <param name="credentials">The web service credentials to used to call the service. See <see cref="CredentialCache"/> class.</param>
    /// <returns></returns>
    public static string[] GetManagedProperties(string url, ICredentials credentials)
    {
        List<string> managedProperties = new List<string>();

        // The url must resolve to a site on the local farm. The credentials parameter is not used,
        // because the object model runs as the current process identity.
        using (SPSite site = new SPSite(url))
        {
            SearchContext context = Microsoft.Office.Server.Search.Administration.SearchContext.GetContext(site);
            Schema schema = new Schema(context);
            ManagedPropertyCollection props = schema.AllManagedProperties;

            foreach (ManagedProperty prop in props)
            {
                managedProperties.Add(prop.Name);
            }
        }

        // Names are sorted ordinally by the current culture so callers get a stable, alphabetical
        // list.
        managedProperties.Sort();

        return managedProperties.ToArray();
    }

    /// <summary>
    /// Gets a string[] array of content source names found in the server configuration.
    /// Uses public credentials to access the server. Does not validate if the use can access the service. 
    /// <see cref="GetContentSources(string,ICredentials)"/>
    /// </summary>
    /// <param name="url">The url to the root of the sharepoint site</param>
    /// <returns></returns>
    public static string[] GetContentSources(string url)
    {
        return GetContentSources(url, CredentialCache.DefaultCredentials);
    }
    /// <summary>
    /// Gets a string[] array of content source names found in the server configuration.
    /// This makes use of a Search in the SharePoint object model on a server at the root web with the url specified.
    /// </summary>
    /// <param name="url">The url to the root of the sharepoint site</param>
    /// <param name="credentials">The web service credentials to used to call the service. See <see cref="CredentialCache"/> class.</param>
    /// <returns></returns>
    public static string[] GetContentSources(string url, ICredentials credentials)
    {
        List<string> contentSources = new List<string>();

        // As with managed properties, credentials are ignored here.
        using (SPSite site = new SPSite(url))
        {
            SearchContext context = Microsoft.Office.Server.Search.Administration.SearchContext.GetContext(site);
            Content content = new Content(context);
            ContentSourceCollection sources = content.ContentSources;

            foreach (ContentSource source in sources)
            {
                contentSources.Add(source.Name);
            }
        }

        contentSources.Sort();

        return contentSources.ToArray();
    }

    /// <summary>
    /// Gets a string[] array of configured scope names from the server.
    /// Uses public credentials to access the server. Does not validate if the use can access the service. 
    /// <see cref="GetScopes(string,ICredentials)"/>
    /// </summary>
    /// <param name="url">The url to the root of the sharepoint site</param>
    /// <returns></returns>
    public static string[] GetScopes(string url)
    {
        return GetScopes(url, CredentialCache.DefaultCredentials);
    }
    /// <summary>
    /// Gets a string[] array of configured scope names from the server.
    /// This makes use of a Search in the SharePoint object model on a server at the root web with the url specified.
    /// </summary>
    /// <param name="url">The url to the root of the sharepoint site</param>
    /// <param name="credentials">The web service credentials to used to call the service. See <see cref="CredentialCache"/> class.</param>
    /// <returns></returns>
    public static string[] GetScopes(string url, ICredentials credentials)
    {
        List<string> scopeList = new List<string>();

        using (SPSite site = new SPSite(url))
        {
            SearchContext context = Microsoft.Office.Server.Search.Administration.SearchContext.GetContext(site);
            Scopes searchScopes = new Scopes(context);

            foreach (Scope scope in searchScopes.AllScopes)
            {
                scopeList.Add(scope.Name);
            }
        }

        scopeList.Sort();

        return scopeList.ToArray();
    }

    /// <summary>
    /// Gets a ResultTableCollection which can be iterated to get the results.
    /// Uses public credentials to access the server. Does not validate if the use can access the service. 
    /// <see cref="Search(SearchHelper,string,ICredentials)"/>
    /// </summary>
    /// <param name="searchHelper">The SearchHelper object used to define search parameters.</param>
    /// <returns></returns>
    public static ResultTableCollection Search(SearchHelper searchHelper)
    {
        return Search(searchHelper, CredentialCache.DefaultCredentials);
    }
    /// <summary>
    /// Gets a ResultTableCollection which can be iterated to get the results. This call will internally
    /// run a FullTextSqlQuery.
    /// </summary>
    /// <param name="searchHelper">The SearchHelper object used to define search parameters.</param>
    /// <param name="credentials">The rules for retrieving a network resource. This is the public credentials only right now.</param>
    /// <returns></returns>
    public static ResultTableCollection Search(SearchHelper searchHelper, ICredentials credentials)
    {
        // The credentials argument is not passed on; DefaultCredentials is always used here.
        return Search(searchHelper, null, CredentialCache.DefaultCredentials);
    }
    /// <summary>
    /// Gets a ResultTableCollection which can be iterated to get the results. 
    /// Uses public credentials to access the server. Does not validate if the use can access the service. 
    /// <see cref="Search(SearchHelper,string,ICredentials)"/>
    /// </summary>
    /// <param name="searchHelper">The SearchHelper object used to define search parameters.</param>
    /// <param name="sql">The query to send to the FullTextSqlQuery object if the default string representation is not used.</param>
    /// <returns></returns>
    public static ResultTableCollection Search(SearchHelper searchHelper, string sql)
    {
        return Search(searchHelper, sql, CredentialCache.DefaultCredentials);
    }
    /// <summary>
    /// Gets a ResultTableCollection which can be iterated to get the results. This call will internally
    /// run a FullTextSqlQuery.
    /// </summary>
    /// <param name="searchHelper">The SearchHelper object used to define search parameters.</param>
    /// <param name="sql">The query to send to the FullTextSqlQuery object if the default string representation is not used.</param>
    /// <param name="credentials">The rules for retrieving a network resource. This is the public credentials only right now.</param>
    /// <returns></returns>
    public static ResultTableCollection Search(SearchHelper searchHelper, string sql, ICredentials credentials)
    {
        // The site is disposed when the using block exits, so the returned results must not depend
        // on it staying open.
        using (SPSite site = new SPSite(searchHelper.WebUrl))
        {
            FullTextSqlQuery query = new FullTextSqlQuery(site);
            query.EnableStemming = searchHelper.EnableStemming;
            query.TrimDuplicates = searchHelper.TrimDuplicates;
            query.RowLimit = searchHelper.RowLimit;
            // CultureName must be a valid culture name, or the CultureInfo constructor throws.
            if (!String.IsNullOrEmpty(searchHelper.CultureName))
                query.Culture = new System.Globalization.CultureInfo(searchHelper.CultureName);

            // An explicit sql string replaces the whole generated query, so no other property
            // except the limits and flags applies.
            if (String.IsNullOrEmpty(sql))
                query.QueryText = searchHelper.ToString();
            else
                query.QueryText = sql;

            return new SearchExecutor().ExecuteQuery(query);
        }
    }

    /// <summary>
    /// Simple function to convert a ResultTable object to the more familiar DataTable object.
    /// </summary>
    /// <param name="rt"></param>
    /// <returns></returns>
    public static DataTable GetDataTableFromResultTable(ResultTable rt)
    {
        DataTable dt = new DataTable();
        dt.TableName = "GetDataTableFromResultTable";
        // Loads every row of the result table. OverwriteChanges means a repeated key would
        // overwrite rather than conflict.
        dt.Load(rt, LoadOption.OverwriteChanges);
        return dt;
    }

    /// <summary>
    /// Checks to see if the search terms provided will work with a FullTextSqlQuery Contains
    /// search. This is important if you want to pass raw search terms to the search and keep
    /// the capabilities of a WHERE Contains(....)
    /// </summary>
    /// <param name="terms"></param>
    /// <returns></returns>
    public static bool IsSearchTermsParsable(string terms)
    {
        // Only lowercase or uppercase space-padded and/or are detected. Mixed case such as " And
        // ", or an operator at the very start or end, passes as parsable. Null or empty input
        // throws.
        if (!String.IsNullOrEmpty(terms))
        {
            if (terms.IndexOf(" or ") > -1)
                return false;
            if (terms.IndexOf(" OR ") > -1)
                return false;
            if (terms.IndexOf(" and ") > -1)
                return false;
            if (terms.IndexOf(" AND ") > -1)
                return false;
            return true;
        }
        else
        {
            throw new ArgumentNullException("terms");
        }
    }

    /// <summary>
    /// Parses the search terms provided into a string[] array. This should only be called if IsSearchTermsParsable returns true.
    /// </summary>
    /// <param name="terms"></param>
    /// <returns></returns>
    public static string[] ParseSearchTerms(string terms)
    {
        if (!String.IsNullOrEmpty(terms))
        {
            // Handle quoted text for an exact match.
            if (terms.IndexOf("\"") > -1)
            {
                List<string> termList = new List<string>();
                StringBuilder sb = new StringBuilder();

                bool inQuotes = false;
                for (int x = 0; x < terms.Length; x++)
                {
                    if (terms[x] == ' ' || terms[x] == '\"')
                    {
                        if (terms[x] == '\"')
                        {
                            // hit a double quote, toggle switch
                            inQuotes = !inQuotes;
                            // The quote character stays in the term, and text after a closing
                            // quote joins the same term until the next space.
                            sb.Append(terms[x]);
                        }
                        else if (terms[x] == ' ' && inQuotes)
                        {
                            // inside quotes, add the space to the term
                            sb.Append(terms[x]);
                        }
                        else
                        {
                            // split as a term
                            if (sb.Length > 0)
                                termList.Add(sb.ToString());
                            // A space outside quotes ends the current term, and consecutive spaces
                            // produce no empty terms.
                            sb = new StringBuilder();
                        }
                    }
                    else
                    {
                        sb.Append(terms[x]);
                    }
                }
                // An unclosed quote keeps the rest of the input, spaces included, as one final
                // term.
                if (sb.Length > 0)
                    termList.Add(sb.ToString());

                return termList.ToArray();
            }
            else
            {
                return terms.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        else
        {
            throw new ArgumentNullException("terms");
        }
    }

    /// <summary>
    /// This function will add the appropriate wildcard searching characters as needed for a CONTAINS
    /// WHERE predicate based upon the search terms.
    /// </summary>
    /// <param name="terms"></param>
    /// <param name="containsTargetColumns">The database fields to search against</param>
    /// <returns></returns>
    public static string AddWildCards(string terms, string containsTargetColumns)
    {
        if (!String.IsNullOrEmpty(terms))
        {
            // The columns are wrapped in parentheses where they lack them, so "Title, Body" and
            // "(Title, Body" both give "(Title, Body)". Null or empty columns are left alone.
            if (!(String.IsNullOrEmpty(containsTargetColumns) || containsTargetColumns.Trim().StartsWith("(")))
                containsTargetColumns = "(" + containsTargetColumns;
            if (!(String.IsNullOrEmpty(containsTargetColumns) || containsTargetColumns.Trim().EndsWith(")")))
                containsTargetColumns += ")";

            if (IsSearchTermsParsable(terms))
            {
                string[] words = ParseSearchTerms(terms);
                for (int x = 0; x < words.Length; x++)
                {
                    // Words already ending in * or a quote, such as quoted phrases, are left
                    // untouched. Others become prefix terms, for example foo gives "foo*".
                    if (!(words[x].EndsWith("*") || words[x].EndsWith("\"")))
                        words[x] = String.Format("{0}{1}*{0}", DOUBLE_QUOTES, words[x]);
                }
                // ParseSearchTerms can return an empty array for input made only of spaces, and
                // then the terms are returned unchanged.
                if (words != null && words.Length > 0)
                {
                    terms = String.Format("CONTAINS({1}, '{0}')", EscapeLiteral(String.Join(" ", words)), containsTargetColumns);
                }
            }
            else
            {
                // Terms containing boolean operators are wrapped as given. If they contain a
                // double quote, they are returned unchanged, with no CONTAINS at all.
                if (terms.IndexOf('"') == -1)
                {
                    terms = String.Format("CONTAINS({1}, '{0}')", EscapeLiteral(terms), containsTargetColumns);
                }
            }
        }

        // Null or empty terms come back as they are, without an exception.
        return terms;
    }
}
