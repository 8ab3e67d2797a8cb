/*
 * Exercises the static SQLiteHelper against real database files in the application base directory.
 * One test creates a plain file and runs inserts, queries, paging and a DataTable write-back. The
 * other creates an encrypted file, changes its password and checks that the data can't be read
 * without it. SQLiteHelper keeps one shared connection and takes DbName and DbPwd from static
 * fields, so UseDatabase resets that shared state before every switch of file or password.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using CommonUtil;
using Xunit;

public class SQLiteTests
{
    private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// Closes and drops the shared connection and clears the provider's pools, so the next helper
    /// call opens a new connection with the new name and password instead of reusing a pooled one
    /// bound to the old file or key.
    /// </summary>
    private static void UseDatabase(string name, string password)
    {
        SQLiteHelper.CloseDbConn();
        SQLiteHelper.SqliteConn = null;
        SQLiteConnection.ClearAllPools();
        SQLiteHelper.DbName = name;
        SQLiteHelper.DbPwd = password;
    }

    [Fact]
    public void PlainDatabaseJobs()
    {
        // File.Delete does nothing when the file is absent, so the test also starts cleanly on a
        // fresh directory.
        File.Delete(Dir + "cu_plain.db");
        Assert.True(SQLiteHelper.CreateDataBase(Dir + "cu_plain.db"));
        // Creating over an existing file reports false rather than overwriting it.
        Assert.False(SQLiteHelper.CreateDataBase(Dir + "cu_plain.db"));
        UseDatabase("cu_plain.db", "");
        SQLiteHelper.ExecuteNonQuery("create table t(id integer primary key, name text)", null);
        foreach (string name in new[] { "a", "b", "c" })
        {
            Assert.Equal(1, SQLiteHelper.ExecuteNonQuery("insert into t(name) values(@n)", new[] { new SQLiteParameter("@n", name) }));
        }
        // A failing statement comes back as -1 instead of an exception.
        Assert.Equal(-1, SQLiteHelper.ExecuteNonQuery("insert into nosuch values(1)", null));
        // SQLite integers come back as Int64, hence 3L rather than 3.
        Assert.Equal(3L, SQLiteHelper.ExecuteScalar("select count(*) from t", null));
        Assert.Equal(3, SQLiteHelper.ExecuteDataTable("select * from t", null).Rows.Count);
        Assert.Equal("b", SQLiteHelper.ExecuteDataRow("select name from t where id=@id", new[] { new SQLiteParameter("@id", 2) })["name"]);
        // No matching row gives null, not an empty DataRow.
        Assert.Null(SQLiteHelper.ExecuteDataRow("select name from t where id=9", null));
        Assert.True(SQLiteHelper.CheckIsExist("select 1 from t where name='c'", null));
        Assert.False(SQLiteHelper.CheckIsExist("select 1 from t where name='z'", null));
        using (SQLiteDataReader reader = SQLiteHelper.ExecuteReader("select name from t order by id"))
        {
            Assert.True(reader.Read());
            Assert.Equal("a", reader.GetString(0));
        }

        int count = -1;
        // With both page arguments set to 2 over three rows ordered by id, only "c" is left on the
        // page, and count is filled through ref from the second, count query.
        DataSet page = SQLiteHelper.ExecutePager(ref count, 2, 2, "select name from t order by id", "select count(*) from t", null);
        Assert.Equal(3, count);
        Assert.Equal(1, page.Tables["result"].Rows.Count);
        Assert.Equal("c", page.Tables["result"].Rows[0]["name"]);

        // The false condition returns the table's schema with no rows, so the added row is the
        // only one written back; its null id lets SQLite assign the next rowid, 4.
        DataTable table = SQLiteHelper.ExecuteDataTable("select * from t where 1=2", null);
        table.Rows.Add(null, "d");
        Assert.True(SQLiteHelper.DatatableToDataBase(table, "t"));
        Assert.Equal(4L, SQLiteHelper.ExecuteScalar("select id from t where name='d'", null));
        // Releases the shared connection so the file is no longer held open when it is deleted.
        UseDatabase("cu_plain.db", "");
        File.Delete(Dir + "cu_plain.db");
    }

    [Fact]
    public void EncryptedDatabaseNeedsItsPassword()
    {
        File.Delete(Dir + "cu_secret.db");
        Assert.True(SQLiteHelper.CreateDataBaseEncrypted(Dir + "cu_secret.db", "pw1"));
        UseDatabase("cu_secret.db", "pw1");
        SQLiteHelper.ExecuteNonQuery("create table s(v text)", null);
        SQLiteHelper.ExecuteNonQuery("insert into s values('hidden')", null);
        // ChangePassWord works on the database the helper currently has open, so it must follow
        // UseDatabase with pw1.
        Assert.True(SQLiteHelper.ChangePassWord("pw2"));
        UseDatabase("cu_secret.db", "pw2");
        Assert.Equal("hidden", SQLiteHelper.ExecuteScalar("select v from s", null));
        // Drops the helper's connection before a separate raw connection opens the same file.
        UseDatabase("cu_secret.db", "");
        // Opening without a password succeeds; only the first read fails, because the pages are
        // encrypted.
        using (SQLiteConnection plain = new SQLiteConnection("Data Source=" + Dir + "cu_secret.db"))
        {
            plain.Open();
            Assert.Throws<SQLiteException>(() => new SQLiteCommand("select v from s", plain).ExecuteScalar());
        }
        // Reading the raw file as text must not reveal the stored value.
        Assert.DoesNotContain("hidden", File.ReadAllText(Dir + "cu_secret.db"));
        File.Delete(Dir + "cu_secret.db");

        // A file that doesn't exist gives a null Connection.
        UseDatabase("cu_missing.db", "");
        Assert.Null(SQLiteHelper.Connection);
    }
}
