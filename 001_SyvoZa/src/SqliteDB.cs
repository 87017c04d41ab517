/*
 * Gives callers execute, insert, update, delete and select calls on a database file. Each query
 * becomes a SqliteRequest that is handed to the SyvoZaExecute shared for that file. connect must
 * run first, since every other call locks on and uses the executor it picks. Write calls succeed
 * only when the reported row count matches what the caller expects. select hands back the live
 * reader inside a SqliteSelect.
 */
using System;
using System.Threading;
using Finisar.SQLite;
using System.Windows.Forms;
using System.Collections;

namespace SyvoZa
{
    public class SqliteDB
    {
        /// <summary>
        /// One SyvoZaExecute per database string, shared by every SqliteDB instance, so all their
        /// requests for that file go through the same queue.
        /// </summary>
        private static Hashtable executeSQLs = new Hashtable();
        SyvoZaExecute sqliteExecute;
        /// <summary>
        /// Holds the message of the most recent failed write; a later success does not reset it.
        /// </summary>
        String errorException = "";

        /// <summary>
        /// Double quotes get a backslash and single quotes become £. unFormatData reverses both.
        /// </summary>
        public static string formatData(string s)
        {
            return s.Replace("\"", "\\\"").Replace("'", "£");
        }
        /// <summary>
        /// Works in the reverse order of formatData: £ goes back to a single quote first, then
        /// backslash-quote goes back to a plain double quote.
        /// </summary>
        public static string unFormatData(string s)
        {
            return s.Replace("£", "'").Replace("\\\"", "\"");
        }

        public bool connect(string database)
        {
            bool lockWasTaken = false;
            var temp = executeSQLs;
            try
            {
                // Locking the static table keeps two callers with the same string from each
                // creating an executor. The key is the exact string, so two spellings of one path
                // get separate executors.
                Monitor.Enter(temp, ref lockWasTaken);
                if (executeSQLs.ContainsKey(database))
                    sqliteExecute = (SyvoZaExecute)executeSQLs[database];
                else
                {
                    sqliteExecute = new SyvoZaExecute(database);
                    executeSQLs.Add(database, sqliteExecute);
                }
                return true;
            }
            finally
            {
                if (lockWasTaken) Monitor.Exit(temp);
            }
        }

        public bool delete(String query, Int32 nbRecordToDelete, Boolean orSuperior)
        {
            return execute(query, nbRecordToDelete, orSuperior);
        }

        public bool delete(String query, Int32 nbRecordToDelete)
		{
			return execute(query, nbRecordToDelete, false);
		}

		public bool update(String query, Int32 nbRecordToUpdate)
		{
			return execute(query, nbRecordToUpdate, false);
		}
		public bool update(String query, Int32 nbRecordToUpdate, Boolean orSuperior)
		{
			return execute(query, nbRecordToUpdate, orSuperior);
		}

		public bool insert(String query, Int32 nbRecordToInsert)
		{
			return execute(query, nbRecordToInsert, false);
		}

		public bool execute(String query)
		{
			return execute(query, 1, false);
		}

		public bool execute(String query, Int32 nbRecord)
		{
			return execute(query, nbRecord, false);
		}

		public bool execute(String query, Int32 nbRecord, Boolean orSuperior)
		{
			bool result = false;
			SqliteRequest r = new SqliteRequest();
			r.request = query;
			bool lockWasTaken = false;
			// Locking the shared executor keeps one call's addQuery and start together.
			// SyvoZaExecute locks on the same object, and the same thread may re-enter that lock.
			var temp = sqliteExecute;
			try
			{
				Monitor.Enter(temp, ref lockWasTaken);
				sqliteExecute.addQuery(r);
				sqliteExecute.start();

				// cr stays -1 when the command failed. With nbRecord 1, a count of 1 passes, and a
				// count of 3 passes only when orSuperior is true.
				if (r.cr == nbRecord)
				{
					result = true;
				}
				else if (orSuperior && nbRecord < r.cr)
				{
					result = true;
				}
				else
				{
					errorException = r.errorException;
				}
			}
			finally
			{
				if (lockWasTaken) Monitor.Exit(temp);
			}
			return result;
		}

        public SqliteSelect select(String query)
        {
            SqliteSelect result = new SqliteSelect();
            SqliteRequest r = new SqliteRequest();
            r.request = query;
            r.isSelect = true;
            bool lockWasTaken = false;
            var temp = sqliteExecute;
            try
            {
                Monitor.Enter(temp, ref lockWasTaken);
                sqliteExecute.addQuery(r);
                sqliteExecute.start();
                // The reader and its connection stay open after this returns; the caller ends them
                // through SqliteSelect.Close.
                result.reader = r.reader;
                result.setSqliteRequest(r);
                result.errorException = r.errorException;
			}
			finally
			{
				if (lockWasTaken) Monitor.Exit(temp);
			}
            return result;
        }

        public string getErrorException()
        {
            return errorException;
        }

		public void close()
		{}
	}
}
