/*
 * Watches WMI for instances of a given class appearing or disappearing, and turns each one into a
 * PlugEvent or UnPlugEvent that carries no event data. Each constructor calls initialize once per
 * wanted event kind. initialize builds a WQL creation or deletion query, attaches the matching
 * private handler and starts a ManagementEventWatcher at once, so watching begins inside the
 * constructor. Close stops and releases both watchers.
 */
using System;
using System.Management;

namespace ObdeDex
{
    public class DetectDrive
    {
        public enum TypeEvents
        {
            PLUG,
            UNPLUG
        }

        /// <summary>
        /// Subscribers get the sender of the WMI event and null as e, so no device details reach
        /// them.
        /// </summary>
        public delegate void DetectDriveEventHandler(object sender, Object e);
        public event DetectDriveEventHandler PlugEvent;
        public event DetectDriveEventHandler UnPlugEvent;

        ManagementEventWatcher eventWatcherPlug = null;
        ManagementEventWatcher eventWatcherUnPlug = null;

        public DetectDrive()
        {
            initialize(this, "Win32_USBHub", TypeEvents.PLUG);
            initialize(this, "Win32_USBHub", TypeEvents.UNPLUG);
        }

        public DetectDrive(String WMIclasse)
        {
            initialize(this, WMIclasse, TypeEvents.PLUG);
            initialize(this, WMIclasse, TypeEvents.UNPLUG);
        }

        /// <summary>
        /// Only the watcher for typeEvents is created, so the other event is never raised.
        /// </summary>
        public DetectDrive(String WMIclasse, TypeEvents typeEvents)
        {
            initialize(this, WMIclasse, typeEvents);
        }

        /// <summary>
        /// Runs on the watcher's callback thread, not the UI thread, so subscribers that touch UI
        /// must marshal back to it.
        /// </summary>
        void  DevicePlugEvent(Object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            // Here  you can extract other information's if you want!!
            if (PlugEvent != null) PlugEvent(sender,null);
        }


        void DeviceUnplugEvent(Object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            // Here  you can extract information's!!
            if (UnPlugEvent != null) UnPlugEvent(sender, null);
        }

        void initialize(Object sender, String WMIclasse, TypeEvents typeEvent)
        {
            if (typeEvent == TypeEvents.PLUG)
            {
                // Configuration to detect plug
                WqlEventQuery queryPlug;
                // WITHIN 2 makes WMI poll every 2 seconds, so a change can be reported up to about
                // 2 seconds late. WMIclasse is pasted into the query text as is, so it must be a
                // bare class name.
                queryPlug = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA '" + WMIclasse + "'");
                // A second initialize for the same kind replaces the watcher, and the handler is
                // detached from the old one first so it no longer forwards events.
                if (eventWatcherPlug != null) eventWatcherPlug.EventArrived -= new EventArrivedEventHandler(DevicePlugEvent);
                eventWatcherPlug = new ManagementEventWatcher(queryPlug);
                eventWatcherPlug.EventArrived += new
                        EventArrivedEventHandler(DevicePlugEvent);
                eventWatcherPlug.Start();
            }
            else
            {
                // Configuration to detect unplug
                WqlEventQuery queryUnplug;
                queryUnplug = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA '" + WMIclasse + "'");
                if (eventWatcherUnPlug != null) eventWatcherUnPlug.EventArrived -= new EventArrivedEventHandler(DeviceUnplugEvent);
                eventWatcherUnPlug = new ManagementEventWatcher(queryUnplug);
                eventWatcherUnPlug.EventArrived += new
                        EventArrivedEventHandler(DeviceUnplugEvent);
                eventWatcherUnPlug.Start();
            }

        }
        /// <summary>
        /// Stops each watcher before detaching and disposing it, then clears both fields, so a
        /// second Close does nothing. Nothing here restarts watching on this instance.
        /// </summary>
        public void Close()
        {
            if (eventWatcherUnPlug != null)
            {
                eventWatcherUnPlug.Stop();
                eventWatcherUnPlug.EventArrived -= new EventArrivedEventHandler(DeviceUnplugEvent);
                eventWatcherUnPlug.Dispose();
            }
            if (eventWatcherPlug != null)
            {
                eventWatcherPlug.Stop();
                eventWatcherPlug.EventArrived -= new EventArrivedEventHandler(DevicePlugEvent);
                eventWatcherPlug.Dispose();
            }
            eventWatcherPlug = null;
            eventWatcherUnPlug = null;

        }
        
    }
}
