/*
 * Manages the configuration window: it loads the backup configurations from the V2 database into
 * the folder list, fills the form for the selected entry, validates and saves edits, deletes
 * entries, and imports or exports the database file. List entry 0 is a default template for a new
 * configuration, and entries 1..n mirror the listIDs array; currentId holds the id shown in the
 * form and is empty for the template. A selection change runs through OnChangeFolder,
 * changeFolder, doChangeFolder, loadConfiguration and then selectFolder, with stopChangeFolder and
 * configurationHasChanged deciding whether the change is ignored, loaded, or paused behind a save
 * prompt held in wbTmp. Every change is reported through ManageShareMemory, whose daemon callbacks
 * (the FromDaemon methods) are marshalled onto the window's dispatcher, and synchronization
 * controls go through UISynchronize objects keyed by configuration id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text.RegularExpressions;
using ObdeDex;
using BravaTec;
using EvreZa;
using EvreZaRename;
using MeldeRiaCopy;
using ElraRel;
using PelteVik;

namespace MeldeRiaCopy
{
    /// <summary>
    /// Implements the callback interface so that ManageShareMemory, which receives this instance in
    /// the constructor, can call the FromDaemon methods back when the daemon reports plug, unplug,
    /// waiting-file or reinit events.
    /// </summary>
    public class ManageUI : IManageUIShareMemoryOtoCopy
    {
        public static string urlUpdate = "http://www.vendor.example/newVersionMeldeRiaCopy.php?action=currentversion";
        public static string downloadUri = "http://www.vendor.example/maotocopy/pub/setup.exe";
        /// <summary>
        /// Ends with an empty action parameter, so a caller completes the request by appending the
        /// action value to this string.
        /// </summary>
        public static string registrationUri = "http://www.vendor.example/newVersionMeldeRiaCopy.php?action=";
        private MainWindow mainWindow;
        /// <summary>
        /// Both values are negative so they can never collide with a real list index, which is 0 or
        /// more. In loadConfiguration, FIRST_ITEM (-1) selects entry 1 when at least one
        /// configuration exists and the template otherwise, while NEW_ITEM (-2) selects the entry
        /// whose id equals the id argument.
        /// </summary>
        private enum SELECTION { FIRST_ITEM = -1, NEW_ITEM = -2 };
        /// <summary>
        /// Index last shown by selectFolder; when unsaved edits block a selection change,
        /// loadConfiguration puts the list back on this index before asking whether to save.
        /// </summary>
        private int previousSelected;
        /// <summary>
        /// Drive lookup result for the shown configuration, written by the selectFolder worker body
        /// and by save when the destination folder is missing.
        /// </summary>
        private DriveToCopy driveToCopy;
        /// <summary>
        /// Maps each configuration id to the Label drawn for it in the folder list;
        /// loadConfiguration removes any old entry for an id before adding the new one, so
        /// Hashtable.Add never sees a duplicate key.
        /// </summary>
        private Hashtable labels = new Hashtable();

        /// <summary>
        /// Channel to the daemon; receives all configuration add, restart, delete, import, reinit
        /// and apply-history requests made by this class.
        /// </summary>
        ManageShareMemory manageShareMemory;
        /// <summary>
        /// Id of the configuration shown in the form. The empty string means template entry 0,
        /// which save treats as a new configuration to insert; daemon callbacks compare their id
        /// against this value to decide whether the window must update.
        /// </summary>
        public string currentId = "";
        private string previousCurrentId = "?";

        /// <summary>
        /// Parallel to the list box: slot i holds the configuration of list item i, with slot 0 the
        /// template, so its length is the configuration count plus one.
        /// </summary>
        private ConfigurationV2[] listIDs;
        private ConfigurationDBV2 configurationDB = new ConfigurationDBV2();
        private Glasse _glasse;
        /// <summary>
        /// Remembers recently used values for the extension combo boxes and the version suffix;
        /// selectFolder and save push the current values into it.
        /// </summary>
        private PreferenceValues preferenceValuesCombox = new PreferenceValues("MeldeRiaCopy", 30);
        private UserPref userPref;
        /// <summary>
        /// True while the selectFolder worker is running; changeFolder ignores selection events
        /// until asd_ChangeFolderCompleted clears it.
        /// </summary>
        private bool _changeFolderIsRunning = false;
        /// <summary>
        /// Starts true so selection and edit events raised before the first load are ignored;
        /// loadConfiguration sets it while it rebuilds and fills the form, so those programmatic
        /// changes are neither loaded again nor counted as user edits.
        /// </summary>
        private bool stopChangeFolder = true;
        /// <summary>
        /// Set by OnConfigurationChange when the user edits the form; while true, loadConfiguration
        /// shows the save prompt instead of switching entries.
        /// </summary>
        private bool configurationHasChanged = false;
        /// <summary>
        /// The one prompt window currently open (save, delete, import type or reinit). Each
        /// prompt's handlers hide, close and drop it, and the Closing handlers also clear it when
        /// the user closes it directly.
        /// </summary>
        private WindowBox wbTmp;
        

        /*
         * Constructor
         */
        public ManageUI(MainWindow window)
        {
            this.mainWindow = window;
           
            // Runs first so configurations from the V1 database are already in the V2 database
            // when the configuration table is read and handed to ManageShareMemory below.
            do_importFromV1();
            // Subscribed before any load; stopChangeFolder is still true, so the selection events
            // raised while the list is first filled are ignored by doChangeFolder.
            mainWindow.listBox_folders_to_save.SelectionChanged += OnChangeFolder;
            userPref = new UserPref(ManageUILicense.shortProductName);
            // A local database object shadows the field here; only its configuration table is
            // used, as the initial state given to the shared-memory manager.
            ConfigurationDBV2 configurationDB = new ConfigurationDBV2();
            Hashtable hashConfiguration = configurationDB.getConfigurations();
            manageShareMemory = new ManageShareMemory(hashConfiguration, this);
            // Must follow the ManageShareMemory construction, since it uses the instance built
            // from the configuration table and from this callback object.
            manageShareMemory.createForOtoCopy();
        }

        
        /***************************************************
         * Kill old process different session id
         ***************************************************/
        public void killOldProcess()
        {
            // Counts the running processes in this session whose name is the application's name or
            // its ".vshost" variant; the current process is included in that count.
            Process[] processes = Process.GetProcesses();
            int number = 0;
            foreach (Process item in processes)
            {
                if (item.ProcessName.CompareTo("MeldeRiaCopy") == 0 || item.ProcessName.CompareTo("MeldeRiaCopy.vshost") == 0)
                {
                  
                    if (item.SessionId == Process.GetCurrentProcess().SessionId)
                    {
                        number++;
                        Debug.WriteLine("Detect process (" + item.ProcessName + "," + item.Id + ")");
                    }
                }
            }
            // A count of 2 means exactly one other instance shares this session: the user is told,
            // the calling thread waits 3000 ms, and this window closes. With 3 or more the window
            // closes without a message, and with 1 this is the only instance and nothing happens.
            if (number == 2)
            {

                // The "%1" placeholder in the resource text is filled with the application name.
                warningMessageHTML("Information", MeldeRiaCopy.Properties.Resources.warnAlreadyLaunch.Replace("%1", MeldeRiaCopy.Properties.Resources.appName));
                System.Threading.Thread.Sleep(3000);
                mainWindow.Close();
            }
            if (number > 2)
            {
                mainWindow.Close();
            }

        }

        /*
         * StartApplyHistory
         */
        public void StartApplyHistory(ConfigurationV2 configuration)
        {
            
           
           // Reads the "start_synchro_auto" preference with true as the default, so the history is
           // applied unless the user has turned the option off.
           UserPref preference = new UserPref(ManageUILicense.shortProductName);

           if (preference.getValue("start_synchro_auto", true))
           
           {
               Debug.WriteLine("START APPLY WILL BE STARTED");
               // Only the configuration's id crosses to the daemon; the daemon looks up the rest
               // itself.
               manageShareMemory.OnStartApplyHistory(configuration.id);
           }

        }

        /***************************************************
         * Synchronisation
         ***************************************************/
        public void synchronizationProgess(int value, string file)
        {
            // Updates the progress bar and shows the file being processed next to it.
            Debug.WriteLine("synchronizationProgess:" + value);
            mainWindow.synchronizationBar.Value = value;
            mainWindow.progressBarFile.Text = file;
        }
        /// <summary>
        /// Same as the two-argument overload but clears the file label, for example when the
        /// progress is reset to 0.
        /// </summary>
        public void synchronizationProgess(int value)
        {
            Debug.WriteLine("synchronizationProgess:" + value);
            mainWindow.synchronizationBar.Value = value;
            mainWindow.progressBarFile.Text = "";
        }

        /*
        * Only copy
        */
        public void synchronizationExecuteCopy(bool value)
        {
           
            // Copy-only mode (value true) unchecks the database box and leaves the delete box
            // unchecked but enabled; value false checks the database box and unchecks and disables
            // the delete box. The delete box is unchecked after every call.
            mainWindow.chk_SynchroToDatabase.IsChecked = !value;
            mainWindow.chk_SynchroDelete.IsChecked = false;
         
            mainWindow.chk_SynchroDelete.IsEnabled = value;
        }

        /*
        * Delete option
        */
        public void synchronizationExecuteDelete(bool value)
        {
            mainWindow.chk_SynchroDelete.IsChecked = value;
        }

        public void chk_SynchroDelete_Click()
        {
            // Clicks are ignored while no UISynchronize exists for the shown configuration.
            UISynchronize sync_tmp = UISynchronize.get(currentId);
            if (sync_tmp == null)
                return;
            if (mainWindow.chk_SynchroDelete.IsChecked == true)
            {
                ConfigurationV2 configuration = configurationDB.getConfiguration(currentId);
                // When the configuration does not keep the source path under the destination, the
                // user is warned, with folder_to_copy filled into "{0}", before deletion is
                // enabled; the warning does not cancel the change.
                if (configuration.not_keep_path_to_save == 1)
                    warningMessageHTML("Information", MeldeRiaCopy.Properties.Resources.warning_remove_file_directory.Replace("{0}", configuration.folder_to_copy));


                sync_tmp.setExecuteDelete(true);
            }
            else
                sync_tmp.setExecuteDelete(false);

        }
		
		/*
		* Action clic box checkbox
		*/
		 
        public void chk_SynchroToDatabase_Click()
        {
            // Like chk_SynchroDelete_Click, ignores the click while there is no synchronisation
            // object for the current id.
            UISynchronize sync_tmp = UISynchronize.get(currentId);
            if (sync_tmp == null)
                return;

          
            // A checked database box means synchronizing to the database only, so copying is
            // turned off both on the synchronization object and in the controls;
            // synchronizationExecuteCopy also unchecks the delete option in either branch.
            if (mainWindow.chk_SynchroToDatabase.IsChecked == true)
            {
                sync_tmp.setExecuteCopy(false);
                synchronizationExecuteCopy(false);
            }
            else
            {
                sync_tmp.setExecuteCopy(true);
                synchronizationExecuteCopy(true);
            }

        }
		
		/*
		* Synchronization information
		*/
        public void synchronizationInfo(string message, bool isRed)
        {
            // The isRed flag is forwarded unchanged to the window, which owns how the message is
            // shown.
            mainWindow.synchronizationInfo(message,isRed);

        }
		/*
		* Bt
		*/
        public void EnableDisableSynchro(bool btApply, bool btCancel)
        {
            // The two buttons are set independently, so a caller can enable Cancel while disabling
            // Apply during a running synchronization.
            mainWindow.btApplySynchronize.IsEnabled = btApply;
            mainWindow.btCancelSynchronize.IsEnabled = btCancel;

        }

        public void OnApplySynchronize()
        {

            // Requires a UISynchronize for currentId, which the selectFolder worker creates when
            // the synchronize tab is visible and the destination drive is found; the context is
            // set to this id before the run starts.
            UISynchronize sync_tmp = UISynchronize.get(currentId);
            UISynchronize.setContext(currentId);
            sync_tmp.start_synchronization();
        }
        public void OnCancelSynchronize()
        {
            // Stops the synchronization object of the shown configuration; like
            // OnApplySynchronize, it expects that object to exist.
            UISynchronize sync_tmp = UISynchronize.get(currentId);
            sync_tmp.stop_synchronization();
        }

        /**
         * Event sur le changement de dossier
         * */
        private void OnChangeFolder(object sender, SelectionChangedEventArgs e)
        {
            // Raised for every selection change in the folder list, including the ones
            // loadConfiguration causes while rebuilding it; the flags checked further down filter
            // those out.
            Debug.WriteLine("onChangeFolder ");
            changeFolder();
        }

        /**
         * Event sur le changement de dossier
         * */
        public void changeFolder()
        {

            /* Modify for perfomance */
            if (_changeFolderIsRunning)
                return;


            // Reached only when no selectFolder worker is running, so quick successive clicks
            // cannot start overlapping loads.
            doChangeFolder();

        }

        void asd_ChangeFolderCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs when the selectFolder worker ends: clears the running flag so changeFolder
            // accepts selections again, and removes the overlay started in selectFolder.
            _changeFolderIsRunning = false;
            _glasse.stop();
        }


        public void doChangeFolder()
        {
            Debug.WriteLine("doChangeFolder()");
            // The tab selection is refreshed even when the method returns early below.
            mainWindow.selectTab();
            // Nothing is loaded when the list has no selection or while loadConfiguration is
            // rebuilding it (stopChangeFolder true).
            if (mainWindow.listBox_folders_to_save.SelectedIndex < 0 || stopChangeFolder)
            {
                Debug.WriteLine("mainWindow.listBox_folders_to_save.SelectedIndex = " + mainWindow.listBox_folders_to_save.SelectedIndex + " stopChangeFolder" + stopChangeFolder);
                return;
            }
            Debug.WriteLine("loadConfiguration()");

            // Passes the list index with a null id, so loadConfiguration either selects that index
            // or opens the save prompt when edits are pending.
            loadConfiguration(mainWindow.listBox_folders_to_save.SelectedIndex, null);
           
            Debug.WriteLine("currentId: " +currentId);
        }

        public void OnShowFiles(string constraint, string title)
        {
            // The sent-files view is always scoped to the shown configuration; constraint and
            // title are passed through unchanged.
            mainWindow.ShowSentFiles(currentId, constraint, title);

        }

        /*
             * The Daemon tell us  (we are in a task)
             * */
        public void FromDaemonUnPlugged(ShareMemOtocopy share_mem)
        {

            Debug.WriteLine("Receive Event from Daemon " + share_mem.id + " " + share_mem.action);

            // Messages for other configurations are ignored; the label is changed through
            // BeginInvoke because this callback comes from a task, not from the UI thread.
            if (share_mem.id.CompareTo(currentId) == 0)
            {
                mainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    mainWindow.info_volume.Content=MeldeRiaCopy.Properties.Resources.support_UnPlugged;
                }));


            }

        }


        /*
        * The Daemon tell us 
        * */
        public void FromDaemonPlugged(ShareMemOtocopy share_mem)
        {

            Debug.WriteLine("Receive Event from Daemon " + share_mem.id + " " + share_mem.action);

            // Mirror of FromDaemonUnPlugged: only the shown configuration is updated, through the
            // dispatcher.
            if (share_mem.id.CompareTo(currentId) == 0)
            { 
            
                 mainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => {
                    mainWindow.info_volume.Content = MeldeRiaCopy.Properties.Resources.support_Plugged;
            }));


            }

        }

        /*
              * The Daemon tell us 
              * */
        public void FromDaemonStopConfiguration(ShareMemOtocopy share_mem)
        {

            // Only logged; the stop event changes nothing in the window.
            Debug.WriteLine("Receive Event from Daemon " + share_mem.id + " " + share_mem.action);


        }

        /*
     * The Daemon tell us 
     * */
        public void FromDaemonStartConfiguration(ShareMemOtocopy share_mem)
        {

            // Only logged; the start event changes nothing in the window.
            Debug.WriteLine("Receive Event from Daemon " + share_mem.id + " " + share_mem.action);


        }

        /*
    * The Daemon tell us 
    * */
           public void FromDaemonUpdateNbFilesWaiting(ShareMemOtocopy share_mem)
        {


           Debug.WriteLine("Receive Event from Daemon " + share_mem.id + " " + share_mem.action);


            // Handled only for the shown configuration. updateNbFilesWaiting runs on the calling
            // thread under its lock, while the sent-files grid refresh is queued to the dispatcher
            // and happens only when the statistic's apply_history_to_copy is 0.
            if (share_mem.id.CompareTo(currentId) == 0)
            {



                Statistic statistic = updateNbFilesWaiting();
                if (statistic.apply_history_to_copy == 0)
                {
                    mainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {


                        mainWindow.updateDataGridSentFiles(currentId);


                    }));

                }
            }


        }

                     /*
         * Update NbFilesWaiting  synchronized currentId
         */
           public Statistic updateNbFilesWaiting()
        {
            // Locks on this instance so that daemon callbacks and UI calls do not read and rewrite
            // the statistic at the same time.
            lock (this)
            {
                Debug.WriteLine("NbFilesWaiting:" + currentId);
                StatisticDB statisticDB = new StatisticDB(currentId);
                Statistic statistic = statisticDB.getStatistic();
                // When no statistic can be read, the saved date is set to now and the statistic is
                // read again; if it is still missing, the display is left untouched and null is
                // returned.
                if (statistic != null)
                {
                    mainWindow.updateNbFilesWaiting(statistic);
                }
                else
                {
                    statisticDB.updateSavedDate(currentId, DateTime.Now);
                    statistic = statisticDB.getStatistic();
                    if (statistic != null)
                    {
                        mainWindow.updateNbFilesWaiting(statistic);
                    }



                }
                return statistic;

            }



        }

        /**
          * Setter SelectedValueCombobox
          */
        private void setSelectedValueCombobox(ComboBox comboBox, int value)
        {

            // Selects the first item whose Tag converts to the requested integer, for example Tag
            // "30" for value 30; with no match the current selection stays. Every Tag must hold a
            // numeric string, since Convert.ToInt32 is applied to each item until a match is
            // found.
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                ComboBoxItem comboBoxItem = (ComboBoxItem)comboBox.Items[i];
                if (value == Convert.ToInt32(comboBoxItem.Tag.ToString()))
                {
                    comboBoxItem.IsSelected = true;
                    break;
                }


            }
        }

         /**
          * Setter 
          */
        private void setValuesComboboxVersion_extension(string value)
        {

            // The combo box is rebuilt from the defaults on each call, so a custom value added for
            // a previous configuration does not linger.
            setDefaultComboboxVersion_extension();
            int find = -1;
            int i = 0;
            foreach (string item in mainWindow.version_extension.Items)
            {
                // A later equal item would overwrite find, but the rebuilt list holds distinct
                // strings, so at most one item matches.
                if (item.CompareTo(value) == 0)
                    find = i;
                i++;
            }
            
            // An unknown pattern is appended and selected: the 13 defaults take indexes 0 to 12,
            // so a custom value such as "_yyyyMMdd" lands at index 13.
            if (find < 0)
            {
                mainWindow.version_extension.Items.Add(value);
                find = mainWindow.version_extension.Items.Count - 1;
            }
                  

            mainWindow.version_extension.SelectedIndex = find;
        }


        private void setDefaultComboboxVersion_extension()
        {
            // Each entry is a .NET custom date and time format; save formats the current time with
            // the chosen one to check that it is valid.
            mainWindow.version_extension.Items.Clear();
            mainWindow.version_extension.Items.Add("_yyyy-MM-dd_HHmmss");
            mainWindow.version_extension.Items.Add("_yy-MM-dd_HHmmss");
            mainWindow.version_extension.Items.Add("_MM-dd_HHmmss");
            mainWindow.version_extension.Items.Add("_MM-dd_HHmm");
            mainWindow.version_extension.Items.Add("_MM-dd_HH");
            mainWindow.version_extension.Items.Add("_MM-dd");
            mainWindow.version_extension.Items.Add("_dd_HHmmss");
            mainWindow.version_extension.Items.Add("_dd_HHmm");
            mainWindow.version_extension.Items.Add("_dd_HH");
            mainWindow.version_extension.Items.Add("_dd");
            mainWindow.version_extension.Items.Add("_HHmmss");
            mainWindow.version_extension.Items.Add("_HHmm");
            mainWindow.version_extension.Items.Add("_HH");

        }

        /**
         * Make folder selected
         */
        private void selectFolder(int num)
        {
            bool debug = false;
            // The debug flag is local and false, so these trace lines print only when it is
            // changed here.
            MADebug.WriteLine(debug, "selectFolder(" + num + ")");

            // Entry 0 is the new-configuration template: the Apply button reads "add", Delete is
            // hidden, and only the configuration tab and its toggle stay visible, because
            // notifications, synchronization and sent files need a saved configuration.
            if (num == 0)
            {
                mainWindow.btApply.Content = MeldeRiaCopy.Properties.Resources.add;
                mainWindow.btDelete.Visibility = Visibility.Hidden;
                mainWindow.myTabSynchronize.Visibility = Visibility.Collapsed;
            
                mainWindow.myTabNotifications.Visibility = Visibility.Collapsed;

                
                mainWindow.myTabConfiguration.Visibility = Visibility.Visible;
                    
                mainWindow.myTabSentFiles.Visibility = Visibility.Collapsed;
                mainWindow.btToggleConfiguration.IsDefault = true;
                mainWindow.btToggleNotification.IsDefault = false;
                mainWindow.btToggleSynchronization.IsDefault = false;
                mainWindow.btToggleDataSent.IsDefault = false;

              
                    mainWindow.btToggleNotification.Visibility = Visibility.Collapsed;
                    mainWindow.btToggleSynchronization.Visibility = Visibility.Collapsed;
                    mainWindow.btToggleDataSent.Visibility = Visibility.Collapsed;

                



            }
            else
            {
                // Any saved configuration gets back the toggles, the apply label and the Delete
                // button hidden for the template.
                mainWindow.btToggleNotification.Visibility = Visibility.Visible;
                mainWindow.btToggleSynchronization.Visibility = Visibility.Visible;
                mainWindow.btToggleDataSent.Visibility = Visibility.Visible;
                mainWindow.btApply.Content = MeldeRiaCopy.Properties.Resources.bt_apply;
                mainWindow.btDelete.Visibility = Visibility.Visible;
            }
           
            mainWindow.selectTab();
            MADebug.WriteLine(debug, "=>selectFolder(" + num + ") ==============================================================");
            // num must be a valid index into listIDs (0 to configuration count); loadConfiguration
            // resets out-of-range values to 0 before calling.
            ConfigurationV2 configuration = listIDs[num];
            mainWindow.tbInfoApply.Text = "";
            mainWindow.listBox_folders_to_save.SelectedItem = num;
            mainWindow.listBox_folders_to_save.SelectedIndex = num;
            mainWindow.folder_to_copy.Text = configuration.folder_to_copy;
            // Writes the fallback name back into the configuration, so an unnamed entry shows the
            // last segment of its folder_to_save.
            configuration.name = getConfigurationName(configuration);
            mainWindow.label_name.Text = configuration.name;
            mainWindow.folder_to_save.Text = configuration.folder_to_save;
            // The extension lists are sorted on ',' before they are stored as the last value and
            // shown, so the same set always reads in the same order.
            string valuesTmp = PreferenceValues.sortString(configuration.extensions_to_ignore, ',');
            preferenceValuesCombox.setLastValue("extensions_to_ignore", valuesTmp);
            preferenceValuesCombox.setComboBox("extensions_to_ignore", mainWindow.extensions_to_ignore, new string[]{""}, valuesTmp);
            preferenceValuesCombox.setLastValue("extensions_to_save", PreferenceValues.sortString(configuration.extensions_to_save, ','));
            preferenceValuesCombox.setComboBox("extensions_to_save", mainWindow.extensions_to_save);
            // The database stores these options as integers, and only the value 1 checks a box;
            // keep_path_tosave is the inverse of not_keep_path_to_save.
            mainWindow.recursif.IsChecked = false;
            if (configuration.recursif == 1)
                mainWindow.recursif.IsChecked = true;

            mainWindow.configuration_enable.IsChecked = false;
            if (configuration.status == 1)
                mainWindow.configuration_enable.IsChecked = true;

            mainWindow.keep_path_tosave.IsChecked = true;
            if (configuration.not_keep_path_to_save == 1)
                mainWindow.keep_path_tosave.IsChecked = false;

            // The greedy pattern removes everything up to the last colon, i.e. the drive prefix.
            // Example: folder_to_copy "E:\Backup" and folder_to_save "C:\Users\a\Docs" give
            // "E:\Backup\Users\a\Docs", the path used to fill the tooltip.
            Regex r = new Regex("^.+:");
            string folder_to_save_text = configuration.folder_to_copy + r.Replace(configuration.folder_to_save, "");

            mainWindow.keep_path_tosave.ToolTip = MeldeRiaCopy.Properties.Resources.keep_path_of_folder_to_saveTip.Replace("%1", folder_to_save_text).Replace("%2", configuration.folder_to_copy);
            mainWindow.keep_label.ToolTip= mainWindow.keep_path_tosave.ToolTip;

            // Set before the asynchronous part starts, so the worker body and the daemon callbacks
            // already see the new id.
            currentId = configuration.id;

            // An empty suffix falls back to the first default pattern, so the combo box always has
            // a selection.
            if (configuration.version_extension.CompareTo("") == 0)
                configuration.version_extension = "_yyyy-MM-dd_HHmmss";

            setValuesComboboxVersion_extension(configuration.version_extension);
             // These three combos rely on the stored integers being present as item Tags;
             // otherwise the previous selection remains shown.
             setSelectedValueCombobox(mainWindow.version_number, configuration.version_number);
            
            setSelectedValueCombobox(mainWindow.max_size_to_ignore, configuration.max_size);
            setSelectedValueCombobox(mainWindow.delay_before_saving, configuration.delay_before_saving);

            /* Default */
            mainWindow.folder_to_copy.IsEnabled = true;
            // Reset before the drive lookup so a previous unplugged state does not carry over; the
            // worker disables these again if the destination drive is not found.
            mainWindow.label_folder_to_copy.IsEnabled = true;
            mainWindow.btfolder_to_copy.IsEnabled = true;
            mainWindow.volume_name.Text = "";
            mainWindow.info_volume.Content = "";
            // Only saved configurations get the drive lookup and statistics, which run behind the
            // overlay started below.
            if (num != 0)
            {

                // Set before the worker starts so changeFolder rejects selections until
                // asd_ChangeFolderCompleted runs.
                _changeFolderIsRunning = true;
                if (_glasse != null)
                    _glasse.stop();
                _glasse = new Glasse(mainWindow, mainWindow.glasse);



                BackgroundWorker _changeFolder = new BackgroundWorker();



                // The worker body waits 1 ms and hands the whole update to
                // mainWindow.callDispatcher, so the controls are changed through the window's
                // dispatcher.
                _changeFolder.DoWork += delegate(object sender1, DoWorkEventArgs e1)
                {
                    System.Threading.Thread.Sleep(1);
               

                    mainWindow.callDispatcher(() =>
                    {
                        StatisticDB statisticDB = new StatisticDB(currentId);
                        Statistic statistic = statisticDB.getStatistic();
                        if (statistic != null)
                        {
                            mainWindow.updateNbFilesWaiting(statistic);
                        }

                        // findDrive locates the destination on the drives present now; a non-null
                        // folder means the destination was found, possibly under a different drive
                        // letter, which is then shown in place of the stored path.
                        DirToCopy dirToCopy = new DirToCopy(configuration);
                        driveToCopy = dirToCopy.findDrive();
                        MADebug.WriteLine(debug, "driveToCopy:" + driveToCopy.drive);
                        MADebug.WriteLine(debug, "driveToCopy:" + driveToCopy.volume_name);
                        MADebug.WriteLine(debug, "driveToCopy:" + driveToCopy.folder);

                        if (driveToCopy.folder != null)
                        {
                            mainWindow.volume_name.Text = driveToCopy.volume_name;
                            mainWindow.folder_to_copy.Text = driveToCopy.folder;
                            mainWindow.btApplySynchronize.IsEnabled = true;
                            mainWindow.groupBoxSynchronize.IsEnabled = true;
                            // The synchronization object is only created or refreshed when its tab
                            // is visible; an existing object for this id is reused and given the
                            // current configuration before the context is switched to it.
                            if ((Visibility)mainWindow.myTabSynchronize.Visibility == Visibility.Visible)
                            {
                                UISynchronize sync_tmp = UISynchronize.get(configuration.id);
                                if (sync_tmp == null)
                                    sync_tmp = new UISynchronize(configuration, this);

                                sync_tmp.setConfiguration(configuration);
                                UISynchronize.setContext(configuration.id);
                            }



                        }
                        else
                        {
                            // Destination not found: the synchronization panel is reset to its
                            // initial state with an empty context, and the destination field and
                            // its buttons are disabled, since the folder cannot be changed while
                            // the drive is absent.
                            if ((Visibility)mainWindow.myTabSynchronize.Visibility == Visibility.Visible)
                            {
                                UISynchronize.setContext("");
                                synchronizationProgess(0);
                                synchronizationExecuteCopy(true);
                                synchronizationExecuteDelete(false);
                                synchronizationInfo(MeldeRiaCopy.Properties.Resources.Synchro_initial, false);
                                EnableDisableSynchro(false, false);
                            }
                            mainWindow.volume_name.Text = configuration.volume_name;
                            mainWindow.info_volume.Content = MeldeRiaCopy.Properties.Resources.support_UnPlugged;
                            mainWindow.folder_to_copy.Text = configuration.folder_to_copy;
                            mainWindow.folder_to_copy.IsEnabled = false;
                            mainWindow.label_folder_to_copy.IsEnabled = false;
                            mainWindow.btfolder_to_copy.IsEnabled = false;
                            mainWindow.btApplySynchronize.IsEnabled = false;
                            mainWindow.groupBoxSynchronize.IsEnabled = false;
                        }


                        // Grids and counters are refreshed last, after the drive state is known,
                        // and the index is recorded as previousSelected for a later rollback in
                        // loadConfiguration.
                        mainWindow.updateDataGridNotifications(currentId);
                        mainWindow.updateDataGridSentFiles(currentId);
                        updateNbFilesWaiting();
                        previousCurrentId = currentId;
                        previousSelected = num;

                    });
                };

                _changeFolder.RunWorkerCompleted += new RunWorkerCompletedEventHandler(asd_ChangeFolderCompleted);
                _glasse.start(true, false);
                _changeFolder.RunWorkerAsync();
            }
            else
            {
                // The template has no statistics, so the counters are cleared by passing null.
                mainWindow.updateNbFilesWaiting(null);
                previousCurrentId = currentId;
                previousSelected = num;
            }



        }
        /**
         *  LoadForm
         */
         public void loadForm()
         {
             // Loads with FIRST_ITEM, so the first saved configuration is shown if any exists,
             // otherwise the template.
             loadConfiguration(-1, null);
         }


         /**
          *  Return the folder when a source lies inside a destination (or the reverse)
          */
         private string checkIfSourceIsDestination(ConfigurationV2 c, bool checkSource)
         {

             bool debug = false;
 
             // Reads all stored configurations; the one being checked is skipped by id, so for a
             // new configuration (empty id) every stored one is compared.
             ConfigurationDBV2 configurationDB = new ConfigurationDBV2();
             Hashtable hashConfiguration = configurationDB.getConfigurations();

             foreach (string item in hashConfiguration.Keys)
             {
                 ConfigurationV2 configuration = (ConfigurationV2)hashConfiguration[item];
                 if (configuration.id != c.id)
                 {
                     if (checkSource)
                     {
                         // Backslashes become '@' and a trailing '@' is added so the match falls
                         // on whole path segments. Example: folder_to_save "C:\Docs" gives
                         // "^C:@Docs@.*", which matches "C:\Docs\Sub" ("C:@Docs@Sub@") and
                         // "C:\Docs" itself, but not "C:\Docs2". The comparison is case-sensitive.
                         Regex r = new Regex("^" + Regex.Escape(configuration.folder_to_save.Replace("\\", "@")) + "@.*");

                         Match match = r.Match(c.folder_to_copy.Replace("\\", "@") + "@");

                         // checkSource true: c's folder_to_copy lies inside another
                         // configuration's folder_to_save, and c's folder_to_copy is returned.
                         if (match.Success && match.Length > 0)
                         {
                             MADebug.WriteLine(debug, "Match:" + match.Value);
                             return c.folder_to_copy;

                         }
                     }
                     else
                     {
                         // checkSource false, the reverse: another configuration's folder_to_copy
                         // lies inside c's folder_to_save, and that configuration's folder_to_copy
                         // is returned.
                         Regex r = new Regex("^" + Regex.Escape(c.folder_to_save.Replace("\\", "@")) + "@.*");

                         Match match = r.Match(configuration.folder_to_copy.Replace("\\", "@") + "@");

                         MADebug.WriteLine(debug, "^" + c.folder_to_save.Replace("\\", "@") + "@.*");
                         MADebug.WriteLine(debug, configuration.folder_to_copy.Replace("\\", "@") + "@");

                         if (match.Success && match.Length > 0)
                         {
                             MADebug.WriteLine(debug, "Match:" + match.Value);
                             return configuration.folder_to_copy;
                         }
                     }


                 }
             }
             // Null means no overlap was found with any other stored configuration.
             return null;
         }

         /**
          *  Effacer
          */
         private void DeleteItem()
         {


             // Requires a selected list entry; the configuration itself is then looked up by
             // currentId.
             if (mainWindow.listBox_folders_to_save.SelectedIndex < 0)
                 return;


             ConfigurationDBV2 configurationDB = new ConfigurationDBV2();
             // Called for its side effect of filling the cache read by getConfigurationFromCache.
             configurationDB.getConfigurations();

             ConfigurationV2 configuration = configurationDB.getConfigurationFromCache(currentId);

             // A copy is taken before deletion so the daemon can still be told what was removed
             // once the rows are gone.
             ConfigurationV2 newConfiguration = ConfigurationV2.clone(configuration);
        
             Debug.WriteLine("Delete ITEM:" + configuration.id);
             DirToCopy dirToCopy = new DirToCopy(configuration);
             // Removes the identifier that the destination folder holds for this configuration.
             dirToCopy.deleteID();

             HistoryDB historyDB = new HistoryDB(configuration.id);
             MAHistoRenameDB maHistoryRename = new MAHistoRenameDB(configuration.id);
             EventlogDB eventlogDB = new EventlogDB(currentId);

             StatisticDB statisticDB = new StatisticDB(currentId);

             bool success = true;
             // '&=' on bool does not short-circuit, so every deletion below runs even after one
             // fails, and success is false if any step failed.
             success &= configurationDB.delConfiguration(configuration);
             success &= eventlogDB.deleteEvenlogs("");
             success &= statisticDB.deleteStatistics("");
             success &=  historyDB.deleteHistories("", historyDB.selectCount(""));
             success &=  maHistoryRename.deleteHistoriesRename("");
             string erreurs = "";
             if (!success)
             {
                 // Error text is gathered from the configuration, history and event-log stores
                 // only, and shown in one warning.
                 erreurs += configurationDB.getLastErrors();
                 erreurs += historyDB.getLastErrors();
                 erreurs += eventlogDB.getLastErrors();
                 warningMessageHTML(MeldeRiaCopy.Properties.Resources.error, erreurs);

             }

             manageShareMemory.OnDeleteConfiguration(newConfiguration);


             // Cleared before reloading so loadConfiguration does not show the save prompt, then
             // reloads with FIRST_ITEM.
             configurationHasChanged = false;
             loadConfiguration(-1, null);

         }
         /**
          * User use action UI 
          */
         public void OnConfigurationChange()
         {

            
             // Edits are only recorded once loadConfiguration has finished filling the form;
             // changes made while stopChangeFolder is true are programmatic.
             if (!stopChangeFolder)
             {
                 Debug.WriteLine("OnConfigurationChanged:");
                 configurationHasChanged = true;
             }
             

         }
         /**
          * Save Callback
          */
         private void OnCancelSaving(object sender, RoutedEventArgs e)
         {

             // turn our state flag off
             configurationHasChanged = false;
             // hide the window as closing it would cause it to be disposed
             wbTmp.Hide();
             // we're done with the dialog so it's ok to close it
             wbTmp.Close();
             // release it until next time we might need it
             wbTmp = null;
             // Discarding edits: the button's DataContext holds the list index the user asked for,
             // which is now loaded since the flag has been cleared.
             mainWindow.IsEnabled = true;
             int num_selected = (int)((Button)sender).DataContext;


             loadConfiguration(num_selected, null);
         }

         /*
          * Delete Callback
          */
         private void OnCancelDeleting(object sender, RoutedEventArgs e)
         {

             // turn our state flag off
             configurationHasChanged = false;
             // hide the window as closing it would cause it to be disposed
             wbTmp.Hide();
           
             // we're done with the dialog so it's ok to close it
             wbTmp.Close();
           
             // release it until next time we might need it
             wbTmp = null;
             mainWindow.IsEnabled = true;

         }

         /**
          * Save Callback if closing this window
          */
         private void wbTmp_Closing(object sender, System.ComponentModel.CancelEventArgs e)
         {

             // Also covers a prompt closed from its title bar: the edits are discarded without
             // reloading, and the list stays on previousSelected as restored by loadConfiguration.
             configurationHasChanged = false;
             mainWindow.IsEnabled = true;
             wbTmp = null;

         }

         private void OnApplySaving(object sender, RoutedEventArgs e)
         {
             // Close raises wbTmp_Closing, which clears configurationHasChanged before save runs,
             // so the reload below cannot open the prompt again.
             wbTmp.Hide();
             wbTmp.Close();
             wbTmp = null;
             mainWindow.IsEnabled = true;
             // The index the user asked for before the prompt appeared.
             int num_selected = (int)((Button)sender).DataContext;
             // save() rebuilds and re-sorts the list, so the target is found again by its id.
             string id_selected = num_selected > 0 ? listIDs[num_selected].id : null;

             // save itself reloads with the saved id; this second load moves to the requested
             // entry, found by id for saved entries, or passes 0 or a negative value through
             // unchanged. If save fails nothing is reloaded and the form keeps its edits.
             if (save())
                 loadConfiguration(num_selected > 0 ? (int)SELECTION.NEW_ITEM : num_selected, id_selected);
         }

         private void OnApplyDeleting(object sender, RoutedEventArgs e)
         {
             // The prompt is closed first so its Closing handler has re-enabled the main window
             // before the deletion runs.
             wbTmp.Hide();
             wbTmp.Close();
             wbTmp = null;
           
             mainWindow.IsEnabled = true;
            
             DeleteItem();
         }
         public void confirmDeleting()
         {
             // Any dialog still open is closed first; its Closing handler runs as part of Close.
             if (wbTmp != null)
             {
                 wbTmp.Hide();
                 wbTmp.Close();
             }
             WindowBox wb_tmp = new WindowBox();
             wbTmp = wb_tmp;
             // Closing this prompt from its title bar cancels the deletion and re-enables the main
             // window through wbTmp_Closing.
             wbTmp.Closing += new System.ComponentModel.CancelEventHandler(wbTmp_Closing);
             wb_tmp.messageBoxHtml("Information", MeldeRiaCopy.Properties.Resources.message_question_todelete, 2);

             // The main window stays disabled until one of the buttons or the Closing handler
             // enables it again.
             mainWindow.IsEnabled = false;

             StackPanel stackPanel = new StackPanel();
             WrapPanel wp = new WrapPanel();

             Button button_wra_validation = new Button();
             button_wra_validation.Content = ElraRel.Properties.Resources.windowBoxYes;//"Oui";
             button_wra_validation.FontSize = 9;
             button_wra_validation.Width = 60;
             button_wra_validation.Margin = new System.Windows.Thickness(1, 1, 1, 1);
             
            
             button_wra_validation.Click += OnApplyDeleting;
             Button button_wra_cancel = new Button();
             wp.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
             button_wra_cancel.Content = ElraRel.Properties.Resources.windowBoxNo;// "Non";
             button_wra_cancel.FontSize = 9;
             button_wra_cancel.Width = 60;
             button_wra_cancel.Margin = new System.Windows.Thickness(1, 1, 1, 1);
             
             button_wra_cancel.Click += OnCancelDeleting;
             // No is added before Yes, so in the right-aligned panel Yes is the rightmost button.
             wp.Children.Add(button_wra_cancel);
             wp.Children.Add(button_wra_validation);
             
             
             stackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
             wp.Margin = new System.Windows.Thickness(10,1,10, 1);
             stackPanel.HorizontalAlignment =System.Windows.HorizontalAlignment.Right;
             stackPanel.Children.Add(wp);
            
             
             // The panel is placed below the message; the value 30 is passed as given to
             // addButtonsOrOther.
             wb_tmp.addButtonsOrOther(stackPanel, 30);
             wb_tmp.Show();
         }


         /**
          * load (configuration)
          * 1)collect parameter, 2)selectfolder
          */
         public void loadConfiguration(int num_selected, string id)
         {
             bool debug = false;
             MADebug.WriteLine(debug, "loadConfiguration(" + num_selected + ",id="+id+")");
            

             // The list is read from the database on every call, so external changes such as a
             // deletion or import appear after the reload.
             List<ConfigurationV2> configurations = configurationDB.getListConfigurations();

             /* Init selection if error */
             if (num_selected > configurations.Count)
             {
                 num_selected = 0;
                 id = null;
                 Debug.WriteLine("loadConfiguration(RESET TO ZERO" + num_selected + ",id=" + id + ")");


             }
             // Unsaved edits: the list goes back to previousSelected and a save prompt opens
             // instead of switching. The handler is detached around the rollback so it does not
             // fire another load, and both buttons carry the requested index in DataContext for
             // OnApplySaving or OnCancelSaving.
             if (configurationHasChanged)
             {

                
                 mainWindow.listBox_folders_to_save.SelectionChanged -= OnChangeFolder;
                 mainWindow.listBox_folders_to_save.SelectedIndex = previousSelected;
                 mainWindow.listBox_folders_to_save.SelectionChanged += OnChangeFolder;
				

                 WindowBox wb_tmp = new WindowBox();
                 wbTmp = wb_tmp;
                 wbTmp.Closing += new System.ComponentModel.CancelEventHandler(wbTmp_Closing);
                 wb_tmp.messageBoxHtml("Information", MeldeRiaCopy.Properties.Resources.message_question_tosave, 2);

                 mainWindow.IsEnabled = false;

                 StackPanel stackPanel = new StackPanel();
                 WrapPanel wp = new WrapPanel();

                 Button button_wra_validation = new Button();
                 button_wra_validation.Content = ElraRel.Properties.Resources.windowBoxYes;//"Oui";
                 button_wra_validation.Width = 50;
                 button_wra_validation.FontSize = 9;
                 button_wra_validation.DataContext = num_selected;
                 button_wra_validation.Margin = new System.Windows.Thickness(1, 1, 1, 1);


                 button_wra_validation.Click += OnApplySaving;
                 Button button_wra_cancel = new Button();
                 wp.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                 button_wra_cancel.Content = ElraRel.Properties.Resources.windowBoxNo;// "Non";
                 button_wra_cancel.Width = 50;
                 button_wra_cancel.FontSize = 9;
                 button_wra_cancel.DataContext = num_selected;
                 button_wra_cancel.Margin = new System.Windows.Thickness(1, 1, 1, 1);

                 button_wra_cancel.Click += OnCancelSaving;
                 wp.Children.Add(button_wra_cancel);
                 wp.Children.Add(button_wra_validation);


                 stackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                 wp.Margin = new System.Windows.Thickness(10, 1, 10, 1);
                 stackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                 stackPanel.Children.Add(wp);


                 wb_tmp.addButtonsOrOther(stackPanel, 30);
                 wb_tmp.Show();

                 
                 // Returns without touching the list; the chosen button handler calls
                 // loadConfiguration again.
                 return;
             }
             
             // From here until the end of the method, selection and edit events raised by the
             // rebuild are ignored.
             stopChangeFolder = true;

             // remove all items except the first
             if (mainWindow.listBox_folders_to_save.Items.Count > 1)
             {
                 // Removes items from the end down to index 1, keeping item 0, the template entry.
                 // Example: with 4 items, indexes 3, 2 and 1 are removed in that order.
                 for (int i = mainWindow.listBox_folders_to_save.Items.Count; i > 1; i--)
                     mainWindow.listBox_folders_to_save.Items.RemoveAt(i - 1);
             }


             MADebug.WriteLine(debug, "DONE");
             listIDs = new ConfigurationV2[configurations.Count + 1];

             // first choice in the list
             ConfigurationV2 default_configuration = new ConfigurationV2();
             // The template has an empty id, which save and selectFolder treat as a new
             // configuration.
             default_configuration.id = "";
             // The template proposes the user's Documents folder as the folder to watch, with a
             // default ignore list and "*.*" to save.
             default_configuration.folder_to_save = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
             default_configuration.extensions_to_ignore = "*.zip,*.ini,*.db,*.exe,*.com,*.bin,*.dll,*.dat,*.lnk,*.log,*.tmp";
             default_configuration.extensions_to_save = "*.*";
             default_configuration.folder_to_copy = "";
             default_configuration.status = 1;
             DirToCopy dirToCopy = new DirToCopy(default_configuration);
             // When a USB drive is found, the template proposes a folder named "OtoCopy_Backup"
             // appended directly to the drive string returned by findUsbDrive; otherwise
             // folder_to_copy stays empty.
             DriveToCopy driveToCopy = dirToCopy.findUsbDrive();
             if (driveToCopy.drive != null)
             {
                 default_configuration.folder_to_copy = driveToCopy.drive + "OtoCopy_Backup";

             }

             listIDs[0] = default_configuration;
             int i_list = 0;
             int i_label = 0;

             foreach (ConfigurationV2 configuration in configurations)
             {
                 WrapPanel stackpanel;
                 Image item;
                 Label label;
                 // Configuration n of the list goes to slot n + 1, matching the list item added
                 // for it below.
                 listIDs[i_list + 1] = configuration;
                 stackpanel = new WrapPanel();
                 // Records the list index of the configuration whose id equals the requested id,
                 // used for NEW_ITEM; it stays 0 when no id matches.
                 if (id != null && id.CompareTo(configuration.id) == 0)
                 {
                     i_label = i_list + 1;
                 }
                 item = DorleVik.addImage("folderClosed.gif");
                 label = new Label();
                 
                 stackpanel.Margin = new System.Windows.Thickness(0);
                 label.Padding = new System.Windows.Thickness(1,1,1,0);

                 label.Content = getConfigurationName(configuration);


                 if (labels.ContainsKey(configuration.id))
                 {
                     labels.Remove(configuration.id);
                 }

                 // Disabled configurations (status other than 1) are drawn in gray.
                 if (configuration.status != 1)
                 {
                     label.Foreground = Brushes.Gray;
                 }
                 labels.Add(configuration.id, label);
                 stackpanel.Children.Add(item);
                 stackpanel.Children.Add(label);
                 mainWindow.listBox_folders_to_save.Items.Add(stackpanel);
                 mainWindow.listBox_folders_to_save.Items.Refresh();
                 i_list++;
             }

             MADebug.WriteLine(debug, "num_selected:" + num_selected);
             if (num_selected == (int)SELECTION.FIRST_ITEM)
             {
                 // With at least one saved configuration the first one is shown, otherwise the
                 // template.
                 if (i_list > 0  && num_selected == (int)SELECTION.FIRST_ITEM)
                     selectFolder(1);
                 else
                     selectFolder(0);
             }
             else if (num_selected == (int)SELECTION.NEW_ITEM)
             {
                 // An id not found in the list selects the template, as i_label stayed 0.
                 selectFolder(i_label);
             }
             else
             {
                 selectFolder(num_selected);
             }


             // Reset only after selectFolder has filled the form, so those programmatic changes
             // neither reload nor mark the form as edited.
             stopChangeFolder = false;
             configurationHasChanged = false;

         }
          
       
         // Get configuration name or folder name
         string getConfigurationName(ConfigurationV2 c)
         {
             // Used when an exception is thrown, for example when the name is null.
             string name = "NoName";
             try
             {
                 // An empty name is replaced by the last segment of folder_to_save, e.g.
                 // "C:\Users\a\Docs" gives "Docs"; a path ending in a separator gives an empty
                 // string.
                 if (c.name.CompareTo("") == 0)
                     name = System.IO.Path.GetFileName(c.folder_to_save);
                 else
                     return c.name;
             }
             catch (Exception e)
             {
                 Debug.WriteLine("Can't find name to configuration.name:" + e.Message);

             }
             return name;

         }
         /**
          *  Save
          *  return false if an error occurred
          */
         public bool save()
         {
             Debug.WriteLine("mainWindow.folder_to_copy:" + mainWindow.folder_to_copy);

             ConfigurationV2 configuration = new ConfigurationV2();
             string errors = "";

             // mdified for remove white space
             try
             {
                 // Whitespace is removed and runs of commas collapsed, e.g. "*.doc, ,*.txt"
                 // becomes "*.doc,,*.txt" and then "*.doc,*.txt"; the cleaned text is written back
                 // to the combo box.
                 Regex r = new Regex("\\s+");
                 string newString = r.Replace(mainWindow.extensions_to_save.Text, "");

                 r = new Regex(",+");
                 newString = r.Replace(newString, ",");
                 mainWindow.extensions_to_save.Text = newString;

                 r = new Regex("\\s+");
                 newString = r.Replace(mainWindow.extensions_to_ignore.Text, "");

                 r = new Regex(",+");
                 newString = r.Replace(newString, ",");
                 mainWindow.extensions_to_ignore.Text = newString;

             }
             catch (System.Exception r_)
             { }

             // An empty save list becomes "*.*" rather than an empty filter.
             if (mainWindow.extensions_to_save.Text.CompareTo("") == 0)
             {
                 mainWindow.extensions_to_save.Text = "*.*";
             }


             configuration.extensions_to_ignore = mainWindow.extensions_to_ignore.Text;
             configuration.extensions_to_save = mainWindow.extensions_to_save.Text;
             // '/', '\' and ':' are removed so the suffix formatted from the pattern contains none
             // of these characters; the cleaned text is written back to the combo box.
             mainWindow.version_extension.Text = mainWindow.version_extension.Text.Replace("/", "").Replace("\\" ,"").Replace(":","");
             configuration.version_extension = mainWindow.version_extension.Text;

             ComboBoxItem version_number = (ComboBoxItem)mainWindow.version_number.SelectedItem;
             // The version_number, max_size_to_ignore and delay_before_saving combos must each
             // have a selected item whose Tag holds an integer.
             configuration.version_number = Convert.ToInt32(version_number.Tag.ToString());

             //====> Verify version_extension
             try
             {
                 // Validates the suffix by formatting the current time with it and passing the
                 // result through path calls; any exception they throw is added to the error text,
                 // with its message filled into "%1".
                 string dateTmp = String.Format("{0:" + configuration.version_extension + "}", System.DateTime.Now);
                 dateTmp = System.IO.Path.GetFileName("c:\\MyTemp\\" + dateTmp);
                 System.IO.File.Exists(dateTmp);
             }
             catch (System.Exception ee)
             {
                 errors += MeldeRiaCopy.Properties.Resources.error_version_format.Replace("%1",ee.Message);
             }
             // remove space at the begining
             try
             {
                 Regex r = new Regex("^\\s+");
                 // Leading whitespace and trailing backslashes are removed from both folders, e.g.
                 // " C:\Docs\\" becomes "C:\Docs".
                 mainWindow.folder_to_save.Text = r.Replace(mainWindow.folder_to_save.Text, "");

                 mainWindow.folder_to_copy.Text = r.Replace(mainWindow.folder_to_copy.Text, "");

                 // remove backslashes at the end
                 r = new Regex("\\\\+$");
                 mainWindow.folder_to_save.Text = r.Replace(mainWindow.folder_to_save.Text, "");

                 mainWindow.folder_to_copy.Text = r.Replace(mainWindow.folder_to_copy.Text, "");
             }
             catch (System.Exception r_)
             { }

             // Remove \\ at end for comparing with the result of system functions
             mainWindow.folder_to_save.Text = DirToCopy.cleanPath(mainWindow.folder_to_save.Text);
             // Same normalization for the destination folder, so later comparisons use the same
             // form as the stored paths.
             mainWindow.folder_to_copy.Text = DirToCopy.cleanPath(mainWindow.folder_to_copy.Text);

             // An empty currentId marks the configuration as new; further down it decides between
             // insert and update.
             configuration.id = currentId;
             configuration.folder_to_save = mainWindow.folder_to_save.Text;
             configuration.folder_to_copy = mainWindow.folder_to_copy.Text;

             Debug.WriteLine("configuration.folder_to_copy:" + configuration.folder_to_copy);
             // Status is 1 only when the enable box is checked; any other state, including null,
             // stores 0.
             configuration.status = 0;
             if (mainWindow.configuration_enable.IsChecked == true)
             {

                 configuration.status = 1;
             }

             configuration.not_keep_path_to_save = 0;
             if (mainWindow.keep_path_tosave.IsChecked == false)
             {
                 configuration.not_keep_path_to_save = 1;
             }
             configuration.recursif = 0;
             if (mainWindow.recursif.IsChecked == true)
             {
                 configuration.recursif = 1;
             }
             /* ComboBox */
             ComboBoxItem csi = (ComboBoxItem)mainWindow.max_size_to_ignore.SelectedItem;

             // The Tag of the selected item is stored as the maximum size.
             configuration.max_size = Convert.ToInt32(csi.Tag.ToString());
             
             csi = (ComboBoxItem)mainWindow.delay_before_saving.SelectedItem;
             configuration.delay_before_saving = Convert.ToInt32(csi.Tag.ToString());

             // An empty destination is rejected. Otherwise a local path must have a parent folder:
             // a drive root such as "E:\" gives null from GetDirectoryName and is rejected, while
             // network folders skip that test.
             if (configuration.folder_to_copy.CompareTo("") == 0)
             {
                 errors += MeldeRiaCopy.Properties.Resources.complete_folder_to_copy;
             }
             else
             {

                 Debug.WriteLine("Path.GetDirectoryName(configuration.folder_to_copy)" + System.IO.Path.GetDirectoryName(configuration.folder_to_copy));

                 if (!DirToCopy.isNetworkFolder(configuration.folder_to_copy) && System.IO.Path.GetDirectoryName(configuration.folder_to_copy) == null)
                 {

                     errors += MeldeRiaCopy.Properties.Resources.error_destination_folder;
                 }
             }
             if (configuration.folder_to_save.CompareTo("") == 0)
             {
                 errors += MeldeRiaCopy.Properties.Resources.complete_folder_to_save; 

             }

             
             // Overlaps are checked in both directions against every other configuration; each
             // found folder adds its own error line.
             string checkFolderSource = checkIfSourceIsDestination(configuration, true);
             if (checkFolderSource != null)
             {
                 errors += MeldeRiaCopy.Properties.Resources.error_source_is_destination.Replace("%1", checkFolderSource);
                
             }
             string checkFolderDestination = checkIfSourceIsDestination(configuration, false);
             if (checkFolderDestination != null)
             {
                 errors += MeldeRiaCopy.Properties.Resources.error_source_is_destination.Replace("%1", checkFolderDestination);
             }
             // The folder to watch must already exist; unlike the destination, it is never created
             // here.
             if (!Directory.Exists(configuration.folder_to_save))
                 errors += MeldeRiaCopy.Properties.Resources.folder_not_exist.Replace("%1",configuration.folder_to_save);

             // All errors found so far are shown together in one warning, and nothing is stored.
             if (errors.CompareTo("") != 0)
             {
                 warningMessageHTML(MeldeRiaCopy.Properties.Resources.warning, errors);
                 return false;
             }
             Debug.WriteLine("1 -configuration.status =" + configuration.status);
             Debug.WriteLine("configuration.folder_to_copy:" + configuration.folder_to_copy);
             Debug.WriteLine("configuration.id:" + configuration.id + " / " + currentId);


             ConfigurationDBV2 configurationDB = new ConfigurationDBV2();
             // A missing destination is offered for creation only for a new configuration; No, or
             // a failing CreateDirectory, aborts the save.
             if (!Directory.Exists(configuration.folder_to_copy) && currentId.CompareTo("") == 0)
             {

                 string message_tmp = MeldeRiaCopy.Properties.Resources.folder_is_to_create;
                 MessageBoxResult m = MessageBox.Show(message_tmp.Replace("%1", configuration.folder_to_copy).ToString(), "Confirmation?", MessageBoxButton.YesNo);
                 if (m == MessageBoxResult.Yes)
                 {

                     try
                     {
                         Directory.CreateDirectory(configuration.folder_to_copy);
                     }
                     catch (Exception e)
                     {
                         errors += e.Message;
                         warningMessageHTML(MeldeRiaCopy.Properties.Resources.warning, errors);
                         return false;
                     }

                 }
                 else
                 {
                     return false;
                 }

             }
             // The preference is converted to a double; a missing value falls back to
             // ManageUILicense.MAX_DIFF_DATE_DEFAULT.
             double maxDiffDate = Convert.ToDouble(userPref.getValue("maxDiffDate", ManageUILicense.MAX_DIFF_DATE_DEFAULT));

             // Eligible checks the extension patterns; any it cannot use are listed after the
             // bad_regex message.
             Eligible eligible = new Eligible(configuration, userPref.getValue("dealHiddenFiles", false), maxDiffDate);
             if (eligible.getBadExpressions().CompareTo("") != 0)
             {
                 errors = errors + MeldeRiaCopy.Properties.Resources.bad_regex + eligible.getBadExpressions();

             }
             if (errors.CompareTo("") != 0)
             {
                 warningMessageHTML(MeldeRiaCopy.Properties.Resources.warning, errors);
                 return false;
             }
             // Only a validated configuration updates the remembered combo values.
             preferenceValuesCombox.setLastValue("extensions_to_ignore", PreferenceValues.sortString(configuration.extensions_to_ignore, ','));
             preferenceValuesCombox.setComboBox("extensions_to_ignore", mainWindow.extensions_to_ignore);
             preferenceValuesCombox.setLastValue("extensions_to_save", PreferenceValues.sortString(configuration.extensions_to_save, ','));
             preferenceValuesCombox.setComboBox("extensions_to_save", mainWindow.extensions_to_save);
             preferenceValuesCombox.setLastValue("version_extension", configuration.version_extension);

             // The name typed in the label field is used; when empty, the folder name fallback
             // applies.
             configuration.name = mainWindow.label_name.Text;
             configuration.name = getConfigurationName(configuration);

             ConfigurationV2 cfg_previous=null;
          
             // A new configuration is stored here, before the destination identifier is written,
             // and cfg_previous stays null; for an existing one the stored version is cloned
             // before it is overwritten, so the old and new states can be compared below.
             if (currentId.CompareTo("") == 0)
             {



              
                 if (!configurationDB.setConfiguration(configuration))
                 {
                     warningMessageHTML(MeldeRiaCopy.Properties.Resources.error, configurationDB.getLastErrors());
                     return false;
                 }
                

             }
             else
             {

                 cfg_previous=ConfigurationV2.clone(configurationDB.getConfiguration(currentId));

             }
             Debug.WriteLine("3 -configuration.status =" + configuration.status);
             // When the destination exists, its identifier is written for this configuration; a
             // failure shows the error and returns false.
             if (Directory.Exists(configuration.folder_to_copy))
             {
                 DirToCopy dirToCopy = new DirToCopy(configuration);
                 bool createID = dirToCopy.createID();
                 if (!createID)
                 {

                     warningMessageHTML(MeldeRiaCopy.Properties.Resources.error, dirToCopy.getLastError());
                     return false;
                 }


                 // The volume name falls back to the drive string, then to "?", so it is never
                 // stored empty when a drive is found.
                 DriveToCopy driveToCopy = dirToCopy.findDrive();
                 if (driveToCopy.drive != null)
                 {
                     configuration.volume_name = driveToCopy.volume_name;
                     if(configuration.volume_name.CompareTo("")==0)
                         configuration.volume_name = driveToCopy.drive;
                    if(configuration.volume_name.CompareTo("")==0)
                        configuration.volume_name = "?";
                 }
                  
             }
             else
             {

                 // The destination does not exist: the stored configuration's destination is
                 // looked up and, if still found, the user is told that the storage folder cannot
                 // be changed from the old to the new path. The save continues.
                 ConfigurationV2 configurationTmp = configurationDB.getConfiguration(configuration.id);
                 DirToCopy dirToCopy = new DirToCopy(configurationTmp);
                 this.driveToCopy = dirToCopy.findDrive();
                 if (this.driveToCopy != null && this.driveToCopy.folder != null)
                 {
                     string message = MeldeRiaCopy.Properties.Resources.storage_folder_cannot_be_change.Replace("%1", configurationTmp.folder_to_copy);
                     message = message.Replace("%2", configuration.folder_to_copy);
                     warningMessage("Information", message);
                 }

             }




             // The result is only logged; the reload below shows whatever the database now holds.
             bool configurationDB_setConfiguration =configurationDB.setConfiguration(configuration);

             Debug.WriteLine("configurationDB.setConfiguration: "+ configurationDB_setConfiguration);
             configurationHasChanged = false;
             mainWindow.volume_name.Text = configuration.volume_name;


             // Read back from the database so the daemon receives the stored version.
             ConfigurationV2 configurationTmpTmp = configurationDB.getConfiguration(configuration.id);

             Debug.WriteLine("cfg_previous: " + cfg_previous);
             // A null cfg_previous marks a new configuration, which the daemon is told to add.
             if (cfg_previous == null)
             {
                 
                 manageShareMemory.OnAddConfiguration(configurationTmpTmp);
             }
             else
             {
                 //======================================> Automatic Synronisation

                 if (configurationTmpTmp.leadToSynchronisation(cfg_previous))
                 {

                     StatisticDB statisticDB = new StatisticDB(configuration.id);
                     bool success = statisticDB.updateSavedDate(configuration.id, DateTime.Now);


                     EventlogDB eventlogDB = new EventlogDB(configuration.id);

                     Eventlog eventlog = new Eventlog();
                     eventlog.date = DateTime.Now;
                     eventlog.file = "";
                     eventlog.action = "";

                     eventlog.id_configuration = (configuration.id);

                     if (!success)
                     {
                         eventlog.error = statisticDB.error;
                         eventlog.type = 4;

                     }
                     else
                     {
                         eventlog.error = MeldeRiaCopy.Properties.Resources.configuration_change;
                         eventlog.type = 2;
                     }
                     eventlogDB.add(eventlog);

                 }

                 // Restart is requested only when leadToRestart reports a relevant change compared
                 // with the previous version.
                 if (configurationTmpTmp.leadToRestart(cfg_previous))
                 {


                     Debug.WriteLine("TO RESTART" + configurationTmpTmp.leadToRestart(cfg_previous));
                     if (configurationTmpTmp.leadToRestart(cfg_previous))
                     {
                         manageShareMemory.OnRestartConfiguration(configurationTmpTmp);
                     }
                 }

             }


              Debug.WriteLine("4 -configuration.status =" + configuration.status);

              // Reloads with NEW_ITEM and the saved id, so the list is rebuilt and the saved entry
              // reselected after sorting.
              loadConfiguration(-2, configuration.id);
             return true;
         }

         /// <summary>
         /// Static so static code can report too; the window is shown non-modally and the method
         /// returns at once.
         /// </summary>
         public static void warningMessageHTML(string title, string message)
         {
             WindowBox wbTmp = new WindowBox();
             wbTmp.messageBoxHtml(title, message, 2);
             wbTmp.Show();
         }

         /// <summary>
         /// Same window and display mode as warningMessageHTML, as an instance method.
         /// </summary>
         public void warningMessage(string title,string message)
         {
             WindowBox wbTmp = new WindowBox();
             wbTmp.messageBoxHtml(title, message, 2);
             wbTmp.Show();
         }

         /// <summary>
         /// Differs from warningMessage only in passing 1 instead of 2 as the display mode.
         /// </summary>
         public void errorMessage(string title, string message)
         {
             WindowBox wbTmp = new WindowBox();
             wbTmp.messageBoxHtml(title, message, 1);
             wbTmp.Show();
         }
       

         public void OnMenu_Export()
         {
             // Configure save file dialog box
             Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
             // The proposed file name is the application name, "-export-" and the current date in
             // yyyy-MM-dd form, with the .oto extension.
             DateTime dt = DateTime.Now;
             string strDate = String.Format("{0:yyyy-MM-dd}", dt);
             dlg.DefaultExt = ".oto"; // Default file extension
             dlg.Filter = "Documents (.oto)|*.oto"; // Filter files by extension
             dlg.FileName = MeldeRiaCopy.Properties.Resources.appName+"-export-"+strDate;
             // Show save file dialog box
             Nullable<bool> result = dlg.ShowDialog();

             // Process save file dialog box results

             if (result == true)
             {
                 // Save document
                 string file = SymeLio.Path(dlg.FileName);
                 

                 // The path returned by SymeLio.Path is the one exported to and shown in the
                 // result message.
                 Debug.WriteLine("File " + file);
                 // Only success or failure is reported; do_export only logs the cause.
                 if (do_export(file))
                     warningMessageHTML(MeldeRiaCopy.Properties.Resources.warning, MeldeRiaCopy.Properties.Resources.export_successful.Replace("{0}", file));
                 else
                     warningMessageHTML(MeldeRiaCopy.Properties.Resources.warning, MeldeRiaCopy.Properties.Resources.error_export);

             }

         }
         /**
          * Export
          * 
          */
         private bool do_export(string filename)
         {
             // Exports by copying the whole V2 database file. An empty database exports nothing
             // and returns false; an existing target is deleted first, and any exception returns
             // false.
             bool success = false;
             try
             {

                 ConfigurationDBV2 configurationDB = new ConfigurationDBV2();
                 Debug.WriteLine("databaseFile=" + configurationDB.databaseFile);
                 Hashtable hashConfiguration = configurationDB.getConfigurations();
                 if (hashConfiguration.Keys!=null &&  hashConfiguration.Keys.Count > 0)
                 {
                     if (System.IO.File.Exists(filename))
                         System.IO.File.Delete(filename);
                     System.IO.File.Copy(configurationDB.databaseFile, filename);
                     success = true;
                 }

             }
             catch (System.Exception e)
             {
                 Debug.WriteLine( e.Message);
                 success = false;
             }

             return success;
         }
         /**
          * Import from 1.2
          * 
          */
         public static bool do_importFromV1()
         {
             // Imports from V1 only while the V2 database holds no configuration; after a
             // successful import the V1 database is deleted, so this runs at most once.
             bool imported = false;
             ConfigurationDBV2 configurationDB = new ConfigurationDBV2();
             Hashtable configuration_Hastable = configurationDB.getConfigurations();
             if (configuration_Hastable.Keys.Count == 0)
             {
                 imported = do_importFromV1(null);
             }
            
             if (imported)
             {
                 ConfigurationDBV1 configurationDBV1 = new ConfigurationDBV1();
                 configurationDBV1.deleteDB();

             }
             return imported;
         }
         private static bool do_importFromV1(string filename)
         {
             // A null filename keeps the V1 store's default file. Each V1 configuration whose key
             // is not yet in V2 is converted; success is true once the V1 store held any entry,
             // even if all of them were already present.
             bool success = false;
             try
             {
                 ConfigurationDBV2 configurationDB = new ConfigurationDBV2();

                 Hashtable configuration_Hastable = configurationDB.getConfigurations();
                
                 

                 ConfigurationDBV1 configurationDBV1 = new ConfigurationDBV1();
                 
                 if (filename != null)
                     configurationDBV1.databaseFile = filename;
                 Debug.WriteLine("databaseFileV1 =" + configurationDBV1.databaseFile);
                 Hashtable configurationV1_Hastable = configurationDBV1.getConfigurations();

                 if (configurationV1_Hastable.Keys != null && configurationV1_Hastable.Keys.Count > 0)
                 {
                     Debug.WriteLine("databaseFileV1 C="+ configurationV1_Hastable.Keys.Count);
                     foreach (string key in configurationV1_Hastable.Keys)
                     {
                         Debug.WriteLine("V1:" + key);
                         ConfigurationV1 cfg1 = (ConfigurationV1)configurationV1_Hastable[key];
                         if (!configuration_Hastable.ContainsKey(key))
                         {

                             Debug.WriteLine("V1: imported" + key + " " + cfg1.folder_to_save);
                             ConfigurationV2 cfg2 = ConfigurationV2.clone(cfg1);
     
                             // An entry whose folder to watch is missing is imported disabled
                             // (status 0).
                             if (!System.IO.Directory.Exists(cfg2.folder_to_save))
                                 cfg2.status = 0;

                             configurationDB.setConfiguration(cfg2, true);

                             DirToCopy dirToCopy = new DirToCopy(cfg2);

                             // The destination identifier is created only when the destination
                             // exists and has none yet.
                             if (System.IO.Directory.Exists(cfg2.folder_to_copy) && !dirToCopy.exist())
                                 dirToCopy.createID();
                         }
                         success = true;
                     }
                    
                 }

             }
             catch (System.Exception e)
             {
                 
                 Debug.WriteLine(e.Message);
             }

             return success;
         }

         private bool do_import(string filename, bool erase)
         {
             // Merges configurations from a V2 database file. With erase true, all current
             // configurations are deleted first and the merge treats the store as empty; otherwise
             // ids already present are kept and skipped.
             bool success = false;
             try
             {
                 ConfigurationDBV2 configurationDB = new ConfigurationDBV2();
                 Hashtable configuration_Hastable = configurationDB.getConfigurations();
                 if (erase)
                 {
                     configurationDB.deleleAll();
                     configuration_Hastable = new Hashtable();

                 }

                 ConfigurationDBV2 configurationDBNew = new ConfigurationDBV2();
                 configurationDBNew.databaseFile = filename;
                 Debug.WriteLine("databaseFileV2=" + configurationDBNew.databaseFile);
                 Hashtable configurationNew_Hastable = configurationDBNew.getConfigurations();

                 if (configurationNew_Hastable.Keys != null && configurationNew_Hastable.Keys.Count > 0)
                 {
                     Debug.WriteLine("databaseFileV2 C=" + configurationNew_Hastable.Keys.Count);
                     foreach (string key in configurationNew_Hastable.Keys)
                     {
                         Debug.WriteLine("V2:" + key);
                         ConfigurationV2 configuration_tmp = (ConfigurationV2)configurationNew_Hastable[key];

                         if (!configuration_Hastable.ContainsKey(key))
                         {

                             Debug.WriteLine("V2: imported" + key + " " + configuration_tmp.folder_to_save);

                             // Same rules as the V1 import: disabled when the watched folder is
                             // missing, and a destination identifier created only when missing.
                             if (!System.IO.Directory.Exists(configuration_tmp.folder_to_save))
                                 configuration_tmp.status = 0;
                             configurationDB.setConfiguration(configuration_tmp, true);
                             HistoryDB historyDBNew = new HistoryDB(configuration_tmp.id);

                             MAHistoRenameDB historyRenameDBNew = new MAHistoRenameDB(configuration_tmp.id);



                             EventlogDB eventlogDBNew = new EventlogDB(configuration_tmp.id);



                             StatisticDB statisticDBNew = new StatisticDB(configuration_tmp.id);


                             DirToCopy dirToCopy = new DirToCopy(configuration_tmp);

                             if (System.IO.Directory.Exists(configuration_tmp.folder_to_copy) && !dirToCopy.exist())
                                 dirToCopy.createID();
                         }

                         success = true;
                     }

                 }
                 else
                 {

                     // A file with no V2 configuration is retried as a V1 database.
                     success = do_importFromV1(filename);
                 }

                 // Reloads with FIRST_ITEM only when something was imported.
                 if (success)
                     loadConfiguration(-1, null);

             }
             catch (System.Exception e)
             {
                 Debug.WriteLine(e.Message);
                 success = false;
             }
             return success;
         }

         void wbTmp_ClosingImport(object sender, System.ComponentModel.CancelEventArgs e)
         {

             // Closing handler for the import and reinit prompts; unlike wbTmp_Closing, it leaves
             // configurationHasChanged untouched.
             mainWindow.IsEnabled = true;
             wbTmp = null;

         }

         private void OnApplyImportFusion(object sender, RoutedEventArgs e)
         {
             // The file name travels in the button's DataContext, set by confirmImportType; erase
             // false merges into the current configurations.
             string filename = (string)((Button)sender).DataContext;
             Debug.WriteLine("FUSION: " + filename);
             doApplyImport(filename, false);

         }
         private void OnApplyImportErase(object sender, RoutedEventArgs e)
         {
             // erase true replaces all current configurations with the imported ones.
             string filename = (string)((Button)sender).DataContext;
             Debug.WriteLine("ERASE: " + filename);
            doApplyImport(filename, true);
            
             

         }

         private void OnBackgoundWorkerImportCompleted(object sender, RunWorkerCompletedEventArgs e)
         {
             Debug.WriteLine("OnBackgoundWorkerImportCompleted");
             // Tells the daemon that the configuration set has changed, then removes the overlay
             // and re-enables the window.
             manageShareMemory.OnImportsConfiguration();

             _glasse.stop();
             mainWindow.IsEnabled = true;
         }

         private void doApplyImport( string filename , bool erase)
         {

             // The prompt is closed before the import starts; its Closing handler has already
             // re-enabled the window.
             wbTmp.Hide();
             wbTmp.Close();
             wbTmp = null;
             mainWindow.IsEnabled = true;

             if (_glasse != null)
                 _glasse.stop();
             _glasse = new Glasse(mainWindow, mainWindow.glasse);



             BackgroundWorker _import = new BackgroundWorker();


             _import.DoWork += delegate(object sender1, DoWorkEventArgs e1)
             {


                 // The worker waits 1000 ms and then queues the import on the dispatcher, so
                 // do_import and its reload run on the UI thread.
                 System.Threading.Thread.Sleep(1000);
                 mainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
                 {
                     if (!do_import(filename, erase))
                     {



                         warningMessageHTML(MeldeRiaCopy.Properties.Resources.warning, MeldeRiaCopy.Properties.Resources.error_import);
                     }

                 });

             };
             _glasse.start(true, true);
             _import.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBackgoundWorkerImportCompleted);

             _import.RunWorkerAsync();
         }

         public void confirmImportType(string filename)
         {
             if (wbTmp != null)
             {
                 wbTmp.Hide();
                 wbTmp.Close();
             }
             WindowBox wb_tmp = new WindowBox();
             wbTmp = wb_tmp;
             // Shares wbTmp_ClosingImport with the reinit prompt, so closing from the title bar
             // simply cancels.
             wbTmp.Closing += new System.ComponentModel.CancelEventHandler(wbTmp_ClosingImport);
             wb_tmp.messageBoxHtml("Information", MeldeRiaCopy.Properties.Resources.message_question_importtype, 2);

             mainWindow.IsEnabled = false;


             StackPanel stackPanel = new StackPanel();
             WrapPanel wp = new WrapPanel();

             Button button_wra_validation = new Button();
             button_wra_validation.Content = MeldeRiaCopy.Properties.Resources.message_question_importtype_fusion;
             button_wra_validation.ToolTip = MeldeRiaCopy.Properties.Resources.message_question_importtype_fusionTip;
             // Despite their variable names, the two buttons are the merge choice (this one) and
             // the erase choice; both carry the file name for the handlers.
             button_wra_validation.DataContext = filename;
             button_wra_validation.FontSize = 10;
             button_wra_validation.Width = 100;

             button_wra_validation.Margin = new System.Windows.Thickness(1, 1, 1, 1);


             button_wra_validation.Click += OnApplyImportFusion;
             Button button_wra_cancel = new Button();
             wp.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
             button_wra_cancel.Content = MeldeRiaCopy.Properties.Resources.message_question_importtype_erase;
             button_wra_cancel.ToolTip = MeldeRiaCopy.Properties.Resources.message_question_importtype_eraseTip;
             button_wra_cancel.FontSize = 10;
             button_wra_cancel.Width = 100;
             button_wra_cancel.Margin = new System.Windows.Thickness(1, 1, 1, 1);
             button_wra_cancel.DataContext = filename;
             button_wra_cancel.Click += OnApplyImportErase;
             wp.Children.Add(button_wra_cancel);
             wp.Children.Add(button_wra_validation);


             stackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
             wp.Margin = new System.Windows.Thickness(10, 1, 10, 1);
             stackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
             stackPanel.Children.Add(wp);


             // 40 is passed as given to addButtonsOrOther.
             wb_tmp.addButtonsOrOther(stackPanel, 40);
             wb_tmp.Show();
         }

         internal void OnMenu_import()
         {
             // Configure open file dialog box
             Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
             dlg.Filter = "Documents (.oto)|*.oto"; // Filter files by extension
             dlg.DefaultExt = ".oto"; // Default file extension

             // Show open file dialog box
             Nullable<bool> result = dlg.ShowDialog();

             // Process open file dialog box results

             if (result == true)
             {
                 // SymeLio.Path is applied to the chosen name before the user picks merge or
                 // erase.
                 string file = SymeLio.Path(dlg.FileName);
                 confirmImportType(file);


             }


         }

         /*****************************
          * startCompare
          * *****************************/
         public void StartCompare(bool restore)
         {
             try
             {
                 // Changes the current directory before starting the executable by file name, then
                 // passes "--id" with the shown configuration id, plus "--restore" when restore is
                 // true; start failures are only logged.
                 GetOptions.changeCurrentDir();

                 if (restore)
                 {
                     Debug.WriteLine("StartC : MibeTro.exe --id " + currentId + " --restore");
                     GetOptions.startProcess("MibeTro.exe", "--id " + currentId + " --restore");
                 }
                 else
                 {
                     Debug.WriteLine("StartC : MibeTro.exe --id " + currentId);
                     GetOptions.startProcess("MibeTro.exe", "--id " + currentId);
                 }
             }
             catch (Exception e)
             {
                 Debug.WriteLine("StartCompare error : " + e.Message);
             }



         }

         public void OnStartApplyHistory()
         {
            
             Debug.WriteLine("OnStartApplyHistory");
             // Unlike StartApplyHistory, this ignores the "start_synchro_auto" preference and
             // always sends the request, for the shown configuration.
             manageShareMemory.OnStartApplyHistory(currentId);

         }


