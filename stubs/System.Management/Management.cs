// Stand-in for System.Management (WMI device events), a Windows host service that is missing off
// Windows; referenced only when building off Windows. A watcher polls the machine's drives at the
// query's WITHIN interval and raises EventArrived for each drive that appears
// (__InstanceCreationEvent) or disappears (__InstanceDeletionEvent).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public class WqlEventQuery
    {
        public string QueryString { get; private set; }

        public WqlEventQuery(string queryString)
        {
            QueryString = queryString;
        }
    }

    public class ManagementBaseObject
    {
        private Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
            set { properties[propertyName] = value; }
        }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        public ManagementBaseObject NewEvent { get; private set; }

        public EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : IDisposable
    {
        public event EventArrivedEventHandler EventArrived;
        private bool creation;
        private int interval;
        private Timer timer;
        private HashSet<string> drives;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            // Unlike the WMI watcher, which hands the whole query to the system, this stub reads
            // only whether the query names __InstanceCreationEvent (otherwise it reports
            // deletions) and its WITHIN seconds, one second when absent; any WHERE clause is
            // ignored, so every drive change is reported.
            creation = query.QueryString.Contains("__InstanceCreationEvent");
            Match within = Regex.Match(query.QueryString, @"WITHIN\s+(\d+)", RegexOptions.IgnoreCase);
            interval = within.Success ? Convert.ToInt32(within.Groups[1].Value) * 1000 : 1000;
        }

        private static HashSet<string> readDrives()
        {
            return new HashSet<string>(DriveInfo.GetDrives().Select(d => d.Name));
        }

        public void Start()
        {
            drives = readDrives();
            timer = new Timer(poll, null, interval, interval);
        }

        private void poll(object state)
        {
            HashSet<string> now = readDrives();
            IEnumerable<string> changed = creation ? now.Except(drives) : drives.Except(now);
            drives = now;
            foreach (string drive in changed.ToList())
            {
                ManagementBaseObject instance = new ManagementBaseObject();
                instance["Name"] = drive;
                ManagementBaseObject newEvent = new ManagementBaseObject();
                newEvent["TargetInstance"] = instance;
                if (EventArrived != null)
                    EventArrived(this, new EventArrivedEventArgs(newEvent));
            }
        }

        public void Stop()
        {
            if (timer != null)
                timer.Dispose();
            timer = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
