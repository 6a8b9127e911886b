// Stand-in for SharePoint's farm, web service, web application, site collection list, content database and servers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SharePointStandIn;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        private readonly XElement element;

        private SPFarm(XElement element)
        {
            this.element = element;
        }

        /// <summary>The farm's &lt;Administration&gt; section.</summary>
        internal static XElement Section
        {
            get { return Store.EnsureSection(Farm.Document.Root, "Administration"); }
        }

        public static SPFarm Local
        {
            // SharePoint gives null here on a machine that is not joined to a farm, while this
            // stub reads the farm from the Administration section of its farm file.
            get { return Store.Get(Section, x => new SPFarm(x)); }
        }

        public SPFeatureDefinitionCollection FeatureDefinitions
        {
            get { return Store.Get(Store.EnsureSection(element, "FeatureDefinitions"), x => new SPFeatureDefinitionCollection(x)); }
        }

        public SPServerCollection Servers
        {
            get { return Store.Get(Store.EnsureSection(element, "Servers"), x => new SPServerCollection(x)); }
        }
    }

    public class SPWebService
    {
        private SPWebService()
        {
        }

        public static SPWebService ContentService
        {
            get { return Store.Get(SPFarm.Section, x => new SPWebService()); }
        }

        public SPWebApplicationCollection WebApplications
        {
            get { return new SPWebApplicationCollection(); }
        }
    }

    public class SPWebApplicationCollection : SPBaseCollection<SPWebApplication>
    {
        internal override IEnumerable<SPWebApplication> All
        {
            get { return SPFarm.Section.Elements("WebApplication").Select(SPWebApplication.Get); }
        }
    }

    public class SPWebApplication
    {
        private readonly XElement element;

        private SPWebApplication(XElement element)
        {
            this.element = element;
        }

        internal static SPWebApplication Get(XElement e)
        {
            return Store.Get(e, x => new SPWebApplication(x));
        }

        /// <summary>The one web application of the farm (created if the farm file has none).</summary>
        internal static SPWebApplication Local
        {
            get
            {
                XElement e = SPFarm.Section.Element("WebApplication");
                if (e == null) SPFarm.Section.Add(e = new XElement("WebApplication", new XAttribute("Name", Store.WebAppUrl)));
                return Get(e);
            }
        }

        public string Name
        {
            get { return Store.Attr(element, "Name"); }
        }

        public string DisplayName
        {
            get { return Store.Attr(element, "DisplayName") ?? Name; }
        }

        public SPFarm Farm
        {
            get { return SPFarm.Local; }
        }

        public SPFeatureCollection Features
        {
            get { return Store.Get(Store.EnsureSection(element, "Features"), x => new SPFeatureCollection(x, this)); }
        }

        public SPJobDefinitionCollection JobDefinitions
        {
            get { return Store.Get(Store.EnsureSection(element, "JobDefinitions"), x => new SPJobDefinitionCollection(x, this)); }
        }

        public SPSiteCollection Sites
        {
            // In SharePoint a web application's Sites holds only its own site collections, but
            // this stub's collection lists every Site element under Store.Content, whatever web
            // application it is read from.
            get { return new SPSiteCollection(); }
        }
    }

    public class SPSiteCollection : SPBaseCollection<SPSite>
    {
        internal override IEnumerable<SPSite> All
        {
            get { return Store.Content.Elements("Site").Select(Store.Site); }
        }
    }

    public class SPContentDatabase
    {
        private readonly XElement element;

        private SPContentDatabase(XElement element)
        {
            this.element = element;
        }

        internal static SPContentDatabase Local
        {
            get
            {
                XElement e = SPFarm.Section.Element("ContentDatabase");
                if (e == null) SPFarm.Section.Add(e = new XElement("ContentDatabase", new XAttribute("Id", Guid.NewGuid())));
                return Store.Get(e, x => new SPContentDatabase(x));
            }
        }

        public Guid Id
        {
            get { return Store.Guid(element, "Id"); }
        }
    }

    public class SPServer
    {
        private readonly XElement element;

        internal SPServer(XElement element)
        {
            this.element = element;
        }

        public string Name
        {
            get { return Store.Attr(element, "Name"); }
        }
    }

    public class SPServerCollection : SPBaseCollection<SPServer>
    {
        private readonly XElement element;

        internal SPServerCollection(XElement element)
        {
            this.element = element;
        }

        internal override IEnumerable<SPServer> All
        {
            get { return element.Elements("Server").Select(e => Store.Get(e, x => new SPServer(x))); }
        }
    }
}
