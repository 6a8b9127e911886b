// Stand-in for SharePoint's classic workflows: associations on lists and content types, and workflows running on items.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SharePointStandIn;

namespace Microsoft.SharePoint.Workflow
{
    /// <summary>
    /// SharePoint's SPWorkflowState has more flags than this stub, such as Expiring, Expired and
    /// Orphaned, so a state naming one of those cannot be parsed here.
    /// </summary>
    [Flags]
    public enum SPWorkflowState
    {
        None = 0,
        Locked = 1,
        Running = 2,
        Completed = 4,
        Cancelled = 8,
        Faulting = 64,
        Terminated = 128,
        Suspended = 256
    }

    public class SPWorkflowAssociation
    {
        private readonly XElement element;
        private string name;

        private SPWorkflowAssociation(XElement element)
        {
            this.element = element;
            name = Store.Attr(element, "Name");
        }

        internal static SPWorkflowAssociation Get(XElement e)
        {
            return Store.Get(e, x => new SPWorkflowAssociation(x));
        }

        internal static IEnumerable<XElement> Elements(string name)
        {
            return Store.EnsureSection(Farm.Document.Root, "Workflows").Elements(name);
        }

        /// <summary>Saved by SPWorkflowAssociationCollection.Update.</summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string TaskListTitle
        {
            get { return Store.Attr(element, "TaskList"); }
        }

        public string HistoryListTitle
        {
            get { return Store.Attr(element, "HistoryList"); }
        }

        internal void Save()
        {
            Store.Set(element, "Name", name);
        }
    }

    /// <summary>The associations of a list or content type: the Workflows section's &lt;Association&gt; elements that name it.</summary>
    public class SPWorkflowAssociationCollection : SPBaseCollection<SPWorkflowAssociation>
    {
        private readonly Func<XElement, bool> owns;

        internal SPWorkflowAssociationCollection(Func<XElement, bool> owns)
        {
            this.owns = owns;
        }

        internal override IEnumerable<SPWorkflowAssociation> All
        {
            get { return SPWorkflowAssociation.Elements("Association").Where(owns).Select(SPWorkflowAssociation.Get); }
        }

        public void Update(SPWorkflowAssociation association)
        {
            association.Save();
        }
    }

    public class SPWorkflow
    {
        private readonly XElement element;

        private SPWorkflow(XElement element)
        {
            this.element = element;
        }

        internal static SPWorkflow Get(XElement e)
        {
            return Store.Get(e, x => new SPWorkflow(x));
        }

        public SPWorkflowAssociation ParentAssociation
        {
            get { return SPWorkflowAssociation.Get(SPWorkflowAssociation.Elements("Association").FirstOrDefault(a => Store.Attr(a, "Id") == Store.Attr(element, "Association"))); }
        }

        public SPWorkflowState InternalState
        {
            get { return (SPWorkflowState)Enum.Parse(typeof(SPWorkflowState), Store.Attr(element, "InternalState") ?? "None"); }
        }

        public bool IsCompleted
        {
            get { return (InternalState & SPWorkflowState.Completed) != 0; }
        }

        public bool IsLocked
        {
            get { return (InternalState & SPWorkflowState.Locked) != 0; }
        }

        public bool HasNewEvents
        {
            get { return Store.Bool(element, "HasNewEvents"); }
        }
    }

    public class SPWorkflowCollection : SPBaseCollection<SPWorkflow>
    {
        private readonly Guid listId;
        private readonly int itemId;

        internal SPWorkflowCollection(Guid listId, int itemId)
        {
            this.listId = listId;
            this.itemId = itemId;
        }

        internal override IEnumerable<SPWorkflow> All
        {
            get { return SPWorkflowAssociation.Elements("Workflow").Where(w => Store.Guid(w, "List") == listId && Store.Int(w, "Item") == itemId).Select(SPWorkflow.Get); }
        }
    }
}
