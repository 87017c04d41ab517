/*
 * Runs queued SqliteRequests against one SQLite file on the calling thread, one at a time.
 * addQuery appends under the object's monitor, and start decides whether the caller runs the head
 * request now or waits to be pulsed. doAction routes the head to execute_select or execute_insert
 * and then removes it. Each database access is wrapped in wait and release on a LockData named
 * after the file name. Failures are reported through the static Crash event and also stored on the
 * request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.IO;
using Finisar.SQLite;
using ElraRel;
using System.Linq;

namespace SyvoZa
{
    public class SyvoZaExecute
    {
        String _database = "";
        String connect_str = "";
        List<SqliteRequest> queries = new List<SqliteRequest>();
        String lockname = "";

        public SyvoZaExecute(String database)
        {
            _database = database;
            open();
        }

        public delegate void SqliteEventHandler(Object sender, String e);
        /// <summary>
        /// This event is static, so a handler added once receives reports from every executor; each
        /// message gets a trailing newline.
        /// </summary>
        public static event SqliteEventHandler Crash;
        protected virtual void OnCrash(String e)
        {
            if (Crash != null)
                Crash(this, e + '\n');
        }

        static String errorOnLock = "";
        public static String getLastErrors()
        {
            return errorOnLock;
        }

        public void addQuery(SqliteRequest txtQuery)
        {
            bool lockWasTaken = false;
            var temp = this;
            try
            {
                Monitor.Enter(temp, ref lockWasTaken);
                queries.Add(txtQuery);
            }
            finally
            {
                if (lockWasTaken) Monitor.Exit(temp);
            }
        }

        private void open()
        {
            LockData ldatatactis = null;
            try
            {
                // Every later connection reuses this string. The lock name keeps only the file
                // name, so files with the same name in different directories share a lock.
                connect_str = "Data Source=" + _database + ";Version=3;Compress=True";
                lockname = "db." + Path.GetFileName(_database);
                ldatatactis = new LockData(lockname);
                ldatatactis.wait();
                // A missing file is created with New=True and given a one-column table before any
                // request runs.
                if(!File.Exists(_database))
                {
                    using (SQLiteConnection cnn = new SQLiteConnection("Data Source=" + _database + ";New=True;Version=3;Compress=True"))
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand("create table toto (id integer)", cnn))
				        {
					        cmd.Connection.Open();
                            int nb = cmd.ExecuteNonQuery();
					        cmd.Dispose();
				        }
                        cnn.Close();
                    }
                }
            }
            catch (Exception e)
            {
                OnCrash("open database=" + _database + " / " + e.Message);
                Debug.WriteLine(Thread.CurrentThread.Name + " open() Exception :" + e.Message + " ========== ");
            }
            // The release comes after the try, so it also happens when opening fails; if the
            // LockData constructor threw, there is nothing to release.
            if (ldatatactis != null)
                ldatatactis.release();
        }

        public void execute_select(SqliteRequest request)
        {
            request.reader = null;
            // This is built outside the try, so a constructor failure reaches doAction's handler
            // rather than the catches below.
            LockData ldatatactis = new LockData(lockname);
            try
            {
                    ldatatactis.wait();
                    String QueryStr = request.request;
                    // The connection is not disposed here. It is stored on the request so the
                    // returned reader stays usable until SqliteSelect.Close.
                    SQLiteConnection cnn = new SQLiteConnection(connect_str);
                    cnn.Open();
                    request.sql_con = cnn;
                    SQLiteCommand cmd = new SQLiteCommand(QueryStr, cnn);
                    request.reader = cmd.ExecuteReader();
            }
            catch (SQLiteException e)
            {
                // Closes the half-opened connection before a retry or before the error is
                // reported.
                request.close();
                request.sql_con = null;
                request.reader = null;
                // A busy file is retried by recursion after 122 ms, with no attempt limit. The
                // lock is released before the retry, and the early return keeps it from being
                // released twice.
                if (e.Message == "database is locked")
                {
                    OnCrash(Thread.CurrentThread.Name + " " + lockname + " /  " + DateTime.Now.Second + DateTime.Now.Millisecond + " TRY AGAIN (Select)");
                    ldatatactis.release();
                    Thread.Sleep(122);
                    execute_select(request);
                    return;
                }
                request.errorException = e.Message;
                OnCrash("Brequest=" + request.request + " / " + e.Message);
                Debug.WriteLine(":Exception :" + e.ToString() + "\n" +
                                            " Type: " + e.GetType().ToString() + "\n" +
                                            " StackTrce: " + e.StackTrace + "\n" +
                                            " Hash code is : " + e.GetHashCode() + "\n" +
                                            " Message is : " + e.Message + "Hashcode is : " + e.GetHashCode() + "Source is : " + e.Source);
            }
            catch (Exception e)
            {
                // This path leaves any opened connection on the request; only the SQLiteException
                // path closes it here.
                request.errorException = e.Message;
                OnCrash("request=" + request.request + " / " + e.Message);
                Debug.WriteLine("Exception:" + e.Message);
            }
            finally
            {

            }
            // The lock is released while the reader is still open, so it covers only opening the
            // connection and running the command, not the caller's reads.
            ldatatactis.release();
        }

        private void execute_insert(SqliteRequest request)
        {
            LockData ldatatactis = new LockData(lockname);
            try
            {
                ldatatactis.wait();
                using (SQLiteConnection cnn = new SQLiteConnection(connect_str))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(request.request, cnn))
                    {
                        cmd.Connection.Open();
                        // Holds the row count SQLite reports for the command; SqliteDB compares it
                        // with the count the caller expects.
                        request.cr = cmd.ExecuteNonQuery();
                        cmd.Connection.Close();
                    }
                    cnn.Close();
                }
            }
            catch (SQLiteException e)
            {
                request.sql_con = null;
                request.reader = null;
                // This is logged for every SQLiteException. Only the locked message below retries,
                // with the same 122 ms wait and recursion as execute_select.
                Debug.WriteLine(Thread.CurrentThread.Name + " " + DateTime.Now.Second + DateTime.Now.Millisecond + " TRY AGAIN....");
                if (e.Message == "database is locked" )
                {
                    OnCrash(Thread.CurrentThread.Name + " " + lockname + " /  " + DateTime.Now.Second + DateTime.Now.Millisecond + " TRY AGAIN (do)");
                    ldatatactis.release();
                    Thread.Sleep(122);
                    execute_insert(request);
                    return;
                }
                request.errorException = e.Message;
                OnCrash("Arequest=" + request.request + " / " + e.Message);
                Debug.WriteLine("");
                Debug.WriteLine(Thread.CurrentThread.Name + " Exception :" + e.Message);
            }
            catch (Exception e)
            {
                // cr keeps -1 on this path, so SqliteDB treats the call as failed.
                OnCrash("request=" + request.request + " / " + e.Message);
                Debug.WriteLine("");
                Debug.WriteLine(Thread.CurrentThread.Name + " Exception :" + e.Message);
                Debug.WriteLine("");
                request.errorException = e.Message;
            }
            ldatatactis.release();
        }
		private void doAction()
		{
			try
			{
				// Runs the head of the list, which may be a request queued by a different caller
				// than the one inside start. An empty list throws here, and the error is reported
				// through Crash.
				SqliteRequest r = queries.ElementAt(0);
				String str_request = r.request;
				if (r.isSelect)
					execute_select(r);
				else
					execute_insert(r);
            }
			catch (Exception e)
			{
                OnCrash(e.Message);
                Debug.WriteLine("");
				Debug.WriteLine(Thread.CurrentThread.Name + " Exception :" + e.Message);
            }
            // The head is removed whether the request succeeded or threw; the check avoids
            // RemoveAt on an empty list.
            if(queries.Count>0)
			    queries.RemoveAt(0);
		}
		public void start()
		{
			bool lockWasTaken = false;
			var temp = this;
			try
			{
				Monitor.Enter(temp, ref lockWasTaken);
				// More than one queued request means earlier work is pending, so the caller waits.
				// Monitor.Wait releases this monitor fully, even when it is re-entered, until a
				// Pulse arrives, and it has no timeout.
				if (queries.Count > 1)
				{
					try
					{
						Monitor.Wait(this);
						doAction();
					}
					catch (SynchronizationLockException e)
					{
						OnCrash(e.Message);
						Debug.WriteLine(Thread.CurrentThread.Name + ": " + e);
					}
					catch (ThreadInterruptedException e)
					{
                        OnCrash(e.Message);
						Debug.WriteLine(Thread.CurrentThread.Name + ": " + e);
                    }
				}
                else
				{
					doAction();
					// Pulse wakes at most one waiting caller, which then runs the new head.
					if(queries.Count > 1)
						Monitor.Pulse(this);
				}
            }
			finally
			{
				if (lockWasTaken) Monitor.Exit(temp);
			}
		}
	}
}
