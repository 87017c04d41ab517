/*
 * Runs one Daemon for the whole test class, together with a ManageShareMemory in the same process
 * that plays the UI and records every message the daemon sends back. The fixture saves two
 * configurations and seeds one history before the daemon starts, so the start-up behaviour can be
 * checked: no watcher is granted, and old history rows are purged. Each test then makes its own
 * configurations with fresh folders and drives the daemon through UI commands, real file changes,
 * plug and unplug events, and private tray and apply fields reached by reflection. Because the
 * daemon works on its own threads, every expectation is polled with waitUntil rather than checked
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BravaTec;
using EvreZa;
using ObdeDex;
using PelteVik;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One daemon for the whole class, set up as its MainWindow does, with the UI side of the
    /// shared memory in the same process.
    /// </summary>
    public class DaemonFixture : IManageUIShareMemoryOtoCopy, IDisposable
    {
        /// <summary>
        /// Shared by every test in the class, so a test that changes the daemon's state changes it
        /// for the tests that run after it.
        /// </summary>
        public Daemon daemon;
        public ManageShareMemory ui;
        /// <summary>
        /// Both configurations are saved before the daemon exists; atStart should end up without a
        /// watcher, and purged carries the seeded history that the purge test reads.
        /// </summary>
        public ConfigurationV2 atStart, purged;
        /// <summary>
        /// Holds each daemon message as "action id", for example "updateNbFilesWaiting 7". Both
        /// lists are locked because the daemon fills them while the test thread reads them.
        /// </summary>
        public List<string> fromDaemon = new List<string>();
        public List<string> notices = new List<string>();

        public DaemonFixture()
        {
            Assert.NotNull(TestEnv.Root);
            TestEnv.NewShareMemoryFolder();
            // The tray test points the current directory elsewhere and then restores this same
            // folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            atStart = DaemonTests.saveConfiguration(0);
            purged = DaemonTests.saveConfiguration(0);
            HistoryDB histories = new HistoryDB(purged.id);
            List<History> rows = new List<History>();
            // 1100 done rows, one minute apart from a fixed start time; the purge should keep only
            // the newest 1000.
            for (int i = 0; i < 1100; i++)
                rows.Add(DaemonTests.history(purged, "done", new DateTime(2026, 1, 1).AddMinutes(i)));
            // 600 errors that are 40 days old, which the purge should drop, and below 10 errors
            // that are one day old, which it should keep.
            for (int i = 0; i < 600; i++)
                rows.Add(DaemonTests.history(purged, "error", DateTime.Now.AddDays(-40)));
            for (int i = 0; i < 10; i++)
                rows.Add(DaemonTests.history(purged, "error", DateTime.Now.AddDays(-1)));
            Assert.True(histories.add(rows));

            // The share memory directory, the databases and the current folder are prepared before
            // new Daemon(), so the daemon starts on them as it would under the real UI.
            OtoCopyContext.BuildShareMemoryDirectory();
            OtoCopyContext.importDBFromLocalApplicationData();
            OtoCopyContext.cleanUnusedFiles();
            DirToCopy.changeCurrentDir();
            daemon = new Daemon();
            // Each message is recorded; the tray test checks that two identical notices produce
            // only one entry here.
            daemon.ErrorHandler += (sender, e) => { lock (notices) notices.Add(e); };
            daemon.start();
            // The UI side is built from the configurations saved above, with the fixture itself
            // receiving the callbacks listed below.
            ui = new ManageShareMemory(new ConfigurationDBV2().getConfigurations(), this);
            ui.createForOtoCopy();
        }

        void received(ShareMemOtocopy c)
        {
            // This builds the "action id" form that hasReceived compares against.
            lock (fromDaemon) fromDaemon.Add(c.action + " " + c.id);
        }
        public void FromDaemonUpdateNbFilesWaiting(ShareMemOtocopy c) { received(c); }
        public void FromDaemonStopConfiguration(ShareMemOtocopy c) { received(c); }
        public void FromDaemonPlugged(ShareMemOtocopy c) { received(c); }
        public void FromDaemonUnPlugged(ShareMemOtocopy c) { received(c); }
        public void FromDaemonStartConfiguration(ShareMemOtocopy c) { received(c); }
        public void warningMessage(string title, string message) { }
        /// <summary>
        /// A reinit carries no configuration, so it is recorded under a fixed text.
        /// </summary>
        public void FromDaemonReinitOtoCopyDone() { lock (fromDaemon) fromDaemon.Add("reinit_otocopyDone"); }

        public bool hasReceived(string message)
        {
            // Matches a whole entry only, so the id in the text must be exact.
            lock (fromDaemon) return fromDaemon.Contains(message);
        }

        public void Dispose()
        {
            // Called once by xUnit after the last test of the class.
            daemon.DisposeDaemon();
        }
    }

    /// <summary>
    /// xUnit builds a single DaemonFixture for this class and passes the same instance to each
    /// test's constructor.
    /// </summary>
    public class DaemonTests : IClassFixture<DaemonFixture>
    {
        DaemonFixture f;

        public DaemonTests(DaemonFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// Saved as the UI's save does: the row, then the marker in the destination.
        /// </summary>
        public static ConfigurationV2 saveConfiguration(int versionNumber)
        {
            ConfigurationV2 c = new ConfigurationV2();
            c.name = "daemon";
            c.status = 1;
            // Every call gets its own source and destination folders, so configurations made by
            // different tests do not see each other's files.
            c.folder_to_save = TestEnv.NewDir("src");
            c.folder_to_copy = TestEnv.NewDir("dst");
            c.extensions_to_save = "*.*";
            c.delay_before_saving = 1;
            c.version_number = versionNumber;
            // The copy's name gets this suffix between its base name and its extension. For
            // example, "it's.txt" becomes "it's_<date and time>.txt", which is what the
            // "it's_*.txt" searches match. The suffix only goes down to the second.
            c.version_extension = "_yyyy-MM-dd_HHmmss";
            Assert.True(new ConfigurationDBV2().setConfiguration(c));
            // The marker in the destination is what the unplug test removes to make the
            // destination count as missing.
            Assert.True(new DirToCopy(c).createID());
            return c;
        }

        /// <summary>
        /// Builds a row for f.txt in the source folder; callers that need a real file overwrite
        /// filename.
        /// </summary>
        public static History history(ConfigurationV2 c, string action, DateTime date)
        {
            History h = new History();
            h.date = date;
            h.filename = Path.Combine(c.folder_to_save, "f.txt");
            h.changetype = "Changed";
            h.id_configuration = c.id;
            h.action = action;
            return h;
        }

        /// <summary>
        /// Checks the condition first and then every 200 ms. It returns false only after a failed
        /// check made once the deadline has passed, which is 30 seconds unless the caller gives
        /// another value.
        /// </summary>
        static bool waitUntil(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(200);
            }
            return true;
        }

        ConfigurationV2 started(int versionNumber)
        {
            return start(saveConfiguration(versionNumber));
        }

        /// <summary>
        /// Waits until the watcher raises events; a file written before that moment would not be
        /// seen.
        /// </summary>
        ConfigurationV2 start(ConfigurationV2 c)
        {
            f.ui.OnAddConfiguration(c);
            Assert.True(waitUntil(() => OtoWatcher.getOtoWatcher(c.id) != null && OtoWatcher.getOtoWatcher(c.id).EnableRaisingEvents));
            return c;
        }

        static string write(string folder, string name, string text)
        {
            // Overwrites any existing file of that name and returns the full path, which callers
            // can use as a history filename.
            string file = Path.Combine(folder, name);
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void LicenceRefusesTheStartThenANewConfigurationIsSaved()
        {
            // The licence in use reports expired, so configurations that exist when the daemon
            // starts get no watcher.
            Assert.Null(OtoWatcher.getOtoWatcher(f.atStart.id));
            Assert.Null(OtoWatcher.getOtoWatcher(f.purged.id));

            ConfigurationV2 c = started(0);
            // A configuration added through the UI is still watched, and this error type is logged
            // exactly once for it within ten seconds.
            Assert.True(waitUntil(() => new EventlogDB(c.id).selectCount("where type = " + (int)Messagetype.MESSAGE_ERROR_36) == 1, 10));
            // Moved in all at once: one watcher event per file, so a lost queue entry is a file not copied.
            string[] names = Enumerable.Range(0, 10).Select(n => n + ".txt").ToArray();
            string outside = TestEnv.NewDir("outside");
            foreach (string name in names)
                write(outside, name, "hello " + name);
            foreach (string name in names)
                File.Move(Path.Combine(outside, name), Path.Combine(c.folder_to_save, name));
            foreach (string name in names)
            {
                string copy = Path.Combine(c.folder_to_copy, name);
                // The name is passed as the failure message, so a failure shows which file was not
                // copied.
                Assert.True(waitUntil(() => File.Exists(copy) && File.ReadAllText(copy) == "hello " + name), name);
            }
            HistoryDB histories = new HistoryDB(c.id);
            // Rows move from copy to done once their files are applied.
            Assert.True(waitUntil(() => histories.selectCount("where action = 'done'") > 0 && histories.selectCount("where action = 'copy'") == 0));
            Assert.True(waitUntil(() => new StatisticDB(c.id).getStatistic().apply_history_to_copy == 0));
            Assert.True(waitUntil(() => f.hasReceived("updateNbFilesWaiting " + c.id)));

            // A history database that cannot be opened is tried again once a second, and the queue is saved once it can.
            string database = Path.Combine(OtoCopyContext.getDirectoryDataBase(), "history-v3-" + c.id + ".db");
            // The database is moved aside, not deleted, and a directory takes its name so that
            // opening it fails; the finally block restores the file.
            File.Move(database, database + ".away");
            Directory.CreateDirectory(database);
            try
            {
                write(c.folder_to_save, "later.txt", "later");
                EventlogDB events = new EventlogDB(c.id);
                Assert.True(waitUntil(() => events.selectCount("where error like 'Erreur seulement%'") > 0));
                int failed = events.selectCount("where error like 'Erreur seulement%'");
                // With one retry a second, about three failures are expected over these three
                // seconds; the range 1 to 5 leaves room for timing.
                Thread.Sleep(3000);
                Assert.InRange(events.selectCount("where error like 'Erreur seulement%'") - failed, 1, 5);
            }
            finally
            {
                // This runs even when an assertion fails, so the database is back for the last
                // check and for later tests.
                Directory.Delete(database);
                File.Move(database + ".away", database);
            }
            // The file written while the database could not be opened is copied once it opens
            // again.
            Assert.True(waitUntil(() => File.Exists(Path.Combine(c.folder_to_copy, "later.txt"))));
        }

        [Fact]
        public void ApplyHistoryKeepsTheNewestVersionsDeletesAndRenames()
        {
            ConfigurationV2 versioned = started(2);
            for (int i = 1; i <= 3; i++)
            {
                write(versioned.folder_to_save, "it's.txt", "version " + i);
                // With two versions kept, the count goes 1, 2, 2: the third write removes the
                // oldest copy.
                int expected = Math.Min(i, 2);
                Assert.True(waitUntil(() => Directory.GetFiles(versioned.folder_to_copy, "it's_*.txt").Select(File.ReadAllText).Contains("version " + i)));
                Assert.True(waitUntil(() => Directory.GetFiles(versioned.folder_to_copy, "it's_*.txt").Length == expected));
                // The version suffix only goes down to the second, so this pause makes each write
                // produce a new copy name.
                Thread.Sleep(1100);
            }
            Assert.Equal(new[] { "version 2", "version 3" }, Directory.GetFiles(versioned.folder_to_copy, "it's_*.txt").Select(File.ReadAllText).OrderBy(x => x));
            Assert.Equal(2, new EvreZaRename.MAHistoRenameDB(versioned.id).getHistoriesRename("where id > 0").Count);

            ConfigurationV2 c = saveConfiguration(0);
            // The subfolder exists before the watcher starts, so only the file written into it is
            // a new event.
            Directory.CreateDirectory(Path.Combine(c.folder_to_save, "old"));
            start(c);
            write(Path.Combine(c.folder_to_save, "old"), "in.txt", "in");
            write(c.folder_to_save, "gone.txt", "gone");
            // Copies keep the source's subfolder layout.
            Assert.True(waitUntil(() => File.Exists(Path.Combine(c.folder_to_copy, "old", "in.txt")) && File.Exists(Path.Combine(c.folder_to_copy, "gone.txt"))));
            File.Delete(Path.Combine(c.folder_to_save, "gone.txt"));
            Assert.True(waitUntil(() => !File.Exists(Path.Combine(c.folder_to_copy, "gone.txt"))));
            Directory.Move(Path.Combine(c.folder_to_save, "old"), Path.Combine(c.folder_to_save, "new"));
            // Renaming a source folder moves its copy: the file is found under the new name and
            // the old folder is gone.
            Assert.True(waitUntil(() => File.Exists(Path.Combine(c.folder_to_copy, "new", "in.txt")) && !Directory.Exists(Path.Combine(c.folder_to_copy, "old"))));
        }

        [Fact]
        public void AMissingDestinationKeepsRowsPendingUntilItIsPluggedBack()
        {
            ConfigurationV2 c = started(0);
            List<bool> connected = new List<bool>();
            // Connected reports true on plug and false on unplug; the list is locked because it is
            // filled from another thread.
            ApplyHistory.get(c.id).Connected += (sender, e) => { lock (connected) connected.Add(e); };
            f.daemon.PlugEvent(null, null);
            Assert.True(waitUntil(() => connected.Contains(true)));
            // The destination marker is removed before the unplug event, so the destination counts
            // as missing.
            new DirToCopy(c).deleteID();
            f.daemon.UnPlugEvent(null, null);
            Assert.True(waitUntil(() => connected.Contains(false)));

            write(c.folder_to_save, "late.txt", "late");
            HistoryDB histories = new HistoryDB(c.id);
            // While the destination is missing, the new row stays pending as copy and its file is
            // not copied.
            Assert.True(waitUntil(() => new StatisticDB(c.id).getStatistic() != null && new StatisticDB(c.id).getStatistic().status == FSTATUS.date_disconnected));
            Assert.Equal(1, histories.selectCount("where action = 'copy'"));
            Assert.False(File.Exists(Path.Combine(c.folder_to_copy, "late.txt")));

            Assert.True(new DirToCopy(c).createID());
            f.daemon.PlugEvent(null, null);
            // Two true values are needed: one from the first plug and one from this one.
            Assert.True(waitUntil(() => connected.Count(x => x) == 2));
            Assert.True(waitUntil(() => File.Exists(Path.Combine(c.folder_to_copy, "late.txt"))));
            Assert.True(waitUntil(() => histories.selectCount("where action = 'copy'") == 0));
        }

        [Fact]
        public void CommandsFromTheUIModifyDeleteApplyRestartAndReinit()
        {
            ConfigurationDBV2 db = new ConfigurationDBV2();
            ConfigurationV2 c = started(0);
            OtoWatcher first = OtoWatcher.getOtoWatcher(c.id);
            // Narrowing the extensions only takes effect once OnRestartConfiguration has replaced
            // the watcher with a new object.
            c.extensions_to_save = "*.txt";
            Assert.True(db.setConfiguration(c));
            f.ui.OnRestartConfiguration(c);
            Assert.True(waitUntil(() => OtoWatcher.getOtoWatcher(c.id) != null && OtoWatcher.getOtoWatcher(c.id) != first && OtoWatcher.getOtoWatcher(c.id).EnableRaisingEvents));
            write(c.folder_to_save, "skip.doc", "doc");
            write(c.folder_to_save, "keep.txt", "txt");
            Assert.True(waitUntil(() => File.Exists(Path.Combine(c.folder_to_copy, "keep.txt"))));
            // skip.doc was written before keep.txt, so once keep.txt has been copied a copy of
            // skip.doc would already be expected.
            Assert.False(File.Exists(Path.Combine(c.folder_to_copy, "skip.doc")));

            // Another configuration's pass, slowed to a second a file, runs on while this one is deleted.
            ConfigurationV2 busy = saveConfiguration(0);
            List<History> rows = new List<History>();
            for (int i = 0; i < 6; i++)
            {
                rows.Add(history(busy, "copy", DateTime.Now));
                // rows[i] is the row added just above, now pointing at a real file in busy's
                // source folder.
                rows[i].filename = write(busy.folder_to_save, i + ".txt", "busy");
            }
            start(busy);
            Assert.True(new HistoryDB(busy.id).add(rows));
            // simule is static and shared by every configuration, so it is reset in finally even
            // when an assertion fails.
            ApplyHistory.simule = true;
            try
            {
                f.ui.OnStartApplyHistory(busy.id);
                Assert.True(waitUntil(() => ApplyHistory.get(busy.id).isStarted()));
                Assert.True(db.delConfiguration(c));
                // The database row is deleted first, then the UI command, as the UI would do.
                f.ui.OnDeleteConfiguration(c);
                Assert.True(waitUntil(() => OtoWatcher.getOtoWatcher(c.id) == null));
                Assert.True(waitUntil(() => !ApplyHistory.get(busy.id).isStarted()));
            }
            finally
            {
                ApplyHistory.simule = false;
            }
            // All six of busy's rows were applied, so deleting c did not stop another
            // configuration's running pass.
            Assert.Equal(0, new HistoryDB(busy.id).selectCount("where action = 'copy'"));
            write(c.folder_to_save, "after.txt", "after");
            Thread.Sleep(3000);
            // After the deletion, no copy is made for a file written into c's source.
            Assert.False(File.Exists(Path.Combine(c.folder_to_copy, "after.txt")));

            ConfigurationV2 pending = saveConfiguration(0);
            // The file is written before the watcher starts, so only the history row added below
            // can bring it to the destination.
            string source = write(pending.folder_to_save, "pending.txt", "pending");
            start(pending);
            History row = history(pending, "copy", DateTime.Now);
            row.filename = source;
            Assert.True(new HistoryDB(pending.id).add(new List<History> { row }));
            f.ui.OnStartApplyHistory(pending.id);
            Assert.True(waitUntil(() => File.Exists(Path.Combine(pending.folder_to_copy, "pending.txt"))));

            ConfigurationV2 imported = saveConfiguration(0);
            Assert.True(db.delConfiguration(pending));
            // A second UI side, built from the database as it now stands, asks the daemon to
            // import. The daemon should then watch imported, which was only saved, and drop
            // pending, which was only deleted from the database.
            new ManageShareMemory(db.getConfigurations(), f).OnImportsConfiguration();
            Assert.True(waitUntil(() => OtoWatcher.getOtoWatcher(imported.id) != null && OtoWatcher.getOtoWatcher(pending.id) == null));

            f.ui.OnReinit_otocopy();
            Assert.True(waitUntil(() => f.hasReceived("reinit_otocopyDone")));
            // A reinit empties the configuration list and removes watchers, so later tests in the
            // class find no configurations.
            Assert.Empty(db.getListConfigurations());
            Assert.Null(OtoWatcher.getOtoWatcher(imported.id));
        }

        [Fact]
        public void PurgeAtStartKeepsTheNewestDoneRowsAndDropsOldErrors()
        {
            HistoryDB histories = new HistoryDB(f.purged.id);
            Assert.Equal(1000, histories.selectCount("where action = 'done'"));
            Assert.Equal(0, histories.selectCount("where action = 'done' and date < '2026-01-01 01:40:00'"));
            Assert.Equal(10, histories.selectCount("where action = 'error'"));
        }

        [Fact]
        public void TraySuspendPausesTheApplyPassesAndANoticeRaisesOneBalloon()
        {
            ConfigurationV2 c = started(0);
            // The tray icon, its menu item, the apply pause event and the click handler are
            // private, so they are reached by their field and method names.
            object systray = typeof(Daemon).GetField("systray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f.daemon);
            System.Windows.Forms.MenuItem suspend = (System.Windows.Forms.MenuItem)systray.GetType().GetField("menuItem1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(systray);
            ManualResetEvent applyPause = (ManualResetEvent)typeof(ApplyHistory).GetField("_pauseEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ApplyHistory.get(c.id));
            System.Windows.Forms.NotifyIcon icon = (System.Windows.Forms.NotifyIcon)systray.GetType().GetField("notifyIcon1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(systray);
            MethodInfo click = typeof(System.Windows.Forms.NotifyIcon).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance);
            // The copy tool is a script that leaves a file in the current folder: a right click only opens the menu, a left click starts it.
            string tool = TestEnv.NewDir("tool"), launched = Path.Combine(tool, "launched");
            // The test needs a Unix-like system, because of the shell script and chmod.
            File.WriteAllText(Path.Combine(tool, "MeldeRiaCopy.exe"), "#!/bin/sh\ntouch launched\n");
            Process.Start("chmod", "+x " + Path.Combine(tool, "MeldeRiaCopy.exe")).WaitForExit();
            Environment.CurrentDirectory = tool;
            try
            {
                click.Invoke(icon, new object[] { new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Right, 1, 0, 0, 0) });
                // This leaves a wrongly started tool time to create its file before the absence is
                // checked.
                Thread.Sleep(1500);
                Assert.False(File.Exists(launched));
                suspend.PerformClick();
                click.Invoke(icon, new object[] { new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 0, 0, 0) });
                Assert.True(waitUntil(() => File.Exists(launched), 5));
            }
            finally
            {
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }
            // The pause event is reset while the apply passes are suspended and set again within
            // 15 seconds, so the suspend lifts on its own.
            Assert.True(waitUntil(() => !applyPause.WaitOne(0), 5));
            Assert.True(applyPause.WaitOne(15000));

            InfoWatcher notice = new InfoWatcher();
            notice.type = Messagetype.elementsCopyABORTED;
            notice.message = "cannot copy " + c.id;
            MulticastDelegate handlers = (MulticastDelegate)typeof(ApplyHistory).GetField("InfoWatcher", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The private static InfoWatcher delegate is invoked directly twice with the same
            // notice.
            handlers.DynamicInvoke(ApplyHistory.get(c.id), notice);
            handlers.DynamicInvoke(ApplyHistory.get(c.id), notice);
            // Both notices are logged, but only one reaches ErrorHandler and the balloon.
            Assert.Equal(2, new EventlogDB(c.id).selectCount("where error = 'cannot copy " + c.id + "'"));
            lock (f.notices)
                Assert.Single(f.notices, n => n.EndsWith("cannot copy " + c.id));
            Assert.True(waitUntil(() => icon.BalloonTipText == "cannot copy " + c.id, 5));

            // A watcher error other than an overflow is logged and shown, and the watcher no longer counts as started.
            OtoWatcher watcher = OtoWatcher.getOtoWatcher(c.id);
            // OnError is a protected member of FileSystemWatcher, which OtoWatcher must derive
            // from for this call to work. An IOException is not a buffer overflow.
            typeof(FileSystemWatcher).GetMethod("OnError", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(watcher, new object[] { new ErrorEventArgs(new IOException("folder gone " + c.id)) });
            Assert.Equal(1, new EventlogDB(c.id).selectCount("where error = 'folder gone " + c.id + "'"));
            Assert.True(waitUntil(() => icon.BalloonTipText == "folder gone " + c.id, 5));
            Assert.False(watcher.isStarted);
        }
    }
}
