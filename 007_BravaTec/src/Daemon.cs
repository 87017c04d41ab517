/*
 * Runs the background side of the program. At start it trims the history and event-log tables and
 * opens the shared memory used to talk to the UI side. It then hooks the history classes' static
 * notices and USB plug events, and, if the license check passes, starts one OtoWatcher per
 * configuration. Running watchers sit in the watchers table keyed by configuration id, while
 * _configurations keeps the configuration set last applied, which startOrRestartDaemons compares
 * against to decide what to restart. Every watcher or history notice passes through
 * displayInfoWatcher, which logs it per configuration and may show a tray balloon and raise
 * ErrorHandler.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Forms;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using EvreZa;


using ObdeDex;
using ElraRel;
using PelteVik;


namespace BravaTec
{
    public class Daemon : System.Timers.Timer, IManageUIShareMemoryDaemon
    {
        private ConfigurationDBV2 configurationDB = new ConfigurationDBV2();
        /// <summary>
        /// Maps configuration id to its OtoWatcher; an id stays here from startConfiguration until
        /// a stop, even when the watcher itself declined to watch because its status or folder did
        /// not allow it.
        /// </summary>
        private Hashtable watchers = new Hashtable();
        /// <summary>
        /// Configuration set, keyed by id, last handed to startOrRestartDaemons; fresh database
        /// reads are compared with it to find added, changed and removed configurations.
        /// </summary>
        private Hashtable _configurations = new Hashtable();
        private Systray systray;
        private ManageShareMemory manageShareMemory;
        public delegate void ErrorEventHandler(object sender, string e);
        public event ErrorEventHandler ErrorHandler;
        /// <summary>
        /// Key of the last notified message; the same key arriving next is neither shown nor raised
        /// again.
        /// </summary>
        private string previousMessageInformation = "";

        private DetectDrive detectDrive;

        private UserPref userPref = new UserPref(ManageUILicense.shortProductName);

        public Daemon()
        {
            Debug.WriteLine("Create simple instance Daemon()");
        }
        public Daemon(double interval)
            : base(interval)
        {
        }

      

        #region EVENTS
        /// <summary>
        /// Besides the error keys from displayInfoWatcher, this also carries plain status words
        /// such as "suspend" or "startOrRestartDaemons" to ErrorHandler subscribers.
        /// </summary>
        protected virtual void OnErrorHandler(string e)
        {
            if(this.ErrorHandler != null)
                this.ErrorHandler(this, e);
        }
        #endregion



        /// <summary>
        /// Handles every InfoWatcher notice, both from OtoWatcher instances and from the static
        /// ListHistory, SaveHistory and ApplyHistory events; the lock serialises notices arriving
        /// on different threads and guards previousMessageInformation.
        /// </summary>
        private void displayInfoWatcher(object sender, InfoWatcher e)
        {
            lock (this)
            {
            Eventlog eventlog = new Eventlog();
            eventlog.date = System.DateTime.Now;
            eventlog.error = e.message;
            eventlog.file = e.oldfile + " " + e.file;
            eventlog.type = (int)e.type;
            eventlog.action = e.action;
            string id_configuration = "";
            // Senders implementing IDconfiguration give the id directly; OtoWatcher derives only
            // from FileSystemWatcher, so its cast throws and the catch reads the id from the
            // watcher's configuration instead.
            try
            {
                IDconfiguration sender_id_configuration = (IDconfiguration)sender;
                id_configuration = sender_id_configuration.getId();
            }
            catch (System.Exception)
            {
                OtoWatcher sender_otowatcher = (OtoWatcher)sender;
                id_configuration = sender_otowatcher._configuration.id;

            }
          
            eventlog.id_configuration = id_configuration;


            // Each configuration has its own event-log store, so the entry is written under the id
            // just resolved.
            EventlogDB db = new EventlogDB(id_configuration);
            db.add(eventlog);

            string message = eventlog.date + " " + eventlog.type + " " + eventlog.error+" "+eventlog.file+"\n";
            Debug.WriteLine("");
            Debug.WriteLine("displayInfoWatcher():");
            Debug.WriteLine("");

            Debug.WriteLine("MESSAGE:" + message);
            Debug.WriteLine("");
            Debug.WriteLine("");
            Debug.WriteLine("");


            // Deduplication key made of configuration id, numeric type, the MESSAGE_ERROR_16 bit
            // on its own and the message text; two notices differing only in file name produce the
            // same key.
            string newInformation = eventlog.id_configuration + " " + eventlog.type + " " + (e.type & Messagetype.MESSAGE_ERROR_16) +" "+ eventlog.error;

            if (previousMessageInformation.CompareTo(newInformation) != 0)
            {

                // Notified only when the type has all bits of MESSAGE_ERROR_32 or all bits of
                // MESSAGE_ERROR_64 set; any other notice is logged to the database but leaves
                // previousMessageInformation unchanged.
                if ( (e.type & (Messagetype.MESSAGE_ERROR_32 | Messagetype.MESSAGE_ERROR_16)) == (Messagetype.MESSAGE_ERROR_32 | Messagetype.MESSAGE_ERROR_16)
                          || (e.type & Messagetype.MESSAGE_ERROR_64) == Messagetype.MESSAGE_ERROR_64
                                || (e.type & Messagetype.MESSAGE_ERROR_32) == Messagetype.MESSAGE_ERROR_32
                   )
                {
                    // Shown unless the user preference NotificationSystray is off, with true as
                    // the default; the balloon runs on its own thread so this locked handler does
                    // not wait for the tray.
                    if (userPref.getValue("NotificationSystray", true))
                    {
                        SendBallon sendBallon = new SendBallon();
                        sendBallon.systray = this.systray;
                        sendBallon.Message = eventlog.error;
                        Thread thread = new Thread(new ThreadStart(sendBallon.send));
                        thread.Start();


                    }

                    
                    // Stored even when the balloon is disabled, so ErrorHandler also receives a
                    // given key only once in a row.
                    previousMessageInformation = newInformation;
                    OnErrorHandler(newInformation);
                }

            }

            }
        }

        /// <summary>
        /// Visits every configuration in the database: histories go through purgeHistories, then
        /// event-log rows from 11 days ago or earlier are deleted, but only once that configuration
        /// holds more than 200 rows.
        /// </summary>
        private void purgeDatabase()
        {

            Hashtable configurations = configurationDB.getConfigurations();
            foreach (string key in configurations.Keys)
            {
                ConfigurationV2 c = (ConfigurationV2)configurations[key];
                // History Table
                purgeHistories(c.id);

              
                // Eventlog Table
                PelteVik.EventlogDB eventlogDB = new EventlogDB(c.id);
                int count = eventlogDB.selectCount("");
                Debug.WriteLine(this + " selectCount:" + count);
                if (count > 200)
                {
                    DateTime dateplus = DateTime.Now;
                    DateTime dateminus = dateplus.AddDays(-11);

                    // The "u" pattern gives year-month-day hour:minute:second followed by Z; the Z
                    // is stripped and the local time from DateTime.Now is used without any
                    // conversion to UTC.
                    string date_format = String.Format("{0:u}", dateminus);
                    date_format = date_format.Replace("Z", "");
                    Debug.WriteLine("date_format:" + date_format);
                    eventlogDB.deleteEvenlogs("where date <= '" + date_format + "'");
                    Debug.WriteLine(this + "  deleteEventlog where date <= '" + date_format + "'");
                }
                Debug.WriteLine("");
            }
        }

        /// <summary>
        /// Two passes over one configuration's history: keep only the newest 1000 rows whose action
        /// is 'done', then delete 'error' and 'no_valid' rows by age until 500 or fewer remain;
        /// vacuum runs at the end of either path.
        /// </summary>
        private void purgeHistories(String id_configuration)
        {
            Debug.WriteLine(this + " PURGE BASE ==============================");
            HistoryDB historyDB = new HistoryDB(id_configuration);

            // action = done => Delete all but last 1000
            Debug.WriteLine("");
            int max = 1000;
            List<History> histories = historyDB.getHistories("where action = 'done' order by date ASC");
            List<int> ids = new List<int>();
            if (histories.Count > max)
            {
                foreach (History h in histories)
                {
                    // Rows come oldest first, so ids collects the oldest until what is left equals
                    // max; for example 1250 done rows give 250 ids, leaving the newest 1000.
                    if (ids.Count + max >= histories.Count) break;
                    ids.Add(h.id);
                }
                string where = "where id in (" + String.Join(",", ids) + ")";
                Debug.WriteLine(this + "  historyDB.deleteHistories( " + where + ")");

                // A failed delete is reported through ErrorHandler, and the age-based pass below
                // still runs.
                bool bOk = historyDB.deleteHistories(where, ids.Count);
                if (!bOk)
                {
                    OnErrorHandler(historyDB.getLastErrors());
                }


            }

            // action != done => More than Max days ago delete
            List<int> days = new List<int>();
            // Cut-offs tighten from 30 to 15 to 3 days, and each is applied only while more than
            // 500 error or no_valid rows remain.
            days.Add(30);
            days.Add(15);
            days.Add(3);

            foreach (int day in days)
            {
                int c = historyDB.selectCount("where (action = 'error' or action = 'no_valid')");
                Debug.WriteLine(this + " SelectCount( where (action = 'error' or action = 'no_valid') " + c + " (day" + day + ")");
                // Example: 700 rows, the 30-day delete leaves 450, so the 15-day round sees 450,
                // vacuums and returns; rows younger than 3 days are never deleted here, so the
                // count can stay above 500.
                if (c > 500)
                {
                    DateTime dateplus = DateTime.Now;
                    DateTime dateminus = dateplus.AddDays(day * -1);



                    string date_format = String.Format("{0:u}", dateminus);
                    date_format = date_format.Replace("Z", "");
                    Debug.WriteLine(this + "  deleteHistories date <= '" + date_format + "' and (action = 'error' or action = 'no_valid')");
                    historyDB.deleteHistories("where date <= '" + date_format + "' and (action = 'error' or action = 'no_valid')");

                }
                else
                {
                    historyDB.vacuum();
                    return;
                }
            }
            historyDB.vacuum();

        }





        /// <summary>
        /// Stops and forgets a registered watcher and tells the UI side through shared memory; the
        /// watcher's own stop runs before InfoHandler is detached, so its stop notice still reaches
        /// displayInfoWatcher.
        /// </summary>
        private void stopConfiguration(ConfigurationV2 configuration)
        {
            string id = configuration.id;

            // Recognize watcher?
            if (watchers.ContainsKey(id))
            {
                Debug.WriteLine("Stop watcher (already started):" + configuration.name);
                OtoWatcher otowatcher = (OtoWatcher)watchers[id];
                otowatcher.stopConfiguration();
                otowatcher.InfoHandler -= displayInfoWatcher;
                watchers.Remove(id);
                manageShareMemory.sentEventActionToOtoCopy(configuration.id, "stopConfiguration", -1);

            }
            else
            {
                Debug.WriteLine("Do not start Watcher:" + configuration.name);

            }




        }

        /// <summary>
        /// Any watcher already registered for the id is replaced, because Hashtable.Add below
        /// throws on a duplicate key; the new OtoWatcher is registered whether or not it actually
        /// begins watching.
        /// </summary>
        private void startConfiguration(ConfigurationV2 configuration)
        {
            string id = configuration.id;

            // Already started?
            if (watchers.ContainsKey(id))
            {
                Debug.WriteLine("Re-Start Watcher:" + configuration.name);
                OtoWatcher otowatcher = (OtoWatcher)watchers[id];
                otowatcher.stopConfiguration();
                otowatcher.InfoHandler -= displayInfoWatcher;
                watchers.Remove(id);
                // The UI side receives "startConfiguration" only when an existing watcher is
                // replaced, not on a first start.
                manageShareMemory.sentEventActionToOtoCopy(configuration.id, "startConfiguration", -1);



            }

            Debug.WriteLine("Start Watcher:" + configuration.name);
            OtoWatcher otowatcher_new = new OtoWatcher(configuration);
            // The handler is attached before startConfiguration, so the start notice raised inside
            // it is logged and shown.
            otowatcher_new.InfoHandler += displayInfoWatcher;
            otowatcher_new.startConfiguration();
            watchers.Add(id, otowatcher_new);

        }


        private void startOrRestartConfiguration(ConfigurationV2 configuration)
        {
            string id = configuration.id;


            // Status 1 means active and leads to a (re)start; any other value stops the watcher if
            // one is registered.
            if (configuration.status != 1)
            {
                stopConfiguration(configuration);
            }
            else
            {
                startConfiguration(configuration);
            }
        }

        /// <summary>
        /// Reconciles watchers with a full configuration set: ids not in the stored set, or whose
        /// leadToRestart reports a change against the stored copy, go to
        /// startOrRestartConfiguration, and unchanged ones keep their watcher. The lock also keeps
        /// suspendDaemon and TryToPlugAndRestart out meanwhile.
        /// </summary>
        private void startOrRestartDaemons(Hashtable new_configurations)
        {
            lock (this)
            {
                OnErrorHandler("startOrRestartDaemons");
                

                // Start or Restart a new configurations
                foreach (string key in new_configurations.Keys)
                {
                    ConfigurationV2 configuration = (ConfigurationV2)new_configurations[key];
                    Debug.WriteLine("CHECK:" + configuration.folder_to_save + " " + configuration.id);
                    if (this._configurations.ContainsKey(key))
                    {

                        Debug.WriteLine("COMPARE: " + configuration.leadToRestart((ConfigurationV2)_configurations[key]) + " " + configuration.id);
                    }

                    if (!this._configurations.ContainsKey(key)
                        || configuration.leadToRestart((ConfigurationV2)_configurations[key]))
                    {

                        Debug.WriteLine("        startOrRestartConfiguration " + configuration.id + " " + key);
                        this.startOrRestartConfiguration(configuration);
                    }
                    else
                    {
                        Debug.WriteLine("No change for:" + configuration.name);

                    }
                }
                Debug.WriteLine("--");

                // Stop removed configurations
                // List to remove
                List<string> to_remove_watcher = new List<string>();
                foreach (string key in watchers.Keys)
                {
                    Debug.WriteLine("CHECK WATCHER:" + key);
                    if (!new_configurations.ContainsKey(key))
                    {
                        Debug.WriteLine("Stop removed Watcher:" + key);
                        OtoWatcher otowatcher = (OtoWatcher)watchers[key];
                        // Unlike stopConfiguration, no shared-memory event is sent for watchers
                        // removed this way.
                        otowatcher.stopConfiguration();
                        otowatcher.InfoHandler -= displayInfoWatcher;
                        to_remove_watcher.Add(key);
                    }
                }
                foreach (string id in to_remove_watcher)
                {
                    Debug.WriteLine("REMOVE WATCHER:" + id);
                    watchers.Remove(id);
                }



                // The new set becomes the baseline for the next comparison, including
                // configurations whose watcher was stopped or never started.
                this._configurations = new_configurations;

            }


        }

        /// <summary>
        /// Suspends the ApplyHistory of every configuration in the database; configurations without
        /// a registered ApplyHistory are skipped.
        /// </summary>
        public void suspendDaemon()
        {
            lock (this)
            {
                OnErrorHandler("suspend");
                Hashtable configurations = this.configurationDB.getConfigurations();

                foreach (string key in configurations.Keys)
                {
                    ConfigurationV2 configuration = (ConfigurationV2)configurations[key];
                    ApplyHistory applyHistory = ApplyHistory.get(configuration.id);
                    if (applyHistory != null)
                    {
                        applyHistory.Suspend();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on its own thread for each plug or unplug event. The five-second wait happens while
        /// holding the lock, so overlapping events are handled one after another. Only active
        /// configurations (status 1) with a registered ApplyHistory get connectVolume.
        /// </summary>
        public void TryToPlugAndRestart()
        {
            lock (this)
            {

                OnErrorHandler("TryToPlugAndRestart");
                Thread.Sleep(5000);
                Hashtable configurations = this.configurationDB.getConfigurations();

                foreach (string key in configurations.Keys)
                {
                    ConfigurationV2 configuration = (ConfigurationV2)configurations[key];
                    ApplyHistory applyHistory = ApplyHistory.get(configuration.id);
                    if (applyHistory != null && (configuration.status == 1))
                    {
                        Debug.WriteLine("PLUG TRY TO CONNECT:" + configuration.folder_to_save + " " + configuration.id);
                        applyHistory.connectVolume();

                    }
                }
            }
        }




        /// <summary>
        /// Plug and unplug both start the same reconnect attempt on a new thread, so DetectDrive's
        /// callback returns without sitting through the five-second wait.
        /// </summary>
        public void PlugEvent(object sender, Object instance)
        {
            Debug.WriteLine("USB                     PLUGGGED ");
            Thread PlugThread = new Thread(TryToPlugAndRestart);
            PlugThread.Start();
        }

        public void UnPlugEvent(object sender, Object instance)
        {
            Debug.WriteLine("USB                     UNPLUGGGED");

            Thread UnPlugThread = new Thread(TryToPlugAndRestart);
            UnPlugThread.Start();
        }

        /// <summary>
        /// Only valid after start, which creates both detectDrive and systray.
        /// </summary>
        public void DisposeDaemon()
        {
            detectDrive.Close();
            systray.Dispose();
        }

        public void start()
        {

            // Purging happens before any watcher starts writing history.
            this.purgeDatabase();

            // ENTRY POINT for configuration
            Hashtable configurations = configurationDB.getConfigurations();

            // SHARE MEMORY STATUS FILE -> Daemon know if UI is running
            manageShareMemory = new ManageShareMemory(configurations, this);
            // Created before any watcher starts and before the refresh methods below are used,
            // since both send events through manageShareMemory.
            manageShareMemory.createForDaemon();

            // listener for every appear message => show process baloon on systraay
            ListHistory.InfoWatcher += new ListHistory.ListHistoryEventHandler(displayInfoWatcher);
            SaveHistory.InfoWatcher += new SaveHistory.SaveHistoryEventHandler(displayInfoWatcher);
            ApplyHistory.InfoWatcher += new ApplyHistory.ApplyHistoryEventHandler(displayInfoWatcher);

            // Notices raised before this assignment find no tray, and their balloons are skipped.
            systray = new Systray(this);

            // Watches USB hub arrival and removal so volume connections can be retried.
            detectDrive = new DetectDrive("Win32_USBHub");
            detectDrive.PlugEvent += PlugEvent;
            detectDrive.UnPlugEvent += UnPlugEvent;
            

            ManageUILicense manageUILicense = new ManageUILicense();
            UICommon.licenseInstall(manageUILicense);
            bool b = manageUILicense.licenseStatus();
            // Without a valid license no watcher starts and _configurations stays empty, so a
            // later restart_configurations treats every configuration as new.
            if (b)
            {
                // Start Daemon
                this.startOrRestartDaemons(configurations);
                
            }
            else
            {
                Debug.WriteLine("DON'T START");

            }

        }

        /* *************** REFRESH methods ********************** */
        public void new_configuration(string id)
        {
            // Starts a watcher for a configuration just added to the database and opens its shared
            // memory; startConfiguration runs whatever the status, and OtoWatcher only watches
            // when status is 1. An id already in _configurations keeps its stored copy.
            ConfigurationV2 configuration = configurationDB.getConfiguration(id);
            if (configuration != null)
            {
                manageShareMemory.createForDaemonWithEvent(configuration);
                this.startConfiguration(configuration);
                if(! this._configurations.ContainsKey(id))
                {
                    Debug.WriteLine("ADD TO : _configurations");
                    this._configurations[id] = configuration;
                }

            }
            else
            {
                Debug.WriteLine("INCOHERENCE: la configuration n'existe pas ou plus");

            }
        }

        public void delete_configuration(string id)
        {
            // Reads the in-memory set rather than the database, so a configuration whose row is
            // already gone is still found; an unknown id gives null from the Hashtable indexer and
            // nothing happens.
            ConfigurationV2 configuration = (ConfigurationV2)this._configurations[id];
            if (configuration != null)
            {
                this.stopConfiguration(configuration);

                if(this._configurations.ContainsKey(id))
                {
                    this._configurations.Remove(id);
                }

            }

        }

        public void modify_configuration(string id)
        {
            // Always stops the current watcher first, then startOrRestartConfiguration starts a
            // fresh one only when status is 1; _configurations is left as it was.
            ConfigurationV2 configuration = configurationDB.getConfiguration(id);
            if (configuration != null)
            {
                this.stopConfiguration(configuration);

                this.startOrRestartConfiguration(configuration);

            }
        }

        public void start_ApplyHistory(string id)
        {
            // Starts applying only when the configuration is still in the database and its
            // ApplyHistory is registered.
            ConfigurationV2 configuration = configurationDB.getConfiguration(id);
            if (configuration != null)
            {
                ApplyHistory applyHistory = ApplyHistory.get(id);
                if (applyHistory != null)
                {
                    applyHistory.Start();
                }

            }
        }



        public void reinit_otocopy()
        {
            
            Debug.WriteLine("reinit_otocopy()");
            // Calls deleleAll on the configuration store, then restart_configurations reconciles
            // watchers with whatever the store now returns, and only after that is the UI side
            // told the reinit is done.
            bool b = configurationDB.deleleAll();
            Debug.WriteLine("b = " + b);
            Debug.WriteLine("restart_configurations()");
            restart_configurations();
            Debug.WriteLine("manageShareMemory.reinit_otocopyDone()");
            manageShareMemory.reinit_otocopyDone();


        }

        public void restart_configurations()
        {
            // Full resync from the database: opens shared memory for ids not yet known, stops
            // watchers of ids no longer stored, then startOrRestartDaemons restarts changed ones
            // and replaces the stored set; only that final step runs under the lock.
            Hashtable configurations = configurationDB.getConfigurations();
            // Create new memory for new configuration
            foreach (string key in configurations.Keys)
            {
                if (! this._configurations.ContainsKey(key))
                {
                    ConfigurationV2 configuration = (ConfigurationV2)configurations[key];
                    manageShareMemory.createForDaemonWithEvent(configuration);
                    Debug.WriteLine("Create Share memory " + configuration.folder_to_save);
                }

            }
            // Stop configuration removed
            foreach (string key in this._configurations.Keys)
            {
                if (!configurations.ContainsKey(key))
                {
                    ConfigurationV2 configuration = (ConfigurationV2)this._configurations[key];
                    Debug.WriteLine("Stop configuration " + configuration.folder_to_save);
                    this.stopConfiguration(configuration);
                }
            }


            Debug.WriteLine("Launch restart");
            this.startOrRestartDaemons(configurations);
            
        }




        /// <summary>
        /// Carries one message to the tray from a worker thread; the date built in send is only
        /// written to debug output.
        /// </summary>
        private class SendBallon
        {

            public string Message { get; set; }
            public Systray systray { set; get; }

             public void send()
            {
                lock (this)
                {
                    Debug.WriteLine("BALLOON");

                    DateTime date = System.DateTime.Now.AddSeconds(-30);

                    string date_format = String.Format("{0:u}", date);
                    date_format = date_format.Replace("Z", "");
                    Debug.WriteLine("date_format:" + date_format);

                    // The systray captured when the balloon was created may still be null if start
                    // had not yet created it; the message is then dropped.
                    if (systray != null)
                    {
                        Debug.WriteLine("BALLOON"+this.Message);

                        // Show a baloon message
                        Systray.Balloon balloon = new Systray.Balloon();
                        balloon.Text = this.Message;
                        balloon.Title = "Information";
                        balloon.laps = 4000;
                        balloon.Visible = true;
                        systray.ManageBalloon(balloon);
                    }


                }
            }
        }

      

    }
}
