// Stand-in for SharePoint's farm feature definitions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPFeatureDefinition
    {
        private readonly XElement element;

        private SPFeatureDefinition(XElement element)
        {
            this.element = element;
        }

        internal static SPFeatureDefinition Get(XElement e)
        {
            return Store.Get(e, x => new SPFeatureDefinition(x));
        }

        public Guid Id
        {
            get { return Store.Guid(element, "Id"); }
        }

        public string DisplayName
        {
            get { return Store.Attr(element, "DisplayName"); }
        }

        public bool Hidden
        {
            get { return Store.Bool(element, "Hidden"); }
        }

        public SPFeatureScope Scope
        {
            get { return (SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), Store.Attr(element, "Scope")); }
        }

        public SPFeatureDependencyCollection ActivationDependencies
        {
            get { return new SPFeatureDependencyCollection(element); }
        }
    }

    public class SPFeatureDefinitionCollection : SPBaseCollection<SPFeatureDefinition>
    {
        private readonly XElement element;

        internal SPFeatureDefinitionCollection(XElement element)
        {
            this.element = element;
        }

        internal override IEnumerable<SPFeatureDefinition> All
        {
            get { return element.Elements("FeatureDefinition").Select(SPFeatureDefinition.Get); }
        }

        /// <summary>Null when the farm has no such definition.</summary>
        public SPFeatureDefinition this[Guid id]
        {
            get { return All.FirstOrDefault(d => d.Id == id); }
        }
    }
}
