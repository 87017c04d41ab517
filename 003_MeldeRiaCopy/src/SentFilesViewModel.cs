/*
 * Wraps a list of sent files in the WPF default collection view so that bound list controls can
 * display, sort or filter it. The parameterless constructor builds two fixed sample rows instead.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;

namespace MeldeRiaCopy
{
    public class SentFilesViewModel
    {
        public ICollectionView SentFilesView { get; private set; }

        public SentFilesViewModel()
        {
            // The sample rows put plain text rather than dates into Date, so they only fill the
            // view for design or testing.
            var sentFiles = new List<SentFile>
                {
                    new SentFile{Date = "Anna", Filename = "Berg", Image = "images/cancel.png"},
                    new SentFile{Date = "Lukas", Filename = "Vogel", Image = "images/close.gif"}
                };


            this.SentFilesView = CollectionViewSource.GetDefaultView(sentFiles);
        }

        /// <summary>
        /// GetDefaultView returns the view shared by every binding to this same list, so they share
        /// its current item and sorting.
        /// </summary>
        public SentFilesViewModel(List<SentFile> _sentFiles)
        {
            this.SentFilesView = CollectionViewSource.GetDefaultView(_sentFiles);

        }
    }

}
