// Stand-in for the members of SPSite that lead to the farm's administration objects.
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public partial class SPSite
    {
        public SPWebApplication WebApplication
        {
            get { return SPWebApplication.Local; }
        }

        public SPContentDatabase ContentDatabase
        {
            get { return SPContentDatabase.Local; }
        }
    }
}
