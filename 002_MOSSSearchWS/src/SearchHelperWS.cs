using System;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Data;
using MOSSSearchLib.MOSSSearchWS;

/// <summary>
/// This class makes it easier to work with the search API. It does not handle validation of fieldnames against the search schema.
/// The version uses the web service API and is best suited for client applications using the SharePoint web api.
/// </summary>

public class SearchHelperWS : SearchHelper
{
    /// <summary>
    /// The default constructor. The SearchHelper object still needs to have the WebUrl set before being used.
    /// </summary>
    public SearchHelperWS()
    {
    }

    /// <summary>
    /// Convenience function that returns a valid Query web service using the server and sharepoint webpath and the credentials provided.
    /// </summary>
    /// <param name="url">The url to the root of the sharepoint site</param>
    /// <param name="credentials">The web service credentials to used to call the service. See <see cref="CredentialCache"/> class.</param>
    protected static QueryService GetQueryService(string url, ICredentials credentials)
    {
        // One trailing slash is removed so the joined service url does not contain "//".
        if (url.EndsWith("/"))
            url = url.Substring(0, url.Length - 1);

        QueryService queryService = new QueryService();
        queryService.Url = queryService.Url.Replace("http://localhost", url);
        queryService.Credentials = credentials;
        return queryService;
    }

    /// <summary>
    /// Gets a string[] array of managed property names. These are the field names to use in the SearchHelper object. 
    /// This makes use of the search web service which is normally configured on the server
    /// for all site UI.
    /// </summary>
    /// <param name="url">The url to the root of the sharepoint site</param>
    /// <param name="credentials">The web service credentials to used to call the service. See <see cref="CredentialCache"/> class.</param>
    /// <returns><see cref="GetSearchMetadata"/></returns>
    public static new string[] GetManagedProperties(string url, ICredentials credentials)
    {
        List<string> managedProperties = new List<string>();
        QueryService queryService = GetQueryService(url, credentials);
        DataSet ds = queryService.GetSearchMetadata();
        // If the metadata set has no ManagedProperties table, the result is an empty array rather
        // than an error.
        if (ds.Tables.Contains("ManagedProperties"))
        {
            for (int x = 0; x < ds.Tables["ManagedProperties"].Rows.Count; x++)
            {
                managedProperties.Add(ds.Tables["ManagedProperties"].Rows[x]["Name"].ToString());
            }
        }

        managedProperties.Sort();

        return managedProperties.ToArray();
    }

    /// <summary>
    /// Gets a string[] array of configured scope names from the server.
    /// </summary>
    /// <param name="url">The url to the root of the sharepoint site</param>
    /// <param name="credentials">The web service credentials to used to call the service. See <see cref="CredentialCache"/> class.</param>
    /// <returns><see cref="GetSearchMetadata"/></returns>
    public static new string[] GetScopes(string url, ICredentials credentials)
    {
        List<string> scopes = new List<string>();
        QueryService queryService = GetQueryService(url, credentials);
        DataSet ds = queryService.GetSearchMetadata();
        // If the metadata set has no Scopes table, the result is an empty array rather than an
        // error.
        if (ds.Tables.Contains("Scopes"))
        {
            for (int x = 0; x < ds.Tables["Scopes"].Rows.Count; x++)
            {
                scopes.Add(ds.Tables["Scopes"].Rows[x]["Name"].ToString());
            }
        }

        scopes.Sort();

        return scopes.ToArray();
    }

    /// <summary>
    /// Gets a DataTable containing the results of the search. This uses public credentials to access the server. 
    /// Does not validate if the use can access the service.
    /// </summary>
    /// <param name="searchHelper">The SearchHelper object used to define search parameters.</param>
    /// <param name="credentials">The web service credentials to used to call the service. See <see cref="CredentialCache"/> class.</param>
    public static DataTable Search(SearchHelper searchHelper, ICredentials credentials)
    {
        return Search(searchHelper, null, credentials);
    }

    /// <summary>
    /// Gets a DataTable containing the results of the search. This uses public credentials to access the server. 
    /// Does not validate if the use can access the service.
    /// </summary>
    /// <param name="searchHelper">The SearchHelper object used to define search parameters.</param>
    /// <param name="sql">The query to send to the FullTextSqlQuery object if the default string representation is not used.</param>
    /// <param name="credentials">The web service credentials to used to call the service. See <see cref="CredentialCache"/> class.</param>
    public static DataTable Search(SearchHelper searchHelper, string sql, ICredentials credentials)
    {
        // These statics hide the base methods, so which one runs depends on the class named at the
        // call site.
        QueryService queryService = GetQueryService(searchHelper.WebUrl, credentials);

        if (String.IsNullOrEmpty(sql))
            sql = searchHelper.ToString();

        StringBuilder sb = new StringBuilder();

        sb.Append("<QueryPacket xmlns='urn:Microsoft.Search.Query' ");
        sb.Append("xsi:schemaLocation='urn:Microsoft.Search.Response "); 
        sb.Append("OfficeServerServices/Search/Schemas/QueryPacket.xsd' >");
        sb.Append("<Query domain='QDomain'><SupportedFormats><Format>");
        sb.Append("urn:Microsoft.Search.Response.Document.Document</Format></SupportedFormats>");
        sb.Append("<Context>");
        // The query language is fixed to en-US here, and CultureName, EnableStemming and
        // TrimDuplicates are not sent.
        sb.Append("<QueryText language='en-US' type='MSSQLFT'>");
        // The sql is XML-escaped so characters like < and & do not break the packet.
        sb.AppendFormat("{0}</QueryText>", System.Security.SecurityElement.Escape(sql));
        sb.Append("</Context>");
        // RowLimit becomes the requested result count, 99999 unless it has been changed.
        sb.AppendFormat("<Range><Count>{0}</Count></Range>", searchHelper.RowLimit);
        sb.Append("</Query>");
        sb.Append("</QueryPacket>");

        DataSet ds = queryService.QueryEx(sb.ToString());
        // Only the first table is returned. If no table comes back, the result is null instead of
        // an empty table.
        if (ds != null && ds.Tables.Count > 0)
            return ds.Tables[0];
        else
            return null;
    }

}
