/*
 * Mirrors the files under a configuration's save folder into a target path found at run time, and
 * can delete target files that have no source. prepare must run first: it locates the target
 * through BravaTec.DirToCopy and lists the source files into filesToDeal, which both ExecuteDelete
 * and DoWork read. DoWork passes each file through three Eligible checks, then either copies it
 * or, in preview mode, records a synchronize history entry that is saved with a statistics update
 * at the end. Failures go to the event log and turn the result into KO while the loop carries on.
 * A cancelled BackgroundWorker makes the current loop return CANCELLED.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;

namespace ObdeDex
{
    /// <summary>
    /// This class allow the synchronize proccess
    /// </summary>
    public class TeltaTec
    {
        /// <summary>
        /// OK means every step succeeded, and KO means at least one file, listing or database step
        /// failed, with details in the event log. CANCELLED means the worker was cancelled mid-run.
        /// </summary>
        public enum EXIT { OK, KO, CANCELLED }
        
        private ConfigurationV2 _configuration;
        private string last_error = "";
        /// <summary>
        /// Source file list from prepare. It stays null until prepare finds a target, and DoWork
        /// and ExecuteDelete read it without checking.
        /// </summary>
        private List<String> filesToDeal = null;
        /// <summary>
        /// Target root from DirToCopy.findPath, put in front of each source path once its drive is
        /// removed.
        /// </summary>
        private string pathToCopy = null;
        /// <summary>
        /// Greedy, so it strips everything up to the last colon: C:\data\a.txt becomes \data\a.txt.
        /// </summary>
        private Regex regex_drive = new Regex(@"^.+:");
        /// <summary>
        /// Collapses each run of backslashes after the first character into one when building the
        /// marker filter path and the mirror paths spared from deletion (a backup at a drive root
        /// gives "E:\" + "\data"), so a network path keeps its leading "\\".
        /// </summary>
        private Regex regex_splash = new Regex(@"(?<!^)\\+");

        private int percentStatus = 0;
        /// <summary>
        /// Keeps its value between runs, and progress is reported only when the whole percent
        /// differs from it.
        /// </summary>
        private int lastPercentStatus = 0;
        private bool _dealHiddenFile = false;
        private double _maxDiffDate = 0;

        public TeltaTec(ConfigurationV2 configuration, bool dealHiddenFile, double maxDiffDate)
        {
            _configuration = configuration;
            _dealHiddenFile = dealHiddenFile;
            _maxDiffDate = maxDiffDate;
        }

        /// <summary>
        /// When not_keep_path_to_save is 1, folder_to_save is first removed from the file path
        /// through ReplaceFirst. For example, with folder C:\data, file C:\data\x\a.txt and target
        /// E:, the result is E:\x\a.txt, while with the flag off the same file gives
        /// E:\data\x\a.txt.
        /// </summary>
        private string getNewFullPath(string pathToCopy, string file)
        {
            if (_configuration.not_keep_path_to_save == 1)
            {
                file = SimpleCopy.ReplaceFirst(file, _configuration.folder_to_save, "");
            }
            string newpathnodrive = regex_drive.Replace(file, "");
            return pathToCopy + newpathnodrive;
        }

        /// <summary>
        /// Returns -1 with last_error set when no target is found, otherwise the number of source
        /// files. last_error also takes whatever SymeLio reported while listing, so a count can
        /// come with an error text.
        /// </summary>
        public int prepare()
        {
            filesToDeal = null;
            last_error = "";
            Debug.WriteLine(this + " Try to find:" + _configuration.folder_to_copy);
            BravaTec.DirToCopy dirToCopy = new BravaTec.DirToCopy(_configuration);
            pathToCopy = dirToCopy.findPath();
            Debug.WriteLine("pathToCopy=" + pathToCopy);
            if (pathToCopy == null)
            {
                last_error = "Directory '" + _configuration.folder_to_save + "' does not exist";
                return -1;
            }

            Debug.WriteLine(this + " isStarted");
            filesToDeal = null;
            List<String> listfiles = ElraRel.SymeLio.MAGetFiles(_configuration.folder_to_save, "*.*");
            last_error = ElraRel.SymeLio.getLastError();
            filesToDeal = listfiles;
            return filesToDeal.Count;
        }

        public string getLastError()
        {
            return last_error;
        }

        public int getStatus()
        {
            return percentStatus;
        }

        /// <summary>
        /// Every entry is stored with type 18 and action copy, including delete failures from
        /// ExecuteDelete.
        /// </summary>
        public void saveEventlog(string file, string message)
        {
            Debug.WriteLine(file + " " + message);
            PelteVik.EventlogDB ed = new PelteVik.EventlogDB(_configuration.id);
            PelteVik.Eventlog e = new PelteVik.Eventlog();
            e.date = DateTime.Now;
            e.error = message;
            e.file = file;
            e.type = 18;
            e.action = "copy";
            e.id_configuration = _configuration.id;
            ed.add(e);
        }

        /// <summary>
        /// Execute deletion of all files that do not exist in source directory
        /// </summary>
        private EXIT ExecuteDelete(BackgroundWorker backgroundWorker)
        {
            EXIT ret = EXIT.OK;
            SimpleCopy sc = new SimpleCopy();
            // Pass one builds the set of target paths that the sources map to. Pass two deletes
            // every target file not in that set.
            Hashtable src = new Hashtable();
            for (int i = 0; i < filesToDeal.Count; i++)
            {
                // Normalized the same way as the filter so that keys match what MAGetFiles
                // returns. Hashtable lookup is an exact, case-sensitive string match.
                string newfile = regex_splash.Replace(getNewFullPath(pathToCopy, filesToDeal[i]), "\\");
                src.Add(newfile, true);
                Debug.WriteLine("FOUND :" + newfile);

                if (backgroundWorker.CancellationPending)
                {
                    Debug.WriteLine(" Cancelled");
                    return EXIT.CANCELLED;
                }
            }
            

            // The marker file named after the configuration id is excluded so it is never
            // deleted as a stray file.
            string filter = pathToCopy + Path.DirectorySeparatorChar + _configuration.id; // we ignore the directory version
            filter = regex_splash.Replace(filter, "\\");
            List<String> delfiles = null;
            try
            {
                // Lists the whole target tree, and any failure here ends with KO before anything
                // is deleted.
                delfiles = ElraRel.SymeLio.MAGetFiles(pathToCopy, "*.*");
            }
            catch (UnauthorizedAccessException e)
            {
                saveEventlog("",e.Message);
                return EXIT.KO;
            }
            catch (Exception exc)
            {
                saveEventlog("", exc.Message);
                return EXIT.KO;
            }


            for (int i=0;i<delfiles.Count;i++)
            {
                Debug.WriteLine("CHECK :" + delfiles[i] + "  " + filter);
                if (!src.ContainsKey(delfiles[i]))
                {
                    if (delfiles[i].CompareTo(filter) !=0 )
                    {
                        Debug.WriteLine("DELETE:" + delfiles[i]);
                        if (!sc.DeleteFile(delfiles[i]))
                        {
                            saveEventlog(delfiles[i], sc.getLastError());
                            // A failed delete is logged and marks KO, but the loop goes on to the
                            // next file.
                            ret = EXIT.KO;
                        }
                    }
                }
                
                // percentStatus does not change in this loop, so progress stays at its previous
                // value during deletion.
                backgroundWorker.ReportProgress(percentStatus);

                if (backgroundWorker.CancellationPending)
                {
                    Debug.WriteLine(" Cancelled");
                    return EXIT.CANCELLED;
                }
            }
            return ret;
        }

        public EXIT DoWork(bool executeCopy, bool executeDelete,BackgroundWorker backgroundWorker)
        {
            Eligible eligible = new Eligible(_configuration, _dealHiddenFile, _maxDiffDate);

            EXIT ret = EXIT.OK;
            Debug.WriteLine("executeCopy=" + executeCopy);

            // Deletion runs only together with a real copy, and before it. Its result seeds ret,
            // which later steps only overwrite with KO.
            if ((executeDelete) && (executeCopy)) ret = ExecuteDelete(backgroundWorker);

            // update the history in all eligible for this configuration
            EvreZa.HistoryDB hd = new EvreZa.HistoryDB(_configuration.id);
            // Clears earlier synchronize entries for this configuration before new ones are built,
            // so a preview run replaces them rather than adding to them. Single quotes in the id
            // are doubled inside the SQL literal.
            hd.deleteHistories("where id_configuration = '" + (_configuration.id ?? "").Replace("'", "''") + "' and changetype = 'synchronize'");
            // update the history in all eligible for this configuration
            List<EvreZa.History> listHistory = new List<EvreZa.History>();
            SimpleCopy sc = new SimpleCopy();

            for (int i = 0; i < filesToDeal.Count; i++)
            {
                string file = filesToDeal[i];
                try
                {
                    EvreZa.History h = new EvreZa.History();
                    FileInfo f = null;
                    try
                    {
                        f = new FileInfo(file);
                        h.filename = f.FullName;
                    }
                    catch (Exception e)
                    {
                        f = null;
                        Debug.WriteLine("DoWork Exception FileInfo:" + e.Message);
                    }
                    h.ffiletype = EvreZa.FTYPE.FILE;
                    h.id_configuration = _configuration.id;
                    // If FileInfo could not be built, f is null and this throws, which sends the
                    // file to the outer catch where it is logged and marked KO.
                    h.size = f.Length;
                    h.action = "copy";
                    h.changetype = "synchronize";
                    h.date = DateTime.Now;
                    h.user = "";
                    h.oldfilename = "";

                    Debug.WriteLine(this + " " + h.filename + " " + h.changetype);
                    // Three successive Eligible checks, and a file must pass all of them before it
                    // is copied or listed.
                    if (eligible.canBeListHistory(h))
                    {
                        if (eligible.canBeSaveHistory(h, f))
                        {
                            // do we need to synchronize ?
                            string newfullpath = getNewFullPath(pathToCopy, h.filename);
                            Debug.WriteLine(this + " TOSAVE " + newfullpath);

                            if (eligible.canBeSynchronizeHistory(h, newfullpath))
                            {
                                Debug.WriteLine(this + " TOSYNC " + newfullpath);
                                // In preview mode nothing is copied; the entry is kept for the
                                // history and statistics saved after the loop.
                                if (executeCopy)
                                {
                                    Debug.WriteLine(h.filename);
                                    bool b = sc.CopyFile(h.filename, newfullpath);
                                    if (!b)
                                    {
                                        saveEventlog(h.filename, sc.getLastError());
                                        ret = EXIT.KO;
                                    }
                                }
                                else
                                {
                                    listHistory.Add(h);
                                }
                            }
                        }
                    }

                    if (backgroundWorker != null)
                    {
                        // Integer percent of files reached. For example, i = 5 of 20 gives 25, and
                        // the last file, i = 19, gives 95; 100 is set only after the loop.
                        percentStatus = i * 100 / filesToDeal.Count;
                        if (lastPercentStatus != percentStatus)
                        {
                            string curfile = h.filename;
                            // Names longer than 60 characters are cut to 60 plus an ellipsis for
                            // the progress text.
                            if (curfile.Length > 60)
                            {
                                curfile = curfile.Substring(0, 60) + "...";
                            }
                            backgroundWorker.ReportProgress(percentStatus, curfile);
                            // Pauses 100 ms after each new percent is reported.
                            System.Threading.Thread.Sleep(100);
                            lastPercentStatus = percentStatus;
                        }

                        if (backgroundWorker.CancellationPending)
                        {
                            Debug.WriteLine(" Cancelled");
                            return EXIT.CANCELLED;
                        }
                    }
                }
                catch (Exception e)
                {
                    saveEventlog(file, e.Message);
                    ret = EXIT.KO;
                }
            }
             
            // Reported once more so progress ends at 100, since the loop stops below it.
            percentStatus = 100;
            if (backgroundWorker != null) backgroundWorker.ReportProgress(percentStatus);
        
            // we need to save the history if not executeCopy
            if (!executeCopy)
            {
                bool b = hd.add(listHistory);
                Debug.WriteLine("SAVED" + b);
                if (!b)
                {
                    ret = EXIT.KO;
                    saveEventlog("", hd.error);
                }
                // updatenbmodif
                PelteVik.StatisticDB stadb = new PelteVik.StatisticDB(_configuration.id);
                // Adds the number of files this preview found needing synchronization.
                b = stadb.updateNbModifications(_configuration.id, listHistory.Count);
                if (!b)
                {
                    ret = EXIT.KO;
                    saveEventlog("", stadb.error);
                }
            }
            
            return ret;
        }
        
    }
}
