/*
 * Maps a directory and file name to a database path, creating the directory when it is missing,
 * and offers existence, last-write-time and delete operations on that file. Delete failures are
 * kept in error, and getLastErrors hands them back once.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SyvoZa
{
	public class MADatabase
	{
		string workDir = "";
		public string databaseFile = "";
		/// <summary>
		/// Only deleteDB sets this; failures in changeDB go to the debug output instead.
		/// </summary>
		public string error = "";

        public MADatabase(string directory, string dbname)
		{
            changeDB(directory, dbname);
		}

		public void changeDB(string directory, string dbname)
		{
            try
            {
				workDir = directory;
                if (!Directory.Exists(workDir))
                {
                    DirectoryInfo di = Directory.CreateDirectory(workDir);
                }
                // If creating the directory throws, this line is skipped and databaseFile keeps
                // its previous value, which is empty on the first call.
                databaseFile = workDir + @"\" + dbname;
                Debug.WriteLine("Database:" + databaseFile);
            }
			catch (Exception e)
            {
                Debug.WriteLine(ToString() + ":" + e.Message);
            }
		}

        public bool isCreated()
        {
            return File.Exists(databaseFile);
        }

        public DateTime lastChange()
        {
            return File.GetLastWriteTime(databaseFile);
        }

		public void deleteDB()
		{
			try
			{
                File.Delete(databaseFile);
			}
			catch (Exception e)
			{
				error = e.Message;
				Debug.WriteLine(ToString() + ":" + e.Message);
			}
		}

        public string getLastErrors()
        {
            string result = error;
            error = "";
            return result;
        }
    }
}
