// Stand-in for Microsoft.SharePoint.Utilities: SPUtility.ResolvePrincipal and its types.
using System;
using System.Linq;

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPPrincipalType { None = 0, User = 1, DistributionList = 2, SecurityGroup = 4, SharePointGroup = 8, All = 15 }

    [Flags]
    public enum SPPrincipalSource { None = 0, UserInfoList = 1, Windows = 2, MembershipProvider = 4, RoleProvider = 8, All = 15 }

    public partial class SPPrincipalInfo
    {
        internal SPPrincipalInfo(int principalId, SPPrincipalType principalType)
        {
            PrincipalId = principalId;
            PrincipalType = principalType;
        }

        public int PrincipalId { get; private set; }

        public SPPrincipalType PrincipalType { get; private set; }
    }

    public static partial class SPUtility
    {
        /// <summary>A user (by login or display name) or a site group (by name) of the given kinds; null when none matches.</summary>
        public static SPPrincipalInfo ResolvePrincipal(SPWeb web, string input, SPPrincipalType scopes, SPPrincipalSource sources, SPUserCollection usersContainer, bool inputIsEmailOnly)
        {
            if (string.IsNullOrEmpty(input)) throw new ArgumentNullException("input");
            // The stub ignores sources and inputIsEmailOnly, which SharePoint uses to choose where
            // to look and how to match. It never searches Windows or a membership provider.
            if ((scopes & SPPrincipalType.User) != 0)
            {
                SPUser user = (usersContainer ?? web.SiteUsers).FirstOrDefault(u => string.Equals(u.LoginName, input, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Name, input, StringComparison.OrdinalIgnoreCase));
                if (user != null) return new SPPrincipalInfo(user.ID, SPPrincipalType.User);
            }
            if ((scopes & SPPrincipalType.SharePointGroup) != 0)
            {
                SPGroup group = web.SiteGroups.FirstOrDefault(g => string.Equals(g.Name, input, StringComparison.OrdinalIgnoreCase));
                if (group != null) return new SPPrincipalInfo(group.ID, SPPrincipalType.SharePointGroup);
            }
            return null;
        }
    }
}
