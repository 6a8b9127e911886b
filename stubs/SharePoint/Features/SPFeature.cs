// Stand-in for SharePoint's activated features (SPFeature, SPFeatureCollection), feature dependencies and scopes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public enum SPFeatureScope
    {
        Farm,
        WebApplication,
        Site,
        Web
    }

    public class SPFeature
    {
        private readonly XElement element;
        private readonly object parent;

        internal SPFeature(XElement element, object parent)
        {
            this.element = element;
            this.parent = parent;
        }

        public Guid DefinitionId
        {
            get { return Store.Guid(element, "Id"); }
        }

        /// <summary>Null when the farm has no definition for the feature.</summary>
        public SPFeatureDefinition Definition
        {
            get { return SPFarm.Local.FeatureDefinitions[DefinitionId]; }
        }

        /// <summary>The web application, site collection or web the feature is activated on.</summary>
        public object Parent
        {
            get { return parent; }
        }
    }

    /// <summary>The features activated at one scope: a &lt;Features&gt; element of the farm's Administration section.</summary>
    public class SPFeatureCollection : SPBaseCollection<SPFeature>
    {
        private readonly XElement element;
        private readonly object parent;

        internal SPFeatureCollection(XElement element, object parent)
        {
            this.element = element;
            this.parent = parent;
        }

        /// <summary>The features of a site collection ("Site") or web ("Web") by its server-relative url.</summary>
        internal static SPFeatureCollection For(string scope, string url, object parent)
        {
            XElement e = SPFarm.Section.Elements("Features").FirstOrDefault(f => string.Equals(Store.Attr(f, scope), url, StringComparison.OrdinalIgnoreCase));
            if (e == null) SPFarm.Section.Add(e = new XElement("Features", new XAttribute(scope, url)));
            return Store.Get(e, x => new SPFeatureCollection(x, parent));
        }

        internal override IEnumerable<SPFeature> All
        {
            get { return element.Elements("Feature").Select(e => Store.Get(e, x => new SPFeature(x, parent))); }
        }

        /// <summary>Null when the feature is not activated here.</summary>
        public SPFeature this[Guid featureId]
        {
            get { return All.FirstOrDefault(f => f.DefinitionId == featureId); }
        }

        /// <summary>Deactivates the feature.</summary>
        public void Remove(Guid featureId, bool force)
        {
            // The force argument is ignored and only the element is removed, whereas SharePoint's
            // deactivation runs the feature's receivers and, with force true, carries on past
            // their errors.
            XElement e = element.Elements("Feature").FirstOrDefault(f => Store.Guid(f, "Id") == featureId);
            if (e == null) throw new ArgumentException("Feature '" + featureId + "' is not activated at this scope.");
            e.Remove();
        }
    }

    public class SPFeatureDependency
    {
        private readonly XElement element;

        internal SPFeatureDependency(XElement element)
        {
            this.element = element;
        }

        public Guid FeatureId
        {
            get { return Store.Guid(element, "FeatureId"); }
        }
    }

    public class SPFeatureDependencyCollection : SPBaseCollection<SPFeatureDependency>
    {
        private readonly XElement definition;

        internal SPFeatureDependencyCollection(XElement definition)
        {
            this.definition = definition;
        }

        internal override IEnumerable<SPFeatureDependency> All
        {
            get { return definition.Elements("Dependency").Select(e => new SPFeatureDependency(e)); }
        }
    }

    public partial class SPSite
    {
        public SPFeatureCollection Features
        {
            get { return SPFeatureCollection.For("Site", ServerRelativeUrl, this); }
        }
    }

    public partial class SPWeb
    {
        public SPFeatureCollection Features
        {
            get { return SPFeatureCollection.For("Web", ServerRelativeUrl, this); }
        }
    }
}
