// Stand-in for the Finisar.SQLite ADO.NET provider, which cannot be had here: the classes and
// members that SyvoZa and ObdeDex call, handing on to Mono.Data.Sqlite (Debian's Mono) with the
// behaviour the callers rely on: ExecuteNonQuery counts the rows changed by the whole script
// (BEGIN and COMMIT count 0), and a busy database raises SQLiteException "database is locked".
using System;
using Mono.Data.Sqlite;

namespace Finisar.SQLite
{
    public class SQLiteException : Exception
    {
        public SQLiteException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// A busy or locked file gives the text the callers' retry loops compare with.
        /// </summary>
        internal static SQLiteException From(SqliteException e)
        {
            if (e.ErrorCode == SQLiteErrorCode.Busy || e.ErrorCode == SQLiteErrorCode.Locked)
                return new SQLiteException("database is locked", e);
            return new SQLiteException(e.Message, e);
        }
    }

    public class SQLiteConnection : IDisposable
    {
        internal SqliteConnection connection;

        /// <summary>
        /// Version and New are understood by Mono.Data.Sqlite (a missing file is created); other
        /// keys such as Compress are ignored.
        /// </summary>
        public SQLiteConnection(string connectionString)
        {
            connection = new SqliteConnection(connectionString);
        }

        public void Open()
        {
            try
            {
                connection.Open();
                using (SqliteCommand busy = new SqliteCommand("PRAGMA busy_timeout = 30", connection))
                    busy.ExecuteNonQuery();
            }
            catch (SqliteException e)
            {
                throw SQLiteException.From(e);
            }
        }

        public void Close()
        {
            connection.Close();
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }

    public class SQLiteCommand : IDisposable
    {
        private SqliteCommand command;
        public SQLiteConnection Connection { get; private set; }

        public SQLiteCommand(string commandText, SQLiteConnection connection)
        {
            Connection = connection;
            command = new SqliteCommand(commandText, connection.connection);
            command.CommandTimeout = 0;
        }

        private long totalChanges()
        {
            using (SqliteCommand changes = new SqliteCommand("select total_changes()", Connection.connection))
                return Convert.ToInt64(changes.ExecuteScalar());
        }

        /// <summary>
        /// The rows inserted, updated or deleted by all the statements of the script.
        /// </summary>
        public int ExecuteNonQuery()
        {
            try
            {
                long before = totalChanges();
                command.ExecuteNonQuery();
                return (int)(totalChanges() - before);
            }
            catch (SqliteException e)
            {
                throw SQLiteException.From(e);
            }
        }

        public SQLiteDataReader ExecuteReader()
        {
            try
            {
                return new SQLiteDataReader(command.ExecuteReader());
            }
            catch (SqliteException e)
            {
                throw SQLiteException.From(e);
            }
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }

    public class SQLiteDataReader
    {
        private SqliteDataReader reader;

        internal SQLiteDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            try
            {
                return reader.Read();
            }
            catch (SqliteException e)
            {
                throw SQLiteException.From(e);
            }
        }

        public bool IsDBNull(int i)
        {
            return reader.IsDBNull(i);
        }

        /// <summary>
        /// Typed by the declared column type: text gives String, date and time DateTime.
        /// </summary>
        public object this[string name]
        {
            get { return reader[name]; }
        }

        public void Close()
        {
            reader.Close();
        }
    }
}
