/*
 * Keeps one pending History list per configuration id in a static table, and one registered
 * ListHistory per id in another. Creating a ListHistory replaces the registered instance for its
 * id but keeps any existing list, so queued entries survive. add appends an entry and wakes the
 * SaveHistory worker for the same id, creating or starting it as needed. The count, read and
 * remove methods let that worker scan and drain the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvreZa;
using ObdeDex;
using ElraRel;

namespace BravaTec
{
    public class ListHistory : IDconfiguration
    {
        /// <summary>
        /// Maps a configuration id to its List&lt;History&gt;; this class only ever adds to this
        /// table, never removes from it.
        /// </summary>
        private static Hashtable lists = new Hashtable();
        /// <summary>
        /// Maps a configuration id to the latest ListHistory created for it; get and exist read it.
        /// </summary>
        private static Hashtable listHistory = new Hashtable();
        public delegate void ListHistoryEventHandler(object sender, InfoWatcher e);
        private SaveHistory save;
        public static event ListHistoryEventHandler InfoWatcher;
        public static int ncall = 0;
        /// <summary>
        /// Sequence number taken from ncall, shown in debug output to tell instances apart.
        /// </summary>
        public int call ;

        /// <summary>
        /// The whole setup runs under the registry lock, so the counter, the replacement and the
        /// list creation for an id happen as one step.
        /// </summary>
        public ListHistory(ConfigurationV2 configuration)
        {
            lock (listHistory)
            {
                ncall++;
                this.call = ncall;
                this._configuration = configuration;
                UserPref userpref = new UserPref(ObdeDex.ManageUILicense.shortProductName);
                double maxDiffDate = Convert.ToDouble(userpref.getValue("maxDiffDate", ObdeDex.ManageUILicense.MAX_DIFF_DATE_DEFAULT));
                this.eligible = new Eligible(this._configuration, userpref.getValue("dealHiddenFiles", false), maxDiffDate);

                if (listHistory.ContainsKey(this._configuration.id))
                {
                    listHistory.Remove(this._configuration.id);
                }

                listHistory.Add(this._configuration.id, this);

                if (!lists.ContainsKey(this._configuration.id))
                {
                    List<History> historyList = new List<History>();
                    lists.Add(this._configuration.id, historyList);
                }
            }
        }

        public Eligible eligible;
        protected virtual void OnInfoWatcher(InfoWatcher e)
        {
            if (InfoWatcher != null)
                InfoWatcher(this, e);
        }


        public void add_withoutSave(History h)
        {
            lock (this)
            {
                ((List<History>)lists[_configuration.id]).Add(h);
            }
            System.Diagnostics.Debug.WriteLine(this + " (" + call + ") new element(" + ((List<History>)lists[_configuration.id]).Count + ")");
        }


        /// <summary>
        /// Reuses the SaveHistory registered for this id, or builds one; its constructor registers
        /// it.
        /// </summary>
        public void add(History h)
        {
            if (save == null)
            {
                if (SaveHistory.exist(this._configuration.id))
                {
                    this.save = SaveHistory.get(this._configuration.id);
                }
                else
                    this.save = new SaveHistory(this._configuration);
            }

            // While the worker runs, its pause event is reset around the append so the save
            // loop waits instead of reading the list mid-change.
            if (this.save.isStarted)
            {
                // Pause also pauses the apply worker. Resume reopens both and, when no run is
                // flagged, records the run in the statistics and shared memory.
                this.save.Pause();
                lock (this)
                {
                    ((List<History>)lists[_configuration.id]).Add(h);
                }
                this.save.Resume();
            }
            else
            {
                lock (this)
                {
                    ((List<History>)lists[_configuration.id]).Add(h);
                }
                // The worker is not running, so Start creates its thread, which then drains the
                // list.
                this.save.Start();
            }
        }

        public int getNbElements()
        {
            int nb;

            lock (this)
            {
                nb = ((List<History>)lists[_configuration.id]).Count;
            }
            return nb;
        }

        /// <summary>
        /// ElementAt throws ArgumentOutOfRangeException when index is outside the list.
        /// </summary>
        public History getElementAt(int index)
        {

            History h;

            lock (this)
            {
                h = ((List<History>)lists[_configuration.id]).ElementAt(index);
            }
            return h;
        }

        public void RemoveElementAt(int index)
        {
            lock (this)
            {
                ((List<History>)lists[_configuration.id]).RemoveAt(index);
            }
        }

        /// <summary>
        /// Returns null for an id that has no registered instance.
        /// </summary>
        public static ListHistory get(string id)
        {
            ListHistory listHist;
            lock (listHistory)
            {
                listHist = (ListHistory)listHistory[id];
            }
            
            return listHist;
        }

        public static bool exist(string id)
        {
            bool val;
            lock (listHistory)
            {
                val = listHistory.ContainsKey(id);
            }
            return val;
            
        }

        /// <summary>
        /// Returns the shared list object itself, read without the lock, so callers see and affect
        /// later changes.
        /// </summary>
        public List<History> getList()
        {
            if(lists.ContainsKey(this._configuration.id))
                return (List<History>)lists[this._configuration.id];
            else
                return null;
        }
    }
}
