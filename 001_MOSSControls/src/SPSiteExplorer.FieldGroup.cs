/*
 * Pairs a display name with a key-sorted list of string pairs, nested inside the explorer control
 * so that only it and its subclasses can use it. The constructor starts each group with an empty
 * list, and ToString returns the name so that a list or combo control shows the group by its name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using System.DirectoryServices;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System.Configuration.Provider;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Security;
using System.Web.Security;
using System.Security.Permissions;
using Microsoft.SharePoint.Client.Search.Query;
using Microsoft.SharePoint.Workflow.Specialized;
using System.Web.UI.WebControls.WebParts;

namespace MOSSControls
{
    public partial class SPSiteExplorer : UserControl
    {
        protected class FieldGroup
        {
            private string groupName;
            /// <summary>
            /// Entries stay ordered by key under the default string comparer, and adding a key
            /// already present throws ArgumentException.
            /// </summary>
            private SortedList<string, string> fields;

            public FieldGroup(string GroupName)
            {
                groupName = GroupName;
                fields = new SortedList<string, string>();
            }

            public string GroupName
            {
                get { return groupName; }
                set { groupName = value; }
            }

            public SortedList<string, string> Fields
            {
                get { return fields; }
                set { fields = value; }
            }
            /// <summary>
            /// Controls that display objects call ToString, so this return value becomes the
            /// visible caption.
            /// </summary>
            public override string ToString()
            {
                return groupName;
            }
        }
    }
}
