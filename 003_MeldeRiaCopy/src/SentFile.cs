namespace MeldeRiaCopy
{
    /// <summary>
    /// A row of the sent-files grid (SentFilesViewModel).
    /// </summary>
    public class SentFile
    {
        public string Date { get; set; }
        public string Filename { get; set; }
        public string Image { get; set; }
    }
}
