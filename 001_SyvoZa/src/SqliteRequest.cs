/*
 * Carries one query to SyvoZaExecute and brings back its outcome: the row count for a write, or
 * the open reader and connection for a select, plus any error text.
 */
using System;
using Finisar.SQLite;
using System.Diagnostics;

namespace SyvoZa
{
    public class SqliteRequest
    {
        public String request = "";
        public String errorException = "";
        public Object objResult;
        public bool isSelect = false;
        public SQLiteDataReader reader = null;
        public SQLiteConnection sql_con = null;
        /// <summary>
        /// Stays -1 unless a non-select command completes.
        /// </summary>
        public Int32 cr = -1;

        public void close()
		{
			try
			{
				if (reader != null)
					reader.Close();
				if (sql_con != null)
					sql_con.Close();
			}
			catch (Exception e)
			{
				Debug.WriteLine("SqliteRequest Exception: " + e.Message + " ========================================================================");
			}
		}
    }
}
