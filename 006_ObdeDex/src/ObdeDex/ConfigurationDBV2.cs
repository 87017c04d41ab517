/*
 * Keeps configuration records in a SQLite table named configuration and mirrors them in an
 * in-memory Hashtable keyed by id. The constructor creates the table when the base class reports
 * that the database is not yet created. Each public operation connects to databaseFile, runs one
 * SQL statement and closes the connection. On success it updates the cache; any exception is
 * appended to error, written to debug output and leaves the result false. Reads rebuild the cache
 * from the whole table. Two small serializable classes at the end carry an id and action strings,
 * and each can copy itself with Clone.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Management;
using Finisar.SQLite;
using SyvoZa;
using ElraRel;

namespace ObdeDex
{
	public class ConfigurationDBV2 : MADatabase
	{
		/// <summary>
		/// A single SqliteDB helper shared by all methods; each method opens it on databaseFile and
		/// closes it before returning.
		/// </summary>
		SqliteDB sqliteDB = new SqliteDB();
		/// <summary>
		/// Cache from configuration id string to ConfigurationV2. getConfigurations replaces this
		/// object with a new Hashtable, so a table returned by an earlier call is no longer updated
		/// by later saves or deletes.
		/// </summary>
		Hashtable configurations = new Hashtable();

		/// <summary>
		/// Static, so every instance built after a changeWorkspace call passes the new directory to
		/// the base constructor.
		/// </summary>
		private static string workDir = OtoCopyContext.getDirectoryDataBase();

		public ConfigurationDBV2()
			: base(workDir, "configurationv2.db")
		{
			// The result of buildDB is ignored here; a failure only shows up in error.
			if (!isCreated())
			{
				buildDB();
			}
		}


		/// <summary>
		/// change work space
		/// </summary>
		/// <param name="workspace">path work space</param>
		public static void changeWorkspace(string workspace)
		{
			// Instances already built keep the directory they were constructed with.
			workDir = workspace;
		}

		/// <summary>
		/// Builds the id from a random non-negative int in decimal, for example 123456 becomes
		/// "123456". It retries until the id is not a key in the cache. Rows that have not been
		/// loaded into the cache are not checked.
		/// </summary>
		public string newConfigurationId()
		{
			Random generator = new Random();
			while (true)
			{
				string id = generator.Next().ToString();
				if (!configurations.ContainsKey(id))
					return id;
			}
		}

		/// <summary>
		/// Create database
		/// </summary>
		/// <returns>return true if database is created</returns>
		private bool buildDB()
		{

			bool bReturn = false;
			try
			{
				sqliteDB.connect(databaseFile);
				// The column order set here is the order the positional insert in setConfiguration
				// relies on: id, seven text and size columns, status, delay_before_saving,
				// reservedInt1 to reservedInt9, reservedStr0 to reservedStr9 and recursif, 30
				// columns in all. recursif defaults to 1 and the other int columns default to 0.
				bReturn = sqliteDB.execute("CREATE TABLE configuration (id char(40) NOT NULL DEFAULT '', name text DEFAULT '',"+
					"folder_to_save text DEFAULT '',folder_to_copy text DEFAULT '',extensions_to_save text DEFAULT '',"+
					"extensions_to_ignore  text DEFAULT '',volume_name text DEFAULT '',max_size int DEFAULT 0,status int DEFAULT 0,delay_before_saving int DEFAULT 0,reservedInt1 int DEFAULT 0,reservedInt2 int DEFAULT 0,reservedInt3 int DEFAULT 0,reservedInt4 int DEFAULT 0,reservedInt5 int DEFAULT 0,reservedInt6 int DEFAULT 0,reservedInt7 int DEFAULT 0,reservedInt8 int DEFAULT 0,reservedInt9 int DEFAULT 0," +
					"reservedStr0 text DEFAULT '',reservedStr1 text DEFAULT '',reservedStr2 text DEFAULT '',reservedStr3 text DEFAULT '',reservedStr4 text DEFAULT '',reservedStr5 text DEFAULT '',reservedStr6 text DEFAULT '',reservedStr7 text DEFAULT '',reservedStr8 text DEFAULT '',reservedStr9 text DEFAULT '',"+
					"recursif int DEFAULT 1,PRIMARY KEY (id))", 1);
				sqliteDB.close();
			}
			catch (Exception e)
			{
				this.error += e.Message;
				System.Diagnostics.Debug.WriteLine(this.ToString() + ":" + e.Message);
			}
			return bReturn;
		}
		/// <summary>
		/// Removes every row from the table. The cache is not cleared here; it is only refilled
		/// when getConfigurations runs again.
		/// </summary>
		public bool deleleAll()
		{

			bool bReturn = false;
			try
			{
				sqliteDB.connect(databaseFile);
				bReturn = sqliteDB.delete("delete from configuration ", 0, true);
				sqliteDB.close();
			}
			catch (Exception e)
			{
				this.error += e.Message;
				System.Diagnostics.Debug.WriteLine(this.ToString() + ":" + e.Message);
			}
			return bReturn;
		}

		/// <summary>
		/// delete id of Configuration,
		/// </summary>
		/// <param name="c">configuration to delete</param>		
		/// <returns>return true if remove is done</returns>		
		public bool delConfiguration(ConfigurationV2 c)
		{
			bool bReturn = false;
			try
			{
				sqliteDB.connect(databaseFile); 
				// The id is escaped with formatData inside quotes. The cache entry is dropped only
				// when the delete reports success.
				bReturn = sqliteDB.delete("delete from configuration  where id = '" + SqliteDB.formatData(c.id)+"'",1);
				if(bReturn)
				{
					configurations.Remove(c.id);
				}
				sqliteDB.close();
			}
			catch (Exception e)
			{
				this.error += e.Message;
				System.Diagnostics.Debug.WriteLine(this.ToString() + ":" + e.Message);
			}
			return bReturn;
		}

		/// <summary>
		/// Set new configuration to database
		/// </summary>
		/// <param name="c">configuration to add to database</param>
		/// <returns>return true if add is done</returns>
		public bool setConfiguration(ConfigurationV2 c)
		{
			bool isnew = false;
			// An empty id marks an unsaved configuration. A fresh id is written into c itself
			// before it is inserted; any non-empty id takes the update path instead.
			if (c.id.CompareTo("") == 0)
			{
				c.id = newConfigurationId();
				isnew = true;
			}
			return setConfiguration(c, isnew);
		}

		/// <summary>
		/// Set new configuration to database
		/// </summary>
		/// <param name="c">configuration to add to database</param>
		/// <param name="isNew">indique if c is new</param>
		/// <returns>return true if add is done</returns>
		public bool setConfiguration(ConfigurationV2 c,bool isNew)
		{
			bool bReturn = false;
			try
			{
				sqliteDB.connect(databaseFile);
				if (isNew)
				{
					// The values are positional and must follow the CREATE TABLE column order.
					// version_number, not_keep_path_to_save, dealHiddenFile and
					// NotOverwriteNewerFile go into reservedInt1 to reservedInt4, and
					// version_extension goes into reservedStr0. max_size is sent as a quoted
					// string into an int column. The other ints are concatenated unquoted, and
					// every string passes through formatData.
					bReturn = sqliteDB.insert("insert into configuration Values ('" +
						SqliteDB.formatData(c.id) + "','" +
						SqliteDB.formatData(c.name) + "','" +
						SqliteDB.formatData(c.folder_to_save) + "','" +
						SqliteDB.formatData(c.folder_to_copy) + "','" +
						SqliteDB.formatData(c.extensions_to_save) + "','" +
						SqliteDB.formatData(c.extensions_to_ignore) + "','" +						
						SqliteDB.formatData(c.volume_name) + "','" +
						SqliteDB.formatData(c.max_size.ToString() ) + "'," +
						c.status +"," +
						c.delay_before_saving+","+
						c.version_number+","+
						c.not_keep_path_to_save + "," +
						c.dealHiddenFile + "," +
						c.NotOverwriteNewerFile + "," +
						c.reservedInt5 + "," +
						c.reservedInt6 + "," +
						c.reservedInt7 + "," +
						c.reservedInt8 + "," +
						c.reservedInt9 + ",'" +
						SqliteDB.formatData(c.version_extension) + "','" +
						SqliteDB.formatData(c.reservedStr1) + "','" +
						SqliteDB.formatData(c.reservedStr2) + "','" +
						SqliteDB.formatData(c.reservedStr3) + "','" +
						SqliteDB.formatData(c.reservedStr4) + "','" +
						SqliteDB.formatData(c.reservedStr5) + "','" +
						SqliteDB.formatData(c.reservedStr6) + "','" +
						SqliteDB.formatData(c.reservedStr7) + "','" +
						SqliteDB.formatData(c.reservedStr8) + "','" +
						SqliteDB.formatData(c.reservedStr9) + "'," +
						c.recursif+")", 1);
				}
				else
				{
					// Uses the same property-to-column mapping as the insert. id is never changed
					// and only selects the row.
					bReturn = sqliteDB.update("update configuration set "+
						"name = '" + SqliteDB.formatData(c.name) + "'," +
						"folder_to_save = '" + SqliteDB.formatData(c.folder_to_save) + "'," +
						"folder_to_copy = '" + SqliteDB.formatData(c.folder_to_copy) + "'," +
						"extensions_to_save = '" + SqliteDB.formatData(c.extensions_to_save) + "'," +
						"extensions_to_ignore = '" + SqliteDB.formatData(c.extensions_to_ignore) + "'," +						
						"volume_name = '" + SqliteDB.formatData(c.volume_name) + "'," +
						"max_size = '" + SqliteDB.formatData(c.max_size.ToString() ) + "'," +
						"status = " + c.status +"," +
						"delay_before_saving = "+c.delay_before_saving+","+
						"reservedInt1 = "+c.version_number+","+
						"reservedInt2 = " + c.not_keep_path_to_save + "," +
						"reservedInt3 = " + c.dealHiddenFile + "," +
						"reservedInt4 = " + c.NotOverwriteNewerFile + "," +
						"reservedInt5 = " + c.reservedInt5 + "," +
						"reservedInt6 = " + c.reservedInt6 + "," +
						"reservedInt7 = " + c.reservedInt7 + "," +
						"reservedInt8 = " + c.reservedInt8 + "," +
						"reservedInt9 = " + c.reservedInt9 + "," +
						"reservedStr0 = '" + SqliteDB.formatData(c.version_extension) + "'," +
						"reservedStr1 = '" + SqliteDB.formatData(c.reservedStr1) + "'," +
						"reservedStr2 = '" + SqliteDB.formatData(c.reservedStr2) + "'," +
						"reservedStr3 = '" + SqliteDB.formatData(c.reservedStr3) + "'," +
						"reservedStr4 = '" + SqliteDB.formatData(c.reservedStr4) + "'," +
						"reservedStr5 = '" + SqliteDB.formatData(c.reservedStr5) + "'," +
						"reservedStr6 = '" + SqliteDB.formatData(c.reservedStr6) + "'," +
						"reservedStr7 = '" + SqliteDB.formatData(c.reservedStr7) + "'," +
						"reservedStr8 = '" + SqliteDB.formatData(c.reservedStr8) + "'," +
						"reservedStr9 = '" + SqliteDB.formatData(c.reservedStr9) + "'," +
						"recursif = " + c.recursif+
					" where id = '"+ SqliteDB.formatData(c.id)+"'", 1);
				}


				// Hashtable.Add throws on an existing key, so any old entry for this id is removed
				// before c is stored.
				if (bReturn)
				{
					if (configurations.ContainsKey(c.id))
						configurations.Remove(c.id);
					configurations.Add(c.id, c);
				}
				sqliteDB.close();

			}
			catch (Exception e)
			{
				this.error += e.Message; ;
				System.Diagnostics.Debug.WriteLine(this.ToString() + ":" + e.Message);
			}
			return bReturn;

		}

		/// <summary>
		/// Get configuration from cache by id if exist
		/// </summary>
		/// <param name="id">configuration id</param>
		/// <returns>configuration</returns>
		public ConfigurationV2 getConfigurationFromCache(string id)
		{
			// A cache hit returns without touching the database. A miss reloads the whole table,
			// which replaces the cache, and returns null if the id is still absent.
			if (configurations.ContainsKey(id))
				return (ConfigurationV2)configurations[id];
			else
			{
				getConfigurations();
				if (configurations.ContainsKey(id))
					return (ConfigurationV2)configurations[id];
				return null;
			}
		}

		/// <summary>
		/// Get configuration by id if exist
		/// </summary>
		/// <param name="id">configuration id</param>
		/// <returns>configuration</returns>
		public ConfigurationV2 getConfiguration(string id)
		{
			// Unlike getConfigurationFromCache, this always reloads the whole table before the
			// lookup.
			getConfigurations();			
			if (configurations.ContainsKey(id))
				return (ConfigurationV2)configurations[id];
			return null;
		}

		/// <summary>
		/// get list of configuration
		/// </summary>		
		/// <returns>return list of configuration</returns>
		public List<ConfigurationV2> getListConfigurations()
		{
			List<ConfigurationV2> list = new List<ConfigurationV2>();
			// The list keeps the order of the query, sorted by name. The returned Hashtable does
			// not preserve that order.
			getConfigurations(list);
			return list;
		}

		/// <summary>
		/// get configuration
		/// </summary>		
		/// <returns>return all configuration</returns>
		public Hashtable getConfigurations()
		{
			return getConfigurations(null);
		}

		/// <summary>
		/// get configuration
		/// </summary>		
		/// <param name="list">List where add configuration loaded</param>
		/// <returns>return all configuration</returns>
		private Hashtable getConfigurations(List<ConfigurationV2> list)
		{
			SqliteSelect sqS = null;
			try
			{
				// The cache is emptied before the query. If the query or a row fails, the cache
				// holds only the rows read before the failure.
				configurations = new Hashtable();
				bool bReturn = sqliteDB.connect(databaseFile);
				sqS = sqliteDB.select("select * from configuration order by name");
				// String columns are cast directly and passed through unFormatData, which reverses
				// the formatData escaping applied when writing. Int columns go through
				// Convert.ToInt32, which also reads the quoted max_size.
				SQLiteDataReader sqlite_datareader = sqS.reader;

				while (sqlite_datareader.Read())
				{
					ConfigurationV2 c = new ConfigurationV2();
					c.id = SqliteDB.unFormatData((string)sqlite_datareader["id"]);
					c.name = SqliteDB.unFormatData((string)sqlite_datareader["name"]);
					c.folder_to_copy = SqliteDB.unFormatData((string)sqlite_datareader["folder_to_copy"]);
					c.folder_to_save = SqliteDB.unFormatData((string)sqlite_datareader["folder_to_save"]);
					c.extensions_to_save = SqliteDB.unFormatData((string)sqlite_datareader["extensions_to_save"]);
					c.extensions_to_ignore = SqliteDB.unFormatData((string)sqlite_datareader["extensions_to_ignore"]);
					c.volume_name = SqliteDB.unFormatData((string)sqlite_datareader["volume_name"]);
					c.max_size = Convert.ToInt32(sqlite_datareader["max_size"]);
					c.status= Convert.ToInt32(sqlite_datareader["status"]);
					c.delay_before_saving = Convert.ToInt32(sqlite_datareader["delay_before_saving"]);
					c.version_number = Convert.ToInt32(sqlite_datareader["reservedInt1"]);
					c.not_keep_path_to_save = Convert.ToInt32(sqlite_datareader["reservedInt2"]);
					c.dealHiddenFile = Convert.ToInt32(sqlite_datareader["reservedInt3"]);
					c.NotOverwriteNewerFile = Convert.ToInt32(sqlite_datareader["reservedInt4"]);
					c.reservedInt5 = Convert.ToInt32(sqlite_datareader["reservedInt5"]);
					c.reservedInt6 = Convert.ToInt32(sqlite_datareader["reservedInt6"]);
					c.reservedInt7 = Convert.ToInt32(sqlite_datareader["reservedInt7"]);
					c.reservedInt8 = Convert.ToInt32(sqlite_datareader["reservedInt8"]);
					c.reservedInt9 = Convert.ToInt32(sqlite_datareader["reservedInt9"]);
					c.version_extension = SqliteDB.unFormatData((string)sqlite_datareader["reservedStr0"]);
					c.reservedStr1 = SqliteDB.unFormatData((string)sqlite_datareader["reservedStr1"]);
					c.reservedStr2 = SqliteDB.unFormatData((string)sqlite_datareader["reservedStr2"]);
					c.reservedStr3 = SqliteDB.unFormatData((string)sqlite_datareader["reservedStr3"]);
					c.reservedStr4 = SqliteDB.unFormatData((string)sqlite_datareader["reservedStr4"]);
					c.reservedStr5 = SqliteDB.unFormatData((string)sqlite_datareader["reservedStr5"]);
					c.reservedStr6 = SqliteDB.unFormatData((string)sqlite_datareader["reservedStr6"]);
					c.reservedStr7 = SqliteDB.unFormatData((string)sqlite_datareader["reservedStr7"]);
					c.reservedStr8 = SqliteDB.unFormatData((string)sqlite_datareader["reservedStr8"]);
					c.reservedStr9 = SqliteDB.unFormatData((string)sqlite_datareader["reservedStr9"]);
					c.recursif = Convert.ToInt32(sqlite_datareader["recursif"]);

					// The primary key keeps ids unique in the table. The remove still guards Add
					// against a repeated key, and the list receives every row read.
					if (configurations.ContainsKey(c.id))
						configurations.Remove(c.id);
					if (list != null)
						list.Add(c);
					configurations.Add(c.id, c);
				}

				sqliteDB.close();

			}
			catch (Exception e)
			{
				this.error += e.Message;
				System.Diagnostics.Debug.WriteLine(this.ToString() + ":" + e.Message);
			}
			finally
			{
				// Closes the reader before the connection. This runs on both the success and the
				// failure path.
				if(sqS!=null)
					sqS.Close();
				sqliteDB.close();
			}
			// Returns the same Hashtable object that is now held in the configurations field.
			return configurations;

		}

	}
    
	/// <summary>
	/// A serializable record holding an id, an action string and a file count. Clone copies all
	/// three into a new instance.
	/// </summary>
	[Serializable]
	public class ShareMemOtocopy
	{
		public string id = "";
		public string action = "";
		int f;
		/// <summary>
		/// Stored in the private field f, which Clone copies through this property.
		/// </summary>
		public int NumberFilesToApply { get => f; set => f = value; }
		
		public ShareMemOtocopy Clone()
		{
			ShareMemOtocopy s = new ShareMemOtocopy();
			s.id = this.id;
			s.action = this.action;			
			s.NumberFilesToApply = this.NumberFilesToApply;
			return s;
		}
	}
    /// <summary>
    /// A serializable record holding an id, an actions string and an arguments string. Clone copies
    /// all three fields into a new instance.
    /// </summary>
    [Serializable]
    public class ShareMemDaemon
    {
        public string id = "";
		public string actions = "";
		public string arguments = "";
		public ShareMemDaemon Clone()
		{
			ShareMemDaemon s = new ShareMemDaemon();
			s.id = this.id;
			s.actions = this.actions;			
			s.arguments = this.arguments;
			return s;
		}
    }
}
