/*
 * Tests the storage and messaging layers. Configurations are saved, read, renamed, listed and
 * deleted, and a V1 configuration is imported. History, event log, statistic and rename stores
 * keep their rows under a fresh id, and a second application domain opens the same stores while
 * this one's inserts are held back. ManageShareMemory carries UI commands to a daemon and status
 * back. Reads go through new instances, so each check passes through the store rather than through
 * object state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EvreZa;
using ObdeDex;
using PelteVik;
using Xunit;

namespace Tests
{
    public class ObdeDexTests
    {
        public ObdeDexTests()
        {
            Assert.NotNull(TestEnv.Root);
        }

        [Fact]
        public void ConfigurationsAreSavedReadListedDeletedAndImportedFromV1()
        {
            // The folder name contains an apostrophe. Reading the configuration back requires that
            // character to survive the save.
            string source = TestEnv.NewDir("O'Neil");
            ConfigurationDBV2 db = new ConfigurationDBV2();
            db.getConfigurations();
            ConfigurationV2 c = new ConfigurationV2();
            c.name = "docs";
            c.folder_to_save = source;
            c.folder_to_copy = TestEnv.NewDir("dst");
            c.extensions_to_save = "*.*";
            c.version_number = 2;
            c.version_extension = "_v";
            Assert.True(db.setConfiguration(c));
            // Saving a new configuration gives it an id.
            Assert.NotEqual("", c.id);

            ConfigurationV2 read = new ConfigurationDBV2().getConfiguration(c.id);
            Assert.Equal(source, read.folder_to_save);
            Assert.Equal(2, read.version_number);
            Assert.Equal("_v", read.version_extension);
            read.name = "renamed";
            // Saving again with the same id updates the stored row, as the renamed entry in the
            // list shows.
            Assert.True(db.setConfiguration(read));
            Assert.Contains(new ConfigurationDBV2().getListConfigurations(), x => x.id == c.id && x.name == "renamed");

            Assert.True(db.delConfiguration(read));
            Assert.Null(new ConfigurationDBV2().getConfiguration(c.id));

            ConfigurationDBV1 v1 = new ConfigurationDBV1();
            ConfigurationV1 old = new ConfigurationV1();
            old.name = "old";
            old.folder_to_save = source;
            old.folder_to_copy = TestEnv.NewDir("olddst");
            old.extensions_to_save = "*.doc";
            Assert.True(v1.setConfiguration(old));
            // The V1 configuration is read back, cloned into a V2 one and saved with true. It is
            // then found under its V1 id, with the V1 folder and extensions and a
            // delay_before_saving of 20, which the V1 object never set.
            ConfigurationV2 imported = ConfigurationV2.clone(new ConfigurationDBV1().getConfiguration(old.id));
            Assert.True(db.setConfiguration(imported, true));
            read = new ConfigurationDBV2().getConfiguration(old.id);
            Assert.Equal(source, read.folder_to_save);
            Assert.Equal("*.doc", read.extensions_to_save);
            Assert.Equal(20, read.delay_before_saving);
            Assert.True(db.delConfiguration(read));
        }

        [Fact]
        public void HistoryEventlogAndStatisticDatabasesKeepTheirRows()
        {
            // A fresh id per run. The counts with an empty filter below expect to see only this
            // test's rows under it.
            string id = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            HistoryDB histories = new HistoryDB(id);
            List<History> rows = new List<History>();
            foreach (string name in new[] { "a.txt", "b'c.txt", "d.txt" })
            {
                History h = new History();
                h.date = new DateTime(2026, 12, 1, 8, 0, 0);
                h.filename = @"c:\src\" + name;
                h.changetype = "Created";
                h.id_configuration = id;
                h.action = "copy";
                rows.Add(h);
            }
            Assert.True(histories.add(rows));
            Assert.Equal(3, histories.selectCount("where action = 'copy'"));
            // The like pattern has £ where the stored file name has an apostrophe, and exactly the
            // b'c.txt row must match it.
            List<History> read = histories.getHistories("where filename like '%b£c%'");
            Assert.Single(read);
            Assert.Equal(@"c:\src\b'c.txt", read[0].filename);
            // The date round-trips to the exact second.
            Assert.Equal(new DateTime(2026, 12, 1, 8, 0, 0), read[0].date);
            Assert.True(histories.setAction(read[0].id, "done"));
            // The Hashtable maps row id to new action. The two rows still marked copy become error
            // in one call, while the row set to done stays.
            Hashtable actions = new Hashtable();
            foreach (History h in histories.getHistories("where action = 'copy'"))
                actions[h.id] = "error";
            Assert.True(histories.setActions(actions));
            Assert.Equal(2, histories.selectCount("where action = 'error'"));
            // Deleting with the error filter leaves only the done row.
            Assert.True(histories.deleteHistories("where action = 'error'", 2));
            Assert.Equal(1, histories.selectCount(""));

            EventlogDB eventlogs = new EventlogDB(id);
            Eventlog e = new Eventlog();
            e.date = DateTime.Now;
            e.file = @"c:\src\it's.txt";
            e.error = "copy failed";
            e.id_configuration = id;
            e.type = 4;
            Assert.True(eventlogs.add(e));
            // A list holding the same Eventlog object twice adds two more rows, three in all.
            Assert.True(eventlogs.add(new List<Eventlog> { e, e }));
            Assert.Equal(3, eventlogs.selectCount("where type = 4"));
            Assert.Equal(@"c:\src\it's.txt", eventlogs.getEventlogs("where type = 4")[0].file);
            // An empty filter deletes every row.
            Assert.True(eventlogs.deleteEvenlogs(""));
            Assert.Equal(0, eventlogs.selectCount(""));

            StatisticDB statistics = new StatisticDB(id);
            Assert.Null(statistics.getStatistic());
            // Setting five with a running status stores both values. The call below, with zero and
            // no status, leaves NOTHING_TODO as the status.
            Assert.True(statistics.updateNbModifications(id, 5, FSTATUS.APPLY_HISTORY_RUNNING));
            Statistic s = statistics.getStatistic();
            Assert.Equal(5, s.apply_history_to_copy);
            Assert.Equal(FSTATUS.APPLY_HISTORY_RUNNING, s.status);
            Assert.True(statistics.updateNbModifications(id, 0));
            Assert.Equal(0, statistics.getStatistic().apply_history_to_copy);
            Assert.Equal(FSTATUS.NOTHING_TODO, statistics.getStatistic().status);
            DateTime saved = new DateTime(2026, 12, 2, 9, 30, 0);
            Assert.True(statistics.updateSavedDate(id, saved));
            Assert.Equal(saved, statistics.getStatistic().saved_date);
            Assert.True(statistics.deleteStatistics(""));
            Assert.Null(statistics.getStatistic());

            EvreZaRename.MAHistoRenameDB renames = new EvreZaRename.MAHistoRenameDB(id);
            Assert.True(renames.add(new EvreZaRename.MAHistoRename(@"c:\src\a.txt", @"c:\src\a_v1.txt", DateTime.Now)));
            Assert.True(renames.add(new EvreZaRename.MAHistoRename(@"c:\src\b.txt", @"c:\src\b_v1.txt", DateTime.Now)));
            Assert.True(renames.add(new List<EvreZaRename.MAHistoRename> { new EvreZaRename.MAHistoRename(@"c:\src\c.txt", @"c:\src\c_v1.txt", DateTime.Now) }));
            // Two single adds and one list add must give three different ids.
            Assert.Equal(3, new HashSet<int>(renames.getHistoriesRename("").ConvertAll(r => r.id)).Count);
        }

        static History history(string id, string name)
        {
            History h = new History();
            h.date = DateTime.Now;
            h.filename = @"c:\src\" + name;
            h.id_configuration = id;
            h.action = "copy";
            return h;
        }

        static Eventlog eventlog(string id)
        {
            Eventlog e = new Eventlog();
            e.date = DateTime.Now;
            e.error = "copy failed";
            e.id_configuration = id;
            e.type = 4;
            return e;
        }

        /// <summary>
        /// Runs inside the other domain through DoCallBack. It reads the id from that domain's
        /// data, because static fields are not shared between domains.
        /// </summary>
        static void openStores()
        {
            string id = (string)AppDomain.CurrentDomain.GetData("id");
            new HistoryDB(id);
            new EventlogDB(id);
        }

        /// <summary>
        /// Also runs in the other domain, after the blocked inserts have finished, and adds one row
        /// to each store.
        /// </summary>
        static void addOneRowEach()
        {
            string id = (string)AppDomain.CurrentDomain.GetData("id");
            new HistoryDB(id).add(history(id, "c.txt"));
            new EventlogDB(id).add(eventlog(id));
        }

        [Fact]
        public void AStoreOpenedByASecondProcessKeepsTheIdsDrawnButNotYetStored()
        {
            // A second application domain has its own static fields but shares the named mutexes
            // and shared memory of this one, as a second process does on Windows.
            string id = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            HistoryDB histories = new HistoryDB(id);
            EventlogDB eventlogs = new EventlogDB(id);
            // The second domain is built from this domain's setup information, so it loads the
            // same assemblies.
            AppDomain other = AppDomain.CreateDomain("other", null, AppDomain.CurrentDomain.SetupInformation);
            other.SetData("id", id);
            HashSet<string> retrying = new HashSet<string>();
            // Each retry message that contains "TRY AGAIN (do)" adds its second word to the set.
            // The loop below waits, for up to ten seconds, until two distinct entries show that
            // both inserts are retrying.
            SyvoZa.SyvoZaExecute.SqliteEventHandler onRetry = (sender, message) => { if (message.Contains("TRY AGAIN (do)")) lock (retrying) retrying.Add(message.Split(' ')[1]); };
            SyvoZa.SyvoZaExecute.Crash += onRetry;
            // A writer holding each file makes this process's inserts wait after their ids are drawn.
            List<Finisar.SQLite.SQLiteConnection> writers = new List<Finisar.SQLite.SQLiteConnection>();
            foreach (string file in new[] { histories.databaseFile, eventlogs.databaseFile })
            {
                Finisar.SQLite.SQLiteConnection writer = new Finisar.SQLite.SQLiteConnection("Data Source=" + file + ";Version=3");
                writer.Open();
                // BEGIN IMMEDIATE takes SQLite's write lock on each file. Inserts from this
                // process then wait until these connections close.
                new Finisar.SQLite.SQLiteCommand("BEGIN IMMEDIATE", writer).ExecuteNonQuery();
                writers.Add(writer);
            }
            bool historiesStored = false, eventlogsStored = false;
            Thread addHistories = new Thread(() => historiesStored = histories.add(new List<History> { history(id, "a.txt"), history(id, "b.txt") }));
            Thread addEventlogs = new Thread(() => eventlogsStored = eventlogs.add(new List<Eventlog> { eventlog(id), eventlog(id) }));
            addHistories.Start();
            addEventlogs.Start();
            DateTime end = DateTime.Now.AddSeconds(10);
            while (retrying.Count < 2 && DateTime.Now < end)
                Thread.Sleep(20);
            // The other domain opens both stores while the inserts are still waiting.
            other.DoCallBack(openStores);
            writers.ForEach(w => w.Close());
            addHistories.Join();
            addEventlogs.Join();
            SyvoZa.SyvoZaExecute.Crash -= onRetry;
            // After the inserts complete, the other domain adds one row to each store. Three
            // distinct ids per store show that its new rows did not reuse the ids drawn by the
            // blocked inserts.
            other.DoCallBack(addOneRowEach);
            AppDomain.Unload(other);

            Assert.True(historiesStored && eventlogsStored);
            Assert.Equal(3, new HashSet<int>(histories.getHistories("").ConvertAll(h => h.id)).Count);
            Assert.Equal(3, new HashSet<int>(eventlogs.getEventlogs("").ConvertAll(e => e.id)).Count);
        }

        class DaemonSide : IManageUIShareMemoryDaemon
        {
            /// <summary>
            /// Records every daemon call under a lock and signals received, so waitFor can wake
            /// without polling idly.
            /// </summary>
            public List<string> calls = new List<string>();
            public AutoResetEvent received = new AutoResetEvent(false);
            void add(string call) { lock (calls) calls.Add(call); received.Set(); }
            public void modify_configuration(string id) { add("modify " + id); }
            public void new_configuration(string id) { add("new " + id); }
            public void delete_configuration(string id) { add("delete " + id); }
            public void start_ApplyHistory(string id) { add("apply " + id); }
            public void restart_configurations() { add("restart"); }
            public void reinit_otocopy() { add("reinit"); }
        }

        class UISide : IManageUIShareMemoryOtoCopy
        {
            public ShareMemOtocopy last;
            public AutoResetEvent received = new AutoResetEvent(false);
            public void FromDaemonUpdateNbFilesWaiting(ShareMemOtocopy c) { last = c; received.Set(); }
            public void FromDaemonStopConfiguration(ShareMemOtocopy c) { }
            public void FromDaemonPlugged(ShareMemOtocopy c) { last = c; received.Set(); }
            public ManualResetEvent unplugged = new ManualResetEvent(false);
            /// <summary>
            /// Sets the event, then throws. This is the failing UI handler that the test's last
            /// step sends past.
            /// </summary>
            public void FromDaemonUnPlugged(ShareMemOtocopy c) { unplugged.Set(); throw new InvalidOperationException("UI handler failed"); }
            public void FromDaemonStartConfiguration(ShareMemOtocopy c) { }
            public void warningMessage(string title, string message) { }
            public void FromDaemonReinitOtoCopyDone() { }
        }

        /// <summary>
        /// Waits for up to ten seconds for the count without failing; the assertions that follow
        /// report any shortfall.
        /// </summary>
        static void waitFor(DaemonSide daemon, int count)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (daemon.calls.Count < count && DateTime.Now < end)
                daemon.received.WaitOne(200);
        }

        [Fact]
        public void ShareMemoryCarriesUICommandsToTheDaemonAndStatusBack()
        {
            // A fresh share-memory folder keeps this test's blocks away from other runs.
            TestEnv.NewShareMemoryFolder();
            ConfigurationV2 c = new ConfigurationV2();
            c.id = "41";
            Hashtable configurations = new Hashtable();
            configurations[c.id] = c;
            DaemonSide daemon = new DaemonSide();
            UISide ui = new UISide();
            // The daemon side and the UI side are built over the same configurations table.
            new ManageShareMemory(configurations, daemon).createForDaemon();
            ManageShareMemory fromUI = new ManageShareMemory(configurations, ui);
            fromUI.createForOtoCopy();

            ConfigurationV2 seven = new ConfigurationV2();
            seven.id = "7";
            ConfigurationV2 seventeen = new ConfigurationV2();
            seventeen.id = "17";
            fromUI.OnAddConfiguration(seven);
            fromUI.OnAddConfiguration(seventeen);
            // Both additions must reach the daemon. They are checked with Contains, not by order.
            waitFor(daemon, 2);
            Assert.Contains("new 7", daemon.calls);
            Assert.Contains("new 17", daemon.calls);
            daemon.calls.Clear();

            // Each command waits for its call before the next one is sent. The expected list below
            // maps restart to modify, and import to restart.
            fromUI.OnRestartConfiguration(c);
            waitFor(daemon, 1);
            fromUI.OnStartApplyHistory(c.id);
            waitFor(daemon, 2);
            fromUI.OnDeleteConfiguration(c);
            waitFor(daemon, 3);
            fromUI.OnImportsConfiguration();
            waitFor(daemon, 4);
            fromUI.OnReinit_otocopy();
            waitFor(daemon, 5);
            Assert.Equal(new[] { "modify 41", "apply 41", "delete 41", "restart", "reinit" }, daemon.calls);

            // A parameterless instance sends from the daemon side, here the count of files waiting
            // for configuration 41.
            new ManageShareMemory().sentEventNumberFilesToOtoCopy(c.id, 3);
            Assert.True(ui.received.WaitOne(10000));
            Assert.Equal("41", ui.last.id);
            Assert.Equal(3, ui.last.NumberFilesToApply);

            // A UI handler that throws leaves the block unlocked: the daemon's next send gets through.
            new ManageShareMemory().sentEventActionToOtoCopy(c.id, "UnPlugged", 0);
            Assert.True(ui.unplugged.WaitOne(10000));
            ui.received.Reset();
            // The send runs on a background thread, so a block left locked would hang only that
            // thread, and the wait would fail after ten seconds.
            Thread send = new Thread(() => new ManageShareMemory().sentEventNumberFilesToOtoCopy(c.id, 5));
            send.IsBackground = true;
            send.Start();
            Assert.True(ui.received.WaitOne(10000));
            Assert.Equal(5, ui.last.NumberFilesToApply);
        }
    }
}
