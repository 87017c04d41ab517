using System;
using System.Threading;
using ElraRel;
using Xunit;

namespace Tests
{
    [Serializable]
    public class Payload
    {
        public string text;
    }

    public class ElraRelTests
    {
        public ElraRelTests()
        {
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
            listener.ActiveEventChange();

            SharedMemory<Payload> writer = new SharedMemory<Payload>(dir, name, 4096);
            writer.Data = new Payload { text = "hello" };
            writer.sentChange();

            Assert.Equal("hello", new SharedMemory<Payload>(dir, name, 4096).Data.text);
            Assert.True(changed.WaitOne(5000));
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
            Assert.False(second.Join(300));
            Assert.False(acquired);
            first.release();
            Assert.True(second.Join(5000));
            Assert.True(acquired);
        }

        [Fact]
        public void PreferenceValuesKeepsNewestFirstBoundedWithoutDuplicates()
        {
            string application = "Tests" + Guid.NewGuid().ToString("N");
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
            Assert.Equal(".a,.b,.c", PreferenceValues.sortString(".c,.a,.b", ','));
        }
    }
}
