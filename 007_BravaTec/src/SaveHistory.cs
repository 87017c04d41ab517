/*
 * Runs one background worker per configuration that moves pending History entries from the
 * ListHistory queue into the history database. The worker pauses the apply worker and may wait a
 * configured delay. It then repeatedly scans the queued entries, drops duplicate path and action
 * pairs, fills in full path, type and size, and keeps the eligible ones. These are written as one
 * batch; on success the scanned entries are removed and the apply worker is started. Pause and
 * Resume gate the scan through a reset event, and StopConfiguration asks the loop to end after its
 * current scan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EvreZa;
using ObdeDex;
using System.IO;
using PelteVik;
using ElraRel;

namespace BravaTec
{
    public class SaveHistory : IDconfiguration
    {
        /// <summary>
        /// Maps a configuration id to the latest SaveHistory built for it.
        /// </summary>
        private static Hashtable saveHistory = new Hashtable();
        /// <summary>
        /// Per instance, so pausing or resuming one configuration leaves the others' workers alone.
        /// It starts signalled, meaning not paused.
        /// </summary>
        private ManualResetEvent _pauseEvent = new System.Threading.ManualResetEvent(true);
        /// <summary>
        /// Set once a run has been reported to the statistics and shared memory. Resume reports
        /// only while it is false, and ResetSaveHistoryIsRunning clears it.
        /// </summary>
        public bool saveHistoryIsDone = false;
        /// <summary>
        /// Set by StopConfiguration and checked by DoWork after each scan, which then returns and
        /// clears it.
        /// </summary>
        private bool shutdownRequired = false;
        private Thread _thread;
        public int call;
        public static int ncall = 0;
        public Eligible eligible;
        public static event SaveHistoryEventHandler InfoWatcher;
        public delegate void SaveHistoryEventHandler(object sender, InfoWatcher e);
        /// <summary>
        /// True from Start until DoWork returns; ListHistory.add reads it to choose between Start
        /// and Pause/Resume.
        /// </summary>
        public bool isStarted=false;

        /// <summary>
        /// Eligibility rules come from user preferences: maxDiffDate, falling back to the product
        /// default, and whether hidden files are handled.
        /// </summary>
        public SaveHistory(ConfigurationV2 configuration)
        {
            this._configuration = configuration;
            UserPref userpref = new UserPref(ObdeDex.ManageUILicense.shortProductName);
            double maxDiffDate = Convert.ToDouble(userpref.getValue("maxDiffDate", ObdeDex.ManageUILicense.MAX_DIFF_DATE_DEFAULT));
            this.eligible = new Eligible(this._configuration, userpref.getValue("dealHiddenFiles", false), maxDiffDate);
            
            ncall++;
            this.call = ncall;

            lock (saveHistory)
            {
                if (saveHistory.ContainsKey(this._configuration.id))
                {
                    saveHistory.Remove(this._configuration.id);
                }

                saveHistory.Add(this._configuration.id, this);
            }
        }

        public static bool exist(string id)
        {
            bool val;
            lock (saveHistory)
            {
                val = saveHistory.ContainsKey(id);
            }
            return val ;
                
        }

        public static SaveHistory get(string id)
        {
            
            SaveHistory saveHist;
            lock (saveHistory)
            {
                saveHist = (SaveHistory)saveHistory[id];
            }
            return saveHist;
        }

        protected virtual void OnInfoWatcher(InfoWatcher e)
        {
            if (InfoWatcher != null)
                InfoWatcher(this, e);
        }

        /// <summary>
        /// On a running worker this only reopens the pause event. Otherwise it marks the worker
        /// started before the thread exists, so a second Start does not spawn another thread.
        /// </summary>
        public void Start()
        {
            if (isStarted)
            {
                System.Diagnostics.Debug.WriteLine(this + " (" + call + ") RESTART THREAD SavingHistory ....");
                _pauseEvent.Set();
            }
            else
            {
                isStarted = true;
                _thread = new Thread(DoWork);
                _thread.Name = "    SavingHistory(c)" + call;
                _thread.Start();
            }
        }

        /// <summary>
        /// Resetting the event makes DoWork block at its next WaitOne, before reading or removing
        /// the next entry; an entry already being handled is finished.
        /// </summary>
        public void Pause()
        {
            System.Diagnostics.Debug.WriteLine(this + " (" + call + ") PAUSE");
            _pauseEvent.Reset();
            if (this.applyHistory != null)
                this.applyHistory.Pause();
        }

        /// <summary>
        /// Marks the run as reported, sets the statistics status to RUN_COPY_FILE and sends a count
        /// of 1 through shared memory, all under the instance lock.
        /// </summary>
        private void saveHistoryIsRunning()
        {
            lock (this)
            {
                this.saveHistoryIsDone = true;
                StatisticDB statisticDB = new StatisticDB(this._configuration.id);
                bool ret = statisticDB.updateFieldStatus(this._configuration.id, PelteVik.FSTATUS.RUN_COPY_FILE);
                System.Diagnostics.Debug.WriteLine(this + " (" + call + ") statisticDB.updateFieldStatus(" + this._configuration.id + "," + PelteVik.FSTATUS.RUN_COPY_FILE + ") = " + ret);
                ManageShareMemory manageShareMemory = new ManageShareMemory();
                manageShareMemory.sentEventNumberFilesToOtoCopy(this._configuration.id, 1);
            }
        }

        /// <summary>
        /// Its signature matches an (object, String) event handler. Clearing the flag makes the
        /// next Resume report the run again.
        /// </summary>
        public void ResetSaveHistoryIsRunning(object sender, String e)
        {
            lock (this)
            {
                System.Diagnostics.Debug.WriteLine(this + " (" + call + ") applyHistory_ApplyDone() ==============================================");
                System.Diagnostics.Debug.WriteLine("");
                System.Diagnostics.Debug.WriteLine("");
                System.Diagnostics.Debug.WriteLine(this + " (" + call + ") ResetSaveHistoryIsRunning() ==============================================");
                System.Diagnostics.Debug.WriteLine("");
                System.Diagnostics.Debug.WriteLine("");
                this.saveHistoryIsDone = false;
            }
        }

        /// <summary>
        /// Reopens this worker and the apply worker, then reports the run unless it has already
        /// been reported.
        /// </summary>
        public void Resume()
        {
            System.Diagnostics.Debug.WriteLine(this + " (" + call + ") RESUME");
            _pauseEvent.Set();
            if (this.applyHistory != null)
                this.applyHistory.Resume();
            if (!this.saveHistoryIsDone)
            {
                this.saveHistoryIsRunning();
            }
                
        }

        /// <summary>
        /// Setting the event wakes a paused worker so it can finish its scan and reach the shutdown
        /// check; a worker that is not started is left as is.
        /// </summary>
        public void StopConfiguration()
        {
            lock (this)
            {
                if (isStarted)
                {
                    _pauseEvent.Set();
                    shutdownRequired = true;
                }
            }
            
        }

        public ApplyHistory applyHistory;
        public void DoWork()
        {
            isStarted = true;
            System.Diagnostics.Debug.WriteLine(this + " (" + call + ") STARTED DoWork");
            bool applyHistoryIsStarted=false;

            // Whether the apply worker was running is read before it is paused. It stays held
            // during the save and is started again only after a successful write.
            applyHistory = ApplyHistory.get(this._configuration.id);
            applyHistoryIsStarted = applyHistory.isStarted();
            applyHistory.Pause();
            System.Diagnostics.Debug.WriteLine(this + " (" + call + ") applyHistory.isStarted() = " + applyHistoryIsStarted);

            if (applyHistoryIsStarted)
                System.Diagnostics.Debug.WriteLine(this + " (" + call + ") * * * NOT SLEEPING FOR SAVEHISTORY * * * ");
            else
            {
                // The delay applies only when the apply worker was idle, counting down in
                // one-second sleeps: a delay_before_saving of 5 waits about five seconds, and 0 or
                // less does not wait.
                int sleep = this._configuration.delay_before_saving;
                 
                while (sleep > 0)
                {
                    System.Diagnostics.Debug.WriteLine(this + " (" + call + ")SLEEP: " + sleep);
                    sleep--;

                    Thread.Sleep(1000);

                }
            }


            ListHistory listHistory = ListHistory.get(this._configuration.id);
            int nb = listHistory.getNbElements();
            

            System.Diagnostics.Debug.WriteLine(this + " (" + call + ") START: =====" + Thread.CurrentThread.Name);
            System.Diagnostics.Debug.WriteLine(this + " (" + call + ") (" + nb + " Elements to save)");
            bool save_done = false;
            // Each pass handles the nb entries counted before it; entries appended meanwhile are
            // left for the next pass.
            while (nb != 0)
            {
                List<History> historyListToSave = new List<History>();
                Hashtable fileActionAlreadySave = new Hashtable();


                for (int i = 0; i < nb; i++)
                {
                    if (_pauseEvent.WaitOne(Timeout.Infinite))
                    {
                        History hist = listHistory.getElementAt(i);
                        System.Diagnostics.Debug.WriteLine(this + " (" + call + ") Save history ? :" + hist.filename + " " + hist.action);

                        // Only the first entry for each path and action pair is handled in a pass;
                        // later duplicates are skipped but still removed after a successful write.
                        if (!fileActionAlreadySave.Contains(hist.filename + ":" + hist.action))
                        {
                            fileActionAlreadySave[hist.filename + ":" + hist.action] = true;
                            FileInfo fileInfo = null;
                            hist.ffiletype = FTYPE.UNKNOWN;
                            try
                            {
                                if (hist.action.CompareTo("delete") != 0)
                                {
                                    fileInfo = new FileInfo(hist.filename);
                                    hist.filename = fileInfo.FullName;
                                    // The key is recorded under both the given and the resolved
                                    // path, so 'docs\a.txt' and its full form, resolved against
                                    // the current directory, count as one pair.
                                    fileActionAlreadySave[hist.filename + ":" + hist.action] = true;

                                    // Exists is false for a folder, so folders are told apart by
                                    // the Directory attribute and confirmed by Directory.Exists; a
                                    // missing path stays UNKNOWN.
                                    if ((fileInfo.Exists))
                                    {
                                        hist.ffiletype = FTYPE.FILE;
                                    }
                                    else
                                        if (fileInfo.Attributes.HasFlag(FileAttributes.Directory))
                                        {
                                            if(Directory.Exists(hist.filename))
                                                hist.ffiletype = FTYPE.FOLDER;
                                        }
                                    System.Diagnostics.Debug.WriteLine(this + " (" + call + ") Save history FileInfo " + fileInfo.FullName + " " + fileInfo.Attributes + " " + hist.ffiletype);
                                    // For a folder or a missing path, Length throws, so the catch
                                    // sets fileInfo to null while the type found above is kept.
                                    hist.size = fileInfo.Length;
                                }

                            }
                            catch (Exception exception)
                            {
                                fileInfo = null;
                                System.Diagnostics.Debug.WriteLine(this + " (" + call + ") FileInfo Exception :" + exception.Message + " on " + hist.filename);
                            }
                            

                            // Eligibility is judged with fileInfo possibly null, as for delete
                            // entries and for paths whose details could not be read.
                            if (this.eligible.canBeSaveHistory(hist, fileInfo))
                            {
                                System.Diagnostics.Debug.WriteLine(this + " (" + call + ") Save history :" + hist.filename + " " + hist.action );
                                historyListToSave.Add(hist);
                            }
                        }
                    }
                }
                // Shutdown is checked only after a full scan and before writing, so the collected
                // batch is dropped and the queue is left untouched. isStarted becomes false so a
                // later Start builds a new thread.
                if (shutdownRequired)
                {
                    isStarted = false;
                    shutdownRequired = false;
                    System.Diagnostics.Debug.WriteLine(this + " (" + call + ") (" + historyListToSave.Count + " IS STOPPPED  ========= )");
                    return;
                }
                HistoryDB historyDB = new HistoryDB(this._configuration.id);

                System.Diagnostics.Debug.WriteLine(this + " (" + call + ") (" + historyListToSave.Count + " Elements really saved)");
                save_done = historyDB.add(historyListToSave);
                if (save_done)
                {
                    ManageShareMemory manageShareMemory = new ManageShareMemory();
                    // Reports the number of entries written, which can be less than nb after
                    // skipping.
                    manageShareMemory.sentEventNumberFilesToOtoCopy(this._configuration.id, historyListToSave.Count);

                    System.Diagnostics.Debug.WriteLine(this + " (" + call + ") (" + nb + " Elements to remove)");
                    // Removes from the front exactly nb times: with nb 3 and two entries added
                    // during the pass, those two remain and start the next pass.
                    for (int i = nb; i > 0; i--)
                    {
                        if (_pauseEvent.WaitOne(Timeout.Infinite))
                        {
                            listHistory.RemoveElementAt(0);
                        }
                    }
                }
                else
                {
                    // On failure nothing is removed, so the same entries are scanned and retried
                    // in the next pass.
                    InfoWatcher info = new InfoWatcher();
                    info.type = Messagetype.ERROR_LOG;
                    info.message = BravaTec.Properties.Resources.execution_trace_bad_save.Replace("%1", historyListToSave.Count.ToString());
                    StatisticDB statisticDB = new StatisticDB(this._configuration.id);
                    statisticDB.updateErrorDate(this._configuration.id,DateTime.Now);
                    OnInfoWatcher(info);
                    // Waits before the next try, so a database that keeps failing is not retried
                    // in a tight loop.
                    Thread.Sleep(1000);
                }
                if (save_done)
                    this.applyHistory.Start();

                // Re-reading the count picks up entries added during the pass; the loop ends only
                // when the queue is empty.
                nb = listHistory.getNbElements();
                System.Diagnostics.Debug.WriteLine(this + " (" + call + ") (" + nb + " New Elements)");
                if(nb > 0)
                    System.Diagnostics.Debug.WriteLine(this + " (" + call + ") (" + nb + " New Elements) START AGAIN===== ");
            }
            
            isStarted = false;
            System.Diagnostics.Debug.WriteLine(this + " (" + call + ") STOP: =====");



        }
    }
}
