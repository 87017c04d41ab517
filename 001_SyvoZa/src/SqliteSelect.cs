/*
 * Holds a select's reader and error text, and keeps its request so Close can shut both the reader
 * and its connection.
 */
using System;
using Finisar.SQLite;

namespace SyvoZa
{
    public class SqliteSelect
    {
        public SQLiteDataReader reader = null;
        public String errorException = "";
        SqliteRequest _sr = null;

        public void setSqliteRequest(SqliteRequest sr)
        {
            _sr = sr;
        }

        public void Close()
        {
            _sr.close();
        }
    }
}
