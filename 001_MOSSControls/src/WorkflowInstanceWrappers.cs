using System;
using System.ComponentModel;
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

        [Browsable(false)]
        public Microsoft.SharePoint.WorkflowServices.WorkflowInstance Instance
        {
            get { return _instance; }
        }

        [Browsable(false)]
        public WorkflowInstanceService InstanceService
        {
            get { return _instanceService; }
        }

        public Guid Id
        {
            get { return _instance.Id; }
        }

        public WorkflowStatus Status
        {
            get { return _instance.Status; }
        }

        public string UserStatus
        {
            get { return _instance.UserStatus; }
        }

        public DateTime LastUpdated
        {
            get { return _instance.LastUpdated; }
        }

        public string FaultInfo
        {
            get { return _instance.FaultInfo; }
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
