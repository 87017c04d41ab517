using System;
using System.Diagnostics;
using System.Windows;
using DiffFile;

namespace RenroLia
{
    /// <summary>
    /// Two-file diff window: the source file on the left, the compared file on the right, drawn by
    /// DiffCanvas from a CmpFiles comparison. The caller keeps one window and reuses it through
    /// ShowDifference until it is closed.
    /// </summary>
    public partial class MainWindow : Window
    {
        private DiffCanvas diffCanvas;
        /// <summary>
        /// Comparison of the files shown, null when they could not be loaded.
        /// </summary>
        private CmpFiles cmpFiles;

        public MainWindow(string fileSource, string fileCompared)
        {
            InitializeComponent();
            diffCanvas = new DiffCanvas(canvasReference, canvasScrollbar, textbox1, textbox2, numbers1, numbers2, scale);
            // Window_resize takes the window as sender and sizes the ScrollViewer from its height.
            this.SizeChanged += diffCanvas.Window_resize;
            nextDifference.MouseLeftButtonUp += diffCanvas.OnNextDifference;
            previousDifference.MouseLeftButtonUp += diffCanvas.OnPreviousDifference;
            // Raised 2 seconds after typing stops in either text.
            diffCanvas.TextChanged += diffCanvas_TextChanged;
            ShowDifference(fileSource, fileCompared);
        }

        /// <summary>
        /// Loads and compares the two files. A file over CmpFile.MAXSIZE, or one that cannot be
        /// read, leaves the texts empty and shows the message instead.
        /// </summary>
        public void ShowDifference(string fileSource, string fileCompared)
        {
            Debug.WriteLine("ShowDifference: " + fileSource + " <> " + fileCompared);
            this.Title = "DiffFile - " + fileSource;
            fileSourceName.Text = fileSource;
            fileComparedName.Text = fileCompared;
            diffCanvas.ClearAll();
            cmpFiles = null;
            CmpFiles.ResultCompare result;
            try
            {
                CmpFiles files = new CmpFiles(fileSource, fileCompared);
                result = files.CompareV2(true);
                cmpFiles = files;
            }
            catch (Exception e)
            {
                Debug.WriteLine("ShowDifference: " + e.Message);
                errorMessage.Text = e.Message;
                errorMessage.Visibility = Visibility.Visible;
                return;
            }
            errorMessage.Visibility = Visibility.Collapsed;
            diffCanvas.showDifferences(result);
        }

        /// <summary>
        /// Compares the edited texts again. Texts over CmpFile.MAXSIZE are left as typed and the
        /// message is shown instead.
        /// </summary>
        private void diffCanvas_TextChanged(object sender, object e)
        {
            if (cmpFiles == null)
            {
                return;
            }
            try
            {
                cmpFiles.loadFromContent(diffCanvas.getTextF1(), diffCanvas.getTextF2());
            }
            catch (Exception ex)
            {
                errorMessage.Text = ex.Message;
                errorMessage.Visibility = Visibility.Visible;
                return;
            }
            errorMessage.Visibility = Visibility.Collapsed;
            diffCanvas.showDifferences(cmpFiles.CompareV2(true));
        }
    }
}