//----------------------------------------------------> Reinit

         private void OnApplyReinit(object sender, RoutedEventArgs e)
         {
             Debug.WriteLine("OnApplyReinit()");
            
             // Closing the prompt runs wbTmp_ClosingImport, which re-enables the main window.
             if (wbTmp != null)
             {
                 wbTmp.Hide();
                 wbTmp.Close();
             }


             if (_glasse != null)
                 _glasse.stop();
             _glasse = new Glasse(mainWindow, mainWindow.glasse);
             // The overlay stays up until the daemon answers through FromDaemonReinitOtoCopyDone.
             _glasse.start(true);
             // Only the request is sent here; the window is updated when the daemon reports
             // completion.
             manageShareMemory.OnReinit_otocopy();
        }

         public void FromDaemonReinitOtoCopyDone()
         {


             // Runs on the dispatcher because the daemon's answer arrives from another thread. The
             // shown id and the edit flag are cleared so the reload neither reuses the old id nor
             // opens a save prompt.
             mainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
             {
                 currentId = "";
                 configurationHasChanged = false;
                 // Reloads the list selection through the usual path, unless a selectFolder worker
                 // is still running.
                 changeFolder();
                 if (_glasse != null)
                     _glasse.stop();

                 mainWindow.IsEnabled = true;
             });
         }
         private void OnCancelReinit(object sender, RoutedEventArgs e)
         {

          

            // Closing here also triggers wbTmp_ClosingImport; the window is then enabled
            // explicitly as well.
            if (wbTmp != null)
             {
                 wbTmp.Hide();
                 wbTmp.Close();
             }


            mainWindow.IsEnabled = true;
         }
         public void Confirm_Reinit()
         {

             if (wbTmp != null)
             {
                 wbTmp.Hide();
                 wbTmp.Close();
             }
             WindowBox wb_tmp = new WindowBox();
             wbTmp = wb_tmp;
         
             mainWindow.IsEnabled = false;
             // The reinit prompt reuses the import Closing handler, so closing it from its title
             // bar cancels the reinit.
             wbTmp.Closing += new System.ComponentModel.CancelEventHandler(wbTmp_ClosingImport);
             wb_tmp.messageBoxHtml("Information", MeldeRiaCopy.Properties.Resources.message_question_reinit, 2);

             mainWindow.IsEnabled = false;
     

             StackPanel stackPanel = new StackPanel();
             WrapPanel wp = new WrapPanel();

             Button button_wra_validation = new Button();
             button_wra_validation.Content = MeldeRiaCopy.Properties.Resources.yes;
             button_wra_validation.ToolTip = MeldeRiaCopy.Properties.Resources.yes;
             button_wra_validation.FontSize = 10;
             button_wra_validation.Width = 100;

             button_wra_validation.Margin = new System.Windows.Thickness(1, 1, 1, 1);


             button_wra_validation.Click += OnApplyReinit;
             Button button_wra_cancel = new Button();
             wp.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
             button_wra_cancel.Content = MeldeRiaCopy.Properties.Resources.no;
             button_wra_cancel.ToolTip = MeldeRiaCopy.Properties.Resources.no;
             button_wra_cancel.FontSize = 10;
             button_wra_cancel.Width = 100;
             button_wra_cancel.Margin = new System.Windows.Thickness(1, 1, 1, 1);
        
             button_wra_cancel.Click += OnCancelReinit;
             wp.Children.Add(button_wra_cancel);
             wp.Children.Add(button_wra_validation);


             stackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
             wp.Margin = new System.Windows.Thickness(10, 1, 10, 1);
             stackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
             stackPanel.Children.Add(wp);
             // This prompt is widened to 520 before the buttons are added.
             wb_tmp.Width = 520;
             wb_tmp.addButtonsOrOther(stackPanel, 40);
             wb_tmp.Show();


         }

    }
}
