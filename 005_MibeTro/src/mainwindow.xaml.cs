// MibeTro : Directory tool to compare a directory with an other directory. 
//             To know if they are differents or backup. 

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Resources;
using System.ComponentModel;
using System.Collections;
using System.Linq;
using ObdeDex;
using System.Timers;
using System.Threading;
using ElraRel;
using Microsoft.Win32;
using System.IO;
using static MibeTro.IXVENIX;

namespace MibeTro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Starts as 380 and is shared by every instance because it is static. Window_loaded turns
        /// it into the window width minus 380. Window_SizeChanged then sets the reference combo to
        /// the current width minus that value, so the combo keeps its load-time width of 380 and
        /// takes all later width changes. For example, a window 900 wide at load stores 520;
        /// widening it to 1000 makes the combo 480.
        /// </summary>
        private static double width_or_add_to_folder_reference = 380;

        /// <summary>
        /// Row heights used to show or hide rows: zero collapses a grid row, and Auto sizes it to
        /// its content. Window_SizeChanged compares the progress row against GridHeightAUTO to
        /// choose the data grid height.
        /// </summary>
        static GridLength GridHeightZERO = new GridLength(0);
        static GridLength GridHeightAUTO = new GridLength(0, GridUnitType.Auto);

		/// <summary>
		/// Set once the MAX_FILES warning has been shown. While it is true, doAddDifference adds no
		/// more rows. Only resetTable clears it, so the warning appears at most once per table
		/// rebuild.
		/// </summary>
		private bool mailIsSent = false;
		public const int MAX_FILES = 40000;
        /// <summary>
        /// Holds the combo-box histories (source, compared and extension lists) and is handed to
        /// comparingStart. preferenceValuesSingle stores only the md5Checked and max_size values.
        /// </summary>
        private PreferenceValues preferenceValuesCombox = new PreferenceValues("MibeTro", 30);
        private PreferenceValues preferenceValuesSingle = new PreferenceValues("MibeTro", 1);
        private ManageUI manageUI;
        /// <summary>
        /// Maps each cr.file_source to its latest COMPARE_STATUS. addDifferences fills it, with a
        /// later status replacing an earlier one for the same path. action_refresh replaces entries
        /// after a copy. The checkbox filter rebuilds the visible rows from it, and both compare
        /// buttons clear it before starting.
        /// </summary>
        private Hashtable listDifference = new Hashtable();
        /// <summary>
        /// Rows that passed the category checkboxes in doAddDifferenceByCheckbox, before the
        /// filename text filter is applied. OnFilterApply reads it to build what the grid shows,
        /// and action_refresh edits it in place.
        /// </summary>
        private List<FileCompared> lastFilesCompared;
        /// <summary>
        /// Filter row height taken from the layout in the constructor, before anything else changes
        /// it. addDifferences restores the row to this height once results arrive.
        /// </summary>
        private double heightGridFilter;
        private Glasse mainGlasse;
        /// <summary>
        /// Base pair of folders recorded when the window is started with --id.
        /// completeComparedFolder uses it to carry a sub-path chosen under the reference base over
        /// to the compared base. Both stay empty without --id.
        /// </summary>
        private string startedFolder_reference = "";
        private string startedFolder_compared = "";
        private ManageUILicense manageUILicense;
        double maxDiffFile;
        /// <summary>
        /// Set by Cancel so that greenResult never shows the all-identical indicator for an
        /// interrupted run. resetTable clears it.
        /// </summary>
        private bool hasBeenStop = false;
        /// <summary>
        /// Turned on by updateDifferenceAtRow whenever a row shows a date, existence, MD5, size or
        /// error difference. It is turned off at the start of each addDifferences batch, and
        /// greenResult reads it.
        /// </summary>
        private bool _differenceFound ;
        /// <summary>
        /// Count of every status in the last addDifferences batch, identical files included. It
        /// appears as the total in the unfiltered counter text.
        /// </summary>
        private int numberOfFiles = 0;
        private bool errorDetected = false;
        /// <summary>
        /// The rows last shown in the grid after the filename filter. The spreadsheet export reads
        /// this list, so it exports exactly what is on screen.
        /// </summary>
        private List<FileCompared> listFilesComparedLast;
        /// <summary>
        /// Single file-difference window, reused by action_compareFile and reset to null by
        /// df_Closed when the user closes it.
        /// </summary>
        private RenroLia.MainWindow df =null;

        /// <summary>
        /// Wiring order matters here. The filter height is captured before the layout changes.
        /// Stored preferences are loaded before the --id configuration, so that configuration
        /// overrides them. The license state is applied last, which may disable the compare buttons
        /// that the earlier steps prepared.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            UICommon.applicationName = Properties.Resources.appName;
            DorleVik.mainNamespace = "MibeTro";
            mainGlasse = new Glasse(this, this.glasse);
            this.SizeChanged += mainGlasse.Window_resize;
            // The original filter row height must be saved before any later code resizes it,
            // because addDifferences restores this value.
            heightGridFilter = this.grid_filter.Height;
            this.grid_Options.Height = GridHeightZERO;
            // hideProgressBar only queues its work on the dispatcher, so the progress row actually
            // collapses after the constructor returns.
            hideProgressBar();
            grid_filter.IsEnabled = false;
            // The progress bar width is set once from the initial window width and does not follow
            // later resizes.
            synchronizationBar.Width = this.Width - 145;
            this.dataDrigFilesCompared.SelectedCellsChanged += dataDrigFilesCompared_SelectedCellsChanged;
            manageUI = new ManageUI(this);
            selectPreferences();
            // An --id option selects a stored configuration that presets both folders, the
            // extension filters and the size limit, and forces MD5 mode. An empty id skips the
            // whole block.
            string id = GetOptions.getOptions("--id");
            Debug.WriteLine("ID:" + id);
            if(id.Length>0)
            {
                ConfigurationDBV2 c = new ConfigurationDBV2();
                ConfigurationV2 configurationV2 = c.getConfiguration(id.ToString());
                Debug.WriteLine("CONFIGURATION:" + configurationV2);
                // With no configuration found for the id, the fields keep the values loaded by
                // selectPreferences.
                if (configurationV2 != null)
                {
                    folder_compared.Text = configurationV2.folder_to_copy;
                    folder_reference.Text = configurationV2.folder_to_save;
                    try
                    {
						// KEEP LAST PATH
						System.Text.RegularExpressions.Regex r1 = new System.Text.RegularExpressions.Regex(@"^.+:");
						String replace = folder_reference.Text;
						// Enlever le networkdrive car pas le meme chemin d'acces ne meme pas meme
						{
							// When not_keep_path_to_save is 1, the configured save folder is first
							// passed to SimpleCopy.ReplaceFirst to be removed from the reference
							// text, before the drive prefix is stripped.
							if(configurationV2.not_keep_path_to_save==1)
							{
								replace = SimpleCopy.ReplaceFirst(replace, configurationV2.folder_to_save, "");
							}
							replace = r1.Replace(replace, "");
							folder_compared.Text += replace;
						}
                    }
                    catch (Exception) { }
                    // The base pair is recorded only after the appended path, so
                    // completeComparedFolder works from the combined compared folder.
                    startedFolder_reference = folder_reference.Text;
                    startedFolder_compared = folder_compared.Text;
                    // --restore reverses the direction: the two folders are swapped, and the base
                    // pair is re-recorded from the swapped values so completion still keeps them
                    // matched.
                    if(GetOptions.isOption("--restore"))
                    {
                        folder_compared.Text = startedFolder_reference;
                        folder_reference.Text = startedFolder_compared;
                        startedFolder_reference = folder_reference.Text;
                        startedFolder_compared = folder_compared.Text;
					}
					// The reference combo's selection handler is subscribed here, inside the --id
					// branch, so picking a history entry carries the sub-path only in this launch
					// mode.
					folder_reference.SelectionChanged += folder_reference_SelectionChanged;
					extensions_to_compare.Text = configurationV2.extensions_to_save;
                    extensions_to_ignore.Text = configurationV2.extensions_to_ignore;
                    // MD5 mode is forced, and the date and size categories are unchecked.
                    // OnCheckMD5 is called directly so the enabled state of the MD5 and size
                    // checkboxes matches the button.
                    this.btCheckMD5.IsChecked = true;
                    chk_diffdate.IsChecked = false; 
                    chk_diffsize.IsChecked = false;
                    OnCheckMD5(null, null);
                    // Selects the size-limit entry whose numeric Tag equals the configured
                    // max_size. Setting t to 999 ends the loop after the first match, and with no
                    // match the current selection stays.
                    for (int t = 0; t < max_size_to_ignore.Items.Count; t++)
                    {

                        ComboBoxItem combobox = (ComboBoxItem)max_size_to_ignore.Items[t];

                        if (configurationV2.max_size == Convert.ToInt32(combobox.Tag.ToString()))
                        {
                            combobox.IsSelected = true ;
                            t = 999;
                        }
                    }
                }
			}
			// LICENCE MANAGEMENT
			manageUILicense  = new ManageUILicense(this);
            UICommon.licenseInstall(manageUILicense);
            // The flag is always false here, so licenseSetMenu applies the real license status and
            // licenseCheck always runs.
            bool isForceLicenceValid = false;
            licenseSetMenu(isForceLicenceValid);
			if (!isForceLicenceValid)
			{
				manageUILicense.licenseCheck();
			}
		}

		/// <summary>
		/// The custom title-bar commands (close, maximize, minimize, restore) are always
		/// executable.
		/// </summary>
		private void Command_CanClose(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Command_CanMaximize(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Command_CanMinimize(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Command_CanRestore(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Minimize acts as a toggle: from the minimized state it returns to Normal, otherwise it
        /// minimizes.
        /// </summary>
        private void Command_ExecuteMinimize(object sender, ExecutedRoutedEventArgs e)
        {
            Debug.WriteLine("Minimize");
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                this.WindowState = WindowState.Minimized;
            }
        }

        private void Command_ExecuteMaximize(object sender, ExecutedRoutedEventArgs e)
        {
            Debug.WriteLine("Maximize");
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
            }
        }

        private void Command_ExecuteRestore(object sender, ExecutedRoutedEventArgs e)
        {
            // Restore reuses the maximize toggle: a maximized window returns to Normal and a
            // normal one is maximized.
            Command_ExecuteMaximize(null, null);
        }

        private void Command_ExecuteClose(object sender, ExecutedRoutedEventArgs e)
        {
            // Closing goes through OnMenu_Exit, which also terminates the process rather than only
            // closing the window.
            OnMenu_Exit(sender, null);
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Dragging starts only inside the top 40 pixels, and not in the rightmost 250 pixels
            // of that strip. OnMouseMove shows the move cursor over exactly the same zone.
            Point point = e.GetPosition(this);
            if (point.Y < 40)
            {
                if (e.GetPosition(this).X < this.ActualWidth - 250)
                {
                    DragMove();
                }
                
            }
        }
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            Point point = e.GetPosition(this);
            if (point.Y < 40)
            {
                if (e.GetPosition(this).X < this.ActualWidth - 250)
                {
                    this.Cursor = Cursors.SizeAll;
                }
                else
                {
                    this.Cursor = Cursors.Arrow;
                }
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// A history entry chosen in the reference combo is written into its text, and the compared
        /// folder is then completed from the base pair.
        /// </summary>
        private void folder_reference_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Debug.WriteLine("f" + folder_reference.SelectedValue);
            ComboBox o = (ComboBox)sender;
            if (o.SelectedValue != null)
            {
                folder_reference.Text =  o.SelectedValue.ToString();
                Debug.WriteLine("folder_reference_SelectionChanged()");
                completeComparedFolder();
            }
        }

        /// <summary>
        /// Other methods call this with nulls after changing rows. The grid height is the window
        /// height minus 430, plus 60 while the options button is visible and plus 48 while the
        /// progress row is not Auto. For example, an 800-high window with options and progress both
        /// collapsed gives 370 + 60 + 48 = 478.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            folder_reference.Width = this.Width - width_or_add_to_folder_reference;
            dataDrigFilesCompared.Height = this.Height - 430  ;
            if(btOption.Visibility == Visibility.Visible)
            {
                dataDrigFilesCompared.Height += 60;
            }

            // GridLength equality compares both value and unit, so any non-Auto height, including
            // zero, counts as a hidden progress row.
            if(grid_ProgressBar.Height != GridHeightAUTO)
            {
                dataDrigFilesCompared.Height += 48;
            }

            Debug.WriteLine(this.Height + " " + dataDrigFilesCompared.Height+" "+btOption.Visibility +" "+ grid_Options.ActualHeight+" "+ grid_ProgressBar.ActualHeight);
        }

        /// <summary>
        /// Only logs the change. The selected index is persisted by savePreferences when a
        /// comparison starts.
        /// </summary>
        private void onChangeMaxSize(object sender, SelectionChangedEventArgs e)
        {
            Debug.WriteLine("onChangeMaxSize" + sender);
        }

        private void Window_loaded(object sender, RoutedEventArgs e)
        {
            // Converts the static field from a fixed width into the margin kept free beside the
            // reference combo. It relies on running once, since a second run would subtract again
            // from the already converted value.
            width_or_add_to_folder_reference = this.Width - width_or_add_to_folder_reference;
            Window_SizeChanged(null, null);
        }

        /*
         * Drop zone for folder_reference and folder_compared
         * http://msdn.microsoft.com/en-us/library/ms748961.aspx
         */
        private void TextBox_PreviewDragEnter(object sender, DragEventArgs e)
        {
            Debug.WriteLine("senderEnter:" + sender.ToString());
            // Marking the preview event handled with every effect allowed stops the text box's own
            // drag handling, so the drop handlers below receive the drop.
            e.Effects = DragDropEffects.All;
            e.Handled = true;
        }

        private void receiver_DragOver(object sender, DragEventArgs e)
        {
            Debug.WriteLine("sender:" + sender.ToString());
            // Only plain string data is accepted while dragging over, and it is shown as a move.
            // Anything else shows no drop.
            if (e.Data.GetDataPresent(typeof(string)))
            {
                Debug.WriteLine("Start drop");
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void String_Drop(object sender, DragEventArgs e)
        {
            Debug.WriteLine("StringDrop:" + sender.ToString());
            // Receiver of string
            if (e.Data.GetDataPresent(typeof(string)))
            {
                e.Effects = DragDropEffects.Copy;
                // Dropped text is treated as a path, normalized through SymeLio.Path, and set as
                // the reference. The compared folder is then completed from the base pair.
                String s = (String)e.Data.GetData(typeof(String));
                Debug.WriteLine("Weapon:" + s);
                folder_reference.Text = SymeLio.Path(s);
                completeComparedFolder();
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }
        /// <summary>
        /// Drop of a folder or a file on the reference folder.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DropFolderReference(object sender, DragEventArgs e)
        {
            Debug.WriteLine("FileDrop()");
            // Receiver of File structure
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Only the first dropped item is used. When it is an existing file, its containing
                // directory becomes the reference.
                String[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                string newPath = SymeLio.Path(files[0]);
                if (File.Exists(newPath))
                {
                    this.folder_reference.Text = Path.GetDirectoryName(newPath);
                }
                else
                {
                    this.folder_reference.Text = newPath;
                }
                // A drop on the reference always triggers completion. A drop on the compared
                // folder does not, because that folder is the target of completion.
                completeComparedFolder();
            }
            else
            {
                // It can give an String
                String_Drop(sender, e);
            }
        }
        /// <summary>
        /// Drop of a folder or a file on the compared folder.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DropFolderCompared(object sender, DragEventArgs e)
        {
            Debug.WriteLine("ImagePanel_Drop_to_copy()");
            // Receiver of File structure
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                String[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Same rule as the reference drop: the first item only, with a file replaced by
                // its directory. Dropped text is ignored here.
                string newPath = SymeLio.Path(files[0]);
                if (File.Exists(newPath))
                {
                    folder_compared.Text = Path.GetDirectoryName(newPath);
                }
                else
                {
                    folder_compared.Text = newPath;
                }
            }
        }


        /// <summary>
        /// Carries the part of the reference that extends beyond its base over to the compared
        /// base. With bases C:\Data and E:\Backup\Data, choosing C:\Data\Photos sets the compared
        /// folder to E:\Backup\Data\Photos. The reference must be strictly longer than its base,
        /// and the compared folder must still start with its own base. With both bases empty, the
        /// compared folder becomes a copy of the whole reference.
        /// </summary>
        private void completeComparedFolder()
        {
            Debug.WriteLine("completeComparedFolder()");
            Debug.WriteLine(folder_reference.Text + " " + startedFolder_reference);
            Debug.WriteLine(folder_compared.Text + " " + startedFolder_compared);
            if (folder_reference.Text.Length > startedFolder_reference.Length
                && folder_compared.Text.Length >= startedFolder_compared.Length)
            {
                Debug.WriteLine("MATCH0");
                string start1 = folder_reference.Text.Substring(0, startedFolder_reference.Length);
                if (startedFolder_reference.CompareTo(start1) == 0)
                {
                    Debug.WriteLine("MATCH1");
                    start1 = folder_compared.Text.Substring(0, startedFolder_compared.Length);
                    if (startedFolder_compared.CompareTo(start1) == 0)
                    {
                        start1 = folder_reference.Text.Substring(startedFolder_reference.Length);
                        folder_compared.Text = startedFolder_compared + start1;
                        Debug.WriteLine("MATCH2" + start1);
                    }
                }
            }

        }

        /// <summary>
        /// https://msdn.microsoft.com/fr-fr/library/system.windows.forms.folderbrowserdialog(v=vs.110).aspx
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectFolderReference(object sender, RoutedEventArgs e)
        {
            // Uses the Windows Forms folder dialog, preset to the current reference text. Only an
            // empty SelectedPath is skipped, and completion runs even when the path is unchanged.
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = Properties.Resources.select_folder;
            fbd.SelectedPath = folder_reference.Text;
            fbd.ShowDialog();
            Debug.WriteLine("Paste: " + fbd.SelectedPath + " @ " + fbd.Tag);
            if (fbd.SelectedPath.CompareTo("") != 0)
            {
                folder_reference.Text = SymeLio.Path(fbd.SelectedPath);
            }
            completeComparedFolder();
        }

        /// <summary>
        /// https://msdn.microsoft.com/fr-fr/library/system.windows.forms.folderbrowserdialog(v=vs.110).aspx
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectFolderCompared(object sender, RoutedEventArgs e)
        {
            // Same dialog for the compared folder. No completion follows, because completion only
            // ever writes to this folder.
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = Properties.Resources.select_folder;
            fbd.SelectedPath = folder_compared.Text;
            fbd.ShowDialog();
            Debug.WriteLine("Paste: " + fbd.SelectedPath + " @ " + fbd.Tag);
            if (fbd.SelectedPath.CompareTo("") != 0)
            {
                folder_compared.Text = SymeLio.Path(fbd.SelectedPath);
            }
        }
        #region GLOBAL FUNCTION

        /// <summary>
        /// Info about progressBar.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isRed"></param>
        public void progressBarInfo(String message, bool isRed)
        {
            // Callable from worker threads: the update is queued on the UI thread at Background
            // priority and applied after higher-priority work. The call returns before the label
            // changes.
            this.Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Background,
                            (ThreadStart)delegate()
                            {
                                if (isRed)
                                {
                                    this.info_Synchro.Foreground = Brushes.Red;

                                }
                                else
                                {
                                    this.info_Synchro.Foreground = Brushes.Black;
                                }

                                this.info_Synchro.Content = message;
                            });

        }
        /// <summary>
        /// File shown under the progressBar.
        /// </summary>
        /// <param name="filename"></param>
        public void setProgressBarFile(String filename)
        {
            // Queued at Background priority like progressBarInfo, so a burst of filename updates
            // does not delay input or rendering.
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                                (ThreadStart)delegate()
                                {
                                    this.progressBarFile.Text = filename;
                                });

        }
        /// <summary>
        /// See progressBar
        /// </summary>
        /// <param name="value"></param>
        /// <param name="filename"></param>
        public void setProgressBar(int value, string filename)
        {
            // Sets the bar value and the filename under it in one queued update, so the two stay
            // consistent when called from the compare worker.
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                                (ThreadStart)delegate()
                                {
                                    Debug.WriteLine("e.ProgressPercentage=" + value + " " + filename);
                                    //Changing properties ProgressBar            
                                    this.synchronizationBar.Value = value;
                                    this.progressBarFile.Text = filename;
                                });
        }
        #endregion
        #region MENU
        /// <summary>
        /// To render transparent header, we use this.WindowStyle = System.Windows.WindowStyle.None;
        /// and we need a home made header. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenBririTec(object sender, MouseButtonEventArgs e)
        {
            UICommon.OpenBririTec();
        }
        #endregion
        #region OTHER FUNCTIONS
        // https://www.adddict.com/answer/2089136/How-do-I-swap-between-two-WPF-controls-to-fill-the-available-space-Bounty/
        public void showProgressBar()
        {
            // Unlike hideProgressBar, this changes the layout directly and must therefore be
            // called on the UI thread. Window_SizeChanged then drops the extra 48 pixels from the
            // grid height.
            grid_ProgressBar.Height = GridHeightAUTO;
            Window_SizeChanged(null, null);
        }

        public void hideProgressBar()
        {
            Debug.WriteLine("hideProgressBar()");
            // Queued at Normal priority, so it is safe from any thread. The collapse and the grid
            // height update happen together later on the UI thread.
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                (ThreadStart)delegate()
                {
                    grid_ProgressBar.Height = GridHeightZERO;
                    Window_SizeChanged(null, null);
                });
        }
        /// <summary>
        /// if the progress bar is visible, we hide it when we click on it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickOnProgressBar(object sender, MouseButtonEventArgs e)
        {
            hideProgressBar();
        }
        #endregion
        #region OPTIONS

        private void OnClickBtOptions(object sender, RoutedEventArgs e)
        {
            // The sender button is hidden and the options panel takes its row. When the sender is
            // btOption, Window_SizeChanged stops adding 60 pixels, because the panel now uses that
            // space.
            Button bt_Options = (Button)sender;
            this.grid_Options.Height = GridHeightAUTO;
            this.grid_btOptions.Height = GridHeightZERO;
            bt_Options.Visibility = Visibility.Hidden;
            Window_SizeChanged(null, null);
        }

        private void OnClickGroupBoxOptions(object sender, MouseButtonEventArgs e)
        {
            // Reverses OnClickBtOptions: the panel collapses, the button comes back, and the grid
            // regains 60 pixels.
            this.grid_Options.Height = GridHeightZERO;
            this.btOption.Visibility = Visibility.Visible;
            this.grid_btOptions.Height = GridHeightAUTO;
            Window_SizeChanged(null, null);
        }
        #endregion
        #region COMPARE

        /// <summary>
        /// Clears the counters, flags and progress text before a new result set. Passing a null
        /// list to greenResult always hides the green indicator. The checkbox filter also calls
        /// this, which clears mailIsSent so the row-cap warning can appear again.
        /// </summary>
        public void resetTable()
        {
            Debug.WriteLine("resetTable()");
            mailIsSent = false;
            hasBeenStop = false;
            EventMenu.nbSelected = 0;
            this.grid_filter.IsEnabled = false;
            dataDrigFilesCompared.IsEnabled = false;
            greenResult(false, null);
            errorDetected = false;
            this.NumberOfDifference1.Text = "";
            downloadDifference.Visibility = Visibility.Hidden;
            this.NumberOfDifference2.Text = "";
            this.NumberOfDifference3.Text = "";
            this.NumberOfDifference4.Text = "";
            this.setProgressBar(0,"");
            setProgressBarFile("");
            progressBarInfo("", false);
        }

        /// <summary>
        /// Resets the category checkboxes to the defaults for the mode, overriding the user's
        /// choices. In MD5 mode, missing and MD5-different files are shown, plus date differences
        /// unless newer files are overwritten. Otherwise missing, date and size differences are
        /// shown.
        /// </summary>
        private void resetButtons()
        {
            if (btCheckMD5.IsChecked == true)
            {
                this.chk_diffmd5.IsEnabled = true;
                this.chk_diffmd5.IsChecked = true;
                this.chk_diffexist.IsChecked = true;
                if (this.btOverwriteNewerFiles.IsChecked == false)
                {
                    this.chk_diffdate.IsChecked = true;
                }
                else
                {
                    this.chk_diffdate.IsChecked = false;
                }
                this.chk_diffok.IsChecked = false;
                this.chk_diffsize.IsChecked = false;
            }
            else
            {
                this.chk_diffmd5.IsEnabled = false;
                this.chk_diffmd5.IsChecked = false;
                this.chk_diffexist.IsChecked = true;
                this.chk_diffdate.IsChecked = true;
                this.chk_diffok.IsChecked = false;
                this.chk_diffsize.IsChecked = true;
            }

        }
        /// <summary>
        /// The order is clear, reset the checkboxes, reset the table, save preferences, then start.
        /// The false flag asks comparingStart for a compare only, while the Synchronise button
        /// below passes true.
        /// </summary>
        private void OnButtonCompare(object sender, RoutedEventArgs e)
        {
            listDifference.Clear();
            this.resetButtons();
            this.resetTable();
            savePreferences();
            manageUI.comparingStart(false, mainGlasse, preferenceValuesCombox);
        }

        private void OnButtonSynchronise(object sender, RoutedEventArgs e)
        {
            listDifference.Clear();
            this.resetButtons();
            this.resetTable();
            savePreferences();
            manageUI.comparingStart(true, mainGlasse, preferenceValuesCombox);
        }

        private void OnButtonCancel(object sender, RoutedEventArgs e)
        {
            // hasBeenStop is set after the stop request, so a result arriving later can no longer
            // show the all-identical indicator.
            manageUI.comparingStop();
            hasBeenStop = true;
        }

        private void OnCheckMD5(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("MD5"+ this.btCheckMD5.IsChecked);
            // The MD5 and size categories are mutually enabled, because a run compares either
            // hashes or sizes but not both.
            this.chk_diffmd5.IsEnabled = this.btCheckMD5.IsChecked == true;
            this.chk_diffsize.IsEnabled = this.btCheckMD5.IsChecked == false;
            
        }
        /// <summary>
        /// The first matching branch wins, so each file lands in exactly one category even when
        /// several status bits are set. For example, a missing file that is also a different size
        /// counts as missing when that box is checked. The size and MD5 branches also require the
        /// matching mode. The codes 1 to 5 serve only the debug log.
        /// </summary>
        private void doAddDifferenceByCheckbox(COMPARE_STATUS cr, List<FileCompared> _listFileCompared)
        {
            if (this.chk_diffexist.IsChecked==true && (cr.status & compareStatus.destinationNotExist) == compareStatus.destinationNotExist)
            {
                doAddDifference(cr, "1", _listFileCompared);
            }
            else if (this.chk_diffok.IsChecked==true && cr.status == (int)compareStatus.ok)
            {
                doAddDifference(cr, "2", _listFileCompared);
            }
            else if (this.chk_diffdate.IsChecked==true && ((cr.status & compareStatus.dateToUpdate) == compareStatus.dateToUpdate || (cr.status & compareStatus.dateDestinationIsNewer) == compareStatus.dateDestinationIsNewer))
            {
                doAddDifference(cr, "3", _listFileCompared);
            }
            else if (this.chk_diffsize.IsChecked==true && this.btCheckMD5.IsChecked==false && (cr.status & compareStatus.notSameSize) == compareStatus.notSameSize)
            {
                doAddDifference(cr, "4", _listFileCompared);
            }
            else if (this.chk_diffmd5.IsChecked==true && this.btCheckMD5.IsChecked==true && (cr.status & compareStatus.notSameMD5) == compareStatus.notSameMD5)
            {
                doAddDifference(cr, "5", _listFileCompared);
            }
        }
        /// <summary>
        /// Rebuilds the visible rows on the UI thread from every stored status, then reapplies the
        /// filename filter. Hashtable enumeration order is unspecified, so rows may come back in a
        /// different order than the compare produced.
        /// </summary>
        private void doOnCheckboxApplyFilter(object sender, System.Timers.ElapsedEventArgs e)
        {
            
            this.Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            (ThreadStart)delegate()
            {
                Debug.WriteLine("EVENT1 " + listDifference.Count);
                resetTable();
                List<FileCompared> _listFileCompared = new List<FileCompared>();
                foreach (COMPARE_STATUS cr in listDifference.Values)
                {
                    doAddDifferenceByCheckbox(cr, _listFileCompared);
                }

                Debug.WriteLine("differenceFounddifferenceFounddifferenceFound:" + _differenceFound);
                this.lastFilesCompared = _listFileCompared;
                OnFilterApply(null, null);
            });
        }
        
        private void OnCheckboxApplyFilter(object sender, RoutedEventArgs e)
        {
        // The enabled state of the filter row acts as a guard. It stays disabled until
        // OnFilterApply re-enables it, so checkbox toggles made during a rebuild are ignored.
        if(grid_filter.IsEnabled)
            { 
            this.grid_filter.IsEnabled = false;
            var glass = mainGlasse.start(true, true);
            // On inhibe les filtres sinon, javais 20 evenements bufferis qui cumuls les filtres
            glass.DoWork += (object sender1, DoWorkEventArgs e1) =>
            {
                // The worker only queues the rebuild onto the dispatcher, so the worker itself
                // finishes almost at once.
                doOnCheckboxApplyFilter(null, null);
            };
            glass.RunWorkerAsync();
            hideProgressBar();
            }
        }

        private void greenResult(bool diff_state, List<FileCompared> listFilesCompared)
        {
            // The green indicator shows only for a finished, uncancelled run with no error, no
            // difference and an empty, non-null row list.
            if(!hasBeenStop && !errorDetected && diff_state==false && listFilesCompared != null && listFilesCompared.Count==0)
            {
                this.state_result.Visibility = Visibility.Visible;
            }
            else
            {
                this.state_result.Visibility = Visibility.Collapsed;
            }
        }

        void setDifferenceFound(bool b)
        {
            Debug.WriteLine("setDifferenceFound  TO "+b);
            _differenceFound = b;
        }
        /// <summary>
        /// Builds one grid row from a status. Later checks override earlier ones: date newer or
        /// older, then missing, then the MD5 or size mismatch for the current mode, then an error,
        /// or else synchronized. For example, in MD5 mode a status with both dateToUpdate and
        /// notSameMD5 ends with md5.png and the MD5 tooltip. Two-value cells put the source first
        /// and the compared value second, separated by a newline, which the export splits on.
        /// </summary>
        private void updateDifferenceAtRow(COMPARE_STATUS cr, List<FileCompared> _listFilesCompared)
        {
            Debug.WriteLine("updateDifferenceAtRow:" + _listFilesCompared.Count+" "+cr.file_source + " : " + cr.status + " message:");
            // The default Difference text is the source size, or the source MD5 in MD5 mode, and
            // the default Date is the single local source date.
            string difference_info = cr.length_source + "";
            if (this.btCheckMD5.IsChecked == true)
            {
                difference_info = cr.md5_source;
            }
            string date_info = cr.date_source.ToLocalTime().ToString();
            string image = "ok1.png";
            string imageTip = Properties.Resources.result_idem;
            if ((cr.status&compareStatus.dateDestinationIsNewer) == compareStatus.dateDestinationIsNewer)
            {
                setDifferenceFound(true);
                image = "newer.gif";
                imageTip = Properties.Resources.result_newer;
                if (this.btCheckMD5.IsChecked == true)
                {
                    difference_info = cr.md5_source + "\n" + cr.md5_compared;
                }
                else
                {
                    difference_info = cr.length_source + "\n" + cr.length_compared;
                }
                date_info = cr.date_source.ToLocalTime().ToString()  + "\n" + cr.date_compared.ToLocalTime().ToString();
            }
            else if ((cr.status & compareStatus.dateToUpdate) == compareStatus.dateToUpdate)
            {
                setDifferenceFound(true);
                image = "older.gif";
                imageTip = Properties.Resources.result_older;
                if (this.btCheckMD5.IsChecked == true)
                {
                    difference_info = cr.md5_source + "\n" + cr.md5_compared;
                }
                else
                {
                    difference_info = cr.length_source + "\n" + cr.length_compared;
                }
                date_info = cr.date_source.ToLocalTime().ToString() + "\n" + cr.date_compared.ToLocalTime().ToString(); ;
            }
            else if ((cr.status & compareStatus.destinationNotExist) == compareStatus.destinationNotExist)
            {
                setDifferenceFound(true);
                imageTip = Properties.Resources.result_not_exist;
                if (this.btCheckMD5.IsChecked == true)
                {
                    difference_info = "-";
                }
                else
                {
                    difference_info = cr.length_source + "";
                }
                image = "not_exists.gif";
            }
            // OnCheckMD5
            if (this.btCheckMD5.IsChecked == true)
            {
                if ((cr.status & compareStatus.notSameMD5) == compareStatus.notSameMD5)
                {
                    setDifferenceFound(true);
                    imageTip = Properties.Resources.result_md5;
                    date_info = cr.date_source.ToLocalTime().ToString() + "\n" + cr.date_compared.ToLocalTime().ToString(); ;
                    difference_info = cr.md5_source + "\n" + cr.md5_compared;
                    image = "md5.png";
                }
            
            }

            // OnCheckSize
            else if ((cr.status & compareStatus.notSameSize) == compareStatus.notSameSize)
            {
                setDifferenceFound(true);
                image = "size.png";
                imageTip = Properties.Resources.result_size;
                if (this.btCheckMD5.IsChecked == true)
                {
                    difference_info = cr.md5_source + "\n" + cr.md5_compared;
                }
                else
                {
                    difference_info = cr.length_source + "\n" + cr.length_compared;
                }
                date_info = cr.date_source.ToLocalTime().ToString() + "\n" + cr.date_compared.ToLocalTime().ToString(); ;
            }

            // An error overrides every earlier image and text, and shows the error message in the
            // Difference column.
            if ((cr.status & compareStatus.errorCompare) == compareStatus.errorCompare)
            {
                setDifferenceFound(true);
                imageTip = Properties.Resources.result_error;

                difference_info = cr.last_error;
                image = "ko.png";
            }
            else if ((cr.status_synchro & compareStatus.syncrhonized) == compareStatus.syncrhonized)
            {
                imageTip = Properties.Resources.result_synchronized;
                if (this.btCheckMD5.IsChecked == true)
                {
                    difference_info = cr.md5_source; 
                }
                else
                {
                    difference_info = "-";
                }
                image = "ok.png";
                date_info = cr.date_source.ToLocalTime().ToString();
            }
            _listFilesCompared.Add(new FileCompared() { Date = date_info, Difference = difference_info, Filename = cr.file_source, ImageTip =imageTip, cr= cr, Error= cr.last_error,  Image = "images/" + image });
        }
        /// <summary>
        /// The cap is checked before adding, so rows are added until the list holds MAX_FILES + 1
        /// (40001). The next call shows the warning once and suppresses every later add until
        /// resetTable.
        /// </summary>
        private void doAddDifference(COMPARE_STATUS cr, string info, List<FileCompared> _listFilesCompared)
        {

            if(_listFilesCompared.Count > MAX_FILES)
            {
                if (mailIsSent == false)
                {
                    warningMessageHTML("Information", Properties.Resources.limit_MAX_FILES
                        .Replace("%1", MAX_FILES.ToString()));
                }
                mailIsSent = true;
            }
            if (mailIsSent)
            {
                return;
            }
            Debug.WriteLine("doAddDifference:" + cr.file_source + " " + info);
            updateDifferenceAtRow(cr, _listFilesCompared);
        }
        public void warningMessageHTML(string title,string message)
        {
            // Queued on the UI thread so worker threads can call it. The message window is shown
            // modelessly and does not block the caller.
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                                (ThreadStart)delegate()
                                {
                                    WindowBox wb = new WindowBox();
                                    wb.messageBoxHtml(title, message, 2);
                                    wb.Show();
                                });
        }
        public void addSynchronizeError(List< COMPARE_STATUS> list_error)
        {
            // Error rows replace the grid's ItemsSource directly, bypassing lastFilesCompared and
            // both filters. The dates are shown without the local-time conversion used for
            // comparison rows.
            this.Dispatcher.BeginInvoke((ThreadStart)delegate ()
            {


                List<FileCompared> _listFilesCompared = new List<FileCompared>();
                foreach (COMPARE_STATUS cr in list_error)
                {
                    _listFilesCompared.Add(new FileCompared() { Date = cr.date_source.ToString(), Difference = "-", Filename = cr.file_source, ImageTip = "error", cr = cr, Error = cr.last_error, Image = "images/ko.png" });
                }
                // The fifth column holds the error text, so it is widened to fit.
                dataDrigFilesCompared.Columns.ElementAt(4).Width = DataGridLength.Auto;
                dataDrigFilesCompared.ItemsSource = _listFilesCompared;
            }, null);
            
           
        }
        public void addDifferences(List<ObdeDex.COMPARE_STATUS> list)
        {
            // The lock covers only copying the list and queueing the work. The rows are built
            // later on the UI thread from the copy l1, so the caller may reuse its list
            // afterwards.
            lock (this)
            {
                List<ObdeDex.COMPARE_STATUS> l1 = list.ToList();
                this.Dispatcher.BeginInvoke((ThreadStart)delegate ()
                {
                    this.numberOfFiles = l1.Count;
                    // The filename filter is cleared so a new result set is first shown
                    // unfiltered.
                    this.filterFilesCompared.Text = "";
                    Debug.WriteLine("addDifferences:" + list.Count);
                    List<FileCompared> _listFilesCompared = new List<FileCompared>();
                    setDifferenceFound(false);
                    errorDetected = false;
                    foreach (COMPARE_STATUS cr in l1)
                    {
                        Debug.WriteLine("f:" + cr.file_source + " " + cr.status);
                        // A status for a path already stored replaces the earlier one, so only the
                        // latest status per file is kept.
                        if (listDifference.ContainsKey(cr.file_source))
                        {
                            listDifference.Remove(cr.file_source);
                        }
                        listDifference.Add(cr.file_source, cr);
                        if (cr.last_error != "")
                        {
                            errorDetected = true;
                        }
                        doAddDifferenceByCheckbox(cr, _listFilesCompared);

                    }
                    Debug.WriteLine("differenceFounddifferenceFounddifferenceFound:" + _differenceFound);
                    grid_filter.Height = this.heightGridFilter;
                    // The error column is shown only when some status carries an error message,
                    // and is collapsed to zero width otherwise.
                    if (errorDetected)
                    {
                        dataDrigFilesCompared.Columns.ElementAt(4).Width = DataGridLength.Auto;
                    }
                    else
                    {
                        dataDrigFilesCompared.Columns.ElementAt(4).Width = 0;
                    }
                    this.lastFilesCompared = _listFilesCompared;
                    OnFilterApply(null, null);
                }, null);
            }
        }
        #endregion
        
        #region MENU
        private void OnEchangeFolder(object sender, RoutedEventArgs e)
        {
            // Swaps only the two texts. The base pair used by completeComparedFolder is not
            // swapped.
            string save = folder_reference.Text;
            folder_reference.Text = folder_compared.Text;
            folder_compared.Text = save;
        }
        private void selectPreferences()
        {
            // MD5 mode defaults to off, and only a stored value of exactly "true" turns it on.
            btCheckMD5.IsChecked = false;
            UserPref u = new UserPref(ManageUILicense.shortProductName);

            btDealHiddenFiles.IsChecked = false;
            if (u.getValue("dealHiddenFiles", false))
            {
                btDealHiddenFiles.IsChecked = true;
            }
            // Read as a number under the compare's name and default, and passed to every
            // re-comparison in action_refresh.
            maxDiffFile = Convert.ToDouble(u.getValue("maxDiffDate", ManageUILicense.MAX_DIFF_DATE_DEFAULT));



            String s = this.preferenceValuesSingle.getLastValue("md5Checked");
            if (s != null && s.CompareTo("true") == 0)
            {
                btCheckMD5.IsChecked = true;
            }
            // max_size is stored as the combo's index, not as its size value, and an empty stored
            // value leaves the XAML selection in place.
            s = this.preferenceValuesSingle.getLastValue("max_size");
            if (s != null && s.CompareTo("") != 0)
            {
                max_size_to_ignore.SelectedIndex = Convert.ToInt32(s);
                Debug.WriteLine("========================= SELECTED:" + s);
            }
            // Binds each combo to its history key. The extensions_to_ignore combo also receives
            // its current text and an empty entry.
            preferenceValuesCombox.setComboBox("source", folder_reference);
            preferenceValuesCombox.setComboBox("compared", folder_compared);

            preferenceValuesCombox.setComboBox("extensions_to_save", extensions_to_compare);
            preferenceValuesCombox.setComboBox("extensions_to_ignore", extensions_to_ignore, new string[] { "" }, extensions_to_ignore.Text);
        }

        private void savePreferences()
        {
            // Stores only the MD5 mode and the size-limit index. It runs each time a compare or a
            // synchronisation starts.
            if (btCheckMD5.IsChecked == true)
            {
                preferenceValuesSingle.setLastValue("md5Checked", "true");
            }
            else
            {
                preferenceValuesSingle.setLastValue("md5Checked", "false");
            }
            preferenceValuesSingle.setLastValue("max_size", max_size_to_ignore.SelectedIndex.ToString());
            
        }

        private void OnMenuRemoveHistory(object sender, RoutedEventArgs e)
        {
            // Deletes the stored history for each listed key through the combo preference store.
            preferenceValuesCombox.destroyLastValues("md5Checked");
            preferenceValuesCombox.destroyLastValues("max_size");
            preferenceValuesCombox.destroyLastValues("source");
            preferenceValuesCombox.destroyLastValues("compared");
            preferenceValuesCombox.destroyLastValues("extensions_to_save");
            preferenceValuesCombox.destroyLastValues("extensions_to_ignore");
        }

        private void OnMenuCopyright(object sender, RoutedEventArgs e)
        {
            WindowBox wb = new WindowBox();
            wb.messageBoxHtml("Copyright", Properties.Resources.copyright.Replace("%1", "2.11"), 3);
            wb.Show();
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            UICommon.OpenHelp(Properties.Resources.appName, ManageUI.getURL_HELP(), 3000);
        }

        private void OnMenu_Mail(object sender, RoutedEventArgs e)
        {
            // The main window stays disabled while the mail window is open. wm_Closing re-enables
            // it and unsubscribes itself so the handler does not stay attached.
            this.IsEnabled = false;
            WindowMail windowMail = new WindowMail("2.11");
            windowMail.Closing += wm_Closing;
            windowMail.Show();
        }

        private void wm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WindowMail o = (WindowMail)sender;
            this.IsEnabled = true;
            o.Closing -= wm_Closing;
        }
        private void OnMenuUpdate(object sender, RoutedEventArgs e)
        {
            UICommon.checkUpdate(ManageUI.shortProductName, ManageUI.urlUpdate, ManageUI.downloadUri, "2.11");
        }

        private void OnMenu_Exit(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the process after closing, which also stops any background
            // worker still running.
            this.Close();
            Environment.Exit(0);
        }

        public void licenseSetMenu(bool ForcelicenceToujoursValid)
        {
            int statusL = manageUILicense.getLicenseStatus();
            Debug.WriteLine("Status license : " + statusL +"(EXPIRED="+ InstallLicense.LicenseStatus.EXPIRED+",BROKEN="+ InstallLicense.LicenseStatus.BROKEN+")");

            if (!ForcelicenceToujoursValid)
            {
                // An expired or broken license disables both the compare and the synchronise
                // buttons and returns early. Any other status enables them.
                if (statusL == InstallLicense.LicenseStatus.EXPIRED || statusL == InstallLicense.LicenseStatus.BROKEN)
                {
                    this.btCompare.IsEnabled = false;
                    this.btSynchronise.IsEnabled = false;
                    return;
                }
            }
            this.btCompare.IsEnabled = true;
            this.btSynchronise.IsEnabled = true;

            ItemCollection itemCollection = this.menusQuestionMark.Items;

            for (int i = 0; i < itemCollection.Count; i++)
            {
                MenuItem m1 = (MenuItem)itemCollection.GetItemAt(i);

                if (m1.Name.CompareTo("menu_license") == 0)
                {
                    return;
                }
            }
        }

        private void OnMenu_License(object sender, RoutedEventArgs e)
        {
            manageUILicense.OnMenu_License();
        }
        #endregion

        private void OnToucheEnterFilterApply(object sender, TouchEventArgs e)
        {
            Debug.WriteLine("WHAYT ????");
            OnFilterApply(null, null);
        }
        private void OnFilterReset(object sender, RoutedEventArgs e)
        {
            this.filterFilesCompared.Text = "";
            this.OnFilterApply(null, null);
        }
        private void OnFilterOperator(object sender, RoutedEventArgs e)
        {
            // Toggles between "=" (names containing the filter text) and "!=" (names not
            // containing it), then reapplies the filter at once.
            if (this.filter_operator.Content.ToString().CompareTo("=") == 0)
            {
                this.filter_operator.Content = "!=";
                this.filter_operator.ToolTip = Properties.Resources.filter_operator_notlike;

            }
            else
            {
                this.filter_operator.Content = "=";
                this.filter_operator.ToolTip = Properties.Resources.filter_operator_like;
            }
            OnFilterApply(null, null);
        }
        private void OnFilterApply(object sender, RoutedEventArgs e)
        {
            if (lastFilesCompared != null)
            {
                // hasToks is the Contains result a row needs in order to be kept. It is true for
                // "=" or for empty filter text, and false only for "!=" with text. Matching is
                // case-insensitive through ToLower, and an empty filter keeps every row because
                // Contains of "" is true.
                bool hasToks = false;
                if (this.filter_operator.Content.ToString().CompareTo("=") == 0
                    || this.filterFilesCompared.Text.CompareTo("") == 0)
                {
                    hasToks = true;
                }
                List<FileCompared> _listFilesCompared = new List<FileCompared>();
                foreach (FileCompared listCopy in this.lastFilesCompared)
                {
                    if (listCopy.Filename.ToLower().Contains(this.filterFilesCompared.Text.ToLower()) == hasToks)
                    {
                        _listFilesCompared.Add(listCopy);
                    }
                }
                dataDrigFilesCompared.DataContext = new FilesComparedViewModel(_listFilesCompared);
                // With filter text, the counters read as shown-filtered / selected. Without it
                // they read as selected / total files, where the total is numberOfFiles from the
                // last batch.
                if(this.filterFilesCompared.Text != "")
                {
                    this.NumberOfDifference1.Text = "#" + _listFilesCompared.Count+" ";
                    this.NumberOfDifference2.Text = Properties.Resources.filter_files_filtered + " / ";
                    this.NumberOfDifference3.Text = "#" + this.lastFilesCompared.Count + " ";
                    this.NumberOfDifference4.Text = Properties.Resources.filter_files_selected;
                }
                else
                {
                    this.NumberOfDifference1.Text = "#" + this.lastFilesCompared.Count+" ";
                    this.NumberOfDifference2.Text = Properties.Resources.filter_files_selected + " / ";
                    this.NumberOfDifference3.Text = "#" + this.numberOfFiles +" ";
                    this.NumberOfDifference4.Text = Properties.Resources.filter_files;
                }
                listFilesComparedLast = _listFilesCompared;
                // The download link is shown only when rows are visible. resetTable hides it
                // again.
                if(_listFilesCompared.Count > 0)
                {
                    downloadDifference.Visibility = Visibility.Visible;
                }
                this.greenResult(_differenceFound, _listFilesCompared);
            }
            else
            {
                this.greenResult(_differenceFound, this.lastFilesCompared);
            }
            // Re-enabling the filter row here releases the guard set in OnCheckboxApplyFilter.
            dataDrigFilesCompared.IsEnabled = true;
            this.grid_filter.IsEnabled = true;
        }
        #region 
        /// <summary>
        /// Pairs a status with a grid row and an action name, which defaults to "none". The static
        /// nbSelected and lastSelected are shared by all instances, and resetTable zeroes
        /// nbSelected.
        /// </summary>
        public class EventMenu
        {
            public EventMenu(COMPARE_STATUS cr, int row)
            {
                this.row = row;
                this.cr = cr;
                this.action = "none";
                this.isSelected = false;
            }
            public EventMenu(COMPARE_STATUS cr, int row, string action)
            {
                this.row = row;
                this.cr = cr;
                this.action = action;
                this.isSelected = false;
            }
            static public int nbSelected = 0;
            static public int lastSelected = -1;
            public bool isSelected { get; set; }
            public int row { get; set; }
            public string action { get; set; }
            public COMPARE_STATUS cr { get; set; }
        }
        #endregion
        /// <summary>
        /// Runs the callback on each item in turn on a worker thread while the glass overlay is
        /// shown. RunWorkerCompleted is raised on the UI thread, where it removes the overlay,
        /// reapplies the filename filter and re-enables the window.
        /// </summary>
        private void applyAction(Action<FileCompared> callback, bool changeColor, List<FileCompared> listEventMenu)
        {
            mainGlasse.start(false, true);
            BackgroundWorker bw = new BackgroundWorker();

            bw.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
            {
                Debug.WriteLine("All actions are finished");
                mainGlasse.stop();
                OnFilterApply(null, null);
                this.IsEnabled = true;
            };
            bw.DoWork += delegate (object sender1, DoWorkEventArgs e1)
            {
                foreach (FileCompared listItem in listEventMenu)
                {

                    Debug.WriteLine("Apply action on file:" + listItem.cr.file_source + " " + listItem.cr.file_compared);
                    callback(listItem);
                }
                
            };

            bw.RunWorkerAsync();
        }



        /// <summary>
        /// Copies in the reverse direction, from the compared file over the source file, and then
        /// re-compares the pair.
        /// </summary>
        private void action_sync_source(FileCompared listItem)
        {
            Debug.WriteLine("COPY SOURCE: " + listItem.cr.file_compared);
            SimpleCopy simpleCopy = new SimpleCopy();
            simpleCopy.CopyFile(listItem.cr.file_compared, listItem.cr.file_source);
            action_refresh(listItem);
        }

        /// <summary>
        /// Copies the source file over the compared file, and then re-compares the pair.
        /// </summary>
        private void action_sync_compared(FileCompared listItem)
        {
            Debug.WriteLine("COPY: " + listItem.Filename);
            SimpleCopy simpleCopy = new SimpleCopy();
            simpleCopy.CopyFile(listItem.cr.file_source, listItem.cr.file_compared);
            action_refresh(listItem);
        }

        private void action_refresh(FileCompared listItem)
        {
            // Queued on the UI thread because it reads the MD5 button and edits the shared lists.
            // The pair is re-compared with the same mode and maxDiffFile as the run. Its stored
            // status is replaced, and the old row is removed and a new row appended, so a
            // refreshed file moves to the end of the list.
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                                (Action)delegate()
            {
                Debug.WriteLine("REFRESH: " + listItem.Filename);
                SimpleCopy simpleCopy = new SimpleCopy();
                if (this.btCheckMD5.IsChecked == true)
                {
                    listItem.cr = simpleCopy.CompareMD5(listItem.cr.file_source, listItem.cr.file_compared, maxDiffFile);
                }
                else
                {
                    listItem.cr = simpleCopy.CompareFile(listItem.cr.file_source, listItem.cr.file_compared, maxDiffFile);
                }
                // Hashtable.Remove ignores a missing key, so Add below is the only step that needs
                // the key to be absent.
                listDifference.Remove(listItem.cr.file_source);
                listDifference.Add(listItem.cr.file_source, listItem.cr);
                this.lastFilesCompared.Remove(listItem);
                this.updateDifferenceAtRow(listItem.cr, this.lastFilesCompared);
            });
            

        }

        private void df_Closed(object sender, EventArgs e)
        {
            Debug.WriteLine("DF CLOSED");
            df = null;
        }

        private void action_compareFile(FileCompared listItem)
        {
            Debug.WriteLine("COMPARE FILE SOURCE: " + listItem.Filename);
            // Only one difference window exists at a time. A later call reloads it with the new
            // pair and brings it forward. Setting Topmost to true and then false raises it without
            // leaving it on top.
            if (df == null)
            {
                df = new RenroLia.MainWindow(listItem.cr.file_source, listItem.cr.file_compared);
                df.Closed += df_Closed;
                df.Show();
            }
            else
            {
                df.ShowDifference(listItem.cr.file_source, listItem.cr.file_compared);
                df.WindowState = WindowState.Normal;
                df.Topmost = true;
                df.Topmost = false;
                df.Show();
            }
        }

        private void dataDrigFilesCompared_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            DataGrid datagrid = dataDrigFilesCompared;



            // SelectedCells holds one entry per cell, so consecutive cells of the same row are
            // counted once by comparing each with the previous item.
            IList<DataGridCellInfo> list = datagrid.SelectedCells;
            FileCompared fileCompared1= null;
            int i = 0;
            edit_source.IsEnabled = true;
            edit_compared.IsEnabled = true;
            compareFile.IsEnabled = true;
            sync_source.IsEnabled = true;
            
            foreach (var item in list)
            {
                
                FileCompared o;
                o = (FileCompared)item.Item;
                
                if(o != fileCompared1)
                {
                    Debug.WriteLine("rrr:" + o.Filename + " "+ o.cr.status+" "+ compareStatus.destinationNotExist);
                    i++;
                    
                
                     // For a single selected file missing at the destination, every action that
                     // needs the compared file is disabled.
                     if(i==1 && (o.cr.status & compareStatus.destinationNotExist) == compareStatus.destinationNotExist)
                     {
                        Debug.WriteLine("DISABLE 1");
                        edit_compared.IsEnabled = false;
                        compareFile.IsEnabled = false;
                        sync_source.IsEnabled = false;
                    }
                    // Two or more distinct rows leave only the multi-file actions available, and
                    // the method stops counting.
                    if ((i >= 2 ))
                    {
                        Debug.WriteLine("DISABLE 2");
                        sync_source.IsEnabled = true;
                        edit_source.IsEnabled = false;
                        edit_compared.IsEnabled = false;
                        compareFile.IsEnabled = false;
                        return;
                    }
                }
                fileCompared1 = o;
            }
            Debug.WriteLine("END ENABLE");
        }
        private void OnEdit(object sender, RoutedEventArgs e)
        {
            MenuItem MenuItem = (MenuItem) sender;
            // The menu item's DataContext string names the action. fileCompared1 ends as the last
            // selected row, which the single-file actions use.
            string s = MenuItem.DataContext.ToString();
            Debug.WriteLine("mn:" + s);
            DataGrid datagrid = dataDrigFilesCompared;
            IList<DataGridCellInfo> list = datagrid.SelectedCells;
            FileCompared fileCompared1 = null;
            List<FileCompared> listFilesCompared = new List<FileCompared>();
            foreach (var item in list)
            {
                FileCompared o;
                o = (FileCompared)item.Item;
                if (o != fileCompared1)
                {
                    Debug.WriteLine("c:" + o.Filename);
                    listFilesCompared.Add(o);
                }
                fileCompared1 = o;
            }
            if (s == "edit_source")
            {
                // Opening a file with Process.Start may fail; the error message is then shown in a
                // warning window.
                try
                {
                    Process.Start(new ProcessStartInfo(fileCompared1.cr.file_source));
                }
                catch (Exception e1)
                {
                    warningMessageHTML("Information", e1.Message);
                }
            }
            else if (s == "edit_compared")
            {
                try
                {
                    Process.Start(new ProcessStartInfo(fileCompared1.cr.file_compared));
                }
                catch (Exception e1)
                {
                    warningMessageHTML("Information", e1.Message);
                }
            }
            else if (s == "sync_compared")
            {
                // The copy and refresh actions go through applyAction and act on every distinct
                // selected row.
                applyAction(action_sync_compared, true, listFilesCompared);
            }
            else if (s == "refresh")
            {
                applyAction(action_refresh, true, listFilesCompared);
            }
            else if (s == "compareFile")
            {
                action_compareFile(fileCompared1);
            }
            else if (s == "sync_source")
            {
                applyAction(action_sync_source, true, listFilesCompared);
            }
        }

        private void filterFilesCompared_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                OnToucheEnterFilterApply(null, null);
            }
        }

        private void OnDownloadDifferences(object sender, MouseEventArgs e)
        {
            // The overlay is stopped and replaced with a new instance before the export. The
            // worker waits 100 ms so the overlay can appear, then queues the export onto the UI
            // thread.
            if (mainGlasse != null)
            {
                mainGlasse.stop();
            }
            mainGlasse = new Glasse(this, this.glasse);
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += delegate (object sender1, DoWorkEventArgs e1)
            {
                Thread.Sleep(100);
                this.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                                    (Action)delegate()
                                    {
                                        DoDownloadDifferences();
                                    });
            };
            bw.RunWorkerCompleted += asd_DownloadCompleted;
            mainGlasse.start(true, true);
            bw.RunWorkerAsync();
        }

        private void asd_DownloadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.IsEnabled = true;
            mainGlasse.stop();
        }

        /// <summary>
        /// Exports the rows currently shown to a spreadsheet. Row 1 holds a title spanning six
        /// columns, with %1 replaced by the row count. Row 2 holds the headers, and data starts at
        /// row 3. Any exception is shown in a warning window.
        /// </summary>
        private void DoDownloadDifferences()
        {
            try
            {
                CreateExcelDoc excel = new CreateExcelDoc();
                if (!excel.isAvailable)
                {
                    warningMessageHTML("Information", "Excel ne semble pas disponible (Excel is not available)");
                    return;
                }
                string title = Properties.Resources.result_title;
                int titleColumns = 6;
                title = title.Replace("%1", listFilesComparedLast.Count.ToString());
                excel.createHeaders(1, 1, title, titleColumns, System.Drawing.Color.LightBlue, true, 20);
                excel.createHeaders(2, 1, "Date", 2, System.Drawing.Color.LightBlue, true, 15);
                excel.createHeaders(2, 3, Properties.Resources.result_col1, 0, System.Drawing.Color.LightBlue, true, 15);
                excel.createHeaders(2, 4, Properties.Resources.result_col2, 0, System.Drawing.Color.LightBlue, true, 15);
                excel.createHeaders(2, 5, Properties.Resources.result_col3, 0, System.Drawing.Color.LightBlue, true, 15);
                excel.createHeaders(2, 6, Properties.Resources.result_col4, 0, System.Drawing.Color.LightBlue, true, 15);
                int row = 3;
                foreach (FileCompared fileCompared in listFilesComparedLast)
                {
                    // Each Date line is split on spaces: the first token goes to the day column
                    // and the second to the time column. A two-line date, source and compared,
                    // yields two-line cells in both columns.
                    string[] dates = fileCompared.Date.Split('\n');
                    string day = "";
                    string time = "";
                    if (dates.Length > 1)
                    {
                        time = " " + dates[0].Split(' ')[1] + "\n " + dates[1].Split(' ')[1];
                        day = " " + dates[0].Split(' ')[0] + "\n " + dates[1].Split(' ')[0];
                    }
                    else
                    {
                        time = " " + dates[0].Split(' ')[1];
                        day = " " + dates[0].Split(' ')[0];
                    }
                    Debug.WriteLine("[0]:" + time + " [1]:" + day + " <" + fileCompared.Date + ">");
                    excel.addData(row, 1, day);
                    excel.addData(row, 2, time);
                    excel.addData(row, 3, fileCompared.Difference);
                    excel.addData(row, 4, fileCompared.ImageTip);
                    excel.addData(row, 5, fileCompared.Filename);
                    excel.addData(row, 6, fileCompared.Error);
                    row++;
                }
                excel.Visible(true);
            }
            catch (Exception e1)
            {
                warningMessageHTML("Information", e1.Message);
            }
        }
	}
}
