using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DiffFile;
using ObdeDex;
using ElraRel;

namespace MibeTro
{
    /// <summary>
    /// Description of ManageUI, reçoit les commandes de l'ui, par exemple le choix des dossiers. Permet aussi d'avertir sur l'ui les modifications (ajout de differences à un tableau, barre de progression).
    /// </summary>
    public class ManageUI
    {
        public static string urlUpdate = "http://vendor.example/newVersionMeldeRiaCopy.php?action=currentversion";
        public static string downloadUri = "http://vendor.example/maotocopy/pub/setup.exe";
        public static string shortProductName = ObdeDex.ManageUILicense.shortProductName;
        public static int TIME_TO_KEEP_SCROLLBAR = 12000;

        public const string currentVersion = "2.11";
        public const string currentVersionUpdate = currentVersion;

        /// <summary>
        ///  fonction pour avoir l'url de l'aide du logiciel
        /// </summary>
        /// <returns></returns>
        public static string getURL_HELP()
        {
            string url = "http://vendor.example/nmibetro_help2.php?q=presentation&version=" + ManageUI.currentVersion;
            return url;
        }

        MainWindow mainWindow; UICompare uiCompare;
        private ObdeDex.ConfigurationV2 configuration = new ObdeDex.ConfigurationV2();

        public ManageUI(MainWindow window)
        {
            mainWindow = window;
        }

        /// <summary>
        /// warning message.
        /// </summary>
        public void warningMessageHTML(string title, string message)
        {
            mainWindow.warningMessageHTML(title, message);
        }

        public void hideProgressBar()
        {
        }

        public bool checkEntries()
        {
            /** on vérifie les entrées */
            this.configuration.folder_to_save = mainWindow.folder_reference.Text;
            this.configuration.folder_to_copy = mainWindow.folder_compared.Text;
            this.configuration.extensions_to_save = mainWindow.extensions_to_compare.Text;
            this.configuration.extensions_to_ignore = mainWindow.extensions_to_ignore.Text;

            ComboBoxItem cbi = (ComboBoxItem)mainWindow.max_size_to_ignore.SelectedItem;
            // The selected item's Tag must hold an integer string; if nothing is selected, cbi is
            // null and this line throws.
            this.configuration.max_size = Convert.ToInt32(cbi.Tag.ToString());

            string message = "";
            UserPref userpref = new UserPref(ObdeDex.ManageUILicense.shortProductName);
            double maxDiffDate=Convert.ToDouble(userpref.getValue("maxDiffDate",ObdeDex.ManageUILicense.MAX_DIFF_DATE_DEFAULT));

            // verification des extensions sont correctes
            Eligible eligible = new Eligible(this.configuration,mainWindow.btDealHiddenFiles.IsChecked.Value,maxDiffDate);
            // All problems are gathered into a single message so the user sees every one of them
            // in one warning.
            if (eligible.getBadExpressions().CompareTo("") != 0)
            {
                message = message + Properties.Resources.bad_regex + eligible.getBadExpressions();
            }

            // on vérifie globalement
            if (this.configuration.folder_to_copy.CompareTo("") == 0 || this.configuration.folder_to_save.CompareTo("") == 0)
            {
                message = message + Properties.Resources.folders_toprovide;
            }

            if (!Directory.Exists(this.configuration.folder_to_save))
            {
                message = message + Properties.Resources.folder_not_exist.Replace("%1", this.configuration.folder_to_save);
            }

            if (!Directory.Exists(this.configuration.folder_to_copy))
            {
                message = message + Properties.Resources.folder_not_exist.Replace("%1", this.configuration.folder_to_copy);
            }

            if (message.CompareTo("") == 0)
            {
                return true;
            }
            else
            {
                this.warningMessageHTML("Information", message);
                return false;
            }


        }

