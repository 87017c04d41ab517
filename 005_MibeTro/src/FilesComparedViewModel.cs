/*
 * Exposes a list of FileCompared rows to WPF binding as the default ICollectionView of that list,
 * built either from a fixed two-row sample list or from a list the caller passes in.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;

namespace MibeTro
{
	public class FilesComparedViewModel
	{
		public ICollectionView FilesCompared { get; private set; }

		public FilesComparedViewModel()
		{
			List<FileCompared> comparedFiles = new List<FileCompared>()
			{
				new FileCompared() { Date = "Jean", Filename = "Dupont", Image = "images/ok.png" },
				new FileCompared() { Date = "Paul", Filename = "Martin", Image = "images/ok1.png" }
			};
			FilesCompared = CollectionViewSource.GetDefaultView(comparedFiles);
		}

		/// <summary>
		/// Wraps the caller's list itself, so the view shows whatever rows that list holds.
		/// </summary>
		public FilesComparedViewModel(List<FileCompared> _comparedFiles)
		{
			FilesCompared = CollectionViewSource.GetDefaultView(_comparedFiles);
		}
	}
}
