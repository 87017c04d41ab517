/*
 * Starts the background daemon when the window is created and reports its failures. It optionally
 * sends debug output to a log file, hooks crash handlers, prepares the application context, then
 * creates and starts the Daemon. With --test the window stays visible and error texts are
 * prepended to its label; otherwise it is hidden. Startup exceptions and unhandled exceptions are
 * dumped to text files in the local application data folder, and closing the window disposes the
 * daemon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Diagnostics;
using SyvoZa;
using ObdeDex;
using ElraRel;
using System.IO;

namespace BravaTec
{
    using SyvoZa;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        Daemon daemon;

        
        public void update_label(object sender, String label)
        {
            Update(label);
        }

        /// <summary>
        /// Blocks the calling thread for five seconds, then queues the text onto the UI thread,
        /// where label_info may be changed; the newest message ends up on top.
        /// </summary>
        private void Update(String label)
        {
            Thread.Sleep(TimeSpan.FromSeconds(5));

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                     label_info.Text = label + "\n" + label_info.Text;
                }));
        }
        public MainWindow()
        {
            InitializeComponent();

            try
            {
                // Either marker file turns logging on. The old log is deleted so each run starts a
                // fresh one, and any failure here leaves logging off without stopping startup.
                if (File.Exists("c:\\MyTemp\\Debug.txt") || File.Exists("c:\\MyTemp\\Debug"))
                {
                    File.Delete("c:\\MyTemp\\BravaTec.log");
                    System.Diagnostics.TextWriterTraceListener myTextListener;
                    myTextListener = new System.Diagnostics.TextWriterTraceListener("c:\\MyTemp\\BravaTec.log");
                    System.Diagnostics.Debug.Listeners.Add(myTextListener);
                    // Set AutoFlush to true.
                    System.Diagnostics.Debug.AutoFlush = true;
                }
            }
            catch (Exception)
            {
                
            }
            System.Diagnostics.Debug.WriteLine("Started");
            bool test = GetOptions.isOption("--test");
            

            try
            {
                // Catches exceptions that nothing else handles, such as ones on other threads, and
                // dumps them before exiting.
                AppDomain.CurrentDomain.UnhandledException += OnCrashDetected;
                
                SyvoZaExecute.Crash += new SyvoZaExecute.SqliteEventHandler(SyvoZaExecute_Crash);

                OtoCopyContext.BuildShareMemoryDirectory();
                OtoCopyContext.importDBFromLocalApplicationData();
                OtoCopyContext.cleanUnusedFiles();
                DirToCopy.changeCurrentDir();

                // Only in test mode are daemon errors routed to the visible label; in normal mode
                // the window is hidden and they are not shown.
                if (test)
                {
                    daemon = new Daemon();
                    daemon.ErrorHandler += update_label;
                }
                else
                {
                    this.Hide();
                    daemon = new Daemon();
                }
                daemon.start();

            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("BIG EXCEPTION SEE FILE :" + e.Message);
                // A startup failure is written to dump_error.txt, replacing an earlier dump; the
                // window stays open, and the daemon is not started if the failure came before
                // daemon.start.
                String dump_error = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\dump_error.txt";
                System.Diagnostics.Debug.WriteLine("BIG EXCEPTION SEE FILE :" + dump_error);
                if (File.Exists(dump_error))
                {
                    File.Delete(dump_error);
                }
                StreamWriter fichier = new StreamWriter(dump_error);
                fichier.WriteLine("MESSAGE:");
                fichier.WriteLine(e.Message);
                fichier.WriteLine("SOURCE:");
                fichier.WriteLine(e.Source);
                fichier.WriteLine("STACK:");
                fichier.WriteLine(e.StackTrace);
                fichier.WriteLine("DATA:");
                fichier.WriteLine(e.Data);
                fichier.WriteLine("InnerException:");
                fichier.WriteLine(e.InnerException);

                fichier.Close();
            }
        }

        private void SyvoZaExecute_Crash(object sender, string e)
        {
            System.Diagnostics.Debug.WriteLine("SyvoZaExecute_Crash : "+e);
            // Goes through Update, so the raising thread is held for five seconds before the text
            // appears.
            Update(e);
        }

        /// <summary>
        /// Writes its own dump file, dump_error_daemon.txt, then waits one second and ends the
        /// process with exit code 0.
        /// </summary>
        void OnCrashDetected(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            System.Diagnostics.Debug.WriteLine("BIG EXCEPTION SEE FILE :" + ex.Message);
            String dump_error = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\dump_error_daemon.txt";
            System.Diagnostics.Debug.WriteLine("BIG EXCEPTION SEE FILE :" + dump_error);
            if (File.Exists(dump_error))
            {
                File.Delete(dump_error);
            }
            StreamWriter fichier = new StreamWriter(dump_error);
            fichier.WriteLine("MESSAGE:");
            fichier.WriteLine(ex.Message);
            fichier.WriteLine("SOURCE:");
            fichier.WriteLine(ex.Source);
            fichier.WriteLine("STACK:");
            fichier.WriteLine(ex.StackTrace);
            fichier.WriteLine("DATA:");
            fichier.WriteLine(ex.Data);
            fichier.WriteLine("InnerException:");
            fichier.WriteLine(ex.InnerException);

            fichier.Close();

            Thread.Sleep(1000);
            Environment.Exit(0);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // daemon stays null if startup failed before it was created.
            if (daemon != null)
                daemon.DisposeDaemon();
        }

        private void addListHistory(object sender, RoutedEventArgs e)
        {
        }

        private void pauseSaveHistory(object sender, RoutedEventArgs e)
        {
        }

        private void startSaveHistory(object sender, RoutedEventArgs e)
        {
        }

        private void resumeSaveHistory(object sender, RoutedEventArgs e)
        {
        }
    }
}
