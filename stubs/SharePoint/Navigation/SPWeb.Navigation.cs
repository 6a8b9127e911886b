// Stand-in for SPWeb.Navigation: the web's navigation, kept in the farm's Navigation section by the web's url.
using Microsoft.SharePoint.Navigation;

namespace Microsoft.SharePoint
{
    public partial class SPWeb
    {
        public SPNavigation Navigation
        {
            get { return SPNavigation.For(ServerRelativeUrl); }
        }
    }
}
