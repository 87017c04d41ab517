/*
 * Watches one configuration's folder and turns each create, change, delete and rename into a
 * History record, queued on that configuration's ListHistory when the list's eligibility check
 * accepts it. startConfiguration sets the path and subfolder flag, registers the instance in a
 * static table keyed by configuration id, creates the ListHistory, SaveHistory and ApplyHistory
 * for the configuration and links their events, then enables raising. stopConfiguration undoes
 * this for the instance registered under the id. Start, stop and error notices go out through
 * InfoHandler as InfoWatcher objects.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;

using EvreZa;
using ObdeDex;
using PelteVik;

namespace BravaTec
{
      


    public class OtoWatcher : FileSystemWatcher
    {
        /// <summary>
        /// At most one watcher per configuration id across all instances; startConfiguration
        /// replaces an existing entry and stopConfiguration removes it.
        /// </summary>
        private static Hashtable watchers = new Hashtable();
        /// <summary>
        /// Full paths whose change and delete events are skipped; only key presence matters, the
        /// stored value is never read.
        /// </summary>
        private Hashtable ignoreFiles = new Hashtable();
        public ConfigurationV2 _configuration;
        public bool isStarted = false;
        public string id = "";
        /// <summary>
        /// Counts instances created; call holds this instance's number to tell instances apart in
        /// debug output.
        /// </summary>
        public static int ncall = 0;
        public int call = 0;
        public string folder_to_copy = "";

        /// <summary>
        /// True while overflow reports are muted; set at start and after each reported overflow,
        /// and cleared by resetIsWaiting when timerOnException fires.
        /// </summary>
        private bool isWaiting = false;



        public event InfoEventHandler InfoHandler;


        public delegate void InfoEventHandler(object sender, InfoWatcher e);

        /// <summary>
        /// Ten-second timer (interval in milliseconds) that ends the overflow mute window.
        /// </summary>
        private System.Timers.Timer timerOnException = new System.Timers.Timer(10000);


        public OtoWatcher(ConfigurationV2 configuration)
        {
            this.call = ++ncall;
            _configuration = configuration;
        }
        #region EVENTS
        protected virtual void OnInfoHandler(InfoWatcher e)
        {

            if (this.InfoHandler != null)
                this.InfoHandler(this, e);


        }


        #endregion

        /// <summary>
        /// Returns the registered watcher for an id, or null when none is registered.
        /// </summary>
        public static OtoWatcher getOtoWatcher(string id)
        {
            if(watchers.ContainsKey(id))
            {
                return (OtoWatcher)watchers[id];
            }
            return null;

        }
        public void addIgnoredFile(string s)
        {
            lock (this)
            {
                if (!this.ignoreFiles.Contains(s))
                    this.ignoreFiles.Add(s, true);
            }
        }
        public void removeIgnoredFile(string s)
        {
            lock (this)
            {
                if (this.ignoreFiles.Contains(s))
                    this.ignoreFiles.Remove(s);
            }
        }






        /// <summary>
        /// Shared by change, create and delete events: ignored full paths are skipped; otherwise a
        /// History is built with the given action, the event's change type and the current time,
        /// then queued on the configuration's ListHistory if eligible.
        /// </summary>
        private void OnChangedAction(string action, object sender, FileSystemEventArgs e)
        {
            if (ignoreFiles.Contains(e.FullPath.ToString()))
            {
                Debug.WriteLine(this + " (" + call + ") IGNORED CHANGE ON " + action + " " + e.FullPath.ToString());
                
            }
            else
            {
                OtoWatcher watcher = (OtoWatcher)sender;

                EvreZa.History history = new EvreZa.History();
                history.action = action;
                history.changetype = e.ChangeType.ToString();
                history.date = System.DateTime.Now;
                history.id_configuration = watcher._configuration.id;
                history.user = "";
                history.ffiletype = EvreZa.FTYPE.FILE;
                history.filename = e.FullPath.ToString();
                Debug.WriteLine(this + " (" + call + ") DETECT CHANGE ON " + action + " " + history.filename);
                ListHistory list = ListHistory.get(watcher._configuration.id);
                if (list.eligible.canBeListHistory(history))
                {
                    list.add(history);
                }



            }


        }
         private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            OnChangedAction("delete", sender,e);
        }
        /// <summary>
        /// Handles both Changed and Created, so either is recorded with action "copy"; the
        /// changetype field keeps them apart.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            OnChangedAction("copy", source,e);


            
        }
        /// <summary>
        /// Rename events are not checked against ignoreFiles; the record carries both the new and
        /// the old full path under action "rename".
        /// </summary>
        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            OtoWatcher watcher = (OtoWatcher)sender;
            Debug.WriteLine("m_Watcher.c.name=" + watcher._configuration.name + " >> " + e.FullPath + " (" + e.ChangeType + ") " + e.OldFullPath);
            HistoryDB historyDB = new HistoryDB(this._configuration.id);
            EvreZa.History history = new EvreZa.History();
            history.action = "rename";
            history.changetype = e.ChangeType.ToString();
            history.date = System.DateTime.Now;
            history.id_configuration = watcher._configuration.id;
            history.user = "";
            history.filename = e.FullPath;
            history.oldfilename = e.OldFullPath;
            Debug.WriteLine(this + " (" + call + ") DETECT RENAME ON " + history.filename);
            ListHistory list = ListHistory.get(watcher._configuration.id);
            if (list.eligible.canBeListHistory(history))
            {
                list.add(history);
            }


        }

        private void OnError(object sender, ErrorEventArgs e)
        {
            Debug.WriteLine("The FileSystemWatcher has detected an error (" + isWaiting + ")");
            // Buffer overflows are reported at most once per window. Any other watcher error ends
            // the watching: it is reported and the watcher no longer counts as started.
            if (e.GetException().GetType() == typeof(InternalBufferOverflowException))
            {
                // Locked because error events can arrive while resetIsWaiting runs on a timer
                // thread. Example, after the start window: an overflow at 0 s is reported and
                // starts the timer, one at 4 s is dropped, one at 12 s is reported again.
                lock (this)
                {
                    if (!isWaiting)
                    {
                        isWaiting = true;
                        timerOnException.Start();
                        Debug.WriteLine("The file system watcher experienced an internal buffer overflow: " + e.GetException().Message);
                        OtoWatcher watcher = (OtoWatcher)sender;
                        InfoWatcher info = new InfoWatcher();
                        info.type = ObdeDex.Messagetype.MESSAGE_ERROR_34;
         
                        // %1 in the resource text is replaced by the watched folder.
                        info.message = Properties.Resources.too_much_modification.Replace("%1", watcher._configuration.folder_to_save);
                        OnInfoHandler(info);

                        // The error time is also recorded in the configuration's statistics.
                        StatisticDB statisticDB = new StatisticDB(watcher._configuration.id);
                        statisticDB.updateErrorDate(watcher._configuration.id, DateTime.Now);

                        Debug.WriteLine("m_Watcher.c.name=" + watcher._configuration.name + " >> " + e.GetException().Message);

                    }
                }

            }
            else
            {
                InfoWatcher info = new InfoWatcher();
                info.type = ObdeDex.Messagetype.MESSAGE_ERROR_36;
                info.file = this._configuration.folder_to_save;
                info.message = e.GetException().Message;
                OnInfoHandler(info);
                this.isStarted = false;
            }

        }

      

        /// <summary>
        /// timerOnException has AutoReset off, so it fires once per start and only the next
        /// reported overflow starts it again.
        /// </summary>
        private void resetIsWaiting(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (this)
            {
                isWaiting = false;
            }
        }

        /// <summary>
        /// Watching begins only when status is 1 and folder_to_save exists; otherwise nothing is
        /// registered and isStarted is left unchanged. Because isWaiting starts true with the timer
        /// running, overflows during the first ten seconds are not reported.
        /// </summary>
        public void startConfiguration()
        {
            timerOnException.Elapsed += new System.Timers.ElapsedEventHandler(resetIsWaiting);
            timerOnException.Enabled = true;
            timerOnException.AutoReset = false;
            isWaiting = true;

            OtoWatcher m_watcher = this;
            if ((_configuration.status == 1) && System.IO.Directory.Exists(_configuration.folder_to_save))
            {
                Debug.WriteLine("Started: " + _configuration.folder_to_save);
                m_watcher.Path = _configuration.folder_to_save;

                m_watcher.Filter = "*.*";

                if (_configuration.recursif == 1)
                {
                    m_watcher.IncludeSubdirectories = true;
                }
                else
                {
                    m_watcher.IncludeSubdirectories = false;
                }
                m_watcher.id = _configuration.id;

                m_watcher.folder_to_copy = _configuration.folder_to_copy;
                m_watcher.Error += new ErrorEventHandler(OnError);

                Debug.WriteLine("startConfiguration()" + _configuration.id);
                // Hashtable.Add throws on a duplicate key, so an instance already registered for
                // the id is stopped first, which removes its entry.
                if (watchers.ContainsKey(_configuration.id))
                {
                    // Exception? Stop
                    ((OtoWatcher)watchers[_configuration.id]).stopConfiguration();
                }
                watchers.Add(_configuration.id, m_watcher);

                // ListHistory, SaveHistory and ApplyHistory are created on every start; ApplyDone
                // resets SaveHistory's running flag and Connected forwards plug state to the UI
                // side.
                ListHistory listhistory = new ListHistory(_configuration);


                SaveHistory saveHistory = new SaveHistory(_configuration);
                ApplyHistory applyHistory = new ApplyHistory(_configuration);
                applyHistory.Connected += applyHistory_Connected;
                applyHistory.ApplyDone += saveHistory.ResetSaveHistoryIsRunning;

                        m_watcher.Changed += new FileSystemEventHandler(OnChanged);
                        m_watcher.Created += new FileSystemEventHandler(OnChanged);
                        m_watcher.Deleted += new FileSystemEventHandler(OnDeleted);
                        m_watcher.Renamed += new RenamedEventHandler(OnRenamed);

                        // Raising is enabled only after every handler is attached, so no early
                        // event arrives without a handler.
                        m_watcher.EnableRaisingEvents = true;

                        applyHistory.try_connect_volume();
                        

                        InfoWatcher info = new InfoWatcher();
                        info.type = ObdeDex.Messagetype.MESSAGE_ERROR_36;
         
                        // %1 takes the configuration name and %2 the watched folder.
                        info.message = Properties.Resources.start_watcher.Replace("%1", m_watcher._configuration.name).Replace("%2", m_watcher._configuration.folder_to_save);
                        this.OnInfoHandler(info);
                        
                        this.isStarted = true;

            }
            else
            {
                Debug.WriteLine("Not started: " + _configuration.folder_to_save + " i:" + _configuration.status);
            }
        }

       

        /// <summary>
        /// Sends "Plugged" or "UnPlugged" for the configuration through a new ManageShareMemory
        /// instance.
        /// </summary>
        private void applyHistory_Connected(object sender, bool IsConnected)
        {
            ApplyHistory applyHistory = (ApplyHistory)sender;
            ManageShareMemory mem = new ManageShareMemory();
            if (IsConnected)
                mem.sentEventActionToOtoCopy(applyHistory._configuration.id, "Plugged", -1);
            else
                mem.sentEventActionToOtoCopy(applyHistory._configuration.id, "UnPlugged", -1);

        }

      
        /// <summary>
        /// Looks up the instance registered under this configuration's id, disables its events,
        /// detaches the handlers, stops SaveHistory, and stops ApplyHistory only when a SaveHistory
        /// exists. It then disposes and unregisters that instance and sends a stop notice;
        /// isStarted ends false either way.
        /// </summary>
        public void stopConfiguration()
        {

            OtoWatcher m_watcher = null;
            Debug.WriteLine("stopConfiguration()" + this._configuration.id);
            if(watchers.ContainsKey(this._configuration.id))
            {

                m_watcher = (OtoWatcher)watchers[_configuration.id];
                Debug.WriteLine("stopConfiguration()" + this._configuration.folder_to_copy);
                m_watcher.EnableRaisingEvents = false;
                m_watcher.Changed -= new FileSystemEventHandler(OnChanged);
                m_watcher.Created -= new FileSystemEventHandler(OnChanged);
                m_watcher.Deleted -= new FileSystemEventHandler(OnDeleted);
                m_watcher.Renamed -= new RenamedEventHandler(OnRenamed);
                if (SaveHistory.exist(m_watcher._configuration.id) )
                {
                    // Stop SaveHistory
                    SaveHistory s = SaveHistory.get(m_watcher._configuration.id);
                    s.StopConfiguration();

                    if (ApplyHistory.exist(m_watcher._configuration.id))
                    {
                        ApplyHistory a = ApplyHistory.get(m_watcher._configuration.id);

                        a.Stop(true); // Stop definitif
                        a.ApplyDone -= s.ResetSaveHistoryIsRunning;
                        a.Connected -= applyHistory_Connected;
                    }
                   

                }

                // Disposed before the notice is built; the message still reads the name and folder
                // from the disposed object's configuration.
                m_watcher.Dispose();
                watchers.Remove(_configuration.id);

                InfoWatcher info = new InfoWatcher();
                info.type = ObdeDex.Messagetype.MESSAGE_ERROR_36;
         
                info.message = Properties.Resources.stop_watcher.Replace("%1", m_watcher._configuration.name).Replace("%2", m_watcher._configuration.folder_to_save);
                this.OnInfoHandler(info);

            }
            else
            {
                Debug.WriteLine("Not started:"+_configuration.id);
            }
            this.isStarted = false;
        }



    }
}