        public void comparingStart(bool executeSynchronisation, Glasse mainGlasse, PreferenceValues preferenceValues)
        {
            if (!checkEntries())
            {
                return;
            }

            // Synchronising a folder onto itself is refused, but a plain comparison of a folder
            // with itself is allowed. The full paths are compared without case or trailing separator.
            if (executeSynchronisation && String.Compare(Path.GetFullPath(configuration.folder_to_copy).TrimEnd('\\'), Path.GetFullPath(configuration.folder_to_save).TrimEnd('\\'), true) == 0)
            {
                this.warningMessageHTML("Information", Properties.Resources.folder_are_same);
                return;
            }


            // sauvegarde les paramètres
            bool sourceIsModified;

            // setLastValue returns true when the value changed the history, and only then is the
            // combo box rebuilt.
            sourceIsModified = preferenceValues.setLastValue("source", this.configuration.folder_to_save);
            if (sourceIsModified)
            {
                preferenceValues.setComboBox("source", mainWindow.folder_reference);
            }

            sourceIsModified = preferenceValues.setLastValue("compared", this.configuration.folder_to_copy);
            if (sourceIsModified)
            {
                preferenceValues.setComboBox("compared", mainWindow.folder_compared);
            }

            // Spaces are removed and entries sorted so that ".b, .a" and ".a,.b" are stored as one
            // history entry.
            string extIgnored = PreferenceValues.sortString(this.configuration.extensions_to_ignore.Replace(" ", ""), ',');
            sourceIsModified = preferenceValues.setLastValue("extensions_to_ignore", extIgnored);
            if (sourceIsModified)
            {
                preferenceValues.setComboBox("extensions_to_ignore", mainWindow.extensions_to_ignore);
            }

            extIgnored = PreferenceValues.sortString(this.configuration.extensions_to_save.Replace(" ", ""), ',');
            sourceIsModified = preferenceValues.setLastValue("extensions_to_save", extIgnored);
            if (sourceIsModified)
            {
                preferenceValues.setComboBox("extensions_to_save", mainWindow.extensions_to_compare);
            }

            // on prépare pour la récupération des fichiers
            mainWindow.showProgressBar();

            // configuration de la synchro.
            uiCompare = new UICompare(this.configuration, this);
            mainGlasse.start(false);
            // The glass overlay is hooked to the new worker's completion so it is removed when the
            // run ends.
            uiCompare.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(mainGlasse.BackgroundWorkerCompleted);

            // lancement de la synchronisation
            UserPref userpref = new UserPref(ObdeDex.ManageUILicense.shortProductName);
            double maxDiffDate = Convert.ToDouble(userpref.getValue("maxDiffDate", ObdeDex.ManageUILicense.MAX_DIFF_DATE_DEFAULT).ToString());
            uiCompare.start_synchronization(executeSynchronisation, mainWindow.btCheckMD5.IsChecked.Value, mainWindow.btDealHiddenFiles.IsChecked.Value, mainWindow.btOverwriteNewerFiles.IsChecked.Value, maxDiffDate);

        }

        /// <summary>
        /// met à jour l'interface utilisateur pour la comparaison en cours. Si la synchronisation ne peut pas être faite sur le fichier la case de l'étape 4 est marquée en rouge.
        /// </summary>
        /// <param name="list"></param>
        public void addDifferences(List<COMPARE_STATUS> list)
        {
            mainWindow.addDifferences(list);
        }

        public void addSynchronizeError(List<COMPARE_STATUS> list)
        {
            mainWindow.addSynchronizeError(list);
        }

        /// <summary>
        /// stop this synchronization.
        /// </summary>
        public void comparingStop()
        {
            if (uiCompare == null)
            {
                return;
            }
            // The cancel button is disabled at once so a second click cannot issue another stop
            // while the worker winds down.
            this.mainWindow.btCancelSynchronize.IsEnabled = false;
            uiCompare.stop_synchronization();
        }

        /// <summary>
        /// upadte the progress bar.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="file"></param>
        public void comparingProgess(int value, string file)
        {
            this.mainWindow.setProgressBar(value, file);
        }

        /// <summary>
        /// upadte the progress bar.
        /// </summary>
        /// <param name="file"></param>
        public void comparingProgessFile(string file)
        {
            this.mainWindow.setProgressBarFile(file);
        }

        /// <summary>
        /// EnableDisableButtonsCompare
        /// </summary>
        /// <param name="btApply"></param>
        /// <param name="btCancel"></param>
        public void EnableDisableButtonsCompare(bool btApply, bool btCancel)
        {
            mainWindow.btCancelSynchronize.IsEnabled = btCancel;
            mainWindow.btSynchronise.IsEnabled = btApply;
            mainWindow.btCompare.IsEnabled = btApply;
            // The filter grid is usable only while the compare and synchronise buttons are
            // enabled, meaning no run is in progress.
            if (btApply)
            {
                mainWindow.grid_filter.IsEnabled = true;
            }
            else
            {
                mainWindow.grid_filter.IsEnabled = false;
            }

        }

        public void resetTable()
        {
            mainWindow.resetTable();
        }

        public void progressBarInfo(string message, bool isRed)
        {
            mainWindow.progressBarInfo(message, isRed);
        }
    }
}
