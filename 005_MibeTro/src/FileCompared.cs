using ObdeDex;

namespace MibeTro
{
    /// <summary>
    /// One row of dataDrigFilesCompared. Rows are told apart by reference, so the class keeps the
    /// default Equals.
    /// </summary>
    public class FileCompared
    {
        public string Date { get; set; }
        public string Difference { get; set; }
        public string Filename { get; set; }
        public string ImageTip { get; set; }
        public string Error { get; set; }
        /// <summary>
        /// Relative path of the status image, "images/&lt;name&gt;".
        /// </summary>
        public string Image { get; set; }
        /// <summary>
        /// The comparison this row shows; a refresh replaces it.
        /// </summary>
        public COMPARE_STATUS cr { get; set; }
    }
}
