// Stand-in for the workflow members of SPList, SPContentType and SPListItem.
using System;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public partial class SPList
    {
        /// <summary>Associations made on the list itself (not on its content types).</summary>
        public SPWorkflowAssociationCollection WorkflowAssociations
        {
            get { return new SPWorkflowAssociationCollection(a => Store.Attr(a, "ContentType") == null && Store.Guid(a, "List") == ID); }
        }
    }

    public partial class SPContentType
    {
        /// <summary>Associations of a list content type name its list; those of a site content type name its web.</summary>
        public SPWorkflowAssociationCollection WorkflowAssociations
        {
            get
            {
                string id = Id.ToString();
                if (ParentList != null)
                {
                    Guid listId = ParentList.ID;
                    return new SPWorkflowAssociationCollection(a => Store.Attr(a, "ContentType") == id && Store.Guid(a, "List") == listId);
                }
                string web = ParentWeb.ServerRelativeUrl;
                return new SPWorkflowAssociationCollection(a => Store.Attr(a, "ContentType") == id && Store.Attr(a, "Web") == web);
            }
        }
    }

    public partial class SPListItem
    {
        public SPWorkflowCollection Workflows
        {
            get { return new SPWorkflowCollection(ParentList.ID, ID); }
        }
    }
}
