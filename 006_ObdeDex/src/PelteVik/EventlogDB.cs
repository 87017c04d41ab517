/*
 * Stores event log rows in a per-id SQLite file, and reads, counts and deletes them using SQL
 * clauses the caller supplies. Row ids don't come from the database. The constructor seeds a named
 * shared counter from the table's highest id, and each insert draws its id from that counter under
 * its lock. Every public method connects, runs its statement and closes, and it records failures
 * in the inherited error text instead of throwing. Batch inserts are grouped into transactions of
 * up to 300 rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finisar.SQLite;
using System.Collections;
using System.Threading;
using SyvoZa;
using ElraRel;

namespace PelteVik
{
    public class EventlogDB : MADatabase
    {
        bool debug = true;
        /// <summary>
        /// One connection helper is reused by every method; each call connects and then closes it,
        /// so no connection stays open between calls.
        /// </summary>
        private SqliteDB sqliteDB = new SqliteDB();
        private Hashtable eventlogs = new Hashtable();
        /// <summary>
        /// Before the first insert, holds the start value that getLastID computes; after each
        /// setLastID call, holds the id just reserved for the row being written.
        /// </summary>
        private int lastId = -1;
        /// <summary>
        /// Static, so the database files for every id live in this one directory.
        /// </summary>
        private static string workDir = ObdeDex.OtoCopyContext.getDirectoryDataBase();
        /// <summary>
        /// Per-process map from counter name to the SharedMemory opened for it, so only the first
        /// instance for an id in this process seeds and publishes the counter.
        /// </summary>
        private static Hashtable databases = new Hashtable();
        /// <summary>
        /// Built from the same id as the file name, so all instances for one id share one counter.
        /// </summary>
        private String shareMemId = "";

        /// <summary>
        /// For an id such as 7, the file is eventlog-v3-7.db in workDir and the counter is named
        /// idx.eventlog-7.
        /// </summary>
        public EventlogDB(String id)
            : base(workDir, "eventlog-v3-" + id + ".db")
        {
            shareMemId = "idx.eventlog-" + id;

            // Creates the table only when the base reports no existing file, so an existing log
            // keeps its rows.
            bool isCreated = base.isCreated();
            if (!isCreated)
                buildDB();

            if (!databases.Contains(shareMemId))
            {

                System.Diagnostics.Debug.WriteLine("CREATE SHARE " + shareMemId);
                ElraRel.SharedMemory<ObdeDex.IndexDB> sharedMemoryIndexDB = new ElraRel.SharedMemory<ObdeDex.IndexDB>(shareMemId);

                // Reads the table maximum into lastId before it is published, so the shared
                // counter starts past any stored id. Only the process that creates the counter
                // publishes it: one that another process holds may be past the table, with ids
                // drawn but not yet inserted.
                getLastID();
                databases[shareMemId] = sharedMemoryIndexDB;
                if (sharedMemoryIndexDB.isNew())
                {
                    ObdeDex.IndexDB nb = new ObdeDex.IndexDB();
                    nb.value = lastId;
                    sharedMemoryIndexDB.Data = nb;
                }


            }
        }

        /// <summary>
        /// Creates the single eventlog table. The key spans id, date, type and id_configuration,
        /// and the add methods always supply id themselves from the shared counter. Returns the
        /// result of execute, or false with the message appended to error when it throws.
        /// </summary>
        private bool buildDB()
        {
            bool returned = false;
            try
            {
                sqliteDB.connect(this.databaseFile);
                returned = sqliteDB.execute("CREATE TABLE eventlog ("
                    + "id INTEGER AUTO_INCREMENT DEFAULT 0, "
                    + "date DateTime NOT NULL ,"
                    + "file text DEFAULT '',"
                    + "action char(10) DEFAULT '',"
                    + "error text DEFAULT '',"
                    + "id_configuration char(40) DEFAULT '',"
                    + "type int DEFAULT 0,"
                    + "PRIMARY KEY (id,date,type,id_configuration)"
                    + ")", 1);
                sqliteDB.close();

            }
            catch (Exception e)
            {
                error += e.Message;
                System.Diagnostics.Debug.WriteLine(this.ToString() + ":" + e.Message);
                System.Console.WriteLine(this.ToString() + ":" + e.Message);

            }
            return returned;


        }

        /// <summary>
        /// Reserves the next id. The read, increment and write-back all happen between Lock and
        /// Unlock, so callers sharing the counter never receive the same value. The counter is
        /// opened and disposed on each call; the instance kept in databases is not used here.
        /// </summary>
        private void setLastID()
        {
            ElraRel.SharedMemory<ObdeDex.IndexDB> sharedMemoryIndexDB
                = new ElraRel.SharedMemory<ObdeDex.IndexDB>(shareMemId);

            sharedMemoryIndexDB.Lock();
            ObdeDex.IndexDB nb = sharedMemoryIndexDB.Data;
            // The increment comes before use, so a counter seeded with 42 hands out 43 first.
            nb.value++;
            lastId = nb.value;
            sharedMemoryIndexDB.Data = nb;
            sharedMemoryIndexDB.Unlock();
            sharedMemoryIndexDB.Dispose();
        }

        /// <summary>
        /// Seeds lastId with one past the stored maximum: a highest id of 41 gives 42, while an
        /// empty table or a failed query leaves 1. Because setLastID increments before use, the
        /// first insert then receives 43 or 2.
        /// </summary>
        private void getLastID()
        {

            SqliteSelect select = null;

            try
            {

                // Set before connecting, so a failure anywhere below still leaves a usable start
                // value.
                lastId = 1;
                sqliteDB.connect(this.databaseFile);

                select = sqliteDB.select("select max(id) from eventlog");
                Finisar.SQLite.SQLiteDataReader reader = select.reader;
                while (reader.Read())
                {
                    // max(id) over an empty table yields a single NULL row, which this check
                    // skips.
                    if (!reader.IsDBNull(0))
                    {
                        MADebug.WriteLine(debug, "TRY TO CONVERT ");
                        lastId = Convert.ToInt32(reader["max(id)"]);
                        lastId++;
                    }
                }

                sqliteDB.close();

            }
            catch (Exception e)
            {
                error += e.Message;
                System.Diagnostics.Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            finally
            {
                // The finally block releases the reader and connection even when a read throws;
                // close also runs again after the one in the try block.
                if (select != null)
                    select.Close();
                sqliteDB.close();
            }
            System.Diagnostics.Debug.WriteLine("lastID=" + lastId);
        }

        /// <summary>
        /// Returns the rows matched by constraint, a raw SQL tail such as a where clause, with a
        /// space inserted before it. A null or empty constraint returns all rows. On failure,
        /// returns the rows read before the error and appends the message to error.
        /// </summary>
        public List<Eventlog> getEventlogs(String constraint)
        {

            if (constraint == null || constraint.CompareTo("") == 0)
                constraint = "";
            else
                constraint = " " + constraint;

            List<Eventlog> eventlogs = new List<Eventlog>();
            SqliteSelect select = null;

            try
            {

                sqliteDB.connect(this.databaseFile);
                select = sqliteDB.select("select * from eventlog" + constraint);
                MADebug.WriteLine(debug, "select * from eventlog" + constraint);
                Finisar.SQLite.SQLiteDataReader reader = select.reader;
                while (reader.Read())
                {
                    Eventlog eventlog = new Eventlog();
                    eventlog.date = (DateTime)reader["date"];
                    // file and error were stored through formatData, so unFormatData restores the
                    // caller's text.
                    eventlog.file = SqliteDB.unFormatData((String)reader["file"]);
                    eventlog.action = (String)reader["action"];
                    eventlog.error = SqliteDB.unFormatData((String)reader["error"]);
                    eventlog.id_configuration = (String)reader["id_configuration"];
                    eventlog.type = Convert.ToInt32(reader["type"]);
                    eventlog.id = Convert.ToInt32(reader["id"]);
                    eventlogs.Add(eventlog);

                }

                sqliteDB.close();

            }
            catch (Exception e)
            {
                error += e.Message;
                System.Diagnostics.Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            finally
            {
                if (select != null)
                    select.Close();
                sqliteDB.close();
            }


            return eventlogs;


        }

        /// <summary>
        /// Inserts the rows in transactions of at most 300, each sent as one script, so 650 rows go
        /// as 300, 300 and 50. An empty list returns true without opening the file. Returns true
        /// only if every batch succeeded and nothing threw.
        /// </summary>
        public bool add(List<Eventlog> listEventlog)
        {
            bool returned = false;
            try
            {
                if (listEventlog.Count == 0) return true;
                returned = true;

                int nb = 0;
                String query = "";
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(",$");
                String sufQuery = "insert into eventlog (id,date,file,action,error,id_configuration,type) Values ";
                foreach (Eventlog evl in listEventlog)
                {
                    // A new script starts at the first row and again after each batch is sent,
                    // when nb has been reset to zero.
                    if (nb == 0)
                    { query = "BEGIN TRANSACTION;\n"; }
                    nb++;


                    // Each row draws its own id before its insert text is built; ids drawn for a
                    // batch that fails stay used.
                    this.setLastID();

                    // The sortable "s" format with T replaced by a space gives yyyy-MM-dd HH:mm:ss
                    // text.
                    String date = String.Format("{0:s}", evl.date).Replace('T', ' ');
                    query += sufQuery + "(" + lastId + ",'" + date + "','" + SqliteDB.formatData(evl.file) + "','"
                     +
                     SqliteDB.formatData(evl.action) + "','" +

                     SqliteDB.formatData(evl.error) + "','"
                     +
                     SqliteDB.formatData(evl.id_configuration) + "','" +
                     SqliteDB.formatData(evl.type.ToString())

                     + "');\n";


                    if (nb == 300)
                    {
                        query = regex.Replace(query, "");
                        query += "COMMIT;\n";
                        MADebug.WriteLine(debug, query);

                        sqliteDB.connect(this.databaseFile);
                        // Every batch is sent; true only when all of them were stored.
                        returned = sqliteDB.insert(query, nb) && returned;
                        sqliteDB.close();
                        nb = 0;


                    }
                }
                // Sends the rows left over that did not fill a batch of 300.
                if (nb > 0)
                {
                    query = regex.Replace(query, "");
                    query += "COMMIT;\n";
                    MADebug.WriteLine(debug, query);
                    sqliteDB.connect(this.databaseFile);
                    returned = sqliteDB.insert(query, nb) && returned;
                    sqliteDB.close();
                }
            }
            catch (Exception e)
            {
                returned = false;
                error += e.Message;
                System.Diagnostics.Debug.WriteLine(this.ToString() + ":" + e.Message);
            }

            return returned;



        }

        /// <summary>
        /// Inserts one row with a freshly drawn id and stores type as its decimal text. Returns the
        /// result of insert, or false with the message appended to error when anything throws.
        /// </summary>
        public bool add(Eventlog eventlog)
        {

            bool returned = false;
            try
            {

                String date = String.Format("{0:s}", eventlog.date).Replace('T', ' ');

                sqliteDB.connect(this.databaseFile);
                setLastID();

                returned = sqliteDB.insert("insert into eventlog (id,date,file,action,error,id_configuration,type) Values ("
                    + lastId + ",'" + date + "','" + SqliteDB.formatData(eventlog.file) + "','"
                    +
                    SqliteDB.formatData(eventlog.action) + "','" +

                    SqliteDB.formatData(eventlog.error) + "','"
                    +
                    SqliteDB.formatData(eventlog.id_configuration) + "','" +

                    SqliteDB.formatData(eventlog.type.ToString()) + "')", 1);
                sqliteDB.close();
            }
            catch (Exception e)
            {
                error += e.Message;
                System.Diagnostics.Debug.WriteLine(this.ToString() + ":" + e.Message);
            }


            return returned;


        }

        /// <summary>
        /// Deletes rows matching contraint, a raw SQL tail appended after "delete from eventlog ".
        /// A null contraint becomes empty and deletes every row. Returns true whenever no exception
        /// was thrown, since the result of delete is not read.
        /// </summary>
        public bool deleteEvenlogs(String contraint)
        {
            bool returned = false;
            if (contraint == null)
                contraint = "";

            try
            {
                sqliteDB.connect(this.databaseFile);
                MADebug.WriteLine(debug, this.ToString() + ":" + "delete from eventlog " + contraint);

                sqliteDB.delete("delete from eventlog " + contraint, 1);

                sqliteDB.close();

                returned = true;
            }
            catch (Exception e)
            {
                error += e.Message;
                System.Diagnostics.Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            finally
            {
                sqliteDB.close();
            }
            return returned;
        }

        /// <summary>
        /// Counts rows matched by constraint, which is added the same way as in getEventlogs.
        /// count(error) skips NULL errors but counts the default empty string. Returns 0 when no
        /// row is read or the query fails.
        /// </summary>
        public int selectCount(String constraint)
        {

            if (constraint == null || constraint.CompareTo("") == 0)
                constraint = "";
            else
                constraint = " " + constraint;

            int count = 0;
            SqliteSelect select = null;

            try
            {

                sqliteDB.connect(this.databaseFile);
                select = sqliteDB.select("select count(error) from eventlog" + constraint);

                MADebug.WriteLine(debug, "select count(error) from eventlog" + constraint);
                Finisar.SQLite.SQLiteDataReader reader = select.reader;
                if (reader.Read())
                {
                    MADebug.WriteLine(debug, "NB");
                    count = Convert.ToInt32(reader["count(error)"]);
                }

                sqliteDB.close();

            }
            catch (Exception e)
            {
                error += e.Message;
                System.Diagnostics.Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            finally
            {
                if (select != null)
                    select.Close();
                sqliteDB.close();
            }


            return count;
        }
    }
}
