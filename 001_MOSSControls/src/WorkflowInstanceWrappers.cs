using System;
using Microsoft.SharePoint.WorkflowServices;

namespace MOSSControls.WrapperClasses
{
    /// <summary>
    /// A 2013 workflow instance with the service that can publish events to it (tree node Tag).
    /// </summary>
    public class WorkflowInstance
    {
        private Microsoft.SharePoint.WorkflowServices.WorkflowInstance _instance;
        private WorkflowInstanceService _instanceService;

        public WorkflowInstance(Microsoft.SharePoint.WorkflowServices.WorkflowInstance instance, WorkflowInstanceService service)
        {
            _instance = instance;
            _instanceService = service;
        }

        public Microsoft.SharePoint.WorkflowServices.WorkflowInstance Instance
        {
            get { return _instance; }
        }

        public WorkflowInstanceService InstanceService
        {
            get { return _instanceService; }
        }
    }

    /// <summary>
    /// Event name and data to publish to a workflow instance (edited in DialogInputForm).
    /// </summary>
    public class WorkflowInstancePublishEvent
    {
        private string _eventName;
        private string _data;

        public WorkflowInstancePublishEvent(string eventName, string data)
        {
            _eventName = eventName;
            _data = data;
        }

        public string EventName
        {
            get { return _eventName; }
            set { _eventName = value; }
        }

        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
}
