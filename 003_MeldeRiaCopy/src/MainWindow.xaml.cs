using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ObdeDex;
using EvreZa;
using PelteVik;
using ElraRel;

namespace MeldeRiaCopy
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml. Every job is handed to ManageUI.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rows read for the notifications and sent-files grids.
        /// </summary>
        private const int MAX_ROWS = 1000;

        private ManageUI manageUI;
        private TabHasChanged notificationsTabChanged;
        private TabHasChanged sentFilesTabChanged;
        private ManageUILicense manageUILicense;
        private UserPref userPref = new UserPref(ManageUILicense.shortProductName);

        public MainWindow()
        {
            InitializeComponent();
            notificationsTabChanged = new TabHasChanged(myTabNotifications);
            sentFilesTabChanged = new TabHasChanged(myTabSentFiles);
            UICommon.applicationName = Properties.Resources.appName;
            DorleVik.mainNamespace = "MeldeRiaCopy";
            selectPreferences();
            manageUI = new ManageUI(this);
            manageUI.loadForm();

            // LICENCE MANAGEMENT
            manageUILicense = new ManageUILicense(this);
            UICommon.licenseInstall(manageUILicense);
            manageUILicense.licenseCheck();
        }

        private void Window_loaded(object sender, RoutedEventArgs e)
        {
            // Here and not in the constructor: killOldProcess may close the window, which is not
            // allowed before it is shown.
            manageUI.killOldProcess();
        }

        #region CALLED BY MANAGEUI

        /// <summary>
        /// Shows the tab of the toggle marked IsDefault. Each tab is visible when its toggle is, so
        /// the tabs collapsed for the "new" item come back for a stored configuration.
        /// </summary>
        public void selectTab()
        {
            showTab(btToggleConfiguration, myTabConfiguration);
            showTab(btToggleNotification, myTabNotifications);
            showTab(btToggleSynchronization, myTabSynchronize);
            showTab(btToggleDataSent, myTabSentFiles);
        }

        private void showTab(Button toggle, TabItem tab)
        {
            tab.Visibility = toggle.Visibility;
            if (toggle.IsDefault && toggle.Visibility == Visibility.Visible)
                tab.IsSelected = true;
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it, so a worker ends after its UI work.
        /// </summary>
        public void callDispatcher(Action action)
        {
            if (Dispatcher.CheckAccess())
                action();
            else
                Dispatcher.Invoke(action, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Called from worker threads too: posted to the UI thread.
        /// </summary>
        public void synchronizationInfo(string message, bool isRed)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                info_Synchro.Foreground = isRed ? Brushes.Red : Brushes.Black;
                info_Synchro.Text = message;
            }));
        }

        /// <summary>
        /// Called from daemon threads under ManageUI's lock: posted, never waited for. A null
        /// statistic (the "new" item) clears the counter.
        /// </summary>
        public void updateNbFilesWaiting(Statistic statistic)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (statistic == null)
                    nbFilesWaiting.Text = "";
                else
                    nbFilesWaiting.Text = statistic.apply_history_to_copy.ToString();
            }));
        }

        /// <summary>
        /// Latest event-log rows of the configuration. Each configuration has its own event-log
        /// file, so no id constraint is needed.
        /// </summary>
        public void updateDataGridNotifications(string id)
        {
            Debug.WriteLine("updateDataGridNotifications(" + id + ")");
            List<Notification> notifications = new List<Notification>();
            EventlogDB eventlogDB = new EventlogDB(id);
            foreach (Eventlog eventlog in eventlogDB.getEventlogs("order by id desc limit " + MAX_ROWS))
            {
                Notification notification = new Notification();
                notification.Id = eventlog.id;
                notification.Date = eventlog.date.ToString();
                notification.Action = eventlog.action;
                notification.Filename = eventlog.file;
                notification.Error = eventlog.error;
                notifications.Add(notification);
            }
            dataGridNotifications.ItemsSource = notifications;
        }

        /// <summary>
        /// Latest files sent (history rows done) of the configuration, from its own history file.
        /// </summary>
        public void updateDataGridSentFiles(string id)
        {
            Debug.WriteLine("updateDataGridSentFiles(" + id + ")");
            List<SentFile> sentFiles = new List<SentFile>();
            HistoryDB historyDB = new HistoryDB(id);
            foreach (History history in historyDB.getHistories("where action = 'done' order by id desc limit " + MAX_ROWS))
            {
                SentFile sentFile = new SentFile();
                sentFile.Date = history.date.ToString();
                sentFile.Filename = history.filename;
                sentFiles.Add(sentFile);
            }
            dataGridSentFiles.DataContext = new SentFilesViewModel(sentFiles);
        }

        public void ShowSentFiles(string id, string constraint, string title)
        {
            WindowFiles windowFiles = new WindowFiles();
            windowFiles.Show();
            windowFiles.showFiles(id, constraint, title);
        }

        #endregion

        #region CONFIGURATION

        /// <summary>
        /// Every edit of the form. Events raised before ManageUI exists (items selected by the
        /// XAML) are ignored.
        /// </summary>
        private void OnFormChange(object sender, RoutedEventArgs e)
        {
            if (manageUI != null)
                manageUI.OnConfigurationChange();
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            manageUI.save();
        }

        private void OnDelete(object sender, RoutedEventArgs e)
        {
            manageUI.confirmDeleting();
        }

        private void OnSelectFolderToSave(object sender, RoutedEventArgs e)
        {
            browseFolder(folder_to_save);
        }

        private void OnSelectFolderToCopy(object sender, RoutedEventArgs e)
        {
            browseFolder(folder_to_copy);
        }

        /// <summary>
        /// A cancelled dialog keeps the text; a new text marks the form as edited (TextChanged).
        /// </summary>
        private void browseFolder(TextBox textBox)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = Properties.Resources.select_folder;
            fbd.SelectedPath = textBox.Text;
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK && fbd.SelectedPath.CompareTo("") != 0)
            {
                textBox.Text = SymeLio.Path(fbd.SelectedPath);
            }
        }

        /// <summary>
        /// The pressed toggle becomes IsDefault, then its tab is shown.
        /// </summary>
        private void OnToggleTab(object sender, RoutedEventArgs e)
        {
            btToggleConfiguration.IsDefault = sender == btToggleConfiguration;
            btToggleNotification.IsDefault = sender == btToggleNotification;
            btToggleSynchronization.IsDefault = sender == btToggleSynchronization;
            btToggleDataSent.IsDefault = sender == btToggleDataSent;
            selectTab();
        }

        /// <summary>
        /// The notifications or sent-files grid is read again when its tab becomes the selected
        /// one. Selections bubbled from the controls inside the tabs are ignored, and so are the
        /// events raised before ManageUI exists.
        /// </summary>
        private void OnTabChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != sender || manageUI == null)
                return;
            if (notificationsTabChanged.isChanged())
                updateDataGridNotifications(manageUI.currentId);
            if (sentFilesTabChanged.isChanged())
                updateDataGridSentFiles(manageUI.currentId);
        }

        #endregion

        #region SYNCHRONISE

        private void OnSynchroToDatabase(object sender, RoutedEventArgs e)
        {
            manageUI.chk_SynchroToDatabase_Click();
        }

        private void OnSynchroDelete(object sender, RoutedEventArgs e)
        {
            manageUI.chk_SynchroDelete_Click();
        }

        private void OnApplySynchronize(object sender, RoutedEventArgs e)
        {
            manageUI.OnApplySynchronize();
        }

        private void OnCancelSynchronize(object sender, RoutedEventArgs e)
        {
            manageUI.OnCancelSynchronize();
        }

        private void OnCompare(object sender, RoutedEventArgs e)
        {
            manageUI.StartCompare(false);
        }

        private void OnRestore(object sender, RoutedEventArgs e)
        {
            manageUI.StartCompare(true);
        }

        #endregion

        #region SENT FILES

        private void OnStartApplyHistory(object sender, RoutedEventArgs e)
        {
            tbInfoApply.Text = Properties.Resources.info_apply_running;
            manageUI.OnStartApplyHistory();
        }

        // The constraints and titles are those of WindowFiles' buttons.
        private void OnShowFilesSynchronized(object sender, RoutedEventArgs e)
        {
            manageUI.OnShowFiles("and action = 'done'", Properties.Resources.windowsFiles_synchronized);
        }

        private void OnShowFilesToSynchronize(object sender, RoutedEventArgs e)
        {
            manageUI.OnShowFiles("and action != 'done' and action != 'error' and action != 'no_valid'", Properties.Resources.windowsFiles_title);
        }

        private void OnShowFilesError(object sender, RoutedEventArgs e)
        {
            manageUI.OnShowFiles("and ( action = 'error' or action = 'error') ", Properties.Resources.windowsFiles_error);
        }

        private void OnShowFilesNoValid(object sender, RoutedEventArgs e)
        {
            manageUI.OnShowFiles("and action = 'no_valid' ", Properties.Resources.windowsFiles_no_valid);
        }

        #endregion

        #region MENU

        private void OnMenu_Export(object sender, RoutedEventArgs e)
        {
            manageUI.OnMenu_Export();
        }

        private void OnMenu_Import(object sender, RoutedEventArgs e)
        {
            manageUI.OnMenu_import();
        }

        private void OnMenu_Reinit(object sender, RoutedEventArgs e)
        {
            manageUI.Confirm_Reinit();
        }

        private void OnMenu_Exit(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the process after closing, together with any open prompt and
            // running worker.
            this.Close();
            Environment.Exit(0);
        }

        /// <summary>
        /// Preferences read by ManageUI, UISynchronize and the daemon, under the same UserPref
        /// folder and with the same defaults.
        /// </summary>
        private void selectPreferences()
        {
            menu_start_synchro_auto.IsChecked = userPref.getValue("start_synchro_auto", true);
            menu_dealHiddenFiles.IsChecked = userPref.getValue("dealHiddenFiles", false);
            menu_NotificationSystray.IsChecked = userPref.getValue("NotificationSystray", true);
            maxDiffDate.Text = userPref.getValue("maxDiffDate", ManageUILicense.MAX_DIFF_DATE_DEFAULT);
        }

        /// <summary>
        /// The menu item's Tag is the preference name; stored as "True" or "False".
        /// </summary>
        private void OnMenu_Preference(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            Debug.WriteLine("Preference " + menuItem.Tag + "=" + menuItem.IsChecked);
            userPref.setValue((string)menuItem.Tag, menuItem.IsChecked);
        }

        /// <summary>
        /// Stored only when its readers can convert it (Convert.ToDouble).
        /// </summary>
        private void OnMaxDiffDateChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                Convert.ToDouble(maxDiffDate.Text);
                userPref.setValue("maxDiffDate", maxDiffDate.Text);
            }
            catch (Exception)
            {
                Debug.WriteLine("maxDiffDate not a number: " + maxDiffDate.Text);
            }
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            UICommon.OpenHelp(Properties.Resources.appName, manageUILicense.getURL_HELP(), 3000);
        }

        private void OnMenuUpdate(object sender, RoutedEventArgs e)
        {
            UICommon.checkUpdate(ManageUILicense.shortProductName, ManageUI.urlUpdate, ManageUI.downloadUri, ManageUILicense.currentVersion);
        }

        private void OnMenuCopyright(object sender, RoutedEventArgs e)
        {
            WindowBox wb = new WindowBox();
            wb.messageBoxHtml(Properties.Resources.menu_about, Properties.Resources.title + " " + ManageUILicense.currentVersion + "<br/>" + Properties.Resources.copyright, 3);
            wb.Show();
        }

        private void OnMenu_License(object sender, RoutedEventArgs e)
        {
            manageUILicense.OnMenu_License();
        }

        #endregion
    }
}
