/*
 * Keeps a per-id SQLite history of file renames, each row holding an id, a date and the source and
 * final file names. Row ids come from a counter in named shared memory, so instances using the
 * same id draw from one sequence; the counter is seeded from the table's highest id by whoever
 * creates it. Each query method opens the database file, runs its statement and closes the file
 * again; failures are appended to error.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Finisar.SQLite;
using System.Text.RegularExpressions;
using ObdeDex;
using ElraRel;
using BravaTec;
using SyvoZa;

namespace EvreZaRename
{
    public class MAHistoRenameDB : MADatabase  
    {
        /// <summary>
        /// Folder holding all the database files, read once when the class is first used.
        /// </summary>
        private static String workDir = OtoCopyContext.getDirectoryDataBase();
        
        private SqliteDB sqliteDB = new SqliteDB();
        /// <summary>
        /// After getLastID it holds the next free id, 1 for an empty table; after setLastID it
        /// holds the id just drawn.
        /// </summary>
        private int lastId = -1;
        private bool debug = false;

        private String shareMemId = "";
        /// <summary>
        /// Shared by all instances in the process and keyed by shared-memory name; a key that is
        /// present means this process has already opened and seeded that counter.
        /// </summary>
        static Hashtable databases = new Hashtable();
        /// <summary>
        /// For id "abc" the file is "historyRename-v3-abc.db" and the counter key is
        /// "idx.historyRename-v3-abc"; the table is created when the file does not yet exist.
        /// </summary>
        public MAHistoRenameDB(String id) : base(workDir, "historyRename-v3-" + id + ".db")
        {

            // Est-ce la première fois ?
            if (!isCreated())
                buildDB();

            // Calcul de l'ID
            shareMemId = "idx.historyRename-v3-" + id;
            if (!databases.Contains(shareMemId))
            {
                SharedMemory<IndexDB> sharedMemory = new SharedMemory<IndexDB>(shareMemId);
                // Example: with ids up to 41 in the table, getLastID gives 42, the counter is
                // seeded with 42, and the first setLastID hands out 43.
                getLastID();
                databases[shareMemId] = sharedMemory;
                // Seul le processus qui crée le compteur l'initialise : un autre processus peut
                // avoir tiré des ID qui ne sont pas encore enregistrés
                if (sharedMemory.isNew())
                {
                    IndexDB val = new IndexDB();
                    val.value = lastId;
                    sharedMemory.Data = val;
                }



            }
          

        }



        /// <summary>
        /// The primary key spans id, date and source file name, so the same id may repeat with a
        /// different date or source.
        /// </summary>
        private bool buildDB()
        {
            bool result = false;
            try
            {
                sqliteDB.connect(databaseFile);
                result = sqliteDB.execute("CREATE TABLE historyRename (id INTEGER , date DateTime NOT NULL ,source_filename text DEFAULT '',final_filename text DEFAULT '',PRIMARY KEY (id,date,source_filename))", 1);
                sqliteDB.close();
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine(this+":"+e.Message);
            }

            return result;
        }

        /// <summary>
        /// Draws the next id. The lock keeps two processes from reading the same counter value, and
        /// the new value is written back before unlocking. Each call opens and disposes its own
        /// handle on the shared memory.
        /// </summary>
        private void setLastID() {
            SharedMemory<IndexDB> sharedMemory = new SharedMemory<IndexDB>(shareMemId);
            sharedMemory.Lock();
            IndexDB val = sharedMemory.Data;
            val.value = val.value + 1;
            lastId = val.value;
            sharedMemory.Data = val;

            sharedMemory.Unlock(); 
            sharedMemory.Dispose();


      
        }

        private void getLastID()
        {
            SqliteSelect sqliteSelect = null;
            try
            {
                lastId = 1;
                bool x = sqliteDB.connect(databaseFile);
                // max(id) yields one row, which is NULL when the table is empty and then leaves
                // lastId at 1.
                sqliteSelect = sqliteDB.select("select max(id) from historyRename");
                SQLiteDataReader reader = sqliteSelect.reader;
                while (reader.Read())
                {
                    // Cela peut être null !! ON NE PEUT LIRE QU'UNE SEULE FOIS un enregistrement !!
                    if (reader.IsDBNull(0))
                    {

                    }
                    else
                    {
                        MADebug.WriteLine(debug,"TRY TO CONVERT ");
                        lastId = Convert.ToInt32(reader["max(id)"]);
                        lastId++;
                    }

                }
                sqliteDB.close();
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine(this + ":" + e.Message);
            }
            finally
            {
                if (sqliteSelect != null)
                    sqliteSelect.Close();
                sqliteDB.close();
            }
            Debug.WriteLine("lastID=" + lastId);

        }

        /// <summary>
        /// The constraint is appended verbatim after a space, e.g. "where id &gt; 10"; null or
        /// empty returns every row. File names are decoded with unFormatData to undo formatData
        /// from the insert. On an error the rows read so far are returned.
        /// </summary>
        public List<MAHistoRename> getHistoriesRename(String constraint)
        {
            if (constraint == null || constraint.CompareTo("") == 0) constraint = ""; else constraint = " " + constraint;


            List<MAHistoRename> list = new List<MAHistoRename>();
            SqliteSelect sqliteSelect = null;
            try
            {
                bool x = sqliteDB.connect(databaseFile);
                sqliteSelect = sqliteDB.select("select * from historyRename " + constraint);
                MADebug.WriteLine(debug, sqliteSelect);
                SQLiteDataReader reader = sqliteSelect.reader;
                MADebug.WriteLine(debug, "select * from historyRename " + constraint);
                while (reader.Read())
                {
                    MAHistoRename history = new MAHistoRename();
                    history.date = (DateTime)reader["date"];
                    history.source_filename = SqliteDB.unFormatData((String)reader["source_filename"]);
                    history.final_filename = SqliteDB.unFormatData((String)reader["final_filename"]);
                    history.id = Convert.ToInt32(reader["id"]);
                    list.Add(history);
                }
                sqliteDB.close();
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine(this + ":" + e.Message);
            }
            finally
            {
                if (sqliteSelect != null)
                    sqliteSelect.Close();
                sqliteDB.close();
            }
            return list;
        }


        /// <summary>
        /// Inserts records in transactions of 500 statements, each batch on its own connection:
        /// 1200 records go in as 500, 500 and 200. Each record draws a fresh id from the shared
        /// counter. The result is that of the last batch, and an empty list returns true without
        /// touching the file.
        /// </summary>
        public bool add(List<MAHistoRename> listHistoriesRename)
        {
            bool result = false;
            try
            {
                int count = 0;
                MADebug.WriteLine(debug, "add");

                if (listHistoriesRename.Count == 0) return true;

                String requete = "";
                Regex removeComma = new Regex(",$");
                String begin = "insert into historyRename (id,date,source_filename,final_filename) Values ";
                foreach (MAHistoRename history in listHistoriesRename)
                {
                    if (count == 0)
                    {
                        // count is zero at the start and after each committed batch, so the script
                        // restarts with a new transaction.
                        requete = "BEGIN TRANSACTION;\n";
                    }
                    count++;
                    setLastID();
                    // The sortable format with T replaced gives "yyyy-MM-dd HH:mm:ss", the text
                    // stored in the date column.
                    String d = String.Format("{0:s}", history.date).Replace('T', ' ');
                    requete += begin +
                            "(" + lastId + ",'" + d + "','" + SqliteDB.formatData(history.source_filename) + "','" + SqliteDB.formatData(history.final_filename) + "');\n";
                    MADebug.WriteLine(debug, requete);
                    if (count == 500)
                    {
                        requete = removeComma.Replace(requete, "");
                        requete += "COMMIT;\n";
                        sqliteDB.connect(databaseFile);
                        result = sqliteDB.insert(requete, count);
                        sqliteDB.close();
                        count = 0;
                    }

                }

                if (count != 0)
                {
                    requete = removeComma.Replace(requete, "");
                    requete += "COMMIT;\n";
                    sqliteDB.connect(databaseFile);
                    result = sqliteDB.insert(requete, count);
                    sqliteDB.close();
                }
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine(this + ":" + e.Message);
            }
            return result;
        }

        /// <summary>
        /// Draws an id from the shared counter and inserts one row, returning the insert's result.
        /// </summary>
        public bool add(MAHistoRename history)
        {
            bool result = false;
            try
            {
                setLastID();
                String d = String.Format("{0:s}", history.date).Replace('T', ' ');
                sqliteDB.connect(databaseFile);
                String requete = "insert into historyRename (id,date,source_filename,final_filename) Values (" +
                    lastId + ",'" + d + "','" + SqliteDB.formatData(history.source_filename) 
                    + "','" + SqliteDB.formatData(history.final_filename) + "')";
                MADebug.WriteLine(debug, requete);
                result = sqliteDB.insert(requete, 1);
                lastId++;
                sqliteDB.close();
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine(this + ":" + e.Message);
            }
            return result;
        }

     

        /// <summary>
        /// Appends the constraint verbatim, so null deletes every row; returns true whenever no
        /// exception occurs, whatever the number of rows removed.
        /// </summary>
        public bool deleteHistoriesRename(String constraint)
        {
            bool result = false;
            if (constraint == null) constraint = "";
            try
            {
                sqliteDB.connect(databaseFile);
                sqliteDB.delete("delete from historyRename " + constraint,1);
                sqliteDB.close();
                result = true;
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine(this + ":" + e.Message);
            }
            finally
            {
                sqliteDB.close();
            }

            return result;
        }

        /// <summary>
        /// Runs SQLite VACUUM, which rewrites the file to reclaim the space left by deleted rows.
        /// </summary>
        public bool vacuum()
        {
            bool result = false;
            try
            {
                sqliteDB.connect(databaseFile);
                sqliteDB.execute("VACUUM");
                sqliteDB.close();
                result = true;
            }
            catch (Exception e)
            {
                error += e.Message;
                Debug.WriteLine(this + ":" + e.Message);
            }
            finally
            {
                sqliteDB.close();
            }


            return result;
        }

    }
}
