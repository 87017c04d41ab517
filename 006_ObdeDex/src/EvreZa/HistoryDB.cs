/*
 * Stores file history rows in a SQLite table named history, one database file per id, and numbers
 * them from a counter held in named shared memory, so that every instance and process opened on
 * the same id draws from one sequence. The constructor creates the table for a new file and, the
 * first time an id is opened in the process, seeds the counter from max(id). Both add methods
 * advance the counter under its lock before each row they store. The query and update methods each
 * open the connection, run their SQL and close it, and on an exception append the message to error
 * and return their default result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using Finisar.SQLite;
using ElraRel;
using ObdeDex;
using SyvoZa;

namespace EvreZa
{
    public class HistoryDB : MADatabase
    {
        /// <summary>
        /// Gates the MADebug.WriteLine traces in getLastID, getHistories and setActions; the
        /// Debug.WriteLine calls run regardless of it.
        /// </summary>
        private bool       debug      = false; 
        private SqliteDB sqliteDB = new SqliteDB();
        /// <summary>
        /// Id used by the next insert: getLastID sets it to max(id)+1, or 1 for an empty table, and
        /// setLastID sets it to the counter's newly advanced value. It stays -1 in an instance
        /// whose id was already set up in this process, until that instance's first add.
        /// </summary>
        private int lastId = -1;
        private static String workDir = OtoCopyContext.getDirectoryDataBase();
        /// <summary>
        /// Static, so shared by every instance in the process: it holds one SharedMemory handle per
        /// shareMemId, and the presence of a key tells later constructors that the counter for that
        /// id is already set up.
        /// </summary>
        private static Hashtable databases = new Hashtable();
        private string shareMemId = "";

        /// <summary>
        /// Opens the file history-v3-&lt;id&gt;.db in workDir, and the same id also names the
        /// shared-memory counter, so instances built with equal ids share both the table and the
        /// sequence.
        /// </summary>
        public HistoryDB(string id): base(HistoryDB.workDir, "history-v3-" +id+ ".db")
        {
            
            this.shareMemId = "idx.history-v3-" + id; 
            if (! isCreated())
                this.buildDB(); 

            // The counter is seeded only by the process that creates it. Later instances, and
            // other processes, reuse the value that is already in shared memory: it may be past
            // the table, with ids drawn but not yet stored.
            if (!databases.Contains(this.shareMemId))
            {
                Debug.WriteLine("CREATE SHARE "+this.shareMemId);
                SharedMemory<IndexDB> index = new SharedMemory<IndexDB>(this.shareMemId);
                // getLastID reads the table, so it runs after buildDB; its result is used below
                // only when the segment is new.
                this.getLastID();
                databases[this.shareMemId] = index;
                if (index.isNew())
                {
                    IndexDB indexDB = new IndexDB ();
                    indexDB.value = this.lastId; 
                    index.Data    = indexDB;
                }
            }            
        }

        /// <summary>
        /// Creates the history table. The primary key is the triple (id, date, filename), so the
        /// table accepts two rows with one id when their dates or filenames differ. Returns what
        /// sqliteDB.execute reports, or false after an exception.
        /// </summary>
        private bool buildDB()
        {
            bool result = false;
            try
            {
                sqliteDB.connect(this.databaseFile);
                result = sqliteDB.execute("CREATE TABLE history (id INTEGER , date DateTime NOT NULL ,filename text DEFAULT '',oldfilename text DEFAULT '',changetype text DEFAULT '',id_configuration char(40) DEFAULT '',filetype int DEFAULT 0,action varchar(10),user varchar(40),size long DEFAULT 0,PRIMARY KEY (id,date,filename))", 1);
                sqliteDB.close();
            }
            catch (Exception e)
            {
                this.error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            return result;
        }

        
        /// <summary>
        /// Draws the next id: while holding the segment's lock it adds one to the shared value,
        /// copies it into lastId and writes it back through Data, so callers that take the lock in
        /// turn get consecutive values. Example: a shared value of 42 becomes 43, and lastId is 43.
        /// A fresh SharedMemory handle is opened and disposed on each call.
        /// </summary>
        private void setLastID()
        {
            
            SharedMemory<IndexDB> index = new SharedMemory<IndexDB>(this.shareMemId);
            index.Lock();
            IndexDB indexDB = index.Data; 
            indexDB.value  += 1; 
            this.lastId     = indexDB.value; 
            index.Data      = indexDB;
            index.Unlock();
            index.Dispose();
        }

        /// <summary>
        /// Sets lastId to one past the largest id in the table, so a max(id) of 41 gives 42. An
        /// empty table, or a failure before the value is read, leaves 1.
        /// </summary>
        private void getLastID()
        {
            SqliteSelect selectCommand = null;
            try
            {
                this.lastId = 1;
                bool result = sqliteDB.connect(this.databaseFile);
                selectCommand = sqliteDB.select("select max(id) from history");
                SQLiteDataReader reader = selectCommand.reader;
                while (reader.Read())
                {
                    
                    // max over no rows yields a single NULL row, which is why the 1 set above
                    // survives for an empty table.
                    if (!reader.IsDBNull(0))
                    {
                        MADebug.WriteLine(debug, "TRY TO CONVERT ");
                        // The unaliased result column is named after its expression text, max(id).
                        this.lastId = Convert.ToInt32(reader["max(id)"]);
                        this.lastId++;
                    }

                }
                sqliteDB.close();

            }
            catch (Exception e)
            {

                this.error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            finally {
                if (selectCommand != null) selectCommand.Close();
                sqliteDB.close();
            }
            Debug.WriteLine("lastID="+this.lastId);
        }

  
        /** return the list of history
         **/
        public List<History> getHistories(String constraint)
        {
            // constraint is raw SQL appended after a space, such as a where or order by clause;
            // null or empty selects every row. Rows are added to the list one by one, so an
            // exception part way through returns the rows read so far, with the message appended
            // to error.
            if (constraint == null || constraint.CompareTo("")==0) constraint = ""; else constraint = " "+constraint;
            List<History> list =  new List<History>();
            SqliteSelect selectCommand = null;
            try
            {
                bool result = sqliteDB.connect(this.databaseFile);
                selectCommand = sqliteDB.select("select * from history"+constraint);
                SQLiteDataReader reader = selectCommand.reader;
                MADebug.WriteLine(debug,"select * from history" + constraint);
                
                while (reader.Read())
                {
                    
                    History history = new History();
                    history.date = (DateTime) reader["date"];
                    // filename and oldfilename go back through unFormatData, the counterpart of
                    // the formatData applied in add; the other text columns are cast as read.
                    history.filename = SqliteDB.unFormatData((String) reader["filename"]);
                    history.oldfilename = SqliteDB.unFormatData((String) reader["oldfilename"]);
                    history.changetype = (String) reader["changetype"];
                    history.id_configuration = (String) reader["id_configuration"];
                    // filetype was written as the number of the FTYPE value, so it is converted to
                    // int and cast back.
                    history.ffiletype = (FTYPE) Convert.ToInt32(reader["filetype"]);
                    history.action = (String) reader["action"];
                    history.user = (String) reader["user"];
                    history.id = Convert.ToInt32(reader["id"]);
                    history.size = Convert.ToInt64(reader["size"]);
                    list.Add(history);
                }
                sqliteDB.close();
            }
            catch (Exception e)
            {
                this.error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            finally
            {
                if (selectCommand !=null) selectCommand.Close();
                sqliteDB.close();
            }

            return list;
        }

        /** 
         *  actions is a Hashtable where the key is the id (the value of id field) and the value is 
         *  the action to be set
         **/
        public bool setActions(Hashtable actions)
        {
            // Groups the ids by action value, so each distinct action costs one UPDATE: {1:"copy",
            // 2:"skip", 3:"copy"} gives one statement for ids 1,3 and one for id 2. result stays
            // true unless an update reports false, and a failing update does not stop the ones
            // after it.
            bool result = true;
            try
            {
                // An empty Hashtable returns true without opening the database.
                if (actions.Keys.Count == 0) return true;
                // Building dictionary by action
                Hashtable setActionForId = new Hashtable();
                // The foreach casts each key to int, so the keys must be boxed ints.
                foreach (int id in actions.Keys)
                {
                    string action = (string) actions[id];
                    if (!setActionForId.Contains(action))
                    {
                        setActionForId[action] = new List<int>();
                    }
                    List<int> idForAction = (List<int>) setActionForId[action];
                    idForAction.Add(id);
                }
                // For each action we can update sql
                // One SQL by action
                sqliteDB.connect(this.databaseFile);
                foreach( string action in setActionForId.Keys)
                {
                    List<int> idForAction = (List<int>)setActionForId[action];
                    // Single quotes in the action are doubled to stay inside the SQL literal, so
                    // it's becomes 'it''s'; the ids are joined as a comma list, as in where id IN
                    // (1,3).
                    string sql = "update history set action = '" + (action ?? "").Replace("'", "''") + "' where id IN (" + String.Join(",", idForAction) + ");";
                    // The size of this action's id list is passed along with its statement.
                    bool local_result = sqliteDB.update(sql, idForAction.Count,false);
                    MADebug.WriteLine(debug, "DO:"+sql);
                    if (!local_result) result = false;
                }

                sqliteDB.close();
                return result;
            }
            catch (Exception e)
            {
                this.error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            MADebug.WriteLine(debug,"setActions="+result);
            return result;
        }

        /** 
         * Set action  for the id
         * */
        public bool setAction(int id,String action)
        {
            bool result = false;
            try
            {
                sqliteDB.connect(this.databaseFile);
                // Updates every row carrying this id; quotes in action are doubled as in
                // setActions.
                result = sqliteDB.update("update history set action = '" + (action ?? "").Replace("'", "''") + "' where id = " +id,1);
                sqliteDB.close();
            }
            catch (Exception e)
            {
                this.error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }

            return result;
        }

        /// <summary>
        /// Inserts the rows in transactions of up to 500 INSERT statements, each row taking its own
        /// id from the shared counter. Returns the result of the last batch sent, true for an empty
        /// list, or false after an exception.
        /// </summary>
        public bool add(List<History> listHistory)
        {
            bool result = false;
            // The counter advances once here and again after each row: with a shared value of 42
            // and three rows, the rows get 43, 44 and 45, and the counter is left at 46.
            this.setLastID();
            try
            {
                String sql   = "insert into history (id,date,filename,oldfilename,changetype,id_configuration,filetype,action,user,size) Values ";
                int count    = 0;  
                String insert = "";
                if (listHistory.Count == 0) return true;
                insert = "";
                // Regex pour supprimer la derniere virgule
                Regex virguleExpr = new Regex(",$");
                foreach (History history in listHistory)
                {
                    // count is 0 on the first row and right after a batch has been sent, so this
                    // restarts the text and drops the statements already executed.
                    if (count == 0) 
                    {
                       insert  = "BEGIN TRANSACTION;\n";
                    }
                    count ++;
                    // The date must be formatted
                    string formatDate = String.Format("{0:s}", history.date).Replace('T', ' ');
                    int typei = Convert.ToInt32(history.ffiletype);
                    // One complete INSERT per row, each ending in a semicolon and newline; text
                    // values go through formatData inside single quotes, filetype goes in as its
                    // number in quotes, and size goes in unquoted.
                    insert += sql +
                          "(" + this.lastId +
                          ",'" + formatDate + "'" +
                          ",'" + SqliteDB.formatData(history.filename)     + "'" +
                          ",'" + SqliteDB.formatData(history.oldfilename)  + "'" +
                          ",'" + SqliteDB.formatData(history.changetype)   + "'" +
                          ",'" + SqliteDB.formatData(history.id_configuration)   + "'" +
                          ",'" + SqliteDB.formatData(typei.ToString()) + "'" +
                          ",'" + SqliteDB.formatData(history.action)       + "'" +
                          ",'" + SqliteDB.formatData(history.user)         + "'" +
                          "," + history.size + ");\n";
                    this.setLastID();
                    // Sends a full batch, so 1200 rows are stored as 500, 500 and 200 rows, each
                    // inside its own BEGIN TRANSACTION and COMMIT.
                    if (count == 500)
                    {
                        // removing last comma
                        insert = virguleExpr.Replace(insert, "");
                        insert = insert + "COMMIT;\n";
                        sqliteDB.connect(this.databaseFile);
                        // count tells sqliteDB.insert how many rows this batch holds.
                        result = sqliteDB.insert(insert, count);
                        sqliteDB.close();
                        count   = 0;
                    }
                }
                
                // last one
                if (count != 0)
                {
                    // removing last comma
                    insert = virguleExpr.Replace(insert, "");
                    // count is 0 here when the list size is a multiple of 500, and then no empty
                    // transaction is sent.
                    insert = insert + "COMMIT;\n";
                    sqliteDB.connect(this.databaseFile);
                    result = sqliteDB.insert(insert, count);
                    sqliteDB.close();
                }

            }
            catch (Exception e)
            {
                this.error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }

            return result;
        }

        /// <summary>
        /// Single-row form of add: it draws an id first, then inserts with the same formatting as
        /// the batch version, outside any explicit transaction.
        /// </summary>
        public bool add(History history)
        {
            bool result = false;
            this.setLastID(); 
            try
            {
                // insert holds the date in yyyy-MM-dd HH:mm:ss form, not SQL.
                String insert = string.Format("{0:s}", history.date).Replace('T', ' ');
                sqliteDB.connect(this.databaseFile);
                int typei = Convert.ToInt32(history.ffiletype);
                result = sqliteDB.insert("insert into history (id,date,filename,oldfilename,changetype,id_configuration,filetype,action,user,size) Values ("+
                     this.lastId +
                     ",'" + insert + "'" +
                     ",'" + SqliteDB.formatData(history.filename)     + "'" +
                     ",'" + SqliteDB.formatData(history.oldfilename)  + "'" +
                     ",'" + SqliteDB.formatData(history.changetype)   + "'" +
                     ",'" + SqliteDB.formatData(history.id_configuration)   + "'" +
                     ",'" + SqliteDB.formatData(typei.ToString()) + "'" +
                     ",'" + SqliteDB.formatData(history.action)       + "'" +
                     ",'" + SqliteDB.formatData(history.user)         + "'" +
                     "," + history.size + ")",1);
                sqliteDB.close();
            }
            catch (Exception e)
            {
                this.error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }

            return result; 
        }

        public bool deleteHistories(String request)
        {
            // The one-argument form passes 1 as count.
            return deleteHistories(request, 1); 
        }

        public bool deleteHistories(String request,int count)
        {
            bool result = false;
            // request is appended after "delete from history ", so a where clause limits the rows;
            // null or empty leaves no clause, and every row is deleted.
            if (request == null) request = ""; 
            try
            {

                sqliteDB.connect(this.databaseFile);
                result = sqliteDB.delete("delete from history "+request, count);
                sqliteDB.close();
            }
            catch (Exception e)
            {

                this.error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            finally
            {
                sqliteDB.close();
            }

            return result;
        }

        public bool vacuum()
        {
            bool result = false;
            try
            {

                sqliteDB.connect(databaseFile);
                // VACUUM changes no row, so success is a count of 0.
                result = sqliteDB.execute("VACUUM", 0);
                sqliteDB.close();
            }
            catch (Exception e)
            {

                this.error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            finally
            {
                sqliteDB.close();
            }

            return result;
        }

        /** 
         * count the number of history that match the constraint
         * */
        public int selectCount(String constraint)
        {
            // initilization
            if (constraint == null || constraint.CompareTo("")==0) constraint = ""; else constraint = " "+constraint;
            // Counts the matching rows whose filename is not NULL, duplicates included, unlike
            // getNbHistory. constraint is used as in getHistories. The result stays 0 when no row
            // is read or an exception occurs.
            int result = 0;
            SqliteSelect selectCommand = null;
            try
            {
                bool rs          = sqliteDB.connect(this.databaseFile);
                selectCommand = sqliteDB.select("select count(filename) from history"+constraint);
                SQLiteDataReader reader = selectCommand.reader;
                Debug.WriteLine("select filename from history" + constraint);
                if (reader.Read())
                {
                    // Read by the expression's own column name, count(filename).
                    result   = Convert.ToInt32(reader["count(filename)"]);
                }
                sqliteDB.close();
            }
            catch (Exception e)
            {
                this.error += e.Message;
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            finally {
                if (selectCommand != null) selectCommand.Close();
                sqliteDB.close(); 
            }
            return result;


        }


        /** Return the number of history that match the constraint
         **/
        public int getNbHistory(String constraint)
        {
            // Counts distinct filenames after unFormatData, with a Hashtable used as a set: rows
            // a, a, b give 2 where selectCount gives 3. The result is -1 after an exception, which
            // keeps it apart from an empty result of 0.
            if (constraint == null || constraint.CompareTo("") == 0) constraint = ""; else constraint = " " + constraint;
            int result = -1;
            SqliteSelect selectCommand = null;
            try
            {
                Hashtable files = new Hashtable();
                bool rs = sqliteDB.connect(this.databaseFile);
                selectCommand = sqliteDB.select("select filename from history" + constraint);
                SQLiteDataReader reader = selectCommand.reader;
                Debug.WriteLine("select filename from history" + constraint);
                while(reader.Read())
                {
                    String filename = SqliteDB.unFormatData((String)reader["filename"]);
                    if (! files.ContainsKey(filename))  files.Add(filename,1);
                }
                sqliteDB.close();
                result =files.Keys.Count;
            }
            catch (Exception e)
            {
                this.error += e.Message;
                Debug.WriteLine("===========================================================");
                Debug.WriteLine(this.ToString() + ":" + e.Message);
            }
            finally
            {
                if (selectCommand != null) selectCommand.Close();
                sqliteDB.close();
            }
            return result;


        }



    }

}
