// Stand-in for Microsoft.Office.Workflow.Utility.Contact: a workflow contact resolved from a login name.
using System;
using Microsoft.SharePoint;

namespace Microsoft.Office.Workflow.Utility
{
    public partial class Contact
    {
        private Contact(SPUser user)
        {
            LoginName = user.LoginName;
            DisplayName = user.Name;
        }

        internal string LoginName { get; private set; }
        internal string DisplayName { get; private set; }

        /// <summary>The contact of a user of the web's site collection; throws when there is no such user.</summary>
        public static Contact FromName(string name, SPWeb web)
        {
            return new Contact(web.SiteUsers[name]);
        }
    }
}
