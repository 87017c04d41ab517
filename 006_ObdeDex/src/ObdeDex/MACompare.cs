using ElraRel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using EvreZa;
using System.ComponentModel;


namespace ObdeDex
{
    public class MACompare
    {

        ConfigurationV2 _configuration;

        string last_error = "";

        List<string> filesToDeal = null;
        System.Text.RegularExpressions.Regex regex_drive = new System.Text.RegularExpressions.Regex("^.+:");
        System.Text.RegularExpressions.Regex regex_splash = new System.Text.RegularExpressions.Regex(@"\+");
        private int percentStatus = 0;
        bool _dealHiddenFile = false;

        bool _overwriteNewerFile = true;
        double _maxDiffDate = 0;


        public delegate void ErrorEventHandler(object sender, String e);
        public delegate void CompareEventHandler(object sender, List<COMPARE_STATUS> list_cr);
        public delegate void OnSyncErrorEventHandler(object sender, List<COMPARE_STATUS> list_error);
        public delegate void AllDoneEventHandler(object sender);
        public delegate void FileEventHandler(object sender, String filename);

        public event OnSyncErrorEventHandler SyncError;
        public event CompareEventHandler CompareDone;
        public event AllDoneEventHandler AllDone;
        public event FileEventHandler OpenFile;

        public enum EXIT { OK, KO, CANCELLED };


        List<COMPARE_STATUS> list_compare = new List<COMPARE_STATUS>();
        List<COMPARE_STATUS> list_error = new List<COMPARE_STATUS>();

        public MACompare(ConfigurationV2 configuration, bool dealHiddenFile,
            bool overwriteNewerFile, double maxDiffDate)
        {
            _configuration = configuration;
            _dealHiddenFile = dealHiddenFile;
           
            _overwriteNewerFile = overwriteNewerFile;
            _maxDiffDate = maxDiffDate;


        }

        protected virtual void OnOpenFile(String filename)
        {
            if (OpenFile != null)
                OpenFile(this, filename);
        }

        protected virtual void OnAllDone()
        {
            if (AllDone != null)
                AllDone(this);
        }

        /// <summary>
        /// Raises the SyncError event.
        /// </summary>
        /// <param name="list_cr">The COMPARE_STATUS.</param>
        protected virtual void OnSyncError(List<COMPARE_STATUS> list_cr)
        {
            if (SyncError != null)
                SyncError(this, list_cr);
        }

        /// <summary>
        /// Raises the Compare event.
        /// </summary>
        /// <param name="list_cr">The COMPARE_STATUS.</param>
        protected virtual void OnCompare(List<COMPARE_STATUS> list_cr)
        {
            if (CompareDone != null)
                CompareDone(this, list_cr);
        }

        private String getCompareFullPath(String file)
        {
            return _configuration.folder_to_copy + file.Replace(_configuration.folder_to_save, "");

        }

        public int prepare()
        {
            filesToDeal = null;

            List<String> files = SymeLio.MAGetFiles(_configuration.folder_to_save, "*.*");
            last_error = SymeLio.getLastError();
            if (files.Count > 0)
            {
                filesToDeal = files;
                return filesToDeal.Count;
            }
            else
                return -1;


        }


        /// <summary>
        /// Gets the last error.
        /// </summary>
        /// <returns></returns>
        public String getLastError()
        {

            return last_error;
        }

        public int getStatus()
        {
            return percentStatus;
        }

