/*
 * Tests the cross-instance helpers of ElraRel. Several SharedMemory instances on one folder and
 * name read one block of a serializable payload and can signal a change. A named LockData blocks a
 * second holder and recovers from a holder that ended without releasing. startProcess runs a shell
 * that writes a lot of output, and PreferenceValues keeps a bounded, newest-first list of values
 * per key. Blocks, locks and preference applications take GUID-based names, so runs and tests
 * never share them.
 */
using System;
using System.IO;
using System.Threading;
using ElraRel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The payload stored in the shared block. Its one text field is what every read in the tests
    /// is checked against.
    /// </summary>
    [Serializable]
    public class Payload
    {
        public string text;
    }

    public class ElraRelTests
    {
        public ElraRelTests()
        {
            // Each test gets a new instance, so this check on TestEnv.Root runs before every test
            // and fails it at once if the environment could not be set up.
            Assert.NotNull(TestEnv.Root);
        }

        [Fact]
        public void SharedMemoryIsReadThroughAnotherInstanceAndSignalsListeners()
        {
            string name = "test_" + Guid.NewGuid().ToString("N");
            string dir = TestEnv.NewDir("shm");
            SharedMemory<Payload> listener = new SharedMemory<Payload>(dir, name, 4096);
            ManualResetEvent changed = new ManualResetEvent(false);
            listener.ChangeHandler += (sender, smName) => changed.Set();
            // The handler is subscribed before ActiveEventChange. It only sets the event, which
            // the test later waits on for up to five seconds.
            listener.ActiveEventChange();

            SharedMemory<Payload> writer = new SharedMemory<Payload>(dir, name, 4096);
            writer.Data = new Payload { text = "hello" };
            writer.sentChange();

            // A third, newly created instance must see the value, so the data has to live in the
            // shared block and not in the writer object.
            Assert.Equal("hello", new SharedMemory<Payload>(dir, name, 4096).Data.text);
            Assert.True(changed.WaitOne(5000));

            // The writer reads back what it wrote, and so does the instance that created the block.
            Assert.Equal("hello", writer.Data.text);
            // The instance that created the block can also overwrite it, and it reads its own
            // write back.
            listener.Data = new Payload { text = "again" };
            Assert.Equal("again", listener.Data.text);

            // A read that fails (the block holds another type) leaves the block open to the others.
            Assert.ThrowsAny<Exception>(() => new SharedMemory<string>(dir, name, 4096).Data);
            // The failed read must not keep the block held. If it did, this reader would block and
            // Join would time out after five seconds. The thread runs in the background so that a
            // hang cannot keep the test process alive.
            string read = null;
            Thread reader = new Thread(() => read = new SharedMemory<Payload>(dir, name, 4096).Data.text);
            reader.IsBackground = true;
            reader.Start();
            Assert.True(reader.Join(5000));
            Assert.Equal("again", read);
        }

        [Fact]
        public void LockDataMakesASecondHolderWait()
        {
            string name = "lock_" + Guid.NewGuid().ToString("N");
            LockData first = new LockData(name);
            first.wait();
            bool acquired = false;
            Thread second = new Thread(() =>
            {
                LockData other = new LockData(name);
                other.wait();
                acquired = true;
                other.release();
            });
            second.Start();
            // After 300 ms the second thread must still be blocked in wait, since the first holder
            // has not released.
            Assert.False(second.Join(300));
            Assert.False(acquired);
            first.release();
            Assert.True(second.Join(5000));
            Assert.True(acquired);

            // A holder that died without releasing: the next wait owns the lock and its release frees it.
            Thread dying = new Thread(() => new LockData(name).wait());
            dying.Start();
            dying.Join();
            first.wait();
            first.release();
            bool locked = true;
            Thread third = new Thread(() => locked = new LockData(name).IsLocked());
            third.Start();
            third.Join();
            Assert.False(locked);

            // Two threads sharing one LockData: the holder can release while the other waits.
            LockData shared = new LockData(name + ".shared");
            ManualResetEvent held = new ManualResetEvent(false);
            ManualResetEvent go = new ManualResetEvent(false);
            Thread holder = new Thread(() => { shared.wait(); held.Set(); go.WaitOne(); shared.release(); });
            Thread waiter = new Thread(() => { shared.wait(); shared.release(); });
            holder.IsBackground = waiter.IsBackground = true;
            holder.Start();
            held.WaitOne();
            waiter.Start();
            Thread.Sleep(300);
            go.Set();
            Assert.True(holder.Join(5000));
            Assert.True(waiter.Join(5000));
        }

        [Fact]
        public void StartProcessLetsAProgramWriteMoreThanThePipeHolds()
        {
            string done = Path.Combine(TestEnv.NewDir("process"), "done");
            // head writes 1,000,000 bytes to standard output before touch creates the marker file.
            // The file therefore appears only if the shell was not left stuck writing. The loop
            // polls for up to 100 × 100 ms, which is ten seconds.
            GetOptions.startProcess("/bin/sh", "-c \"head -c 1000000 /dev/zero; touch " + done + "\"");
            for (int i = 0; i < 100 && !File.Exists(done); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(done));
        }

        [Fact]
        public void PreferenceValuesKeepsNewestFirstBoundedWithoutDuplicates()
        {
            string application = "Tests" + Guid.NewGuid().ToString("N");
            // Capacity is 2. Trace: a and b are stored; b again returns false because it is
            // already the newest; a again moves to the front; c then pushes out b. The stored
            // value is the lines "c" and "a" joined by a newline under the same key.
            PreferenceValues values = new PreferenceValues(application, 2);
            Assert.Null(values.getLastValue("source"));
            Assert.True(values.setLastValue("source", "a"));
            Assert.True(values.setLastValue("source", "b"));
            Assert.False(values.setLastValue("source", "b"));
            Assert.True(values.setLastValue("source", "a"));
            Assert.True(values.setLastValue("source", "c"));
            Assert.Equal("c", values.getLastValue("source"));
            Assert.Equal("c\na", new UserPref(application).getValue("source"));
            values.destroyLastValues("source");
            Assert.Null(values.getLastValue("source"));
            // The entries are split on the given separator and rejoined in sorted order.
            Assert.Equal(".a,.b,.c", PreferenceValues.sortString(".c,.a,.b", ','));
        }
    }
}
