/*
 * Puts the application in the system tray as an icon with a one-item context menu. A left click
 * waits 500 ms on a one-shot timer and then starts MeldeRiaCopy.exe, forwarding --test when that
 * option is set. The menu item runs the daemon's suspendDaemon on a new thread and sets the
 * rightClick flag, which the timer callback checks and then clears. ManageBalloon lets callers
 * show balloon tips through the same icon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ElraRel;
using System.Diagnostics;

using BravaTec.Properties;

namespace BravaTec
{
	/// <summary>
	/// The form itself is never shown here; it hosts the NotifyIcon, which is created in the
	/// components container so that Dispose releases it.
	/// </summary>
	public class Systray : System.Windows.Forms.Form
	{
		private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.ComponentModel.IContainer components;

		private Daemon uiControl;
        /// <summary>
        /// Written on the UI thread by the menu handler and the click handler, and read and cleared
        /// in OnLeftClick, which System.Timers.Timer raises on a thread-pool thread.
        /// </summary>
        private bool rightClick;

		public Systray(Daemon uiControl)
		{
            this.uiControl = uiControl;
            Text = BravaTec.Properties.Resources.app;
            components = new System.ComponentModel.Container();
            contextMenu1 = new System.Windows.Forms.ContextMenu();
            menuItem1 = new System.Windows.Forms.MenuItem();
    
            // Initialize contextMenu1
            contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItem1});
            
    
            // Initialize menuItem1
            menuItem1.Index = 0;
            // The "%1" placeholder in the suspend text is replaced by the application name.
            menuItem1.Text = BravaTec.Properties.Resources.suspend.Replace("%1", BravaTec.Properties.Resources.app);
            menuItem1.Click += new EventHandler(menuItem1_Click);
    
            // Create the NotifyIcon.
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            // A relative path, resolved against the process's current directory; the Icon
            // constructor throws if the file cannot be opened.
            this.notifyIcon1.Icon = new System.Drawing.Icon("logo.ico");
            this.notifyIcon1.ContextMenu = this.contextMenu1;
            this.notifyIcon1.Text = BravaTec.Properties.Resources.app;
            this.notifyIcon1.Visible = true;            
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseClick);		
        }

        public class Balloon
        {
            public Icon icon = null;
            public String Text = "";
            public String Title = "";
            public bool Visible = true;
            /// <summary>
            /// Passed to ShowBalloonTip as its timeout in milliseconds, so the default is 10 ms.
            /// </summary>
            public int laps = 10;
            public Balloon()
            {
                // do nothing for construction
            }
        }

        /// <summary>
        /// A null or empty Text returns before anything changes. Otherwise title and text are set
        /// and the icon is replaced only when one is supplied. A Balloon with Visible false hides
        /// the tray icon itself.
        /// </summary>
        public void ManageBalloon(Balloon o)
        {
            if (o.Text == null || o.Text.CompareTo("") == 0)
            {
                return;
            }
            notifyIcon1.BalloonTipText = o.Text;
            notifyIcon1.BalloonTipTitle = o.Title;
            if (o.icon != null) notifyIcon1.Icon = o.icon;
            notifyIcon1.Visible = o.Visible;
            notifyIcon1.ShowBalloonTip(o.laps);
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void notifyIcon1_MouseClick(Object Sender, EventArgs e)
        {          
            Debug.WriteLine("CLICK LEFT");
            // Only a left click arms a 500 ms one-shot timer instead of acting at once; the right
            // click only opens the menu. If the suspend item is chosen within that delay,
            // OnLeftClick sees rightClick set and skips starting the copy tool.
            if (((MouseEventArgs)e).Button != MouseButtons.Left)
                return;
            rightClick = false;
            // Each left click creates a new timer, so two quick clicks arm two timers and can
            // start the tool twice.
            System.Timers.Timer myTimer = new System.Timers.Timer();
            myTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnLeftClick);
            myTimer.Interval = 500;
            myTimer.AutoReset = false;
            myTimer.Start();            
        }

        
        /// <summary>
        /// Failures to start are only written to debug output. Redirecting standard output requires
        /// UseShellExecute to be false, and that output is never read here.
        /// </summary>
        private static void startProc(string s, string arguments)
        {
            try
            {
                Process.Start(new ProcessStartInfo(s)
                {
                    RedirectStandardOutput = true,
                    Arguments = arguments,
                    UseShellExecute = false
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Cannot start " + s + " " + arguments + " Reason:" + ex.Message);
            }            
        }

		/// <summary>
		/// Not attached to any event in this class.
		/// </summary>
		private void notifyIcon1_DoubleClick(Object Sender, EventArgs e)
		{
		}

        private void menuItem1_Click(Object Sender, EventArgs e)
        {
            Debug.WriteLine("CLICK RIGHT");
            rightClick = true;
            // The daemon is suspended on its own thread, so the tray message loop keeps running
            // meanwhile.
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(uiControl.suspendDaemon));
            t.Start();
        }

        private void OnLeftClick(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!rightClick)
            {
                Debug.WriteLine("CLICK LEFT OK");
                if (GetOptions.isOption("--test"))
                {
                    startProc("MeldeRiaCopy.exe", "--test");
                }
                else
                {
                    startProc("MeldeRiaCopy.exe", "");
                }
            }          
            // Cleared after every timer tick, so a menu choice only cancels a launch that is
            // already pending.
            rightClick = false;
        }

	}
}
