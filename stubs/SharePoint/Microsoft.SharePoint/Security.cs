// Stand-in for Microsoft.SharePoint users, groups, role assignments and definitions, alerts, ISecurableObject and SPSecurity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public interface ISecurableObject
    {
        SPRoleAssignmentCollection RoleAssignments { get; }
    }

    /// <summary>A user or group of the site collection (Users/User or Groups/Group with ID and Name).</summary>
    public partial class SPPrincipal
    {
        internal readonly XElement Element;

        internal SPPrincipal(XElement element)
        {
            Element = element;
        }

        internal int PrincipalId { get { return Store.Int(Element, "ID"); } }
        public string Name { get { return Store.Attr(Element, "Name"); } }
        public SPWeb ParentWeb { get { return Store.Web(Store.SiteOf(Element).Element("Web")); } }
    }

    public partial class SPUser : SPPrincipal
    {
        internal SPUser(XElement element) : base(element) { }

        public int ID { get { return PrincipalId; } }
        public string LoginName { get { return Store.Attr(Element, "LoginName"); } }
        public SPAlertCollection Alerts { get { return new SPAlertCollection(null, this); } }

        public SPGroupCollection Groups
        {
            get
            {
                XElement site = Store.SiteOf(Element);
                return new SPGroupCollection(site, () => Store.Section(site, "Groups", "Group").Where(g => g.Elements("Member").Any(m => Store.Int(m, "ID") == ID)));
            }
        }
    }

    public partial class SPGroup : SPPrincipal
    {
        internal SPGroup(XElement element) : base(element) { }

        public int ID { get { return PrincipalId; } }

        public SPUserCollection Users
        {
            get
            {
                XElement site = Store.SiteOf(Element);
                return new SPUserCollection(site, () => Store.Section(site, "Users", "User").Where(u => Element.Elements("Member").Any(m => Store.Int(m, "ID") == Store.Int(u, "ID"))));
            }
        }
    }

    public partial class SPUserCollection : SPBaseCollection<SPUser>
    {
        private readonly Func<IEnumerable<XElement>> source;

        internal SPUserCollection(XElement site, Func<IEnumerable<XElement>> source)
        {
            this.source = source;
        }

        internal override IEnumerable<SPUser> All { get { return source().Select(u => Store.Get(u, x => new SPUser(x))); } }

        /// <summary>By login name (case-insensitive); throws when the user is not there.</summary>
        public SPUser this[string loginName]
        {
            get
            {
                SPUser user = All.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
                // SharePoint throws SPException for an unknown user, where this stub throws
                // InvalidOperationException, so a catch must name the right type.
                if (user == null) throw new InvalidOperationException("User cannot be found.");
                return user;
            }
        }

        public SPUser GetByID(int id)
        {
            SPUser user = All.FirstOrDefault(u => u.ID == id);
            // As above, SharePoint throws SPException here, not InvalidOperationException.
            if (user == null) throw new InvalidOperationException("User cannot be found.");
            return user;
        }
    }

    public partial class SPGroupCollection : SPBaseCollection<SPGroup>
    {
        private readonly Func<IEnumerable<XElement>> source;

        internal SPGroupCollection(XElement site, Func<IEnumerable<XElement>> source)
        {
            this.source = source;
        }

        internal override IEnumerable<SPGroup> All { get { return source().Select(g => Store.Get(g, x => new SPGroup(x))); } }

        public SPGroup GetByID(int id)
        {
            SPGroup group = All.FirstOrDefault(g => g.ID == id);
            if (group == null) throw new InvalidOperationException("Group cannot be found.");
            return group;
        }
    }

    /// <summary>The role assignments of a web, list or item: its own RoleAssignments section, else its parent's (inherited).</summary>
    public partial class SPRoleAssignmentCollection
    {
        private readonly XElement securable;

        internal SPRoleAssignmentCollection(XElement securable)
        {
            this.securable = securable;
        }

        internal XElement Section
        {
            get { return securable.AncestorsAndSelf().Select(e => e.Element("RoleAssignments")).FirstOrDefault(s => s != null); }
        }

        public SPRoleAssignment GetAssignmentByPrincipal(SPPrincipal principal)
        {
            XElement section = Section;
            XElement a = section == null ? null : section.Elements("RoleAssignment").FirstOrDefault(r => Store.Int(r, "Principal") == principal.PrincipalId);
            if (a == null) throw new ArgumentException("The principal " + principal.Name + " has no role assignment here.");
            return new SPRoleAssignment(a);
        }
    }

    public partial class SPRoleAssignment
    {
        private readonly XElement element;

        internal SPRoleAssignment(XElement element)
        {
            this.element = element;
        }

        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get { return new SPRoleDefinitionBindingCollection(element); } }
    }

    /// <summary>The role definitions named by an assignment's Roles ("Read;Contribute"), from the site's RoleDefinitions.</summary>
    public partial class SPRoleDefinitionBindingCollection : SPBaseCollection<SPRoleDefinition>
    {
        private readonly XElement assignment;

        internal SPRoleDefinitionBindingCollection(XElement assignment)
        {
            this.assignment = assignment;
        }

        internal override IEnumerable<SPRoleDefinition> All
        {
            get
            {
                string[] names = (Store.Attr(assignment, "Roles") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                return Store.Section(Store.SiteOf(assignment), "RoleDefinitions", "RoleDefinition")
                    .Where(d => names.Contains(Store.Attr(d, "Name"))).Select(d => Store.Get(d, x => new SPRoleDefinition(x)));
            }
        }
    }

    public partial class SPRoleDefinition
    {
        private readonly XElement element;

        internal SPRoleDefinition(XElement element)
        {
            this.element = element;
        }

        public string Name { get { return Store.Attr(element, "Name"); } }
        public SPRoleType Type { get { return (SPRoleType)Enum.Parse(typeof(SPRoleType), Store.Attr(element, "Type") ?? "None"); } }
        public SPBasePermissions BasePermissions { get { return (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), Store.Attr(element, "BasePermissions") ?? "EmptyMask"); } }
    }

    /// <summary>An alert (Alerts/Alert under a web: ID, Title, User, AlertType, EventType, AlertFrequency, Status).</summary>
    public partial class SPAlert
    {
        internal readonly XElement Element;

        internal SPAlert(XElement element)
        {
            Element = element;
        }

        public Guid ID { get { return Store.Guid(Element, "ID"); } }
        public string Title { get { return Store.Attr(Element, "Title"); } }
        public SPUser User { get { return Store.Web(Store.WebOf(Element)).SiteUsers.GetByID(Store.Int(Element, "User")); } }
        public SPAlertType AlertType { get { return (SPAlertType)Enum.Parse(typeof(SPAlertType), Store.Attr(Element, "AlertType") ?? "List"); } }
        public SPEventType EventType { get { return (SPEventType)Enum.Parse(typeof(SPEventType), Store.Attr(Element, "EventType") ?? "All"); } }
        public SPAlertFrequency AlertFrequency { get { return (SPAlertFrequency)Enum.Parse(typeof(SPAlertFrequency), Store.Attr(Element, "AlertFrequency") ?? "Immediate"); } }
        public SPAlertStatus Status { get { return (SPAlertStatus)Enum.Parse(typeof(SPAlertStatus), Store.Attr(Element, "Status") ?? "On"); } }
    }

    /// <summary>The alerts of a web, or of a user in every web of the site collection.</summary>
    public partial class SPAlertCollection : SPBaseCollection<SPAlert>
    {
        private readonly SPWeb web;
        private readonly SPUser user;

        internal SPAlertCollection(SPWeb web, SPUser user)
        {
            this.web = web;
            this.user = user;
        }

        internal override IEnumerable<SPAlert> All
        {
            get
            {
                IEnumerable<XElement> alerts = web != null
                    ? Store.Section(web.Element, "Alerts", "Alert")
                    : Store.SiteOf(user.Element).Descendants("Alert").Where(a => Store.Int(a, "User") == user.ID);
                return alerts.Select(a => Store.Get(a, x => new SPAlert(x)));
            }
        }

        public void Delete(Guid idAlert)
        {
            SPAlert alert = All.FirstOrDefault(a => a.ID == idAlert);
            if (alert == null) throw new ArgumentException("The alert " + idAlert + " does not exist.");
            alert.Element.Remove();
        }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            // The delegate runs under the caller's own identity. SharePoint instead runs it as the
            // application pool's system account.
            secureCode();
        }
    }
}
