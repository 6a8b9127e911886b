// Stand-in for SharePoint Publishing's managed navigation: a term set and its terms as navigation items.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.SharePoint.Taxonomy;

namespace Microsoft.SharePoint.Publishing
{
    public class CustomizableString
    {
        internal CustomizableString(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public override string ToString()
        {
            return Value;
        }
    }
}

namespace Microsoft.SharePoint.Publishing.Navigation
{
    public class NavigationTermSet
    {
        private readonly TermSet termSet;

        private NavigationTermSet(TermSet termSet)
        {
            this.termSet = termSet;
        }

        /// <summary>The term set as the web's navigation provider shows it.</summary>
        public static NavigationTermSet GetAsResolvedByWeb(TermSet termSet, SPWeb context, string siteMapProviderName)
        {
            // The web and provider name are ignored in this stub, which returns the term set's
            // terms as stored, whereas SharePoint resolves the term set for the given web and site
            // map provider.
            return new NavigationTermSet(termSet);
        }

        public ReadOnlyCollection<NavigationTerm> Terms
        {
            get { return NavigationTerm.Of(termSet.Terms); }
        }
    }

    public class NavigationTerm
    {
        private readonly Term term;

        private NavigationTerm(Term term)
        {
            this.term = term;
        }

        internal static ReadOnlyCollection<NavigationTerm> Of(TermCollection terms)
        {
            return terms.Select(t => new NavigationTerm(t)).ToList().AsReadOnly();
        }

        public Guid Id
        {
            get { return term.Id; }
        }

        /// <summary>The navigation title (_Sys_Nav_Title), else the term's name.</summary>
        public CustomizableString Title
        {
            get
            {
                string title;
                return new CustomizableString(term.LocalCustomProperties.TryGetValue("_Sys_Nav_Title", out title) ? title : term.Name);
            }
        }

        public ReadOnlyCollection<NavigationTerm> Terms
        {
            get { return Of(term.Terms); }
        }
    }
}
