/*
 * Runs one folder comparison or synchronisation on a BackgroundWorker through MACompare and
 * forwards its results and messages to the ManageUI it was given. start_synchronization stores the
 * options, disposes any timer left by an earlier run, builds a fresh MACompare, subscribes to its
 * CompareDone and SyncError events, resets the window and calls RunWorkerAsync. DoWork runs
 * prepare and then MACompare.DoWork on the worker thread, recording exit_status and message. The
 * completion handler flips the button flags, shows the final message (red on KO) and starts a
 * one-shot timer. The timer and manageUI are static, so they are shared by every instance.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using ObdeDex;
using ElraRel;
using System.Collections.Generic;

namespace MibeTro
{
	public class UICompare : System.ComponentModel.BackgroundWorker
	{
		
		private ObdeDex.ConfigurationV2 _configuration=null;
		/// <summary>
		/// Holds -1 until prepare returns; a negative count means preparation failed.
		/// </summary>
		public int nbFilesToDeal=-1;
		public int status;
		/// <summary>
		/// start_synchronization sets this to false and status_btCancel to true, and the completion
		/// handler inverts both, so after a run they are back to true and false.
		/// </summary>
		public bool status_btSyncho=true;
		public bool status_btCancel=false;
		public ObdeDex.MACompare.EXIT exit_status;
		public bool _executeMD5=false;
		public bool _executeSynchronisation=false;
		public string message="";
		public string Name="";
		
		private double  _maxDiffDate=1.0;
		
		ObdeDex.MACompare macompare;
		private static System.Timers.Timer timer;
		
		/// <summary>
		/// Static, so each new UICompare replaces the ManageUI used by all instances.
		/// </summary>
		static ManageUI manageUI;
		
		public UICompare(ObdeDex.ConfigurationV2 configuration,ManageUI window)
		{
			manageUI=window;
			message=Properties.Resources.Synchro_initial;
			_configuration=configuration;
			
			// ProgressChanged fires only when this is true; the worker itself is passed to
			// MACompare.DoWork.
			this.WorkerReportsProgress = true;
			this.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
			this.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
			this.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_ProgressCompleted);
			this.Disposed+=new System.EventHandler(backgroundWorker1_Disposed);
			// Required by CancelAsync in stop_synchronization, which throws
			// InvalidOperationException when cancellation is not supported.
			this.WorkerSupportsCancellation=true;
		}

		public void setConfiguration(ObdeDex.ConfigurationV2 configuration)
		{
			_configuration=configuration;
		}
		
		/// <summary>
		/// stop this synchronization.
		/// </summary>
		public void stop_synchronization(){
			// CancelAsync only sets CancellationPending; DoWork later overwrites message based on
			// the exit status it gets back.
			this.CancelAsync();
			this.message=MibeTro.Properties.Resources.Synchro_cancelled;
			manageUI.progressBarInfo(this.message,false);
		}
		
		/// <summary>
		/// Synchronisation errors are shown in the same table as the differences.
		/// </summary>
		private void addSynchronizeError(object sender,List<ObdeDex.COMPARE_STATUS> list){
			// on ajoute directement
			manageUI.addDifferences(list);
		}
		
		
		public void addDifferences(object sender,List<ObdeDex.COMPARE_STATUS> list){
			manageUI.addDifferences(list);
		}
		
		private void onOpenFile(object sender,string filename){
			manageUI.comparingProgessFile(filename);
		}
		
		/// <summary>
		/// start the synchronization.
		/// </summary>
		public void start_synchronization(bool executeSynchronisation,bool executeMD5,bool dealHiddenFile, bool overwriteNewerFile, double maxDiffDate){
			
			this.status_btSyncho=false;
			this.status_btCancel=true;
			this._executeSynchronisation=executeSynchronisation;
			this._executeMD5=executeMD5;
			this._maxDiffDate=maxDiffDate;
			
			// on supprime la barre de progression
			if(timer!=null){
				timer.Enabled=false;
				timer.Stop();
				timer.Elapsed-=TimerCallback;
				timer.Dispose();
			}

			Debug.WriteLine("start_synchronization = "+overwriteNewerFile);

			macompare=new ObdeDex.MACompare(this._configuration,dealHiddenFile,overwriteNewerFile,maxDiffDate);
			macompare.CompareDone+= new ObdeDex.MACompare.CompareEventHandler(this.addDifferences);
			macompare.SyncError+= new ObdeDex.MACompare.OnSyncErrorEventHandler(this.addSynchronizeError);
			
			manageUI.comparingProgess(0,"");
			manageUI.progressBarInfo(MibeTro.Properties.Resources.Synchro_prepare,false);
			manageUI.EnableDisableButtonsCompare(this.status_btSyncho,this.status_btCancel);
			manageUI.resetTable();
			
			this.RunWorkerAsync();
		}
		
		void backgroundWorker1_Disposed(object sender, EventArgs e) {
			Debug.WriteLine("backgroundWorker1_Disposed");
		}
		
		// gere la fonction principale de calcul
		void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e) {
			UICompare worker=(UICompare)sender;
			
			nbFilesToDeal=macompare.prepare();
			if (nbFilesToDeal>=0){
				
				// For example, when prepare returns 120, "%1" becomes "120".
				message=Properties.Resources.Synchro_work.Replace("%1",nbFilesToDeal.ToString());
				manageUI.progressBarInfo(message,false);
				
				exit_status=macompare.DoWork(this._executeMD5,this._executeSynchronisation,worker);
				// KO is checked first, then CANCELLED; only a normal exit distinguishes
				// synchronisation from a plain comparison.
				if (exit_status==ObdeDex.MACompare.EXIT.KO){
					this.message=Properties.Resources.Synchro_error.Replace("%s",_configuration.folder_to_save);
				}else if (exit_status==ObdeDex.MACompare.EXIT.CANCELLED){
					this.message=Properties.Resources.Synchro_cancelled;
				}else if (this._executeSynchronisation){
					this.message=Properties.Resources.Synchro_done;
				}else{
					this.message=Properties.Resources.Synchro_Compare_done;
				}

				manageUI.progressBarInfo(message,false);
				
			}else{
				// On a failed prepare, the error text from MACompare is shown in red and KO is
				// kept for the completion handler.
				exit_status=ObdeDex.MACompare.EXIT.KO;
				this.message=macompare.getLastError();
				manageUI.progressBarInfo(message,true);
			}
		}
		
		// changement d'etat sur l'UI (comparaison en cours)
		void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			
			UICompare threadState = (UICompare)sender;
			string file=(string)e.UserState;
			// Keeps the last percentage reported; the completion handler replaces it with
			// macompare.getStatus().
			status=e.ProgressPercentage;
			
			manageUI.comparingProgess(e.ProgressPercentage,file);
			
		}
		
		//second timer
		private void TimerCallback(Object sender, System.Timers.ElapsedEventArgs e){
			
			manageUI.hideProgressBar();
		}		
		
		// action sur l'interface en fin de comparaison
		void backgroundWorker1_ProgressCompleted(object sender, RunWorkerCompletedEventArgs e) {
			UICompare threadState = (UICompare)sender;
			
			Debug.WriteLine(threadState.Name+" ProgressCompleted ");
			
			macompare.CompareDone-= new ObdeDex.MACompare.CompareEventHandler(this.addDifferences);
			
			threadState.status_btSyncho=!threadState.status_btSyncho;
			threadState.status_btCancel=!threadState.status_btCancel;
			threadState.status=macompare.getStatus();
			manageUI.EnableDisableButtonsCompare(this.status_btSyncho,this.status_btCancel);
			
			// An exception escaping DoWork arrives here as e.Error; it forces KO and its message
			// replaces the one set by DoWork.
			if (e.Error!=null){
				exit_status=ObdeDex.MACompare.EXIT.KO;
				threadState.message=e.Error.Message;
			}
			if (exit_status==ObdeDex.MACompare.EXIT.KO){
				manageUI.progressBarInfo(threadState.message,true);
			}else{
				manageUI.progressBarInfo(threadState.message,false);
			}
			
			// pour forcer le disparation de la barre de progression.
			timer = new System.Timers.Timer(ManageUI.TIME_TO_KEEP_SCROLLBAR);
			
			// Hook up the Elapsed event for the timer. 
			timer.AutoReset=false;
			// With AutoReset false, the callback fires once after TIME_TO_KEEP_SCROLLBAR
			// milliseconds (12000, so 12 seconds), on a thread-pool thread.
			timer.Elapsed += new System.Timers.ElapsedEventHandler(TimerCallback);
			timer.Enabled = true;
			
		}
		
	}
}
