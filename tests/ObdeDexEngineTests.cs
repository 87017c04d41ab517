/*
 * Runs the synchronisation engine against real temporary folders. DirToCopy's id marker file,
 * Eligible's filtering, SimpleCopy's copy, compare and rename, MACompare and TeltaTec inside a
 * BackgroundWorker, and CreateExcelDoc's sheet output are each checked. Fixture files get explicit
 * last-write times offset from T, which makes the newer and older cases deterministic. Config
 * builds a configuration with a random id, and checks on COMPARE_STATUS mask its status bits with
 * the constants below, because one result can carry several flags at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using BravaTec;
using ElraRel;
using EvreZa;
using ObdeDex;
using PelteVik;
using Xunit;

namespace Tests
{
    public class ObdeDexEngineTests
    {
        /// <summary>
        /// Random is not thread-safe, so Config draws ids from it under a lock.
        /// </summary>
        static readonly Random random = new Random();
        static readonly DateTime T = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        /// <summary>
        /// Each STATUS value is a bit in COMPARE_STATUS.status. Checks AND the status with only the
        /// bits they care about, and OK is compared against the whole value.
        /// </summary>
        const int DESTINATION_NOT_EXIST = (int)COMPARE_STATUS.STATUS.DESTINATION_NOT_EXIST, OLDER = (int)COMPARE_STATUS.STATUS.OLDER,
            NEWER = (int)COMPARE_STATUS.STATUS.NEWER, DIFF_SIZE = (int)COMPARE_STATUS.STATUS.DIFF_SIZE, DIFF_MD5 = (int)COMPARE_STATUS.STATUS.DIFF_MD5;

        public ObdeDexEngineTests()
        {
            Assert.NotNull(TestEnv.Root);
        }

        /// <summary>
        /// Writing a file sets its last-write time to now. The given UTC time is therefore applied
        /// after the write, and missing parent folders are created first.
        /// </summary>
        static string Write(string path, string text, DateTime utc)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            File.SetLastWriteTimeUtc(path, utc);
            return path;
        }

        // As the UI builds one: id of random digits, "*.*" saved, the default ignore list.
        static ConfigurationV2 Config(string source, string destination)
        {
            ConfigurationV2 c = new ConfigurationV2();
            lock (random) c.id = random.Next().ToString();
            c.folder_to_save = source;
            c.folder_to_copy = destination;
            c.extensions_to_save = "*.*";
            c.extensions_to_ignore = "*.zip,*.ini,*.db,*.exe,*.com,*.bin,*.dll,*.dat,*.lnk,*.log,*.tmp";
            c.max_size = 100;
            return c;
        }

        static History H(string filename, string action = "copy")
        {
            // A synchronize entry for a file. The action defaults to copy, and the Eligible test
            // passes delete to show that a delete is accepted for a missing file.
            return new History { filename = filename, action = action, changetype = "synchronize", ffiletype = FTYPE.FILE };
        }

        static int Bits(COMPARE_STATUS s, int bits)
        {
            return s.status & bits;
        }

        [Fact]
        public void DirToCopyMarksFindsAndUnmarksTheDestination()
        {
            string dst = TestEnv.NewDir("dest");
            ConfigurationV2 c = Config(TestEnv.NewDir("src"), dst);
            DirToCopy dirToCopy = new DirToCopy(c);
            // Before createID no destination carries the marker. Afterwards, a file named by the
            // id exists there, and a fresh DirToCopy finds the destination through it. After
            // deleteID, lookup returns null again.
            Assert.Null(dirToCopy.findPath());
            Assert.True(dirToCopy.createID());
            Assert.True(File.Exists(Path.Combine(dst, c.id)));
            if (Type.GetType("Mono.Runtime") == null) // Mono ignores the Hidden attribute
                Assert.True(File.GetAttributes(Path.Combine(dst, c.id)).HasFlag(FileAttributes.Hidden));
            Assert.Equal(dst, new DirToCopy(c).findPath());
            Assert.True(dirToCopy.deleteID());
            Assert.False(File.Exists(Path.Combine(dst, c.id)));
            Assert.Null(dirToCopy.findPath());

            // createID fails when the destination folder does not exist, and also when the id is
            // empty.
            ConfigurationV2 missing = Config(dst, Path.Combine(dst, "absent"));
            Assert.False(new DirToCopy(missing).createID());
            missing.id = "";
            Assert.False(new DirToCopy(missing).createID());
        }

        [Fact]
        public void EligibleAppliesListsHiddenFilesMaximumSizeAndTemporaryFolders()
        {
            string dir = TestEnv.NewDir("eligible");
            ConfigurationV2 c = Config(dir, dir);
            c.extensions_to_save = "*.txt, *.doc";
            c.extensions_to_ignore = "*.tmp,cache";
            c.max_size = 1;
            // The boolean decides hidden files: false rejects the hidden file below and true
            // accepts it. The pattern lists come from the configuration, with max_size set to 1.
            Eligible eligible = new Eligible(c, false, 1);
            // An empty string means every save and ignore pattern was understood.
            Assert.Equal("", eligible.getBadExpressions());
            // These checks require save patterns to survive a space after the comma and to match
            // case-insensitively (b.DOC), with either slash. An ignore entry without a wildcard
            // (cache) must reject files inside a folder of that name.
            Assert.True(eligible.canBeSaveHistory(H(dir + "/a.txt"), null));
            Assert.True(eligible.canBeSaveHistory(H(dir + @"\sub\b.DOC"), null));
            Assert.False(eligible.canBeSaveHistory(H(dir + "/c.pdf"), null));
            Assert.False(eligible.canBeSaveHistory(H(dir + "/cache/d.txt"), null));

            // A dot-file counts as hidden under Mono; Windows needs the attribute.
            string hidden = Write(dir + "/.h.txt", "h", T);
            File.SetAttributes(hidden, File.GetAttributes(hidden) | FileAttributes.Hidden);
            Assert.False(eligible.canBeSaveHistory(H(hidden), new FileInfo(hidden)));
            Assert.True(new Eligible(c, true, 1).canBeSaveHistory(H(hidden), new FileInfo(hidden)));

            string big = dir + "/big.txt";
            File.WriteAllBytes(big, new byte[2 * 1024 * 1024]);
            // Applying rejects the 2 MiB file against max_size 1 and accepts the small hidden
            // file. It rejects a copy of a missing file, but accepts a delete of that same missing
            // file.
            Assert.False(eligible.canBeApplyHistory(H(big)));
            Assert.True(eligible.canBeApplyHistory(H(hidden)));
            Assert.False(eligible.canBeApplyHistory(H(dir + "/gone.txt")));
            Assert.True(eligible.canBeApplyHistory(H(dir + "/gone.txt", "delete")));

            // A file under the folder named by the TEMP variable is left out of listing, while an
            // ordinary file is listed.
            Assert.False(eligible.canBeListHistory(H(Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "x.txt"))));
            Assert.True(eligible.canBeListHistory(H(dir + "/a.txt")));

            c.extensions_to_save = "*.*";
            // With *.* saved, any extension passes unless the ignore list matches it. Ignoring *.*
            // rejects everything, so the ignore list wins over the save list.
            Assert.True(new Eligible(c, false, 1).canBeSaveHistory(H(dir + "/c.pdf"), null));
            Assert.False(new Eligible(c, false, 1).canBeSaveHistory(H(dir + "/e.tmp"), null));
            c.extensions_to_ignore = "*.*";
            Assert.False(new Eligible(c, false, 1).canBeSaveHistory(H(dir + "/c.pdf"), null));
            // An unbalanced parenthesis cannot be used as a pattern and is reported by
            // getBadExpressions.
            c.extensions_to_save = "*.txt,(";
            Assert.NotEqual("", new Eligible(c, false, 1).getBadExpressions());
        }

        [Fact]
        public void SimpleCopyCopiesIntoMissingFoldersAndReportsAMissingSource()
        {
            string dir = TestEnv.NewDir("copy");
            string source = Write(dir + "/a.txt", "abc", T);
            SimpleCopy sc = new SimpleCopy();
            // The destination path uses backslashes and folders that do not exist yet. The copy
            // must create them and keep the source's last-write time. getLastError is the message
            // shown if the assertion fails.
            Assert.True(sc.CopyFile(source, dir + @"\new\sub\a.txt"), sc.getLastError());
            Assert.Equal("abc", File.ReadAllText(dir + "/new/sub/a.txt"));
            Assert.Equal(T, File.GetLastWriteTimeUtc(dir + "/new/sub/a.txt"));

            // A missing source makes the copy return false, sets FILE_NOT_FOUND and leaves a
            // non-empty message.
            Assert.False(sc.CopyFile(dir + "/none.txt", dir + "/other/none.txt"));
            Assert.Equal(SimpleCopy.ERRORTYPE.FILE_NOT_FOUND, sc.getLastTypeError());
            Assert.NotEqual("", sc.getLastError());
        }

        [Fact]
        public void SimpleCopyCompareGivesEachDifferenceItsStatus()
        {
            string dir = TestEnv.NewDir("compare");
            string source = Write(dir + "/src.txt", "abc", T);
            SimpleCopy sc = new SimpleCopy();
            // The third argument is 1 in every call except one: with 2, a destination one second
            // newer still compares as OK.
            Assert.Equal(DESTINATION_NOT_EXIST, Bits(sc.CompareFile(source, dir + "/none.txt", 1), DESTINATION_NOT_EXIST));
            Assert.Equal((int)COMPARE_STATUS.STATUS.OK, sc.CompareFile(source, Write(dir + "/same.txt", "abc", T), 1).status);

            // NEWER: the source is newer than the destination; OLDER: it is older.
            Assert.Equal(NEWER, Bits(sc.CompareFile(source, Write(dir + "/old.txt", "abc", T.AddHours(-1)), 1), NEWER | OLDER));
            Assert.Equal(OLDER, Bits(sc.CompareFile(source, Write(dir + "/new.txt", "abc", T.AddHours(1)), 1), NEWER | OLDER));
            Assert.Equal((int)COMPARE_STATUS.STATUS.OK, sc.CompareFile(source, Write(dir + "/near.txt", "abc", T.AddSeconds(1)), 2).status);

            // The same time but a different length sets DIFF_SIZE.
            Assert.Equal(DIFF_SIZE, Bits(sc.CompareFile(source, Write(dir + "/size.txt", "abcd", T), 1), DIFF_SIZE));
            string other = Write(dir + "/md5.txt", "xyz", T);
            // Same size and time with different content: CompareFile reports OK, and only
            // CompareMD5 sets DIFF_MD5, with no size or date bit alongside.
            Assert.Equal((int)COMPARE_STATUS.STATUS.OK, sc.CompareFile(source, other, 1).status);
            COMPARE_STATUS md5 = sc.CompareMD5(source, other, 1);
            Assert.Equal(DIFF_MD5, Bits(md5, DIFF_MD5 | DIFF_SIZE | NEWER | OLDER));
            // md5_source is filled in as a 32-character lowercase hex string.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", md5.md5_source);
        }

        [Fact]
        public void GetFileRenamedPutsTheStampBeforeTheExtension()
        {
            SimpleCopy sc = new SimpleCopy();
            // The stamp goes before the last extension of the file name. Dots in folder names are
            // ignored, and a name without an extension gets the stamp at its end. Paths with
            // either separator work.
            Assert.Equal(@"E:\bak\a_2024.txt", sc.getFileRenamed(@"E:\bak\a.txt", "_2024"));
            Assert.Equal("/bak/d.x/a.b_2024.txt", sc.getFileRenamed("/bak/d.x/a.b.txt", "_2024"));
            Assert.Equal("/bak/d.x/README_2024", sc.getFileRenamed("/bak/d.x/README", "_2024"));
        }

        // Runs MACompare as MibeTro's UICompare does: prepare then DoWork inside a BackgroundWorker.
        static List<COMPARE_STATUS> RunCompare(ConfigurationV2 c, bool sync, bool overwriteNewer, bool cancel, out MACompare.EXIT exit)
        {
            MACompare compare = new MACompare(c, false, overwriteNewer, 1);
            List<COMPARE_STATUS> statuses = new List<COMPARE_STATUS>();
            // Every list that CompareDone reports is appended. The handler runs on the worker
            // thread, and statuses is read only after the completion event is set.
            compare.CompareDone += (sender, list) => statuses.AddRange(list);
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            MACompare.EXIT result = MACompare.EXIT.KO;
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // DoWork runs only if prepare returns a non-negative value; otherwise the result stays
            // KO.
            worker.DoWork += (sender, e) => { if (compare.prepare() >= 0) result = compare.DoWork(false, sync, (BackgroundWorker)sender); };
            // An exception thrown in DoWork arrives here as e.Error, and the assertion on it then
            // fails the test.
            worker.RunWorkerCompleted += (sender, e) => { error = e.Error; done.Set(); };
            worker.RunWorkerAsync();
            // Cancellation is requested right after start, so DoWork sees it during its run and
            // stops with part of the files handled.
            if (cancel) worker.CancelAsync();
            Assert.True(done.WaitOne(30000));
            Assert.Null(error);
            exit = result;
            return statuses;
        }

        /// <summary>
        /// Source and destination hold one file for each status case: same, missing (in a
        /// subfolder), newer, older and different size. skip.tmp matches the default ignore list.
        /// </summary>
        static void Folders(out string src, out string dst)
        {
            src = TestEnv.NewDir("masrc");
            dst = TestEnv.NewDir("madst");
            Write(src + "/same.txt", "same", T);
            Write(dst + "/same.txt", "same", T);
            Write(src + "/sub/missing.txt", "missing", T);
            Write(src + "/newer.txt", "new", T);
            Write(dst + "/newer.txt", "old", T.AddHours(-1));
            Write(src + "/older.txt", "old", T.AddHours(-1));
            Write(dst + "/older.txt", "new", T);
            Write(src + "/size.txt", "abc", T);
            Write(dst + "/size.txt", "abcd", T);
            Write(src + "/skip.tmp", "tmp", T);
        }

        [Fact]
        public void MACompareGivesEachFileOfTwoFoldersItsStatus()
        {
            string src, dst;
            Folders(out src, out dst);
            MACompare.EXIT exit;
            // With sync false nothing is copied. Each compared path mirrors the source's relative
            // path in the destination, and skip.tmp gets no status at all.
            List<COMPARE_STATUS> statuses = RunCompare(Config(src, dst), false, true, false, out exit);
            Assert.Equal(MACompare.EXIT.OK, exit);
            Dictionary<string, COMPARE_STATUS> byName = statuses.ToDictionary(s => Path.GetFileName(s.file_source));
            Assert.Equal(new[] { "missing.txt", "newer.txt", "older.txt", "same.txt", "size.txt" }, byName.Keys.OrderBy(k => k));
            Assert.Equal(Path.Combine(dst, "sub", "missing.txt"), byName["missing.txt"].file_compared);
            Assert.Equal(DESTINATION_NOT_EXIST, Bits(byName["missing.txt"], DESTINATION_NOT_EXIST));
            Assert.Equal(NEWER, Bits(byName["newer.txt"], NEWER | OLDER));
            Assert.Equal(OLDER, Bits(byName["older.txt"], NEWER | OLDER));
            Assert.Equal((int)COMPARE_STATUS.STATUS.OK, byName["same.txt"].status);
            Assert.Equal(DIFF_SIZE, Bits(byName["size.txt"], DIFF_SIZE));
            Assert.False(File.Exists(dst + "/sub/missing.txt"));
        }

        [Fact]
        public void MACompareSynchroniseCopiesTheDifferingFilesButNotOverANewerOne()
        {
            string src, dst;
            Folders(out src, out dst);
            MACompare.EXIT exit;
            // overwriteNewer is false, so older.txt keeps its newer destination content. The three
            // synchronised files are missing, newer and size, and older.txt's status stays exactly
            // OLDER.
            List<COMPARE_STATUS> statuses = RunCompare(Config(src, dst), true, false, false, out exit);
            Assert.Equal(MACompare.EXIT.OK, exit);
            Assert.Equal("missing", File.ReadAllText(dst + "/sub/missing.txt"));
            Assert.Equal("new", File.ReadAllText(dst + "/newer.txt"));
            Assert.Equal("abc", File.ReadAllText(dst + "/size.txt"));
            Assert.Equal("new", File.ReadAllText(dst + "/older.txt"));
            Assert.False(File.Exists(dst + "/skip.tmp"));
            Assert.Equal(3, statuses.Count(s => s.status_synchro == (int)COMPARE_STATUS.STATUS.SYNCHRONIZED));
            Assert.Equal(OLDER, statuses.Single(s => s.file_source.EndsWith("older.txt")).status);
        }

        [Fact]
        public void MACompareCancelledRunStopsBeforeTheOtherFiles()
        {
            string src, dst;
            Folders(out src, out dst);
            MACompare.EXIT exit;
            // The cancelled run reports fewer than the five statuses and fewer than the three
            // synchronisations of a full run.
            List<COMPARE_STATUS> statuses = RunCompare(Config(src, dst), true, true, true, out exit);
            Assert.Equal(MACompare.EXIT.CANCELLED, exit);
            Assert.True(statuses.Count < 5);
            Assert.True(statuses.Count(s => s.status_synchro == (int)COMPARE_STATUS.STATUS.SYNCHRONIZED) < 3);
        }

        // Runs TeltaTec as UISynchronize does: prepare, then DoWork inside the BackgroundWorker.
        static TeltaTec.EXIT RunSynchronize(ConfigurationV2 c, bool executeCopy, bool executeDelete)
        {
            TeltaTec synchronize = new TeltaTec(c, false, 1);
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            TeltaTec.EXIT result = TeltaTec.EXIT.KO;
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            worker.DoWork += (sender, e) =>
            {
                // A failing prepare throws inside DoWork. It then reaches RunWorkerCompleted as
                // the error, with getLastError as the message.
                Assert.True(synchronize.prepare() >= 0, synchronize.getLastError());
                result = synchronize.DoWork(executeCopy, executeDelete, (BackgroundWorker)sender);
            };
            worker.RunWorkerCompleted += (sender, e) => { error = e.Error; done.Set(); };
            worker.RunWorkerAsync();
            Assert.True(done.WaitOne(60000));
            Assert.Null(error);
            return result;
        }

        // Source a.txt (missing at the destination), sub/b.txt (changed), same.txt (same date),
        // skip.tmp (ignored); the destination also has old.txt that the source no longer has.
        static ConfigurationV2 SynchronizeFolders(string destinationName)
        {
            string src = TestEnv.NewDir("tsrc"), dst = TestEnv.NewDir(destinationName);
            Write(src + "/a.txt", "a", T);
            Write(src + "/sub/b.txt", "b2", T);
            Write(dst + "/sub/b.txt", "b1", T.AddHours(-1));
            Write(src + "/same.txt", "same", T);
            Write(dst + "/same.txt", "kept", T);
            Write(src + "/skip.tmp", "tmp", T);
            Write(dst + "/old.txt", "old", T);
            ConfigurationV2 c = Config(src, dst);
            // Each destination is marked with the configuration id before a run, and the later
            // DirToCopy lookup expects the mark to survive it.
            Assert.True(new DirToCopy(c).createID());
            return c;
        }

        [Fact]
        public void TeltaTecCopiesChangedFilesAndOnRequestDeletesThoseTheSourceLost()
        {
            ConfigurationV2 c = SynchronizeFolders("dst+c");
            string dst = c.folder_to_copy;
            // Copy only: a.txt is created and sub/b.txt is updated. same.txt, with the same size
            // and time, stays unchanged, and old.txt stays because deletion was not requested.
            Assert.Equal(TeltaTec.EXIT.OK, RunSynchronize(c, true, false));
            Assert.Equal("a", File.ReadAllText(dst + "/a.txt"));
            Assert.Equal("b2", File.ReadAllText(dst + "/sub/b.txt"));
            Assert.Equal("kept", File.ReadAllText(dst + "/same.txt"));
            Assert.False(File.Exists(dst + "/skip.tmp"));
            Assert.True(File.Exists(dst + "/old.txt"));

            // The run with deletion removes old.txt, which the source lacks, but keeps the id
            // marker file, so the destination is still found.
            Assert.Equal(TeltaTec.EXIT.OK, RunSynchronize(c, true, true));
            Assert.False(File.Exists(dst + "/old.txt"));
            Assert.True(File.Exists(Path.Combine(dst, c.id)));
            Assert.Equal(dst, new DirToCopy(c).findPath());
        }

        [Fact]
        public void TeltaTecDatabaseModeWritesHistoryRowsInsteadOfCopying()
        {
            ConfigurationV2 c = SynchronizeFolders("tdst");
            string dst = c.folder_to_copy;
            // Without copying, the destination is left as it was, even with deletion requested.
            // After two runs the history holds exactly two copy rows, for a.txt and sub/b.txt, and
            // the statistic counts two files to apply.
            Assert.Equal(TeltaTec.EXIT.OK, RunSynchronize(c, false, true));
            Assert.Equal(TeltaTec.EXIT.OK, RunSynchronize(c, false, true));
            Assert.False(File.Exists(dst + "/a.txt"));
            Assert.Equal("b1", File.ReadAllText(dst + "/sub/b.txt"));
            Assert.True(File.Exists(dst + "/old.txt"));

            List<History> rows = new HistoryDB(c.id).getHistories("where changetype = 'synchronize'");
            // Ordinal ordering makes the comparison independent of the order in which rows are
            // stored.
            Assert.Equal(new[] { Path.Combine(c.folder_to_save, "a.txt"), Path.Combine(c.folder_to_save, "sub", "b.txt") },
                rows.Select(h => h.filename).OrderBy(f => f, StringComparer.Ordinal));
            Assert.All(rows, h => Assert.Equal("copy", h.action));
            Assert.Equal(2, new StatisticDB(c.id).getStatistic().apply_history_to_copy);
        }

        [Fact]
        public void CreateExcelDocPutsHeadersAndRowsOnTheSheet()
        {
            string csv = Path.Combine(Path.GetTempPath(), "Book1.csv");
            // Visible writes Book1.csv to the temporary folder. Deleting it first keeps a file
            // from an earlier run from passing the check. On a new instance, data added before any
            // header must not throw.
            File.Delete(csv);
            new CreateExcelDoc().addData(1, 1, "no header before");
            CreateExcelDoc excel = new CreateExcelDoc();
            Assert.True(excel.isAvailable);
            // Each line of the written sheet holds six quoted cells separated by semicolons, empty
            // wherever nothing was set. The headers and data land in the row and column they were
            // given.
            excel.createHeaders(1, 1, "2 files", 6, System.Drawing.Color.LightBlue, true, 20);
            excel.createHeaders(2, 1, "Date", 2, System.Drawing.Color.LightBlue, true, 15);
            excel.createHeaders(2, 3, "Size", 0, System.Drawing.Color.LightBlue, true, 15);
            excel.createHeaders(2, 6, "Error", 0, System.Drawing.Color.LightBlue, true, 15);
            // Leading spaces and the backslash in the cell text are kept as they are.
            excel.addData(3, 1, " 2024-05-06");
            excel.addData(3, 2, " 07:08:09");
            excel.addData(3, 5, @"C:\a.txt");
            excel.Visible(true);
            string[] lines = File.ReadAllLines(csv);
            File.Delete(csv);
            Assert.Equal(new[]
            {
                "\"2 files\";\"\";\"\";\"\";\"\";\"\"",
                "\"Date\";\"\";\"Size\";\"\";\"\";\"Error\"",
                "\" 2024-05-06\";\" 07:08:09\";\"\";\"\";\"C:\\a.txt\";\"\"",
            }, lines);
        }
    }
}
