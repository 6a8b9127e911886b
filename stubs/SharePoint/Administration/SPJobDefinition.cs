// Stand-in for SharePoint's timer job definitions, their schedules and lock types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum SPJobLockType
    {
        None,
        ContentDatabase,
        Job
    }

    public abstract class SPSchedule
    {
        /// <summary>Reads a &lt;Schedule Type="Minute|Hourly|Daily" .../&gt; element: each attribute sets the int property of its name.</summary>
        internal static SPSchedule Read(XElement e)
        {
            if (e == null) return null;
            // Only the Minute, Hourly and Daily schedule classes exist in this stub, so a Type
            // naming a weekly, monthly, yearly or one-time schedule, which SharePoint has, makes
            // GetType throw.
            Type type = typeof(SPSchedule).Assembly.GetType(typeof(SPSchedule).Namespace + ".SP" + Store.Attr(e, "Type") + "Schedule", true);
            SPSchedule schedule = (SPSchedule)Activator.CreateInstance(type);
            foreach (XAttribute a in e.Attributes())
            {
                if (a.Name != "Type") type.GetProperty(a.Name.LocalName).SetValue(schedule, int.Parse(a.Value, CultureInfo.InvariantCulture), null);
            }
            return schedule;
        }

        internal XElement Write()
        {
            XElement e = new XElement("Schedule", new XAttribute("Type", GetType().Name.Substring(2, GetType().Name.Length - 10)));
            foreach (var p in GetType().GetProperties()) e.SetAttributeValue(p.Name, p.GetValue(this, null));
            return e;
        }
    }

    public class SPMinuteSchedule : SPSchedule
    {
        public int BeginSecond { get; set; }
        public int EndSecond { get; set; }
        public int Interval { get; set; }
    }

    public class SPHourlySchedule : SPSchedule
    {
        public int BeginMinute { get; set; }
        public int EndMinute { get; set; }
    }

    public class SPDailySchedule : SPSchedule
    {
        public int BeginHour { get; set; }
        public int BeginMinute { get; set; }
        public int BeginSecond { get; set; }
        public int EndHour { get; set; }
        public int EndMinute { get; set; }
        public int EndSecond { get; set; }
    }

    public class SPJobDefinition
    {
        internal XElement element;
        private SPWebApplication webApplication;
        private string name;
        private string title;
        private Guid id;

        protected SPJobDefinition()
        {
        }

        /// <summary>A new job for the web application; it is saved by Update.</summary>
        protected SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
        {
            // The server and lockType arguments are dropped here, whereas SharePoint's job keeps
            // them as its Server and LockType.
            this.name = name;
            this.webApplication = webApplication;
            id = Guid.NewGuid();
        }

        /// <summary>Fills a job of the farm file from its &lt;Job&gt; element.</summary>
        internal void Load(XElement e, SPWebApplication webApplication)
        {
            element = e;
            this.webApplication = webApplication;
            name = Store.Attr(e, "Name");
            title = Store.Attr(e, "Title");
            id = Store.Guid(e, "Id");
            Schedule = SPSchedule.Read(e.Element("Schedule"));
            string lastRun = Store.Attr(e, "LastRun");
            if (!string.IsNullOrEmpty(lastRun)) LastRunTime = DateTime.Parse(lastRun, CultureInfo.InvariantCulture);
        }

        public Guid Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        public string Title
        {
            get { return title ?? name; }
            set { title = value; }
        }

        public DateTime LastRunTime { get; protected set; }

        public SPSchedule Schedule { get; set; }

        /// <summary>Saves the job (adding it to its web application's jobs when new).</summary>
        public void Update(bool ensure)
        {
            if (element == null)
            {
                element = new XElement("Job", new XAttribute("Id", id), new XAttribute("Name", name ?? ""));
                webApplication.JobDefinitions.Add(this);
            }
            // Only Title and Schedule are written here (Id and Name when the element is first
            // made), whereas SharePoint saves the whole job.
            Store.Set(element, "Title", title);
            if (element.Element("Schedule") != null) element.Element("Schedule").Remove();
            if (Schedule != null) element.Add(Schedule.Write());
        }

        public void Delete()
        {
            if (element != null) element.Remove();
            element = null;
        }

        /// <summary>Runs the job once in this process.</summary>
        public virtual void Execute(Guid targetInstanceId)
        {
        }
    }

    public class SPJobDefinitionCollection : SPBaseCollection<SPJobDefinition>
    {
        private readonly XElement element;
        private readonly SPWebApplication webApplication;

        internal SPJobDefinitionCollection(XElement element, SPWebApplication webApplication)
        {
            this.element = element;
            this.webApplication = webApplication;
        }

        internal override IEnumerable<SPJobDefinition> All
        {
            get { return element.Elements("Job").Select(e => Store.Get<SPJobDefinition>(e, Make)); }
        }

        private SPJobDefinition Make(XElement e)
        {
            // Every job read back is a RecordingJobDefinition, whatever class saved it, so another
            // class's Execute override never runs on it; SharePoint rebuilds each job as its own
            // class.
            SPJobDefinition job = new SharePointStandIn.RecordingJobDefinition();
            job.Load(e, webApplication);
            return job;
        }

        internal void Add(SPJobDefinition job)
        {
            element.Add(job.element);
            Store.Get(job.element, x => job);
        }

        /// <summary>Null when the web application has no such job.</summary>
        public SPJobDefinition this[Guid id]
        {
            get { return All.FirstOrDefault(j => j.Id == id); }
        }
    }
}

namespace SharePointStandIn
{
    /// <summary>The job class of the farm's timer jobs: running it records the run on the job.</summary>
    public class RecordingJobDefinition : Microsoft.SharePoint.Administration.SPJobDefinition
    {
        internal RecordingJobDefinition()
        {
        }

        public RecordingJobDefinition(string name, Microsoft.SharePoint.Administration.SPWebApplication webApplication,
            Microsoft.SharePoint.Administration.SPServer server, Microsoft.SharePoint.Administration.SPJobLockType lockType)
            : base(name, webApplication, server, lockType)
        {
        }

        public override void Execute(Guid targetInstanceId)
        {
            LastRunTime = DateTime.Now;
            if (element != null)
            {
                element.SetAttributeValue("LastRun", LastRunTime.ToString("s"));
                element.Add(new System.Xml.Linq.XElement("Run", new System.Xml.Linq.XAttribute("Time", LastRunTime.ToString("s")),
                    new System.Xml.Linq.XAttribute("Target", targetInstanceId)));
            }
        }
    }
}
