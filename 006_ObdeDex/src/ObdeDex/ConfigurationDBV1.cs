/*
 * Stores backup configurations in a SQLite table named configuration and keeps an in-memory
 * Hashtable of them keyed by id. The constructor creates the table the first time the database
 * file is missing. Every public operation opens the connection, runs one statement and closes it
 * again. The setConfiguration and delConfiguration methods change the cache only when the database
 * call reports success. getConfigurations rebuilds the cache from the table. The lookup methods
 * either trust the cache or force that reload first.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using SyvoZa;
using Finisar.SQLite;

namespace ObdeDex
{
    /// <summary>
    /// Database location and the created-or-not check come from the MADatabase base class; this
    /// class adds the configuration schema and its cache.
    /// </summary>
    public class ConfigurationDBV1 : MADatabase
    {
        private SqliteDB sqliteDB = new SqliteDB();
        /// <summary>
        /// Cache from id string to ConfigurationV1. getConfigurations replaces it with a new table,
        /// and callers that received the Hashtable share this same object until the next reload.
        /// </summary>
        private Hashtable configurations = new Hashtable();
        /// <summary>
        /// Static because an instance field cannot be used in the arguments of the base constructor
        /// call; it resolves to the user's local application data folder plus an ObdeDex subfolder.
        /// </summary>
        private static string workDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ObdeDex\\";

        public ConfigurationDBV1()
            : base(workDir, "configuration.db")
        {
            // The table is built only when the base class reports that the database does not exist
            // yet, so an existing file keeps its rows.
            if (!base.isCreated())
            {
                buildDB();
            }
            else {
                Debug.WriteLine(" Database has not been re-built"); 
            }
        }
        /// <summary>
        /// Returns a random non-negative integer as text, for example 123456 becomes "123456",
        /// retrying until it is not a key in the cache; only ids currently loaded in the cache are
        /// checked.
        /// </summary>
        public string newConfigurationId()
        {
            Random r = new Random();
            while (true)
            {
                string id = r.Next().ToString();
                if (!configurations.ContainsKey(id)) return id;
            }
        }

        /// <summary>
        /// build an empty database
        /// </summary>
        /// <returns></returns>
        private bool buildDB()
        {
            // Stays false if connecting or executing throws; the exception text is appended to the
            // inherited error string instead.
            bool ret = false;
            try
            {
                sqliteDB.connect(databaseFile);
                // Column order here fixes the positional order used by the insert in
                // setConfiguration: id, name, folder_to_save, folder_to_copy, extensions_to_save,
                // extensions_to_ignore, volume_name, max_size, status, recursif.
                ret = sqliteDB.execute("CREATE TABLE configuration (id char(40) NOT NULL DEFAULT '', name text DEFAULT '',folder_to_save text DEFAULT '',folder_to_copy text DEFAULT '',extensions_to_save text DEFAULT '',extensions_to_ignore  text DEFAULT '',volume_name text DEFAULT '',max_size int DEFAULT 0,status int DEFAULT 0,recursif int DEFAULT 1,PRIMARY KEY (id))",1);

                sqliteDB.close();
            }
            catch (Exception ex) { error += ex.Message; Debug.WriteLine(this.ToString() + ":" + ex.Message); }
            return ret;
        }
        /// <summary>
        /// remove one configuration
        /// </summary>
        /// <param name="interface_conf"></param>
        /// <returns></returns>
        public bool delConfiguration(ConfigurationV1 interface_conf)
        {
            bool ret = false;
            try
            {
                sqliteDB.connect(databaseFile);
                // The row is matched on the id of the given object; the other fields of the object
                // play no part.
                ret = sqliteDB.delete("delete from configuration  where id = '" + SqliteDB.formatData(interface_conf.id) + "'",1);
                // The cache entry is dropped only when the delete call reports success, keeping
                // cache and table in step.
                if (ret) {
                    configurations.Remove(interface_conf.id); 
                }
                
                sqliteDB.close();
            }
            catch (Exception ex) { error += ex.Message; Debug.WriteLine(this.ToString() + ":" + ex.Message); }
            return ret;
        }

        /// <summary>
        /// set  or update a given configuration
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public bool setConfiguration(ConfigurationV1 configuration)
        {
            bool ret = false;
            try
            {
                sqliteDB.connect(databaseFile);
                // An empty id marks a configuration that was never saved, which is inserted; any
                // other id is updated in place. A null id throws here, lands in the catch and
                // yields false.
                if (configuration.id.CompareTo("") == 0)
                {
                    // The generated id is written into the caller's object before the insert, so
                    // the caller sees the new id.
                    configuration.id = newConfigurationId(); 
                    // Values are positional and must follow the column order of the CREATE TABLE
                    // statement; max_size is sent as a quoted string while status and recursif go
                    // in as bare numbers.
                    ret = sqliteDB.insert("insert into configuration Values ('"
                             + SqliteDB.formatData(configuration.id) + "','"
                             + SqliteDB.formatData(configuration.name) + "','"
                             + SqliteDB.formatData(configuration.folder_to_save) + "','"
                             + SqliteDB.formatData(configuration.folder_to_copy) + "','"
                             + SqliteDB.formatData(configuration.extensions_to_save) + "','"
                             + SqliteDB.formatData(configuration.extensions_to_ignore) + "','"
                             + SqliteDB.formatData(configuration.volume_name) + "','"
                             + SqliteDB.formatData(configuration.max_size.ToString()) + "',"
                             + configuration.status + ","
                             + configuration.recursif + ")",1);
                }
                else
                {
                    // The where clause uses the existing id, so an id with no matching row changes
                    // nothing in the table.
                    ret = sqliteDB.update("update configuration set name = '" + SqliteDB.formatData(configuration.name)
                         + "',folder_to_save = '" + SqliteDB.formatData(configuration.folder_to_save)
                         + "',folder_to_copy = '" + SqliteDB.formatData(configuration.folder_to_copy)
                         + "',extensions_to_save = '" + SqliteDB.formatData(configuration.extensions_to_save)
                         + "',extensions_to_ignore = '" + SqliteDB.formatData(configuration.extensions_to_ignore)
                         + "',volume_name = '" + SqliteDB.formatData(configuration.volume_name)
                         + "',max_size = '" + SqliteDB.formatData(configuration.max_size.ToString())
                         + "',status = " + configuration.status
                         + ",recursif = " + configuration.recursif
                         + " where id = '" + SqliteDB.formatData(configuration.id)
                         + "'",1);

                }
                if (ret)
                {
                    // Hashtable.Add throws on an existing key, so any older entry is removed
                    // before the saved object is stored.
                    if (configurations.ContainsKey(configuration.id))
                        configurations.Remove(configuration.id);
                    configurations.Add(configuration.id, configuration);
                }
                sqliteDB.close();
            }
            catch (Exception ex) { error += ex.Message; Debug.WriteLine(this.ToString() + ":" + ex.Message); }
            return ret;
        }
        /// <summary>
        /// get configuration from the cache
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ConfigurationV1 getConfigurationFromCache(string id)
        {
            // A cache hit answers without touching the database; a miss triggers one full reload
            // before giving up with null.
            if (configurations.ContainsKey(id))
                return (ConfigurationV1)configurations[id];
            getConfigurations();
            if (configurations.ContainsKey(id))
                return (ConfigurationV1)configurations[id];
            return null;
        }

        /// <summary>
        /// get a given configuration interface from the database
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ConfigurationV1 getConfiguration(string id)
        {
            // Unlike getConfigurationFromCache, this always reloads the whole table first, so it
            // reflects rows written by other processes.
            getConfigurations();
            if (configurations.ContainsKey(id))
                return (ConfigurationV1)configurations[id];
            return null;
        }
        /// <summary>
        /// get configuration (from the database)  sorted by name
        /// </summary>
        /// <returns></returns>
        public List<ConfigurationV1> getListConfigurations()
        {
            List<ConfigurationV1> configs = new List<ConfigurationV1>();
            // The list receives rows in the order of the query, sorted by name.
            getConfigurations(configs);
            return configs;
        }
        /// <summary>
        /// get configuration (from the database)  sorted by name
        /// </summary>
        /// <returns></returns>
        public Hashtable getConfigurations()
        {
            // A Hashtable keeps no order, so the name sorting of the query survives only in the
            // list overload.
            return getConfigurations(null);
        }
        private Hashtable getConfigurations(List<ConfigurationV1> list)
        {
            SqliteSelect reader = null;
            
            try
            {
                // The cache is replaced before the query runs, so if the read fails part way the
                // cache holds only the rows read so far.
                configurations = new Hashtable();
                sqliteDB.connect(databaseFile);
                reader = sqliteDB.select("select * from configuration order by name");
               
                while (reader.reader.Read())
                {
                    ConfigurationV1 configuration = new ConfigurationV1();
                    configuration.id = SqliteDB.unFormatData((String)reader.reader["id"]);
                    configuration.name = SqliteDB.unFormatData((String)reader.reader["name"]);
                    configuration.folder_to_copy = SqliteDB.unFormatData((String)reader.reader["folder_to_copy"]);

                  
                    configuration.folder_to_save = SqliteDB.unFormatData((String)reader.reader["folder_to_save"]);
                    configuration.extensions_to_save = SqliteDB.unFormatData((String)reader.reader["extensions_to_save"]);
                    configuration.extensions_to_ignore = SqliteDB.unFormatData((String)reader.reader["extensions_to_ignore"]);
                    configuration.volume_name = SqliteDB.unFormatData((String)reader.reader["volume_name"]);
                    // Convert.ToInt32 accepts whatever numeric or text form the column value comes
                    // back in, since max_size is inserted as a quoted string.
                    configuration.max_size = (Int32)Convert.ToInt32(reader.reader["max_size"]);
                    configuration.status = (Int32)Convert.ToInt32(reader.reader["status"]);
                    configuration.recursif = (Int32)Convert.ToInt32(reader.reader["recursif"]);
                    

                    // Removing before Add avoids the ArgumentException Add raises on a repeated
                    // key; the list still receives every row.
                    if (configurations.ContainsKey(configuration.id))
                        configurations.Remove(configuration.id);
                    if (list != null)
                        list.Add(configuration);
                    configurations.Add(configuration.id, configuration);
                }
                sqliteDB.close();
            }
            catch (Exception ex) { error += ex.Message; Debug.WriteLine(this.ToString() + ":" + ex.Message); }
            finally {
                // The finally block releases the reader and connection on both the success and the
                // failure path.
                if (reader != null) reader.Close();
                sqliteDB.close();
            }

            
            // The field itself is returned, not a copy.
            return configurations;
        }
    }
}
