/*
 * Shows, for one configuration, a table of files from its history filtered by the checked radio
 * button. Checking a button disables all four buttons, detaches their handlers and shows a wait
 * overlay; a one-shot timer then marshals back to the UI thread, where showFiles queries the
 * history page by page and rebuilds the table before the controls are restored. isRunning and the
 * detached handlers together keep a second query from starting while one is loading.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using ObdeDex;
using EvreZa;
using System.Windows.Threading;
using System.Threading;
using System.Timers;


using MeldeRiaCopy;


namespace MeldeRiaCopy
{
	/// <summary>
	/// Interaction logic for WindowFiles.xaml
	/// </summary>
	public partial class WindowFiles
	{
		private RadioButton bt;
		private bool isRunning;
		private string currentID = "";
		private AutoResetEvent evt = new AutoResetEvent(false);
		public WindowFiles() : base()
		{
			this.InitializeComponent();
			error.Checked += new RoutedEventHandler(this.onChange_TypeFile);
			no_valid.Checked += new RoutedEventHandler(this.onChange_TypeFile);
			synchronized.Checked += new RoutedEventHandler(this.onChange_TypeFile);
			to_synchronize.Checked += new RoutedEventHandler(this.onChange_TypeFile);
		}

		void OnChange_Size(object sender, SizeChangedEventArgs e)
		{
			// Enforces a minimum of 550 by 250; otherwise the document follows the window, e.g.
			// width 800 gives a 780 document and a 600 file column after subtracting 120 and 60,
			// and height 400 gives a document 310 high.
			if (this.Width < 550) {
				this.Width = 550;
			} else {
				DocumentFiles.Width = this.Width - 20;
				
				if (DocumentFiles.Width > 500) {
					documentColumnFile.Width = new GridLength(DocumentFiles.Width - 120 - 60);
				}
			}
			
			if (this.Height < 250) {
				this.Height =  250;
			} else {
				DocumentFiles.Height = this.Height - 70 - 20;
			}
		}

		public void showFiles(string id_configuration, string request, 
		                      string title)
		{
			currentID = id_configuration;
			Debug.WriteLine("showFiles(" + request + ")");
			// The first two table rows are kept on every refresh; this counter is also the index
			// of the next row to fill.
			int nbRowFootTable = 2;
			var table = this.myTableHistory;
			
			Debug.WriteLine("Removing TableRows");
			for (int rowIndex = table.RowGroups[0].Rows.Count - 1; rowIndex >= nbRowFootTable; rowIndex--) {
				var row = table.RowGroups[0].Rows[rowIndex];
				table.RowGroups[0].Rows.Remove(row);
			}

			
			
			var temp_filenames = new Hashtable();
			HistoryDB historyDB = new HistoryDB(id_configuration);
			
			int indexRequest = 0;
			int searchLimit = 1;
			// Fetches pages of 1000 rows, highest id first, until a page comes back empty or the
			// row counter reaches 1000; the cap is checked only between pages, so a page that
			// starts below it is added in full.
			while (searchLimit!= 0 && nbRowFootTable < 1000)
			{
				searchLimit = 0;
				int serachNumber = 1000;
				int searchOffset = indexRequest * serachNumber;
				// The id is quoted with single quotes doubled, while request is appended as a raw
				// SQL fragment.
				List<History> histories = historyDB.getHistories("where id_configuration = '" + (id_configuration ?? "").Replace("'", "''") + "' " + request + " order by id desc limit " + searchOffset + "," + serachNumber
			                                                );
				Debug.WriteLine("Done ...");
				
				for (;searchLimit < histories.Count;searchLimit ++)
				{
					var history = histories [searchLimit];
					// Only the first, highest-id entry for each filename is shown.
					if (!temp_filenames.ContainsKey(history.filename)) {
						temp_filenames.Add(history.filename, true);

						table.RowGroups[0].Rows.Add(new TableRow());
						TableRow row = table.RowGroups[0].Rows[nbRowFootTable];
						
						row.FontSize = 9;
						row.FontWeight = FontWeights.Normal;
						
						row.Cells.Add(new TableCell(new Paragraph(new Run(history.date.ToString()))));
						row.Cells.Add(new TableCell(new Paragraph(new Run(history.filename))));
						nbRowFootTable++;

						// Shading follows the position in the page, not the displayed row, so
						// skipped duplicates can break the alternation.
						if ((searchLimit % 2) == 1) {
							row.Background = Brushes.Beige;
						}
					}
				}
				
				indexRequest ++;
			}
			tableTitle.Text = title.Replace("%1", (nbRowFootTable - 2).ToString());
			Debug.WriteLine("nbRows => " + nbRowFootTable);
		}

		void onChange_TypeFile(object sender, RoutedEventArgs e)
		{
			bt = (RadioButton)sender;
			
			if (isRunning)
				return;
			isRunning = true;

			error.IsEnabled = false;
			no_valid.IsEnabled = false;
			to_synchronize.IsEnabled = false;
			synchronized.IsEnabled = false;

			// Detaching the handlers keeps checks made during the load from starting another
			// refresh.
			error.Checked -= new RoutedEventHandler(this.onChange_TypeFile);
			no_valid.Checked -= new RoutedEventHandler(this.onChange_TypeFile);
			synchronized.Checked -= new RoutedEventHandler(this.onChange_TypeFile);
			to_synchronize.Checked -= new RoutedEventHandler(this.onChange_TypeFile);

			isRunning = true;

			Debug.WriteLine("PleaseWait.Visibility VISIBLE");
			PleaseWait.Visibility = Visibility.Visible;
			
			// The 200 ms one-shot delay lets the dispatcher render the overlay before showFiles
			// blocks the UI thread.
			System.Timers.Timer t = new System.Timers.Timer();
			t.AutoReset = false;
			t.Elapsed += new ElapsedEventHandler(timer_Elapsed);
			t.Interval = 200 ;
			t.Start();
		}
		
		
		void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			Debug.WriteLine("bg_RunWorkerCompleted Done");
			// Elapsed fires on a thread-pool thread, so the work is marshalled to the window's
			// dispatcher.
			this.Dispatch(() => {
				Debug.WriteLine("bg_DoWork APPLY");
				if (bt.Name == "error") {
					// Each button name maps to an action filter; an unmatched name runs no query
					// but still restores the controls.
					this.showFiles(currentID, "and ( action = 'error' or action = 'error') ", Properties.Resources.windowsFiles_error);
				} else if (bt.Name == "no_valid") {
					this.showFiles(currentID, "and action = 'no_valid' ", Properties.Resources.windowsFiles_no_valid);
				} else if (bt.Name == "to_synchronize") {
					this.showFiles(currentID, "and action != 'done' and action != 'error' and action != 'no_valid'",Properties.Resources.windowsFiles_title);
				} else if (bt.Name == "synchronized") {
					this.showFiles(currentID, "and action = 'done'",Properties.Resources.windowsFiles_synchronized);
				}
				
				error.Checked += new RoutedEventHandler(this.onChange_TypeFile);
				no_valid.Checked += new RoutedEventHandler(this.onChange_TypeFile);
				synchronized.Checked += new RoutedEventHandler(this.onChange_TypeFile);
				to_synchronize.Checked += new RoutedEventHandler(this.onChange_TypeFile);

				error.IsEnabled = true;
				no_valid.IsEnabled = true;
				to_synchronize.IsEnabled = true;
				synchronized.IsEnabled = true;

				Debug.WriteLine("PleaseWait.Visibility HIDDEN");
				PleaseWait.Visibility = Visibility.Hidden;
				isRunning = false;

			});
		}

		public void Dispatch(Action call)
		{
			Dispatch(this, call);
			evt.Set();
		}

		/// <summary>
		/// Invokes synchronously at Send priority when called from another thread, otherwise runs
		/// the action directly.
		/// </summary>
		public void Dispatch(DispatcherObject o, Action call)
		{
			if (!o.Dispatcher.CheckAccess()) {
				o.Dispatcher.Invoke(DispatcherPriority.Send, new Action(call));
			} else {
				call();
			}
		}
	}

}
