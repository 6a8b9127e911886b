// Stand-in for SharePoint 2013 workflow services: subscriptions on lists, instances on items and their custom events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint.WorkflowServices
{
    /// <summary>
    /// SharePoint's WorkflowStatus has more values than this stub, such as Canceling. A Status
    /// attribute naming one of those makes Enum.Parse throw here.
    /// </summary>
    public enum WorkflowStatus
    {
        NotStarted,
        Started,
        Suspended,
        Canceled,
        Terminated,
        Completed
    }

    public class WorkflowServicesManager
    {
        /// <summary>The farm's subscriptions and instances are keyed by list, so the web adds nothing.</summary>
        public WorkflowServicesManager(SPWeb web)
        {
        }

        public WorkflowSubscriptionService GetWorkflowSubscriptionService()
        {
            return new WorkflowSubscriptionService();
        }

        public WorkflowInstanceService GetWorkflowInstanceService()
        {
            return new WorkflowInstanceService();
        }
    }

    public class WorkflowSubscriptionService
    {
        internal WorkflowSubscriptionService()
        {
        }

        public WorkflowSubscriptionCollection EnumerateSubscriptionsByList(Guid listId)
        {
            return new WorkflowSubscriptionCollection(SPWorkflowAssociation.Elements("Subscription").Where(s => Store.Guid(s, "List") == listId)
                .Select(e => Store.Get(e, x => new WorkflowSubscription(x))).ToList());
        }
    }

    public class WorkflowSubscriptionCollection : SPBaseCollection<WorkflowSubscription>
    {
        private readonly List<WorkflowSubscription> subscriptions;

        internal WorkflowSubscriptionCollection(List<WorkflowSubscription> subscriptions)
        {
            this.subscriptions = subscriptions;
        }

        internal override IEnumerable<WorkflowSubscription> All
        {
            get { return subscriptions; }
        }
    }

    public class WorkflowSubscription
    {
        private readonly XElement element;

        internal WorkflowSubscription(XElement element)
        {
            this.element = element;
        }

        public string Name
        {
            get { return Store.Attr(element, "Name"); }
        }

        public string StatusFieldName
        {
            get { return Store.Attr(element, "StatusFieldName"); }
        }
    }

    public class WorkflowInstanceService
    {
        internal WorkflowInstanceService()
        {
        }

        public WorkflowInstanceCollection EnumerateInstancesForListItem(Guid listId, int itemId)
        {
            return new WorkflowInstanceCollection(SPWorkflowAssociation.Elements("Instance").Where(i => Store.Guid(i, "List") == listId && Store.Int(i, "Item") == itemId)
                .Select(e => Store.Get(e, x => new WorkflowInstance(x))).ToList());
        }

        /// <summary>Records the event on the instance (an &lt;Event Name Data&gt; element) and marks it updated.</summary>
        public void PublishCustomEvent(WorkflowInstance instance, string eventName, string payload)
        {
            // No workflow receives the event in this stub, unlike SharePoint, which delivers it to
            // the running instance. Status and UserStatus stay as the farm file gives them.
            instance.Element.Add(new XElement("Event", new XAttribute("Name", eventName ?? ""), new XAttribute("Data", payload ?? "")));
            Store.Set(instance.Element, "LastUpdated", DateTime.Now);
        }
    }

    public class WorkflowInstanceCollection : SPBaseCollection<WorkflowInstance>
    {
        private readonly List<WorkflowInstance> instances;

        internal WorkflowInstanceCollection(List<WorkflowInstance> instances)
        {
            this.instances = instances;
        }

        internal override IEnumerable<WorkflowInstance> All
        {
            get { return instances; }
        }
    }

    public class WorkflowInstance
    {
        internal readonly XElement Element;

        internal WorkflowInstance(XElement element)
        {
            Element = element;
        }

        public Guid Id
        {
            get { return Store.Guid(Element, "Id"); }
        }

        public WorkflowStatus Status
        {
            get { return (WorkflowStatus)Enum.Parse(typeof(WorkflowStatus), Store.Attr(Element, "Status")); }
        }

        public string UserStatus
        {
            get { return Store.Attr(Element, "UserStatus"); }
        }

        public DateTime LastUpdated
        {
            get { return DateTime.Parse(Store.Attr(Element, "LastUpdated"), System.Globalization.CultureInfo.InvariantCulture); }
        }

        public string FaultInfo
        {
            get { return Store.Attr(Element, "FaultInfo"); }
        }
    }
}
