/*
 * Runs one synchronization per configuration on a background worker and mirrors its state into a
 * shared window. Instances are kept in a static table keyed by configuration id, and the static
 * currentId names the configuration the window shows; workers push progress and messages to the
 * window only while their id matches it. start_synchronization must run first, since it builds the
 * synchronizer that the background work uses, and then starts the worker. setContext replays a
 * worker's stored button, progress and message state when the user switches configuration.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObdeDex;
using System.ComponentModel;
using System.Diagnostics;
using ElraRel;

using System.Collections;

namespace MeldeRiaCopy
{
	public class UISynchronize : BackgroundWorker
	{
		private static string currentId = "";
		/// <summary>
		/// One worker per configuration id; constructing a second one for the same id replaces the
		/// first in the table.
		/// </summary>
		private static Hashtable instances = new Hashtable();

		private ConfigurationV2 _configuration;
		public int status = 0;
		/// <summary>
		/// Button enablement is kept per worker so it can be restored when this configuration is
		/// shown again.
		/// </summary>
		public bool status_btCancel = false;
		public bool status_btSyncho = true;
		public TeltaTec.EXIT exit_status;
		/// <summary>
		/// Stays -1 until prepare has counted the files.
		/// </summary>
		public int nbFilesToDeal = -1;
		public bool executeDelete = false;
		public bool executeCopy = true;
		
		public string message = "";
		public string Name = "";

		/// <summary>
		/// Static, so every worker reports to the window passed to the most recent constructor.
		/// </summary>
		static ManageUI manageUI = null;
		TeltaTec synchronize;
		
		public UISynchronize(ConfigurationV2 configuration, ManageUI window)
		{
			UISynchronize.manageUI = window;
			message = Properties.Resources.Synchro_initial ;
			this._configuration = configuration;
			
			if (instances.ContainsKey(_configuration.id)) {
				instances.Remove(_configuration.id);
			}
			
			instances.Add(_configuration.id, this);


			WorkerReportsProgress = true;
			DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
			ProgressChanged +=
				new ProgressChangedEventHandler(
					backgroundWorker1_ProgressChanged);
			RunWorkerCompleted +=
				new RunWorkerCompletedEventHandler(
					backgroundWorker1_ProgressCompleted);
			this.Disposed += new EventHandler(backgroundWorker1_Disposed);
			WorkerSupportsCancellation = true;
		}

		public void setExecuteCopy(bool b)
		{
			this.executeCopy = b;
			Debug.WriteLine(" setExecuteCopy executeCopy=" + this.executeCopy);
		}

		public void setExecuteDelete(bool b)
		{
			this.executeDelete = b;
			Debug.WriteLine(" setExecuteDelete executeDelete=" + this.executeDelete);
		}
		
		public void setConfiguration(ConfigurationV2 configuration)
		{
			this._configuration = configuration;
		}

		public static UISynchronize get(string id)
		{
			if (instances.ContainsKey(id)) {
				return (UISynchronize)instances[id];
			} else {
				return null;
			}
		}

		public void stop_synchronization()
		{
			// CancelAsync only requests cancellation; the background work keeps running until the
			// synchronizer returns.
			this.CancelAsync();
			message = Properties.Resources.Synchro_cancelled;
			UISynchronize.manageUI.synchronizationInfo(message, false);
		}

		public void start_synchronization()
		{
			status_btSyncho = false;
			status_btCancel = true;

			message = Properties.Resources.Synchro_prepare;
			
			// Reads the allowed date difference and the hidden-file option from user preferences
			// before building the synchronizer.
			UserPref pref = new UserPref(ManageUILicense.shortProductName);
			double maxDiffDate = Convert.ToDouble(pref.getValue("maxDiffDate", ManageUILicense.MAX_DIFF_DATE_DEFAULT));
			synchronize = new TeltaTec(_configuration,pref.getValue("dealHiddenFiles", false), maxDiffDate);
			manageUI.synchronizationProgess(0);
			manageUI.synchronizationExecuteCopy(this.executeCopy);
			manageUI.synchronizationExecuteDelete(this.executeDelete);
			Debug.WriteLine("start_synchronization:" + executeCopy);
			
			manageUI.synchronizationInfo(message, false);
			manageUI.EnableDisableSynchro(status_btSyncho, status_btCancel);

			// Run
			this.RunWorkerAsync();
		}

		void backgroundWorker1_Disposed(object sender, EventArgs e)
		{
			Debug.WriteLine("backgroundWorker1_Disposed");
		}

		public static void setContext(string id)
		{
			lock (currentId) {
				UISynchronize synchronize = get(id);
				Debug.WriteLine(" setContext:" + id);
				// Workers compare their id with currentId before most window updates, so switching
				// here redirects those updates even when no worker exists for the new id.
				currentId = id;
				if (synchronize != null) {

					Debug.WriteLine(" setContext=" + synchronize.status);
					Debug.WriteLine(" setContext executeCopy=" + synchronize.executeCopy);

					manageUI.EnableDisableSynchro(synchronize.status_btSyncho, synchronize.status_btCancel);
					manageUI.synchronizationProgess(synchronize.status);
					manageUI.synchronizationExecuteCopy(synchronize.executeCopy);
					manageUI.synchronizationExecuteDelete(synchronize.executeDelete);

					if (synchronize.exit_status == TeltaTec.EXIT.KO) {
						manageUI.synchronizationInfo(synchronize.message, true);
					} else {
						manageUI.synchronizationInfo(synchronize.message, false);
					}
				}
			}

		}

		void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			UISynchronize gestionnaireTask = (UISynchronize)sender;
			// Runs on the worker thread; prepare returns the file count, which replaces %1 in the
			// message, e.g. 12 files puts 12 in place of %1.
			this.nbFilesToDeal = synchronize.prepare();
			message = Properties.Resources.Synchro_work.Replace("%1", nbFilesToDeal.ToString());

			if (currentId.CompareTo(gestionnaireTask._configuration.id) == 0) {
				manageUI.synchronizationInfo(message, false);
			}

			synchronize.saveEventlog("",Properties.Resources.Synchro_start.Replace("%1",_configuration.folder_to_save));
			exit_status = synchronize.DoWork(gestionnaireTask.executeCopy, gestionnaireTask.executeDelete, gestionnaireTask);
			
			// The exit status picks the final message: KO, CANCELLED, or any other value treated
			// as success.
			if (exit_status == TeltaTec.EXIT.KO) {
				message = Properties.Resources.Synchro_error.Replace("%1",_configuration.folder_to_save);

			} else if (exit_status == TeltaTec.EXIT.CANCELLED) {
				message = Properties.Resources.Synchro_cancelled;
			} else {
				//update database
				PelteVik.StatisticDB statisticDB = new PelteVik.StatisticDB(_configuration.id);
				// Only a successful pass records the synchronization date; a failed update is
				// written to the event log and does not stop the pass.
				bool result = statisticDB.updateSynchronizedDate(_configuration.id, DateTime.Now);
				if (!result) {
					synchronize.saveEventlog("",((SyvoZa.MADatabase)statisticDB).error);
				}
				
				
				message = Properties.Resources.Synchro_done;
				
				if (currentId.CompareTo(gestionnaireTask._configuration.id) == 0) {
					manageUI.updateNbFilesWaiting();
				}

				// When copying was off, the history is applied through the window afterwards.
				if (!gestionnaireTask.executeCopy) {
					manageUI.StartApplyHistory(_configuration);
				}
			}
			

			// The final message is logged for every outcome.
			synchronize.saveEventlog("",message);

		}

		void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			UISynchronize gestionnaireTask = (UISynchronize)sender;
			string message = (string)e.UserState;
			// Stored even when this worker is not shown, so setContext can restore it.
			status = e.ProgressPercentage;

			if (currentId.CompareTo(gestionnaireTask._configuration.id) == 0) {
				//update task user interface
				manageUI.synchronizationProgess(e.ProgressPercentage, message);
			}
		}

		void backgroundWorker1_ProgressCompleted(
			Object sender, RunWorkerCompletedEventArgs e)
		{
			UISynchronize gestionnaireTask = (UISynchronize)sender;
			Debug.WriteLine(gestionnaireTask.Name + " " + currentId 
			                             + " ProgressCompleted ");

			// Flips the flags set by start_synchronization, from sync off and cancel on back to
			// sync on and cancel off.
			gestionnaireTask.status_btSyncho = !gestionnaireTask.status_btSyncho;
			gestionnaireTask.status_btCancel = !gestionnaireTask.status_btCancel;

			// After the run, the stored status comes from the synchronizer rather than from the
			// last progress report.
			gestionnaireTask.status = synchronize.getStatus();

			if (currentId.CompareTo(gestionnaireTask._configuration.id) == 0) {
				manageUI.EnableDisableSynchro(status_btSyncho, status_btCancel);

				if (exit_status == TeltaTec.EXIT.KO) {
					manageUI.synchronizationInfo(gestionnaireTask.message, true);
				} else {
					manageUI.synchronizationInfo(gestionnaireTask.message, false);
				}
			}
		}
	}
}
