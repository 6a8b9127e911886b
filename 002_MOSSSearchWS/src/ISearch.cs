using System.Net;
using System.Data;

/// <summary>
/// Instance-based shape of the SearchHelperWS statics. Search returns a DataTable, which may be
/// null when the service returns no table, and each call takes credentials explicitly. The shown
/// classes declare these members as static and do not implement this interface.
/// </summary>
public interface ISearch
{
    /// <summary>
    /// Gets an array of managed search properties.
    /// </summary>
    /// <param name="url">enter the base url to the sharepoint site on the server.</param>
    string[] GetManagedProperties(string url, ICredentials credentials);

    /// <summary>
    /// Gets an array of scopes found on the server.
    /// </summary>
    /// <param name="url">enter the base url to the sharepoint site on the server.</param>
    string[] GetScopes(string url, ICredentials credentials);

    /// <summary>
    /// Runs a search query to the Sharepoint Search API using the parameters defined in the SearchHelperWS object.
    /// <see cref="SearchHelperWS"/>
    /// </summary>
    /// <param name="searchHelper">A SearchHelperWS object defining parameters used in the search.</param>
    /// <param name="credentials">The web service credentials to used to call the service. See <see cref="CredentialCache"/> class.</param>
    DataTable Search(SearchHelper searchHelper, ICredentials credentials);
    /// <summary>
    /// Runs a search query to the Sharepoint Search API using the parameters defined in the SearchHelperWS object.
    /// <see cref="SearchHelperWS"/>
    /// </summary>
    /// <param name="searchHelper">A SearchHelperWS object defining parameters used in the search.</param>
    /// <param name="sql">The raw sql query to call the search service.</param>
    /// <param name="credentials">The web service credentials to used to call the service. See <see cref="CredentialCache"/> class.</param>
    DataTable Search(SearchHelper searchHelper, string sql, ICredentials credentials);
}
