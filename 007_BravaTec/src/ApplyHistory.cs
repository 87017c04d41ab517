/*
 * Replays the pending history entries of one backup configuration onto the destination folder.
 * Each copy, delete or rename entry is applied on disk, then marked done, error or no_valid in the
 * history store. An entry whose path and action key was already handled earlier in the same pass
 * is deleted from the store instead. Start launches a worker running synchronizeFiles, which
 * repeats passes while entries stay pending; Pause, Resume, Suspend and Stop steer it through two
 * per-instance ManualResetEvents checked before and after each entry. When DirToCopy finds no
 * folder the run ends, and the 20-second timer of try_connect_volume can poll connect_volume to
 * restart it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ObdeDex;
using System.Timers;
using EvreZa;
using PelteVik;
using ElraRel;
using EvreZaRename;
using System.Diagnostics;
using System.Collections;
using System.Text.RegularExpressions;
using System.Threading;
using System.Linq;

namespace BravaTec
{
    /// <summary>
    /// Each instance puts itself in the static applyHistory table under its configuration id when
    /// constructed, so exist and get reach the most recently built instance for an id.
    /// </summary>
    public class ApplyHistory : ObdeDex.IDconfiguration
    {
        public delegate void ApplyHistoryEventHandler(object sender, InfoWatcher e);
        /// <summary>
        /// Static event: its handlers receive messages from every instance, with the raising
        /// instance passed as sender.
        /// </summary>
        public static event ApplyHistoryEventHandler InfoWatcher;
        public delegate void ApplyDoneEventHandler(object sender, String e);
        /// <summary>
        /// Raised from finishSynchronizeFiles when a pass ends with no pending entries left.
        /// </summary>
        public event ApplyDoneEventHandler ApplyDone;
        public delegate void ConnectEventHandler(object sender, Boolean e);
        /// <summary>
        /// Raised from connect_volume only when the found/not-found state flips, carrying the new
        /// state.
        /// </summary>
        public event ConnectEventHandler Connected;
        /// <summary>
        /// Versioned copies made during passes. RenameFiles clears the list only after its records
        /// are saved, so records from a failed save are carried into the next pass.
        /// </summary>
        private List<MAHistoRename> listFilesToRename = new List<MAHistoRename>();
        private List<History> historyList;
        /// <summary>
        /// Set to true before each entry in synchronizeFiles, so the per-entry path traces are
        /// written there regardless of this initial value.
        /// </summary>
        private Boolean debugPath = false;
        /// <summary>
        /// Starts true so the first pass that cannot find the folder raises a warning. Later
        /// failing passes stay silent until a pass finds the folder again.
        /// </summary>
        private Boolean isConnected = true;
        /// <summary>
        /// Greedy match that removes everything up to the last colon, e.g. "C:\Docs\a.txt" becomes
        /// "\Docs\a.txt".
        /// </summary>
        private Regex regex_drive = new Regex("^.+:");
        private Regex regex_splash = new Regex(@"(?<!^)\\+");
        /// <summary>
        /// Both events belong to this instance. Pausing, resuming or stopping one configuration
        /// leaves the others running.
        /// </summary>
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled, so a new worker runs until Pause resets it. Stop sets it again so a
        /// paused worker can wake and see the shutdown.
        /// </summary>
        private ManualResetEvent _pauseEvent = new ManualResetEvent(true);
        /// <summary>
        /// Worker running synchronizeFiles; Stop joins it.
        /// </summary>
        private System.Threading.Thread _thread;
        /// <summary>
        /// Reconnect poll timer created by try_connect_volume; null whenever no polling is set up.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Set true by Start0 before the worker is created and false when a run ends. isStarted
        /// reads it without taking the lock.
        /// </summary>
        private Boolean _isStarted = false;
        /// <summary>
        /// Instances by configuration id, shared by all threads and guarded by locking the table
        /// itself.
        /// </summary>
        private static Hashtable applyHistory = new Hashtable();
        /// <summary>
        /// Simulation switch shared by all instances: each eligible entry sleeps one second, and
        /// most disk changes are skipped while success is still reported.
        /// </summary>
        public static Boolean simule = false;
        /// <summary>
        /// ncall counts constructed instances; call keeps this instance's number for its thread
        /// names.
        /// </summary>
        public static int ncall = 0;
        public int call = 0;
        private HistoryDB historyDB;
        /// <summary>
        /// Last state passed to Connected. It starts false, so the first successful lookup raises
        /// the event.
        /// </summary>
        private Boolean _Connected = false;
        /// <summary>
        /// Decides per entry whether it may be applied. Built from the configuration, the
        /// dealHiddenFiles preference and maxDiffDate.
        /// </summary>
        public ObdeDex.Eligible eligible;
        /// <summary>
        /// Copy error text from the rename fallback, appended to the IOException message of a
        /// failed rename.
        /// </summary>
        private String errorCopy = "";

        /// <summary>
        /// Reads maxDiffDate and dealHiddenFiles from the user preferences and opens the history
        /// store for the configuration id. It then registers this instance under that id, replacing
        /// any earlier instance so that later lookups reach the newest one.
        /// </summary>
        public ApplyHistory(ConfigurationV2 configuration)
        {

            this._configuration = configuration;
            UserPref pref = new UserPref(ObdeDex.ManageUILicense.shortProductName);
            double maxDiffDate = Convert.ToDouble(pref.getValue("maxDiffDate", ObdeDex.ManageUILicense.MAX_DIFF_DATE_DEFAULT));
            this.eligible = new Eligible(this._configuration, pref.getValue("dealHiddenFiles", false), maxDiffDate);
            this.historyDB = new HistoryDB(this._configuration.id);
            ncall++;
            this.call = ncall;
            lock (applyHistory)
            {
                if (applyHistory.ContainsKey(_configuration.id))
                {
                    applyHistory.Remove(_configuration.id);
                }
                applyHistory.Add(configuration.id, this);
            }
        }

        protected virtual void OnConnected(Boolean e)
        {

            System.Diagnostics.Debug.WriteLine("Connected change");
            if (Connected != null)
            {

                Connected(this, e);
            }
        }

        /// <summary>
        /// Raises ApplyDone with the given text; the debug lines only trace whether a handler is
        /// attached.
        /// </summary>
        protected virtual void OnApplyDone(String e)
        {
            System.Diagnostics.Debug.WriteLine("OnApplyDone must be set");
            if (ApplyDone != null)
            {
                System.Diagnostics.Debug.WriteLine("OnApplyDone is set");
                ApplyDone(this, e);
            }
        }

        protected virtual void OnInfoWatcher(InfoWatcher e)
        {
            if (InfoWatcher != null)
            {

                InfoWatcher(this, e);
            }
        }

        /// <summary>
        /// Under the registry lock, tells whether an instance was constructed for this id.
        /// </summary>
        public static Boolean exist(String id)
        {
            lock (applyHistory)
            {
                return applyHistory.ContainsKey(id);
            }
        }

        /// <summary>
        /// Returns the registered instance, or null when the id is absent, since a Hashtable
        /// indexer yields null for a missing key.
        /// </summary>
        public static ApplyHistory get(String id)
        {
            lock (applyHistory)
            {
                return (ApplyHistory)applyHistory[id];
            }
        }
        /// <summary>
        /// The worker blocks at its next wait on the pause event, which comes before and after each
        /// history entry, so the entry in progress still finishes.
        /// </summary>
        public void Pause()
        {
            System.Diagnostics.Debug.WriteLine(this + "                 PAUSE");
            _pauseEvent.Reset();
        }

        /// <summary>
        /// Signals the pause event so a blocked worker continues.
        /// </summary>
        public void Resume()
        {
            System.Diagnostics.Debug.WriteLine(this + "                 RESUME");
            _pauseEvent.Set();
        }

        public Boolean isStarted()
        {
            return _isStarted;
        }
        /// <summary>
        /// Takes the instance lock, which synchronizeFiles holds for a whole run. A call from the
        /// worker re-enters the lock; a call from another thread waits until the run releases it.
        /// </summary>
        private void setIsStarted(Boolean value)
        {
            lock (this)
            {
                _isStarted = value;
            }
        }
        /// <summary>
        /// Without force, a started worker is only paused and keeps its thread. With force, or when
        /// nothing is started, the worker is shut down and the call blocks until its thread ends.
        /// </summary>
        public void Stop(Boolean force)
        {
            if (_isStarted && !force)
            {
                System.Diagnostics.Debug.WriteLine(" STOP THREAD STARTED....");

                _pauseEvent.Reset();
            }
            else
            {
                System.Diagnostics.Debug.WriteLine(this + "                 STOP");
                // Stops reconnect polling first so a timer tick cannot launch a new run during
                // shutdown.
                this.close_try_connect_volume();
                _shutdownEvent.Set();
                // Releases a paused worker so it can reach a shutdown check. Without this, a
                // worker waiting on the pause event would never end, and Join would wait forever.
                _pauseEvent.Set();
                if (_thread != null)
                {
                    // Returns once the worker has left synchronizeFiles, either at the top of a
                    // pass or after flushing its current entry.
                    _thread.Join();
                }
                System.Diagnostics.Debug.WriteLine(this + "             REALLY    STOPPED");
            }
        }
        /// <summary>
        /// If a run is already active, only resumes it. Otherwise it marks the instance started
        /// before creating the thread, clears any earlier shutdown signal, opens the pause gate and
        /// launches synchronizeFiles.
        /// </summary>
        public void Start0()
        {
            if (isStarted())
            {
                System.Diagnostics.Debug.WriteLine(" RESTART THREAD ApplyHistory ....");

                _pauseEvent.Set();
            }
            else
            {
                setIsStarted(true);
                // Without this reset, the signal left by an earlier Stop would make the new worker
                // quit at its first check.
                _shutdownEvent.Reset();
                _pauseEvent.Set();
                _thread = new System.Threading.Thread(synchronizeFiles);
                _thread.Name = "    ApplyHistory(c)" + call;
                _thread.Start();
            }
        }
        /// <summary>
        /// Runs Start0 on a short-lived thread so the caller returns at once, even when
        /// setIsStarted must wait for the instance lock.
        /// </summary>
        public void Start()
        {
            System.Threading.Thread thread = new Thread(Start0);
            thread.Name = "    ApplyHistory(m)" + call;
            thread.Start();

        }

        /// <summary>
        /// Strips the drive prefix through regex_drive; see the example there.
        /// </summary>
        private String cleanDrive(String folder)
        {
            return regex_drive.Replace(folder, "");
        }
        /// <summary>
        /// Builds the destination-relative path of an entry. When not_keep_path_to_save is 1 the
        /// source root is removed first, then any drive prefix. GetDirectoryName of folder plus
        /// "\aa" returns folder itself, e.g. "\Docs\a.txt" gives "\Docs\a.txt", so Path checks the
        /// string; if that throws, the drive-less string is returned as is.
        /// </summary>
        private String getLastFolder(String folder, String rootPath)
        {
            if (this._configuration.not_keep_path_to_save == 1)
                folder = SimpleCopy.ReplaceFirst(folder, rootPath, "");

            folder = regex_drive.Replace(folder, "");
            try
            {
                return System.IO.Path.GetDirectoryName(folder + @"\aa");
            }
            catch (Exception e)
            {

                System.Diagnostics.Debug.WriteLine("getLastFolder Execpeioton :" + e.Message);

            }

            return folder;
        }

        /// <summary>
        /// Ends a run by clearing the started flag, so a later Start0 creates a new worker.
        /// </summary>
        private void closeSynchronizeFiles()
        {
            this.setIsStarted(false);
        }


        /// <summary>
        /// Runs one lookup immediately. Because the sender is null, connect_volume leaves any poll
        /// timer running.
        /// </summary>
        public void connectVolume()
        {
            this.connect_volume(null, null);
        }
        /// <summary>
        /// Timer callback and direct lookup. When DirToCopy finds the folder, Connected fires on a
        /// false-to-true change; if no run is active, a start message is raised and Start launches
        /// a run. Only timer-driven calls stop polling first. When the folder is not found,
        /// Connected fires on a true-to-false change.
        /// </summary>
        private void connect_volume(object sender, ElapsedEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine(this
                                + " Try to find:" + this._configuration.folder_to_copy
                                + " Connected" + this._Connected);
            DirToCopy dirToCopy = new DirToCopy(this._configuration);
            string found_dircopy = dirToCopy.findPath();
            if (found_dircopy != null)
            {
                if (this._Connected == false)
                {
                    this._Connected = true;
                    this.OnConnected(this._Connected);
                }
                System.Diagnostics.Debug.WriteLine(this
                                    + " isStarted ?");

                if (this._isStarted == false)
                {
                    System.Diagnostics.Debug.WriteLine(this
                        + " found" + this._configuration.folder_to_copy);

                    if (sender != null)
                    {
                        this.close_try_connect_volume();
                    }

                    InfoWatcher e0 = new InfoWatcher();
                    e0.type = Messagetype.info;
                    // In the resource text, %1 becomes the configuration name and %2 its
                    // folder_to_save.
                    e0.message = BravaTec.Properties.Resources.start_watcher.Replace("%1", this._configuration.name).Replace("%2", this._configuration.folder_to_save);
                    this.OnInfoWatcher(e0);

                    this.Start();
                }
            }
            else
            {
                if (this._Connected == true)
                {
                    this._Connected = false;
                    this.OnConnected(this._Connected);
                }
            }

        }
        /// <summary>
        /// Disables the timer and detaches connect_volume before dropping the reference, so this
        /// timer sends no further polls to the instance.
        /// </summary>
        private void close_try_connect_volume()
        {
            if (timer != null)
            {
                System.Diagnostics.Debug.WriteLine(this + " close_try_connect_volume");
                timer.Enabled = false;
                timer.Elapsed -= new ElapsedEventHandler(this.connect_volume);
                timer = null;
            }
        }
        /// <summary>
        /// Polls connect_volume every 20 seconds (20 * 1000 ms), repeating through AutoReset until
        /// a lookup starts a run. An existing timer is reused, and each call adds connect_volume to
        /// its Elapsed handlers again.
        /// </summary>
        public void try_connect_volume()
        {

            if (this.timer == null)
            {
                this.timer = new System.Timers.Timer(20 * 1000);
            }
            this.timer.AutoReset = true;
            this.timer.Elapsed += new ElapsedEventHandler(this.connect_volume);
            this.timer.Enabled = true;
        }


        /// <summary>
        /// One-shot callback of the timer created in Suspend.
        /// </summary>
        private void resetIsStarted(object sender, ElapsedEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine(this + " resetIsStarted " + this._configuration.folder_to_copy);
            this.Resume();
        }
        /// <summary>
        /// Pauses now and resumes after 10 seconds through a one-shot timer. The timer is not kept,
        /// so it cannot be cancelled; it resumes the worker even if Pause was called again in the
        /// meantime.
        /// </summary>
        public void Suspend()
        {
            System.Diagnostics.Debug.WriteLine(this + " Suspend " + this._configuration.folder_to_copy);
            System.Timers.Timer aTimer = new System.Timers.Timer(10000);
            aTimer.AutoReset = false;
            aTimer.Elapsed += new ElapsedEventHandler(this.resetIsStarted);
            aTimer.Enabled = true;
            this.Pause();
        }

        /// <summary>
        /// Loads this configuration's entries still pending, i.e. whose action is not error, done
        /// or no_valid, in ascending id order. Single quotes in the id are doubled for the SQL
        /// literal.
        /// </summary>
        private void loadHistoryFromDB()
        {
            this.historyList = this.historyDB.getHistories(
                    "where action != 'error' and action != 'done' and action != 'no_valid' and id_configuration = '" + this._configuration.id.ToString().Replace("'", "''") + "'" +
                    " order by id asc");
        }
        /// <summary>
        /// Worker body. It holds the instance lock for the whole run, so runs of one instance never
        /// overlap. Each pass reloads pending entries, applies them one by one and flushes their
        /// statuses, and passes repeat while finishSynchronizeFiles reports entries still pending.
        /// The run ends on shutdown, on a folder that is not found, or when a pass leaves nothing
        /// pending; each of these return paths clears the started flag.
        /// </summary>
        private void synchronizeFiles()
        {
            lock (this)
            {
                // True while the last flush left entries pending.
                Boolean sense = true;
                while (sense)
                {
                    System.Diagnostics.Debug.WriteLine(this + "                 START   ApplyHistory        ===================");
                    // Reloaded every pass, so entries recorded while a pass ran are applied by the
                    // next one.
                    this.loadHistoryFromDB();

                    StatisticDB statisticDB = new StatisticDB(this._configuration.id);



                    // Shutdown check before any work. Nothing is flushed here, since nothing has
                    // been applied in this pass yet.
                    if (_shutdownEvent.WaitOne(0))
                    {
                        System.Diagnostics.Debug.WriteLine(this
                        + "           ABORT syncronization");
                        this.closeSynchronizeFiles();
                        return;
                    }


                    DirToCopy dirToCopy = new DirToCopy(this._configuration);


                    String path = dirToCopy.findPath();

                    System.Diagnostics.Debug.WriteLine("");
                    System.Diagnostics.Debug.WriteLine("   path=" + path);

                    if (path == null)
                    { //+ volume introuvable
                        // The warning is raised only on the change from found to not found,
                        // tracked by isConnected.
                        if (this.isConnected == true)
                        {
                            InfoWatcher e = new InfoWatcher();
                            e.type = Messagetype.warning;
                            e.action = "connect";
                            e.message = BravaTec.Properties.Resources.folder_not_found
                                                .Replace("%1", this._configuration.folder_to_copy)
                                                .Replace("%2", this._configuration.volume_name);
                            this.OnInfoWatcher(e);


                        }
                        this.isConnected = false;
                        // Records the pending count with the disconnected status. The run then
                        // ends, and a restart is left to callers such as the reconnect timer.
                        this.saveStatistic(this.historyList.Count, statisticDB, FSTATUS.date_disconnected);

                        this.closeSynchronizeFiles();
                        return;


                    }

                    this.isConnected = true;
                    // Publishes the pending count to the statistics and through shared memory
                    // before any entry is applied.
                    this.saveStatistic(this.historyList.Count, statisticDB, FSTATUS.to_apply);
                    ManageShareMemory manageShare = new ManageShareMemory();
                    manageShare.sentEventActionToOtoCopy(this._configuration.id, "configurationApplyHistoryStarted", this.historyList.Count);

                    // Replaces the configured folder with the located path on the configuration
                    // object, so the path building below uses it.
                    this._configuration.folder_to_copy = path;


                    System.Diagnostics.Debug.WriteLine(this + "                 START   synchronizeFiles  ===================");

                    // Drive-less source root, compared in getLastFolder against entry paths that
                    // are also drive-less.
                    String folderToSave = cleanDrive(this._configuration.folder_to_save.ToString());

                    DateTime now = DateTime.Now;
                    // version_extension is used as a custom DateTime format: with "HHmm" at 14:05
                    // the suffix is "1405". One timestamp serves every versioned copy of this
                    // pass.
                    String extensionFile = String.Format("{0:" + this._configuration.version_extension + "}", now);
                    System.Diagnostics.Debug.WriteLine("_configuration.version_number =" + this._configuration.version_number);
                    System.Diagnostics.Debug.WriteLine("extensionFile =" + extensionFile);

                    // Keys already handled in this pass, as path@type, with delete using path@1. A
                    // later entry with a key already seen is ignored and its id deleted.
                    Hashtable actions = new Hashtable();
                    int nbCopy = 0;
                    int nbDelete = 0;
                    int nbRename = 0;
                    int nbNoValid = 0;
                    // Final status per history id, written in one batch by FlushHistory.
                    Hashtable historiesToUpdate = new Hashtable();

                    List<String> deleteIDs = new List<String>();
                    SimpleCopy simpleCopy = new SimpleCopy();
                    OtoWatcher otoWatcher = OtoWatcher.getOtoWatcher(this._configuration.id);
                    int nb_error = 0;
                    // The 1970 date means no serious error yet. The first serious error of the
                    // pass replaces it and stores its time once through updateErrorDate.
                    DateTime lastError = new DateTime(1970, 1, 1);
                    System.Diagnostics.Debug.WriteLine("Error grave = " + lastError.Year);

                    // Sets how often progress is saved. Count / 50 is integer division: 230
                    // entries give 4 + 1 = 5. refresh_step = Round(2.5) + 1 = 3 under banker's
                    // rounding, so statistics are saved whenever remaining mod 5 is 3 (228, 223,
                    // ...). Under 50 entries the modulus is 1 and the remainder is never 1, so no
                    // intermediate save happens.
                    decimal lastindex_multipleof2 = decimal.Round(this.historyList.Count / 50) + 1;


                    decimal refresh_step = Math.Round(lastindex_multipleof2 / 2) + 1;

                    // Remaining-entry counter, decremented before each entry is applied and passed
                    // to finishSynchronizeFiles on shutdown.
                    int indiceHistory = this.historyList.Count;

                    // FileNames hands out entries through Get until it returns null, which ends
                    // the pass.
                    FileNames fileNames = new FileNames(this.historyList);
                    // Non-null seed so the loop body runs at least once.
                    History history = new History();
                    while (history != null)
                    {
                        history = fileNames.Get();
                        if (history != null)
                        {
                            if (Convert.ToDecimal(indiceHistory) % lastindex_multipleof2 == refresh_step)
                            {
                                this.saveStatistic(indiceHistory, statisticDB, FSTATUS.to_apply);

                            }
                            indiceHistory--;
                            // Pause gate before an entry is applied.
                            _pauseEvent.WaitOne(Timeout.Infinite);




                            // orgFolder and OldFolder are the drive-less current and previous
                            // paths; path_copy keeps the full source path used for copying.
                            String orgFolder = cleanDrive(history.filename);
                            String OldFolder = cleanDrive(history.oldfilename);
                            String path_copy = history.filename;
                            // Destination path: copy root plus the entry path with its drive
                            // prefix removed. Runs of backslashes after the first character
                            // collapse to one, so a network path keeps its leading "\\".
                            String nfDir = regex_splash.Replace(this._configuration.folder_to_copy + @"\" + getLastFolder(orgFolder, folderToSave), @"\");
                            // Same construction for the previous name of a rename. Example for
                            // nfDir with folder_to_copy "E:\Backup", filename "C:\Docs\a.txt" and
                            // not_keep_path_to_save 0: "E:\Backup\\Docs\a.txt" collapses to
                            // "E:\Backup\Docs\a.txt".
                            String nfDir_oldFile = regex_splash.Replace(this._configuration.folder_to_copy + @"\" + getLastFolder(OldFolder, folderToSave), @"\");

                            this.debugPath = true;
                            if (this.debugPath)
                            {

                                Debug.WriteLine(this + "           nba=" + orgFolder);
                            }
                            // Makes the dedup key relative to the source root, the same way
                            // getLastFolder does for nfDir.
                            if (this._configuration.not_keep_path_to_save == 1)
                            {
                                orgFolder = SimpleCopy.ReplaceFirst(orgFolder, folderToSave, "");
                                if (this.debugPath)
                                {

                                    Debug.WriteLine(this + "           nbb=" + orgFolder);
                                }
                            }
                            if (this.debugPath)
                            {
                                System.Diagnostics.Debug.WriteLine(" ======================== ");
                                System.Diagnostics.Debug.WriteLine("filename: " + history.filename);
                                System.Diagnostics.Debug.WriteLine("nf: " + orgFolder);
                                System.Diagnostics.Debug.WriteLine("of: " + OldFolder);
                                System.Diagnostics.Debug.WriteLine("newPath: " + path_copy);
                                System.Diagnostics.Debug.WriteLine("dirFile: " + nfDir);
                                System.Diagnostics.Debug.WriteLine("oldFile: " + nfDir_oldFile);
                            }

                            // Ineligible entries skip every action and are marked no_valid in the
                            // else branch.
                            if (this.eligible.canBeApplyHistory(history))
                            {

                                System.Diagnostics.Debug.WriteLine("canBeApply: true " + history.id + " " + history.action + " " + history.filename + " " + history.ffiletype);
                                // resultat records whether the action succeeded; ignore records
                                // that an action with the same key already ran in this pass.
                                Boolean resultat = false;
                                Boolean ignore = false;
                                // Simulation delay of one second per eligible entry.
                                if (ApplyHistory.simule)
                                {
                                    System.Threading.Thread.Sleep(1000);
                                }
                                if (history.action.CompareTo("copy") == 0)
                                {
                                    // Only the first copy of this path and type in the pass runs;
                                    // later ones fall through to ignore.
                                    if (!actions.ContainsKey(orgFolder + "@" + history.ffiletype))
                                    {
                                        actions.Remove(orgFolder + "@" + history.ffiletype);
                                        actions.Add(orgFolder + "@" + history.ffiletype, "copy");
                                        // A folder copy only ensures the destination directory
                                        // exists, and it does so even in simulation.
                                        if (history.ffiletype == FTYPE.FOLDER)
                                        {
                                            try
                                            {

                                                System.Diagnostics.Debug.WriteLine("Directory.copy:" + nfDir + " type:" + history.ffiletype);
                                                if (!Directory.Exists(nfDir))
                                                    Directory.CreateDirectory(nfDir);
                                                resultat = true;


                                            }
                                            catch (UnauthorizedAccessException e)
                                            {
                                                // Access denied counts as serious, so the first one
                                                // of the pass stamps the error date. IOExceptions
                                                // are reported as attention and other exceptions as
                                                // errors, without stamping. All three leave resultat
                                                // false, so the entry is marked error.
                                                InfoWatcher e3 = new InfoWatcher();
                                                e3.type = Messagetype.elementsCopyABORTED;
                                                e3.file = nfDir;
                                                e3.action = "copy";
                                                e3.message = e.Message;
                                                this.OnInfoWatcher(e3);
                                                nb_error++;
                                                if (lastError.Year == 1970)
                                                {
                                                    lastError = DateTime.Now;
                                                    System.Diagnostics.Debug.WriteLine("ERROR GRAVE = " + lastError.Year);
                                                    statisticDB.updateErrorDate(this._configuration.id, lastError);
                                                }
                                            }
                                            catch (IOException e)
                                            {
                                                InfoWatcher e3 = new InfoWatcher();
                                                e3.type = Messagetype.attention;
                                                e3.file = nfDir;
                                                e3.action = "copy";
                                                e3.message = e.Message;
                                                this.OnInfoWatcher(e3);
                                                nb_error++;


                                            }
                                            catch (Exception e)
                                            {
                                                InfoWatcher e3 = new InfoWatcher();
                                                e3.type = Messagetype.elementsCopyERROR;
                                                e3.file = nfDir;
                                                e3.action = "copy";
                                                e3.message = e.Message;
                                                this.OnInfoWatcher(e3);
                                                nb_error++;


                                            }
                                        }
                                        else if (history.ffiletype == FTYPE.FILE)
                                        {
                                            // The source path is registered as ignored with the
                                            // configuration's OtoWatcher for the duration of the
                                            // copy, and it is unregistered afterwards whatever the
                                            // result.
                                            if (otoWatcher != null)
                                            {
                                                otoWatcher.addIgnoredFile(history.filename);
                                            }
                                            // With versioning on, the file is copied under a name
                                            // derived from the destination and the pass timestamp,
                                            // and the pair is queued for RenameFiles to prune old
                                            // versions at the end of the pass.
                                            if (this._configuration.version_number > 0)
                                            {
                                                String nfDirRenamed = simpleCopy.getFileRenamed(nfDir, extensionFile);
                                                System.Diagnostics.Debug.WriteLine("B1 - copy:" + path_copy + " " + nfDirRenamed);
                                                if (ApplyHistory.simule)
                                                {
                                                    resultat = true;
                                                }
                                                else
                                                {
                                                    resultat = simpleCopy.CopyFile(path_copy, nfDirRenamed);
                                                }
                                                if (resultat)
                                                {
                                                    MAHistoRename historyRenamed = new MAHistoRename(nfDir, nfDirRenamed, now);
                                                    listFilesToRename.Add(historyRenamed);



                                                }
                                            }
                                            else
                                            {
                                                System.Diagnostics.Debug.WriteLine("A - copy:" + path_copy + " " + nfDir);
                                                if (ApplyHistory.simule)
                                                {
                                                    resultat = true;
                                                }
                                                else
                                                {
                                                    resultat = simpleCopy.CopyFile(path_copy, nfDir);
                                                }
                                            }
                                            // For a failed copy, reports the SimpleCopy error and
                                            // stamps the error date only for the first
                                            // DESTINATION_PATH or SOURCE_PATH failure of the pass.
                                            if (!resultat)
                                            {
                                                InfoWatcher e3 = new InfoWatcher();
                                                e3.type = Messagetype.elementsCopyABORTED;
                                                e3.file = path_copy;
                                                e3.message = simpleCopy.getLastError();
                                                e3.action = "copy";
                                                this.OnInfoWatcher(e3);
                                                nb_error++;
                                                if (lastError.Year == 1970 && ((simpleCopy.getLastTypeError() == SimpleCopy.ERRORTYPE.DESTINATION_PATH) || (simpleCopy.getLastTypeError() == SimpleCopy.ERRORTYPE.SOURCE_PATH)))
                                                {
                                                    lastError = DateTime.Now;
                                                    System.Diagnostics.Debug.WriteLine("ERROR GRAVE = " + lastError.Year);
                                                    statisticDB.updateErrorDate(this._configuration.id, lastError);
                                                }
                                            }
                                            else
                                            {
                                                nbCopy++;
                                            }
                                            if (otoWatcher != null)
                                            {
                                                otoWatcher.removeIgnoredFile(history.filename);
                                            }
                                        }
                                        else if (history.ffiletype == FTYPE.UNKNOWN)
                                        {
                                            // A copy of an UNKNOWN-type entry is reported and left
                                            // unsuccessful, so the entry is marked error.
                                            InfoWatcher e3 = new InfoWatcher();
                                            e3.type = Messagetype.elementsCopyABORTED;
                                            e3.file = path_copy;
                                            e3.message = "classified as type UNKNOWN";
                                            e3.action = "copy";
                                            this.OnInfoWatcher(e3);
                                            nb_error++;
                                        }
                                    }
                                    else
                                    {
                                        ignore = true;
                                    }
                                }
                                // Delete uses the fixed suffix "@1" whatever the entry type, so at
                                // most one delete per path runs in a pass.
                                if (history.action.CompareTo("delete") == 0)
                                {
                                    if (!actions.ContainsKey(orgFolder + "@1"))
                                    {
                                        actions.Remove(orgFolder + "@1");
                                        actions.Add(orgFolder + "@1", "delete");
                                        try
                                        {
                                            // Removes whatever exists at the destination, a file
                                            // or a whole directory tree. nbDelete and success are
                                            // counted even when nothing existed there, and in
                                            // simulation nothing is removed.
                                            if (File.Exists(nfDir) && !ApplyHistory.simule)
                                                File.Delete(nfDir);
                                            if (Directory.Exists(nfDir) && !ApplyHistory.simule)
                                                Directory.Delete(nfDir, true);
                                            nbDelete++;
                                            resultat = true;
                                        }
                                        catch (UnauthorizedAccessException e)
                                        {
                                            InfoWatcher e3 = new InfoWatcher();
                                            e3.type = Messagetype.elementsCopyABORTED;
                                            e3.file = nfDir;
                                            e3.action = "delete";
                                            e3.message = e.Message;
                                            this.OnInfoWatcher(e3);
                                            nb_error++;
                                            if (lastError.Year == 1970)
                                            {
                                                lastError = DateTime.Now;
                                                System.Diagnostics.Debug.WriteLine("ERROR GRAVE = " + lastError.Year);
                                                statisticDB.updateErrorDate(this._configuration.id, lastError);
                                            }
                                        }
                                        catch (IOException e)
                                        {
                                            InfoWatcher e3 = new InfoWatcher();
                                            e3.type = Messagetype.attention;
                                            e3.file = nfDir;
                                            e3.action = "delete";
                                            e3.message = e.Message;
                                            this.OnInfoWatcher(e3);
                                            nb_error++;


                                        }
                                        catch (Exception e)
                                        {
                                            InfoWatcher e3 = new InfoWatcher();
                                            e3.type = Messagetype.elementsCopyERROR;
                                            e3.file = nfDir;
                                            e3.action = "delete";
                                            e3.message = e.Message;
                                            this.OnInfoWatcher(e3);
                                            nb_error++;


                                        }
                                    }
                                    else
                                    {
                                        ignore = true;
                                    }
                                }
                                // Rename moves the earlier destination (nfDir_oldFile) to the new
                                // destination name (nfDir).
                                if (history.action.CompareTo("rename") == 0)
                                {
                                    if (!actions.ContainsKey(orgFolder + "@" + history.ffiletype))
                                    {
                                        System.Diagnostics.Debug.WriteLine("Rename:" + path_copy + " " + nfDir);
                                        actions.Remove(orgFolder + "@" + history.ffiletype);
                                        actions.Add(orgFolder + "@" + history.ffiletype, "rename");
                                        try
                                        {
                                            // For a folder: if the source folder exists under its
                                            // new name, the old destination folder is moved, or
                                            // the new one is created when the old one is absent.
                                            // If the source is gone, only a trace is written. All
                                            // three cases report success.
                                            if (history.ffiletype == FTYPE.FOLDER)
                                            {
                                                if (Directory.Exists(path_copy))
                                                {
                                                    if (Directory.Exists(nfDir_oldFile))
                                                    {
                                                        System.Diagnostics.Debug.WriteLine("    RENAME DIRECTORY Directory.Move(" + nfDir_oldFile + " to " + nfDir);
                                                        if (!ApplyHistory.simule)
                                                        {
                                                            Directory.Move(nfDir_oldFile, nfDir);
                                                        }
                                                        nbRename++;
                                                    }
                                                    else
                                                    {
                                                        System.Diagnostics.Debug.WriteLine("    CREATE DIRECTORY Directory.CreateDirectory(" + nfDir + ")");
                                                        if (!ApplyHistory.simule)
                                                        {
                                                            Directory.CreateDirectory(nfDir);
                                                        }
                                                        nbRename++;
                                                    }
                                                }
                                                else
                                                {
                                                    System.Diagnostics.Debug.WriteLine("    RENAME ABORTED OLD DIRECTORY NOT EXIST (" + path_copy + "), dirFile=" + nfDir);
                                                }

                                                resultat = true;

                                            }
                                            else if (history.ffiletype == FTYPE.FILE)
                                            {
                                                // A file is moved directly. An absent old file or an
                                                // existing target raises an IOException
                                                // (FileNotFoundException and
                                                // DirectoryNotFoundException derive from it), which
                                                // falls back to copying the source.
                                                if (!ApplyHistory.simule)
                                                {
                                                    File.Move(nfDir_oldFile, nfDir);
                                                }
                                                nbRename++;
                                                resultat = true;
                                            }
                                            else
                                            {
                                                // For an UNKNOWN type, the source is copied when it
                                                // is an existing file, even in simulation; otherwise
                                                // the entry is treated as done.
                                                if (File.Exists(path_copy))
                                                {

                                                    System.Diagnostics.Debug.WriteLine("    RENAME " + nfDir_oldFile + " + is TYPE UNKOWN so Copy " + path_copy + " to dirFile=" + nfDir);
                                                    resultat = simpleCopy.CopyFile(path_copy, nfDir);
                                                }
                                                else
                                                {
                                                    System.Diagnostics.Debug.WriteLine("    RENAME ABORTED TYPE UNKOWN (" + path_copy + "), dirFile=" + nfDir + " oldFile=" + nfDir_oldFile);
                                                    resultat = true;
                                                }
                                            }
                                        }
                                        catch (UnauthorizedAccessException e)
                                        {
                                            // Access denied is reported as an error and stamps the
                                            // first serious error date of the pass.
                                            InfoWatcher e3 = new InfoWatcher();
                                            e3.type = Messagetype.elementsCopyERROR;
                                            e3.file = nfDir;
                                            e3.oldfile = nfDir_oldFile;
                                            e3.action = "rename";
                                            e3.message = e.Message;
                                            this.OnInfoWatcher(e3);


                                            nb_error++;
                                            if (lastError.Year == 1970)
                                            {
                                                lastError = DateTime.Now;
                                                System.Diagnostics.Debug.WriteLine("ERROR GRAVE = " + lastError.Year);
                                                statisticDB.updateErrorDate(this._configuration.id, lastError);
                                            }
                                        }
                                        catch (IOException e)
                                        {

                                            // Cleared for each failure, so the message carries
                                            // only this entry's copy error.
                                            errorCopy = "";
                                            //Can't move because you have to copy to destination, sorry
                                            if (history.ffiletype == FTYPE.FILE)
                                            {
                                                if (otoWatcher != null)
                                                {
                                                    otoWatcher.addIgnoredFile(history.filename);
                                                }
                                                if (this._configuration.version_number > 0)
                                                {
                                                    String nfDirRenamed = simpleCopy.getFileRenamed(nfDir, extensionFile);
                                                    if (ApplyHistory.simule)
                                                    {
                                                        resultat = true;
                                                    }
                                                    else
                                                    {
                                                        resultat = simpleCopy.CopyFile(path_copy, nfDirRenamed);
                                                    }
                                                    if (resultat)
                                                    {
                                                        MAHistoRename historyRenamed = new MAHistoRename(nfDir, nfDirRenamed, now);
                                                        listFilesToRename.Add(historyRenamed);
                                                    }
                                                }
                                                else
                                                {
                                                    if (ApplyHistory.simule)
                                                    {
                                                        resultat = true;
                                                    }
                                                    else
                                                    {
                                                        resultat = simpleCopy.CopyFile(path_copy, nfDir);
                                                    }
                                                }
                                                if (!resultat)
                                                {
                                                    errorCopy = simpleCopy.getLastError();
                                                    if (lastError.Year == 1970 && ((simpleCopy.getLastTypeError() == SimpleCopy.ERRORTYPE.DESTINATION_PATH) || (simpleCopy.getLastTypeError() == SimpleCopy.ERRORTYPE.SOURCE_PATH)))
                                                    {
                                                        lastError = DateTime.Now;
                                                        System.Diagnostics.Debug.WriteLine("ERROR GRAVE = " + lastError.Year);
                                                        statisticDB.updateErrorDate(this._configuration.id, lastError);
                                                    }
                                                }
                                                if (otoWatcher != null)
                                                {
                                                    otoWatcher.removeIgnoredFile(history.filename);
                                                }
                                            }

                                            // A successful fallback copy counts as a rename.
                                            if (resultat)
                                            {

                                                nbRename++;
                                            }
                                            else
                                            {
                                                InfoWatcher e3 = new InfoWatcher();
                                                e3.type = Messagetype.attention;
                                                e3.file = nfDir;
                                                e3.oldfile = nfDir_oldFile;
                                                e3.action = "rename";
                                                e3.message = e.Message + errorCopy;
                                                this.OnInfoWatcher(e3);

                                                nb_error++;
                                            }

                                        }
                                        catch (Exception e)
                                        {
                                            InfoWatcher e3 = new InfoWatcher();
                                            e3.type = Messagetype.elementsCopyERROR;
                                            e3.file = nfDir;
                                            e3.oldfile = nfDir_oldFile;
                                            e3.action = "rename";
                                            e3.message = e.Message;
                                            this.OnInfoWatcher(e3);


                                            nb_error++;
                                        }
                                    }
                                    else
                                    {
                                        ignore = true;
                                    }
                                }
                                // Ignored entries are deleted from the store, and the others
                                // become done or error. Remove-then-add keeps a single status per
                                // id if the same id comes up twice.
                                if (ignore)
                                {
                                    deleteIDs.Add(history.id.ToString());
                                }
                                else if (resultat)
                                {
                                    if (historiesToUpdate.ContainsKey(history.id))
                                    {
                                        historiesToUpdate.Remove(history.id);
                                    }
                                    historiesToUpdate.Add(history.id, "done");
                                }
                                else
                                {
                                    if (historiesToUpdate.ContainsKey(history.id))
                                    {
                                        historiesToUpdate.Remove(history.id);
                                    }
                                    historiesToUpdate.Add(history.id, "error");
                                }
                            }
                            else
                            {
                                System.Diagnostics.Debug.WriteLine("canBeApply: false " + history.id + " " + history.action + " " + history.filename + " " + history.ffiletype);
                                nbNoValid++;
                                if (historiesToUpdate.ContainsKey(history.id))
                                {
                                    historiesToUpdate.Remove(history.id);
                                }
                                historiesToUpdate.Add(history.id, "no_valid");
                            }

                            // Shutdown after an entry: flush what this pass has done with the
                            // current remaining count, then end the run.
                            if (_shutdownEvent.WaitOne(0))
                            {
                                System.Diagnostics.Debug.WriteLine(this
                                    + "           ABORT synchronization");

                                this.finishSynchronizeFiles(statisticDB, historiesToUpdate, deleteIDs, indiceHistory, nb_error, nbDelete, nbCopy, nbRename, nbNoValid);
                                this.closeSynchronizeFiles();
                                return;
                            }

                            // Second pause gate, placed after the entry and its shutdown check.
                            _pauseEvent.WaitOne(Timeout.Infinite);
                        }
                    }
                    // The value -1 tells finishSynchronizeFiles to recount pending entries from
                    // the store.
                    indiceHistory = -1;
                    // Another pass runs when that recount finds pending entries, such as ones
                    // recorded while this pass ran.
                    sense = this.finishSynchronizeFiles(statisticDB, historiesToUpdate, deleteIDs, indiceHistory, nb_error, nbDelete, nbCopy, nbRename, nbNoValid);

                }
                this.closeSynchronizeFiles();
            }

        }

        /// <summary>
        /// Ends a pass: deletes ignored ids, writes statuses, prunes versioned copies, warns with
        /// the error count, then saves statistics. A negative indiceHistory means the pass
        /// completed, so pending entries are reloaded and counted. A positive count saves to_apply
        /// and returns true; zero saves normal, raises ApplyDone and returns false. The parameter
        /// named actions holds the per-id statuses.
        /// </summary>
        private Boolean finishSynchronizeFiles(StatisticDB statisticDB, Hashtable actions, List<String> deleteIDs, int indiceHistory, int nb_error, int nbDelete, int nbCopy, int nbRename, int nbNoValid)
            {

            
            this.DeleteHistory(deleteIDs, historyDB);
            actions = this.FlushHistory(actions, historyDB, statisticDB);

            // Runs after every pass, even with versioning off.
            this.RenameFiles(listFilesToRename, this._configuration.id.ToString(), this._configuration.version_number);
            if (nb_error > 0)
                {
                    InfoWatcher e = new InfoWatcher();
                    e.type = Messagetype.warning;
                    e.message = BravaTec.Properties.Resources.error_copy.Replace("%1", nb_error.ToString());
                    this.OnInfoWatcher(e);
                }
                if (indiceHistory < 0)
                {
                    this.loadHistoryFromDB();
                    indiceHistory = this.historyList.Count;
                }


                System.Diagnostics.Debug.WriteLine(this + "                 STOP   ApplyHistory        ===================");
                System.Diagnostics.Debug.WriteLine(this + "nbDelete:" + nbDelete + " NbCopy:" + nbCopy + " NbRename:" + nbRename + " nbNoValid:" + nbNoValid + " Remain:" + indiceHistory);
            
                if (indiceHistory > 0)
                {
                    this.saveStatistic(indiceHistory, statisticDB, FSTATUS.to_apply);
                    return true;
                }
                else
                {
                    this.saveStatistic(indiceHistory, statisticDB, FSTATUS.normal);
                this.OnApplyDone("OnApplyDone                         done ================================================================");
            return false;
                }
            
        }


        /// <summary>
        /// Prunes old versions. It queries the stored records whose source_filename matches any
        /// destination in this pass's list, newest first, groups them per source, and removes all
        /// but the newest maxFileToKeep - 1 of each group, since the new records are added
        /// afterwards. Example: maxFileToKeep 3 with 5 stored records removes indices 4, 3 and 2,
        /// keeping 2 plus the new one.
        /// </summary>
        private void RenameFiles(List<MAHistoRename> listFilesRenamed, String id_configuration, int maxFileToKeep)
        {
            MAHistoRenameDB historyDB = new MAHistoRenameDB(id_configuration);


            String request = "where ";

            System.Diagnostics.Debug.WriteLine("maxFileToKeep:" + maxFileToKeep);

            Hashtable filesToKeep = new Hashtable();
            foreach (MAHistoRename history in listFilesRenamed)
            {
                if (!filesToKeep.ContainsKey(history.final_filename))
                {
                    filesToKeep.Add(history.final_filename, true);
                }
                // Each source adds an OR clause after formatData. The closing ':::::' clause ends
                // the trailing "or " and is the whole filter when the list is empty.
                request += "source_filename = '" + SyvoZa.SqliteDB.formatData(history.source_filename ?? "") + "' or ";
            }
            request += "source_filename = ':::::' order by date DESC";

            List<MAHistoRename> historyRenames = historyDB.getHistoriesRename(request);

            // Maps source_filename to its records, in the descending date order returned by the
            // query.
            Hashtable sources = new Hashtable();
            foreach (MAHistoRename history in historyRenames)
            {
                List<MAHistoRename> liste;
                if (sources.ContainsKey(history.source_filename))
                {
                    liste = (List<MAHistoRename>)sources[history.source_filename];
                }
                else
                {
                    liste = new List<MAHistoRename>();
                    sources.Add(history.source_filename, liste);
                }
                liste.Add(history);
                System.Diagnostics.Debug.WriteLine("DB:" + history.source_filename + " " + history.final_filename + " " + history.date + " " + history.id);
            }
            String paramsId = "where id in (";

            foreach (String key in sources.Keys)
            {
                List<MAHistoRename> liste = (List<MAHistoRename>)sources[key];

                // Walks from the oldest record down to index maxFileToKeep - 1. With maxFileToKeep
                // 0 or 1, every stored record of the source is removed.
                for (int i = liste.Count - 1; i >= maxFileToKeep - 1 && i >= 0; i--)
                {
                    MAHistoRename history = liste.ElementAt(i);

                    try
                    {
                        System.Diagnostics.Debug.WriteLine("Remove file:" + i + " " + history.final_filename + " " + history.date + " " + history.id);
                        // The id is queued before the file is touched, so the record is removed
                        // even if File.Delete throws.
                        paramsId += history.id + ",";
                        // A file produced in this pass is never deleted from disk here; only its
                        // older record is dropped.
                        if (!filesToKeep.ContainsKey(history.final_filename))
                        {
                            File.Delete(history.final_filename);
                        }
                        else
                        {

                            System.Diagnostics.Debug.WriteLine("Forget file:" + i + " " + history.final_filename + " " + history.date + " " + history.id);
                        }
                    }
                    catch (Exception e)
                    {
                        InfoWatcher e3 = new InfoWatcher();
                        e3.type = Messagetype.elementsCopyERROR;
                        e3.file = history.final_filename;
                        e3.message = e.Message;
                        e3.action = "delete";
                        this.OnInfoWatcher(e3);
                        System.Diagnostics.Debug.WriteLine(this + " " + e.Message);
                    }
                }
            }
            // The closing id ends the trailing comma and keeps the list non-empty when nothing was
            // queued.
            paramsId += "99999999999)";
            System.Diagnostics.Debug.WriteLine("DELETE .... " + paramsId);
            historyDB.deleteHistoriesRename(paramsId);
            // Saves this pass's records. The list is cleared only on success, so a failed save
            // retries them at the next pass.
            Boolean result = historyDB.add(listFilesRenamed);
            if (result)
            {
                listFilesRenamed.Clear();

            }
            else
            {
                if (OtoCopyContext.getDebugDaemon())
                {
                    InfoWatcher e2 = new InfoWatcher();
                    e2.type = Messagetype.debug_trace;
                    e2.message = BravaTec.Properties.Resources.execution_trace_bad_apply_rename.Replace("%1", listFilesRenamed.Count.ToString());
                    this.OnInfoWatcher(e2);
                    System.Diagnostics.Debug.WriteLine(this + " " + BravaTec.Properties.Resources.execution_trace_bad_apply_rename.Replace("%1", listFilesRenamed.Count.ToString()));

                    StatisticDB statisticDB = new StatisticDB(this._configuration.id);
                    statisticDB.updateErrorDate(this._configuration.id, DateTime.Now);

                }
            }

        }

        /// <summary>
        /// Writes the pending count and status. On success the count is also sent through shared
        /// memory; on failure a debug trace and the error date are written only when daemon
        /// debugging is on.
        /// </summary>
        private void saveStatistic(int count, StatisticDB statisticDB, FSTATUS status)
        {
            Boolean result = statisticDB.updateNbModifications(this._configuration.id, count, status);
            if (!result)
            {
                if (OtoCopyContext.getDebugDaemon())
                {
                    InfoWatcher e2 = new InfoWatcher();
                    e2.type = Messagetype.debug_trace;
                    e2.message = BravaTec.Properties.Resources.execution_trace_statistic_save;
                    this.OnInfoWatcher(e2);
                    System.Diagnostics.Debug.WriteLine(this + " " + BravaTec.Properties.Resources.execution_trace_statistic_save);
                    statisticDB.updateErrorDate(this._configuration.id, DateTime.Now);

                }
            }
            else
            {
                ManageShareMemory manageShare = new ManageShareMemory();
                manageShare.sentEventNumberFilesToOtoCopy(this._configuration.id, count);
            }
        }


        /// <summary>
        /// Removes ignored entries by id, and an empty list sends no request. The expected count is
        /// passed along with the filter.
        /// </summary>
        private void DeleteHistory(List<String> deleteIDs, HistoryDB historyDB)
        {


            if (deleteIDs.Count == 0)
            {
                return;
            }
            String paramsIDs = " where id in (" + String.Join(",", deleteIDs) + ")";

            System.Diagnostics.Debug.WriteLine("============== REQUEST = " + paramsIDs);
            Boolean result = historyDB.deleteHistories(paramsIDs, deleteIDs.Count);
            System.Diagnostics.Debug.WriteLine("============== REQUEST b = " + result);
            if (!result && OtoCopyContext.getDebugDaemon())
            {

                InfoWatcher e2 = new InfoWatcher();
                e2.type = Messagetype.debug_trace;
                e2.message = BravaTec.Properties.Resources.execution_trace_bad_apply_delete.Replace("%1", deleteIDs.Count.ToString());
                this.OnInfoWatcher(e2);
                System.Diagnostics.Debug.WriteLine(this + " " + BravaTec.Properties.Resources.execution_trace_bad_apply_delete.Replace("%1", deleteIDs.Count.ToString()));
            }
        }


        /// <summary>
        /// Writes the id-to-status table in one call. On success it returns a new empty table. On
        /// failure it returns the same table and, with daemon debugging on, reports its size and
        /// stamps the error date.
        /// </summary>
        private Hashtable FlushHistory(Hashtable actions, HistoryDB historyDB, StatisticDB statisticDB)
        {

            Boolean updated = historyDB.setActions(actions);

            if (!updated)
            {

                if (OtoCopyContext.getDebugDaemon())
                {
                    InfoWatcher e2 = new InfoWatcher();
                    e2.type = Messagetype.debug_trace;
                    e2.message = BravaTec.Properties.Resources.execution_trace_bad_apply_save.Replace("%1", actions.Keys.Count.ToString());
                    this.OnInfoWatcher(e2);
                    System.Diagnostics.Debug.WriteLine(this + " " + BravaTec.Properties.Resources.execution_trace_bad_apply_save.Replace("%1", actions.Keys.Count.ToString()));
                    statisticDB.updateErrorDate(this._configuration.id, DateTime.Now);

                }
            }
            else
            {
                actions = new Hashtable();
            }
            return actions;
        }
    }
}