        /// <summary>
        /// Does the work.
        /// </summary>
        /// <returns></returns>
        public EXIT DoWork(bool executeMD5,bool executeSynchronisation, BackgroundWorker backgroundWorker)
        {


            Eligible eligible = new Eligible(_configuration, _dealHiddenFile,_maxDiffDate);
            EXIT returned = EXIT.OK;



#if DEBUG
            bool debug = System.IO.File.Exists(@"c:\MyTemp\DebugCannotBe.txt");
#else
            bool debug = false;
#endif

            list_compare.Clear();
            list_error.Clear();

            List<History> listHistory = new List<History>();
            SimpleCopy sc = new SimpleCopy();

            int percentDivider = (filesToDeal.Count / 100) + 1;
            int nextPercent = 1;
            int previousPercent = -1;
            for (int i = 0; i < filesToDeal.Count; i++)
            {
                String file = filesToDeal[i];



                History history = new History();

                System.IO.FileInfo fi = null;
                try
                {

                    fi = new System.IO.FileInfo(file);
                    history.filename = fi.FullName;


                }
                catch (Exception e)
                {
                    fi = null;

                    System.Diagnostics.Debug.WriteLine("DoWork Exception FileInfo:" + e.Message);
                }

                history.ffiletype = FTYPE.FILE;
                history.id_configuration = _configuration.id;
                history.action = "copy";
                history.changetype = "compare";
                history.date = DateTime.Now;
                history.user = "";
                history.oldfilename = "";

                if (eligible.canBeListHistory(history))
                {
                    if (eligible.canBeSaveHistory(history, fi))
                    {
                        if (eligible.canBeCompareHistory(history))
                        {
                            String destination = getCompareFullPath(history.filename);


                            COMPARE_STATUS compare_status;
                            if (executeSynchronisation == true)
                            {
                                if (executeMD5)
                                    compare_status = sc.SynchronizeFileMD5(history.filename, destination
                                        , _overwriteNewerFile, _maxDiffDate);
                                else
                                    compare_status = sc.SynchronizeFile(history.filename, destination
                                        , _overwriteNewerFile, _maxDiffDate);
                                if (compare_status.last_error != "")
                                {
                                    list_error.Add(compare_status);
                                    OnSyncError(list_error);
                                }


                            }
                            else
                            {
                                if (executeMD5)
                                    compare_status = sc.CompareMD5(history.filename, destination, _maxDiffDate);
                                else
                                    compare_status = sc.CompareFile(history.filename, destination, _maxDiffDate);
                            }
                            if (compare_status.last_error != "")
                                returned = EXIT.KO;

                            if (!debug)
                                list_compare.Add(compare_status);

                        }
                        else
                        {
                            if (debug)
                            {
                                COMPARE_STATUS compare_status = new COMPARE_STATUS();
                                compare_status.file_source = history.filename;
                                compare_status.last_error = "Ignored on canBeCompareHistory";
                                compare_status.status = 4;
                                list_error.Add(compare_status);
                                OnSyncError(list_error);
                            }
                        }
                    }
                    else
                    {
                        if (debug)
                        {
                            COMPARE_STATUS compare_status = new COMPARE_STATUS();
                            compare_status.file_source = history.filename;
                            compare_status.last_error = "Ignored on canBeSaveHistory";
                            compare_status.status = 4;
                            list_error.Add(compare_status);
                            OnSyncError(list_error);
                        }
                    }
                }
                else
                {
                    if (debug)
                    {
                        COMPARE_STATUS compare_status = new COMPARE_STATUS();
                        compare_status.file_source = history.filename;
                        compare_status.last_error = "Ignored on canBeListHistory";
                        compare_status.status = 4;
                        list_error.Add(compare_status);
                        OnSyncError(list_error);
                    }
                }



                if (i == (percentDivider * nextPercent))
                {
                    nextPercent++;

                }

                if (backgroundWorker != null)
                {
                    percentStatus = (i * 100) / filesToDeal.Count;
                    if (previousPercent != percentStatus)
                    {
                        backgroundWorker.ReportProgress(percentStatus, history.filename);
                        Thread.Sleep(100);
                    }
                    previousPercent = percentStatus;

                    if (backgroundWorker.CancellationPending)
                    {

                        System.Diagnostics.Debug.WriteLine(" Cancelled");
                        OnCompare(list_compare);
                        list_compare.Clear();
                        OnAllDone();
                        return EXIT.CANCELLED;
                    }
                }

            }

            percentStatus = 100;
            if (backgroundWorker != null)
                backgroundWorker.ReportProgress(percentStatus);

            if (debug)
                list_compare = list_error;

            OnCompare(list_compare);
            list_compare.Clear();
            list_error.Clear();
            OnAllDone();
            return returned;

        }





    }

}
