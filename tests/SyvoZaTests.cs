/*
 * Runs SqliteDB end to end against a database file in a fresh test folder, checking both the
 * boolean results of insert, update and delete and the rows that remain.
 */
using System;
using System.IO;
using SyvoZa;
using Xunit;

namespace Tests
{
    public class SyvoZaTests
    {
        [Fact]
        public void SqliteDbCreatesInsertsSelectsUpdatesAndDeletes()
        {
            MADatabase database = new MADatabase(TestEnv.NewDir("db"), "sample.db");
            SqliteDB db = new SqliteDB();
            db.connect(database.databaseFile);
            Assert.True(database.isCreated());
            db.execute("CREATE TABLE sample (id INTEGER, date DateTime, name text, size int)", 1);

            string script = "BEGIN TRANSACTION;\n";
            for (int i = 1; i <= 3; i++)
                script += " insert into sample values (" + i + ", '2026-12-0" + i + " 10:20:30', 'f" + i + "', " + i * 10 + ");\n";
            script += "COMMIT;\n";
            Assert.True(db.insert(script, 3));
            // This script inserts one row but passes 2, so false is expected, yet row 9 is still
            // stored.
            Assert.False(db.insert("BEGIN TRANSACTION;\n insert into sample values (9, '2026-12-09 00:00:00', 'x', 0);\nCOMMIT;\n", 2));
            Assert.False(db.insert("insert into missing values (1)", 1));
            Assert.Contains("no such table", db.getErrorException());

            SqliteSelect select = db.select("select * from sample where id = 2");
            Assert.True(select.reader.Read());
            Assert.Equal(new DateTime(2026, 12, 2, 10, 20, 30), (DateTime)select.reader["date"]);
            Assert.Equal("f2", (String)select.reader["name"]);
            Assert.Equal(20, Convert.ToInt32(select.reader["size"]));
            select.Close();

            select = db.select("select max(id) from sample");
            Assert.True(select.reader.Read());
            // The result is 9 rather than 3 because row 9 from the mismatched insert remained.
            Assert.Equal(9, Convert.ToInt32(select.reader["max(id)"]));
            select.Close();

            // Ids 1 and 2 match, two rows against the 1 passed; with a true third argument the
            // same update is expected to succeed.
            Assert.False(db.update("update sample set name = 'g' where id < 3", 1));
            Assert.True(db.update("update sample set name = 'h' where id < 3", 1, true));
            // This removes all four rows (ids 1, 2, 3, 9).
            Assert.True(db.delete("delete from sample where id > 0", 1, true));
            select = db.select("select count(id) from sample");
            select.reader.Read();
            Assert.Equal(0, Convert.ToInt32(select.reader["count(id)"]));
            select.Close();
        }
    }
}
