// Stand-in for SharePoint and Office namespaces the project imports without naming a type from them: one anchor type each.
namespace Microsoft.SharePoint.WebControls { internal class NamespaceAnchor { } }
namespace Microsoft.SharePoint.WebPartPages { internal class NamespaceAnchor { } }
namespace Microsoft.SharePoint.Security { internal class NamespaceAnchor { } }
namespace Microsoft.SharePoint.Administration.Health { internal class NamespaceAnchor { } }
namespace Microsoft.SharePoint.Taxonomy.Generic { internal class NamespaceAnchor { } }
namespace Microsoft.SharePoint.Workflow.Specialized { internal class NamespaceAnchor { } }
namespace Microsoft.SharePoint.Client { internal class NamespaceAnchor { } }
namespace Microsoft.SharePoint.Client.Taxonomy { internal class NamespaceAnchor { } }
namespace Microsoft.SharePoint.Client.Search.Query { internal class NamespaceAnchor { } }
namespace Microsoft.Office.Workflow.Tasks { internal class NamespaceAnchor { } }
namespace Microsoft.Office.Workflow.Tasks.Presentation { internal class NamespaceAnchor { } }
