/*
 * Stores status and counters for one backup configuration in its own SQLite file,
 * statistic-v3-<id>.db, kept in the per-user database folder in a table statisticV2 that is meant
 * to hold one row per configuration. Row ids come from a counter in named shared memory that
 * several processes can draw from, seeded once from the table's highest id. The update methods add
 * that row on their first call for a configuration id in this process, then rewrite single columns
 * in place. Each method opens and closes its own connection, appends exception messages to the
 * inherited error string, and reports failure as false, null or an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SyvoZa;
using ElraRel;
using Finisar.SQLite;

using System.Diagnostics;

namespace PelteVik
{
    public class StatisticDB : MADatabase
    {
        private bool debug = false;
        /// <summary>
        /// Static, so it is computed when the type is first used, which triggers OtoCopyContext's
        /// lazy folder resolution.
        /// </summary>
        private static string workDir = ObdeDex.OtoCopyContext.getDirectoryDataBase();

        /// <summary>
        /// Shared-memory handles keyed by share name, static across all instances in this process;
        /// nothing removes them, so the first handle stays referenced for the life of the process.
        /// </summary>
        private static Hashtable databases = new Hashtable();

        private SqliteDB sqliteDB = new SqliteDB();
        private int lastId = -1;

        private String id_configuration = null;
        private String shareMemId ="";

        // Juste pour l'algo, pas utilisé pour des écritures
        private static Hashtable _Fields2014Created = new Hashtable();

        public StatisticDB(String id)
            : base(workDir,"statistic-v3-"+id+".db")
        {
            id_configuration = id;
            shareMemId = "idx.statistic-v3-" + id;
            if (!isCreated()) buildDB();
            // The check is per process: a later StatisticDB for the same id in this process
            // neither opens another handle nor seeds the counter.
            if (!databases.Contains(shareMemId))
            {
                Debug.WriteLine("CREATE SHARE " + shareMemId);
                SharedMemory<ObdeDex.IndexDB> db = new SharedMemory<ObdeDex.IndexDB>(shareMemId);
                // Seeds the shared counter with max(id)+1, or 1 on an empty table; setLastID then
                // increments before use, so the first id written is one above this seed. Only the
                // process that creates the counter seeds it, since another process may have drawn
                // ids that are not stored yet.
                getLastID();
                databases[shareMemId] = db;
                if (db.isNew())
                {
                    ObdeDex.IndexDB d = new ObdeDex.IndexDB();
                    d.value = lastId;
                    db.Data = d;
                }
            }
        }

        /// <summary>
        /// The id column is filled by add from the shared counter rather than by the database.
        /// Returns the result of execute, or false when it throws.
        /// </summary>
        private bool buildDB()
        {
            bool b = false;
            try
            {
                sqliteDB.connect(databaseFile);
                b = sqliteDB.execute("CREATE TABLE statisticV2 (id INTEGER AUTO_INCREMENT DEFAULT 0, date DateTime NOT NULL "
                + ",id_configuration char(40) DEFAULT '',save_history_to_rename int DEFAULT 0,save_history_to_delete int DEFAULT 0,save_history_to_copy int DEFAULT 0"
                + ",apply_history_to_rename int DEFAULT 0,apply_history_to_delete int DEFAULT 0,apply_history_to_copy int DEFAULT 0,status int DEFAULT 0"
                +",synchronized_date DateTime NOT NULL ,saved_date DateTime NOT NULL ,error_date DateTime NOT NULL "
                + ",PRIMARY KEY (id,date,id_configuration))", 1);
                sqliteDB.close();
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
                Console.WriteLine(this.ToString() + ":" + e.Message);
            }
            return b;
        }

        /// <summary>
        /// The read, increment and write sit between Lock and Unlock, so concurrent callers sharing
        /// the share name do not draw the same value. A fresh handle is opened and disposed on
        /// every call.
        /// </summary>
        private void setLastID()
        {
            SharedMemory<ObdeDex.IndexDB> db = new SharedMemory<ObdeDex.IndexDB>(shareMemId);
            db.Lock();
            ObdeDex.IndexDB d = db.Data;
            d.value = d.value + 1;
            lastId = d.value;
            db.Data = d;
            db.Unlock();
            db.Dispose();
        }

        /// <summary>
        /// lastId is set to 1 before the query, so both an empty table, where max(id) is NULL, and
        /// a failed query leave it at 1. Example: a highest stored id of 7 gives 8.
        /// </summary>
        private void getLastID()
        {
            SqliteSelect sqliteSelect = null;
            try
            {
                lastId = 1;
                bool b = sqliteDB.connect(databaseFile);
                sqliteSelect = sqliteDB.select("select max(id) from statisticV2");
                SQLiteDataReader reader = sqliteSelect.reader;
                while (reader.Read())
                {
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
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            finally
            {
                if (sqliteSelect != null) sqliteSelect.Close();
                sqliteDB.close();
            }
            Debug.WriteLine("lastID=" + lastId);
        }

        /// <summary>
        /// The constraint is appended as raw SQL after a space; null or empty selects every row. If
        /// reading throws partway, the rows read so far are still returned.
        /// </summary>
        public List<Statistic> getStatistics(String constraint)
        {
            SQLiteDataReader reader = null;
            List<Statistic> r = new List<Statistic>();
            if (constraint == null || constraint.CompareTo("") == 0) constraint = ""; else constraint = " " + constraint;
            SqliteSelect sqliteSelect = null;
            try
            {
                bool b = sqliteDB.connect(databaseFile);
                sqliteSelect = sqliteDB.select("select * from statisticV2" + constraint);
                reader = sqliteSelect.reader;
                MADebug.WriteLine(debug, "select * from statisticV2" + constraint);
                while (reader.Read())
                {
                    Statistic os = new Statistic();
                    os.date = (DateTime)reader["date"];
                    os.id_configuration = (String)reader["id_configuration"];
                    os.save_history_to_rename = Convert.ToInt32(reader["save_history_to_rename"]);
                    os.save_history_to_delete = Convert.ToInt32(reader["save_history_to_delete"]);
                    os.save_history_to_copy = Convert.ToInt32(reader["save_history_to_copy"]);
                    os.apply_history_to_rename = Convert.ToInt32(reader["apply_history_to_rename"]);
                    os.apply_history_to_delete = Convert.ToInt32(reader["apply_history_to_delete"]);
                    os.apply_history_to_copy = Convert.ToInt32(reader["apply_history_to_copy"]);
                    os.status = (FSTATUS)Convert.ToInt32(reader["status"]);
                    os.saved_date = (DateTime)reader["saved_date"];
                    os.synchronized_date = (DateTime)reader["synchronized_date"];
                    os.error_date = (DateTime)reader["error_date"];
                    os.id = Convert.ToInt32(reader["id"]);
                    r.Add(os);
                }
                sqliteDB.close();
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            finally
            {
                if (sqliteSelect != null)
                {
                    sqliteSelect.Close();
                }
                sqliteDB.close();
            }
            return r;
        }

        /// <summary>
        /// Dates are written in the sortable form with the T replaced by a space, giving yyyy-MM-dd
        /// HH:mm:ss. The insert names no columns, so the values must follow the column order of the
        /// CREATE TABLE in buildDB, and a new column has to be added in both places.
        /// </summary>
        public bool add(Statistic statistic)
        {
            bool b = false;

            try
            {
                string date = string.Format("{0:s}", statistic.date).Replace('T', ' ');
                string synchronized_date = string.Format("{0:s}",statistic.synchronized_date).Replace('T', ' ');
                string saved_date = string.Format("{0:s}",statistic.saved_date).Replace('T', ' ');
                string error_date = string.Format("{0:s}",statistic.error_date).Replace('T', ' ');
                int status = Convert.ToInt32(statistic.status);
                
                sqliteDB.connect(databaseFile);
                // The id is drawn before the insert, so a failed insert still uses up a counter
                // value.
                setLastID();
                String it = "insert into statisticV2 Values (" + lastId + ",'" + date + "','" + SqliteDB.formatData(statistic.id_configuration) + "','" +
                statistic.save_history_to_rename + "','" +
                statistic.save_history_to_delete + "','" +
                statistic.save_history_to_copy + "','" +
                statistic.apply_history_to_rename + "','" +
                statistic.apply_history_to_delete + "','" +
                statistic.apply_history_to_copy + "','" +
                status.ToString() + "','" +
                synchronized_date + "','" +
                saved_date + "','" +
                error_date + "')";
                MADebug.WriteLine(debug, it);
                b = sqliteDB.insert(it,1);
                MADebug.WriteLine(debug, "b=" + b);
                sqliteDB.close();
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            return b;
        }

        /// <summary>
        /// Looks up the row by this instance's id_configuration field and returns it only when
        /// exactly one row matches. No match, several matches or a read error give null.
        /// </summary>
        public Statistic getStatistic()
        {
            List<Statistic> l = getStatistics("where id_configuration = '" + SqliteDB.formatData(id_configuration) + "'");
            if (l.Count == 1)
            {
                MADebug.WriteLine(debug, "getStatistic20140101:+" + l[0].apply_history_to_copy);
                return l[0];
            }
            else
            {
                MADebug.WriteLine(debug, "getStatistic20140101:-");
                return null;
            }
        }

        /// <summary>
        /// Each of these three wrappers passes a fixed column name, which updateFieldnameDate
        /// places directly in the SQL text.
        /// </summary>
        public bool updateSynchronizedDate(String id_configuration, DateTime date)
        {
            return updateFieldnameDate(id_configuration, "synchronized_date", date);
        }
        public bool updateSavedDate(String id_configuration, DateTime date)
        {
            return updateFieldnameDate(id_configuration, "saved_date", date);
        }
        public bool updateErrorDate(String id_configuration, DateTime date)
        {
            return updateFieldnameDate(id_configuration,"error_date",date);
        }

        /// <summary>
        /// On the first call for a configuration id in this process, makes sure a row exists.
        /// getStatistic checks by this instance's id_configuration field, and a missing row is
        /// added under the parameter. The id is then recorded in the static _Fields2014Created, so
        /// later calls from any instance skip the check. Finally the chosen column is set on every
        /// row with that configuration id.
        /// </summary>
        private bool updateFieldnameDate(String id_configuration, String fieldname, DateTime date)
        {
            bool b = false;
            try
            {
                if (!_Fields2014Created.ContainsKey(id_configuration))
                {
                    int errorLength = error.Length;
                    Statistic s = getStatistic();
                    // A failed read is no proof that the row is missing: no second row is added.
                    if (error.Length != errorLength) return false;
                    if (s == null)
                    {
                        s = new Statistic();
                        s.id_configuration = id_configuration;
                        s.date = DateTime.Now;
                        add(s);
                    }
                    _Fields2014Created.Add(id_configuration, true);
                    MADebug.WriteLine(debug, this + " Create entry 2014-01-01 for YES :" + id_configuration);
                }

                String d = string.Format("{0:s}", date).Replace('T', ' ');
                sqliteDB.connect(databaseFile);
                MADebug.WriteLine(debug, "update statisticV2 set " + fieldname + " = '" + d + "'  where id_configuration = '" + SqliteDB.formatData(id_configuration) + "'");
                b = sqliteDB.update("update statisticV2 set "+fieldname+" = '" + d + "'  where id_configuration = '" + SqliteDB.formatData(id_configuration) + "'",1);
                MADebug.WriteLine(debug, "b=" + b);
                sqliteDB.close();
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            return b;
        }

        /// <summary>
        /// Uses the same first-call row check as updateFieldnameDate. NOTHING_TODO also zeroes
        /// apply_history_to_copy, so no count is left pending beside that status.
        /// </summary>
        public bool updateFieldStatus(String id_configuration, FSTATUS status)
        {
            bool b = false;
            try
            {
                if (!_Fields2014Created.ContainsKey(id_configuration))
                {
                    int errorLength = error.Length;
                    Statistic s = getStatistic();
                    if (error.Length != errorLength) return false;
                    if (s == null)
                    {
                        s = new Statistic();
                        s.id_configuration = id_configuration;
                        s.date = DateTime.Now;
                        add(s);
                    }
                    _Fields2014Created.Add(id_configuration, true);
                    MADebug.WriteLine(debug, this + " Create entry 2014-01-01 for YES :" + id_configuration);
                }
                int istatus = Convert.ToInt32(status);
                String sql = "update statisticV2 set status = " + istatus.ToString() + " ";
                if ( status == FSTATUS.NOTHING_TODO) sql += ", apply_history_to_copy = 0 ";
                sql += " where id_configuration = '" + SqliteDB.formatData(id_configuration) + "'";
                sqliteDB.connect(databaseFile);
                b = sqliteDB.update(sql,1);
                sqliteDB.close();
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            return b;
        }

        /// <summary>
        /// A zero count is written as status NOTHING_TODO, which also zeroes the count. Any other
        /// value sets apply_history_to_copy and leaves status unchanged, since UNKWNON is passed as
        /// the marker for not touching it.
        /// </summary>
        public bool updateNbModifications(String id_configuration, int value)
        {
            if (value == 0) return updateFieldStatus(id_configuration, FSTATUS.NOTHING_TODO);
            else return updateFieldInt32(id_configuration, "apply_history_to_copy", value, FSTATUS.UNKWNON);
        }

        /// <summary>
        /// Like the overload above, but a non-zero count also sets status unless status is UNKWNON,
        /// and a zero count ignores the status given. Example: value 4 with NOTHING_TODO writes 4
        /// and that status in one update.
        /// </summary>
        public bool updateNbModifications(String id_configuration, int value, FSTATUS status)
        {
            if (value == 0) return updateFieldStatus(id_configuration, FSTATUS.NOTHING_TODO);
            else return updateFieldInt32(id_configuration, "apply_history_to_copy", value, status);
        }

        /// <summary>
        /// Uses the same first-call row check as updateFieldnameDate. The value goes in as a bare
        /// number, and UNKWNON leaves the status column out of the update.
        /// </summary>
        private bool updateFieldInt32(String id_configuration, String field_name,int value, FSTATUS status)
        {
            bool b = false;
            try
            {
                if (!_Fields2014Created.ContainsKey(id_configuration))
                {
                    int errorLength = error.Length;
                    Statistic s = getStatistic();
                    if (error.Length != errorLength) return false;
                    if (s == null)
                    {
                        s = new Statistic();
                        s.id_configuration = id_configuration;
                        s.date = DateTime.Now;
                        add(s);
                    }
                    _Fields2014Created.Add(id_configuration, true);
                    MADebug.WriteLine(debug, this + " Create entry 2014-01-01 for YES :" + id_configuration);
                }
                String sql = "update statisticV2 set "+field_name+" = " + value + "  ";
                if (status != FSTATUS.UNKWNON)
                {
                    int istatus = Convert.ToInt32(status);
                    sql += ",status = " + istatus.ToString() + " ";
                }
                sql += " where id_configuration = '" + SqliteDB.formatData(id_configuration) + "'";
                sqliteDB.connect(databaseFile);
                b = sqliteDB.update(sql,1);
                sqliteDB.close();
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            return b;
        }

        /// <summary>
        /// The constraint is appended as raw SQL, and null deletes every row. The result of execute
        /// is not checked, so true only means nothing threw.
        /// </summary>
        public bool deleteStatistics(String contraint)
        {
            bool b = false;
            if (contraint == null) contraint = "";
            try
            {
                sqliteDB.connect(databaseFile);
                sqliteDB.execute("delete from statisticV2 " + contraint);
                sqliteDB.close();
                b = true;
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            finally
            {
                sqliteDB.close();
            }
            return b;
        }
    }
}
