/*
 * Wraps SharePoint's SOAP proxies. Each method builds a proxy, points it at the web's _vti_bin
 * endpoint with the caller's credentials and returns the result of a single call. Nothing is
 * cached, so every call creates a new proxy and makes a new request.
 */
using System.Net;
using System.Xml;

namespace MOSSControls
{
    /// <summary>
    /// Calls SharePoint's web services of the web at webUrl with the given credentials.
    /// </summary>
    public static class WSWrapper
    {
        public static XmlNode GetWeb(string webUrl, ICredentials credentials)
        {
            return GetWebs(webUrl, credentials).GetWeb(webUrl);
        }

        public static string GetTitle(string webUrl, ICredentials credentials)
        {
            WSSiteData.SiteData siteData = new WSSiteData.SiteData();
            // TrimEnd removes trailing slashes, so both 'sites/a/' and 'sites/a' yield
            // 'sites/a/_vti_bin/SiteData.asmx'.
            siteData.Url = webUrl.TrimEnd('/') + "/_vti_bin/SiteData.asmx";
            siteData.Credentials = credentials;
            WSSiteData._sWebMetadata metadata;
            WSSiteData._sWebWithTime[] webs;
            WSSiteData._sListWithTime[] lists;
            WSSiteData._sFPUrl[] urls;
            string roles;
            string[] users;
            string[] groups;
            // GetWeb fills seven out values, but only the metadata title is returned.
            siteData.GetWeb(out metadata, out webs, out lists, out urls, out roles, out users, out groups);
            return metadata.Title;
        }

        public static XmlNode GetLists(string webUrl, ICredentials credentials)
        {
            WSLists.Lists lists = new WSLists.Lists();
            lists.Url = webUrl.TrimEnd('/') + "/_vti_bin/Lists.asmx";
            lists.Credentials = credentials;
            return lists.GetListCollection();
        }

        public static XmlNode GetCollumns(string webUrl, ICredentials credentials)
        {
            return GetWebs(webUrl, credentials).GetColumns();
        }

        public static XmlNode GetContentTypes(string webUrl, ICredentials credentials)
        {
            return GetWebs(webUrl, credentials).GetContentTypes();
        }

        /// <summary>
        /// Shared by GetWeb, GetCollumns and GetContentTypes, so all three target the same
        /// Webs.asmx endpoint with the same credentials.
        /// </summary>
        private static WSWebs.Webs GetWebs(string webUrl, ICredentials credentials)
        {
            WSWebs.Webs webs = new WSWebs.Webs();
            webs.Url = webUrl.TrimEnd('/') + "/_vti_bin/Webs.asmx";
            webs.Credentials = credentials;
            return webs;
        }
    }
}
