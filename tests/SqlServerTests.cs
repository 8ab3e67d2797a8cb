/*
 * Runs SqlHelperEx, SqlHelper, SysMessage and SqlHelperParameterCache against two SQL Server
 * endpoints launched as local processes by SqlServerFixture, which xUnit creates once and shares
 * across all SqlServerTests. The first endpoint holds items, messages, log tables and stored
 * procedures; the second holds only a Marker row, so a test can tell which server answered. Each
 * test gets its own SqlHelperEx on the first connection string and closes it in Dispose, while
 * data persists between tests. Two tests build parameters and filter tables without contacting any
 * server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using CommonUtil;
using Xunit;

/// <summary>
/// Starts two SQL Server stand-ins (stubs/SqlServer: a TDS endpoint that runs the statements on SQLite)
/// on free loopback ports, each with a fresh SQLite file, and fills the first with the test data.
/// </summary>
public class SqlServerFixture : IDisposable
{
    /// <summary>
    /// Connection strings to the first and second endpoint, in start order.
    /// </summary>
    public readonly string Conn, Conn2;
    private readonly List<Process> servers = new List<Process>();
    private readonly List<string> files = new List<string>();

    /// <summary>
    /// Both endpoints get a Marker table with different values; only the first receives the test
    /// data and procedures.
    /// </summary>
    public SqlServerFixture()
    {
        Conn = Start();
        Conn2 = Start();
        Run(Conn2, "create table Marker(Name nvarchar(20)); insert into Marker values ('second')");
        Run(Conn,
            "create table Marker(Name nvarchar(20)); insert into Marker values ('first')",
            "create table Items(Id int primary key, Name nvarchar(50), Price float); insert into Items values (1, 'a', 1.0), (2, 'b', 2.5), (3, 'c', 4.0)",
            "create table TSysMessage(SysId nvarchar(10) primary key, SysMes nvarchar(200)); insert into TSysMessage values ('E001', 'Saved')",
            "create table Log(Msg nvarchar(50)); create table Checked(Id int primary key, Name nvarchar(50)); create table Imported(Id int primary key, Name nvarchar(50))",
            "CREATE PROCEDURE AddLog @msg nvarchar(50) AS INSERT INTO Log(Msg) VALUES (@msg)",
            "CREATE PROCEDURE ItemsFrom @min int AS SELECT Id, Name FROM Items WHERE Id >= @min ORDER BY Id",
            "CREATE PROCEDURE TwoSets @min int AS SELECT Id FROM Items WHERE Id >= @min; SELECT Name FROM Items ORDER BY Name",
            "CREATE PROCEDURE ItemStats @min int, @cnt int OUTPUT, @top nvarchar(50) OUTPUT AS SET @cnt = (SELECT COUNT(*) FROM Items WHERE Id >= @min); SELECT @top = MAX(Name) FROM Items",
            "CREATE PROCEDURE AddChecked @id int, @name nvarchar(50), @istrue char(1) OUTPUT AS INSERT INTO Checked(Id, Name) VALUES (@id, @name); SET @istrue = CASE WHEN @id > 0 THEN 'T' ELSE 'F' END",
            "CREATE PROCEDURE ItemsXml @min int AS SELECT Id, Name FROM Items WHERE Id >= @min ORDER BY Id FOR XML RAW");
    }

    /// <summary>
    /// Reserves a free port by briefly listening on port 0 and releasing it for the child process.
    /// The process runs SqlServer.exe under mono with the port and a database file. The "listening"
    /// line on standard output is awaited, so no connection is tried before the server accepts.
    /// </summary>
    private string Start()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // A GUID in the name gives each endpoint its own new database file.
        string file = Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + Guid.NewGuid().ToString("N") + ".db");
        files.Add(file);
        var server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\" x", Path.Combine(Path.GetDirectoryName(typeof(SqlServerFixture).Assembly.Location), "SqlServer.exe"), port, file))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        });
        servers.Add(server);
        Assert.Equal("listening", server.StandardOutput.ReadLine());
        return string.Format("Data Source=127.0.0.1,{0};Initial Catalog=test;User ID=sa;Password=x;Pooling=true", port);
    }

    /// <summary>
    /// Each batch goes through ExecuteCommand as one command, so several semicolon-separated
    /// statements run together, and the helper is closed afterwards.
    /// </summary>
    private static void Run(string conn, params string[] batches)
    {
        var helper = new SqlHelperEx(conn);
        foreach (string batch in batches) helper.ExecuteCommand(batch);
        helper.Close();
    }

    /// <summary>
    /// Kills each server and waits for it to exit before deleting its database file and the SQLite
    /// -wal and -shm files beside it.
    /// </summary>
    public void Dispose()
    {
        foreach (var server in servers) { server.Kill(); server.WaitForExit(); }
        foreach (string file in files)
            foreach (string f in new[] { file, file + "-wal", file + "-shm" }) File.Delete(f);
    }
}

/// <summary>
/// xUnit builds a new instance per test, while the fixture and the data in its databases are
/// shared.
/// </summary>
public class SqlServerTests : IClassFixture<SqlServerFixture>, IDisposable
{
    private readonly SqlServerFixture fx;
    private readonly SqlHelperEx h;

    public SqlServerTests(SqlServerFixture fixture)
    {
        fx = fixture;
        h = new SqlHelperEx(fixture.Conn);
    }

    public void Dispose()
    {
        h.Close();
    }

    private long Count(string table)
    {
        // Convert.ToInt64 accepts whichever integer type the count arrives as.
        return Convert.ToInt64(h.ExecuteScalar("select count(*) from " + table));
    }

    [Fact]
    public void ExecuteCommandAndScalarWithTextAndParameters()
    {
        h.ExecuteCommand("create table Cmd(Id int primary key, Name nvarchar(50))");
        // A multi-row insert reports one affected row per value list, here 2.
        Assert.Equal(2, h.ExecuteCommand("insert into Cmd values (1, 'a'), (2, 'b')"));
        Assert.Equal(1, h.ExecuteCommand("update Cmd set Name = @name where Id = @id", new SqlParameter("@name", "z"), new SqlParameter("@id", 2)));
        Assert.Equal(2L, h.ExecuteScalar("select count(*) from Cmd"));
        Assert.Equal("z", h.ExecuteScalar("select Name from Cmd where Id = @id", new SqlParameter("@id", 2)));
    }

    [Fact]
    public void ReaderTableAndDataSetReturnRows()
    {
        var names = new List<string>();
        using (SqlDataReader dr = h.ExecuteDataReader("select Id, Name from Items order by Id"))
            while (dr.Read()) names.Add(dr.GetInt32(0) + dr.GetString(1));
        Assert.Equal(new[] { "1a", "2b", "3c" }, names);

        DataTable all = h.ExecuteDataTable("select * from Items order by Id");
        Assert.Equal(3, all.Rows.Count);
        Assert.Equal(2.5, all.Rows[1]["Price"]);
        DataTable dear = h.ExecuteDataTable("select Name from Items where Price > @price", new SqlParameter("@price", 2.0));
        // Price > 2.0 keeps 2.5 and 4.0, so only "b" and "c".
        Assert.Equal(new[] { "b", "c" }, dear.Rows.Cast<DataRow>().Select(r => (string)r["Name"]));

        // Two statements in one batch fill two tables, in statement order.
        DataSet ds = h.ExecuteDataSet("select Id from Items; select Name from Items where Id = 1");
        Assert.Equal(2, ds.Tables.Count);
        Assert.Equal("a", ds.Tables[1].Rows[0]["Name"]);
    }

    [Fact]
    public void CheckIsExistTellsWhetherARowMatches()
    {
        Assert.True(h.CheckIsExist("select 1 from Items where Name = 'b'"));
        Assert.False(h.CheckIsExist("select 1 from Items where Id = @id", CommandType.Text, new SqlParameter("@id", 99)));
    }

    [Fact]
    public void SqlTransactionCommitsAllOrRollsBackAndRethrows()
    {
        h.ExecuteCommand("create table Tx(Id int primary key)");
        // The empty entry doesn't stop the transaction; both inserts are committed.
        h.ExecuteSqlTransaction(new ArrayList { "insert into Tx values (1)", "", "insert into Tx values (2)" });
        Assert.Equal(2L, Count("Tx"));

        // The second insert repeats key 1, so the whole batch rolls back, Id 3 included, and the
        // SqlException reaches the caller.
        Assert.Throws<SqlException>(() => h.ExecuteSqlTransaction(new ArrayList { "insert into Tx values (3)", "insert into Tx values (1)" }));
        Assert.Equal(2L, Count("Tx"));
        Assert.False(h.CheckIsExist("select 1 from Tx where Id = 3"));
    }

    [Fact]
    public void BadStatementIsLoggedAndThrownAsSqlException()
    {
        // A GUID in the table name makes the expected log line unique, so an entry from an earlier
        // run can't satisfy the check.
        string table = "Missing" + Guid.NewGuid().ToString("N");
        Assert.Throws<SqlException>(() => h.ExecuteScalar("select * from " + table));
        // The failure is written to Logger.LogFile with the method name and the statement in
        // brackets.
        Assert.Contains(File.ReadAllLines(Logger.LogFile), line => line.Contains("ExecuteScalar[select * from " + table + "]"));
    }

    [Fact]
    public void ConnectionOpensOnUseReopensAndFollowsConnectionString()
    {
        var helper = new SqlHelperEx(fx.Conn);
        // The helper opens no connection until its first call.
        Assert.Null(helper.conn);
        Assert.Equal("first", helper.ExecuteScalar("select Name from Marker"));
        Assert.Equal(ConnectionState.Open, helper.conn.State);

        helper.CloseConnection();
        Assert.Equal(ConnectionState.Closed, helper.conn.State);
        // After closing, a new connection string makes the next call open against the second
        // server.
        helper.ConnectionString(fx.Conn2);
        Assert.Equal("second", helper.ExecuteScalar("select Name from Marker"));
        Assert.Equal(ConnectionState.Open, helper.conn.State);
        helper.Close();
    }

    [Fact]
    public void GetSysMsgReadsTSysMessage()
    {
        // SysMessage reads through the static SqlHelper.ConnectionString, not through an
        // SqlHelperEx instance; an unknown id gives an empty string.
        SqlHelper.ConnectionString = fx.Conn;
        Assert.Equal("Saved", SysMessage.GetSysMsg("E001"));
        Assert.Equal("", SysMessage.GetSysMsg("NONE"));
    }

    [Fact]
    public void ParametersAreBuiltWithoutAServer()
    {
        var helper = new SqlHelperEx();
        // Each spec splits on '~' into name, type, direction, size and value; an empty value field
        // leaves Value null, while "12" stays a string.
        SqlParameter[] p = helper.QucikCreatePrams(new[] { "@id~Int~Input~4~12", "@name~NVarChar~Output~50~" });
        Assert.Equal(new object[] { "@id", SqlDbType.Int, ParameterDirection.Input, 4, "12" },
            new object[] { p[0].ParameterName, p[0].SqlDbType, p[0].Direction, p[0].Size, p[0].Value });
        Assert.Equal(new object[] { "@name", SqlDbType.NVarChar, ParameterDirection.Output, 50, null },
            new object[] { p[1].ParameterName, p[1].SqlDbType, p[1].Direction, p[1].Size, p[1].Value });

        // Parallel arrays: index i of each array describes parameter i.
        SqlParameter[] q = helper.CreatePrams(new[] { "@n" }, new[] { SqlDbType.VarChar }, new[] { ParameterDirection.InputOutput }, new[] { 10 }, new[] { "x" });
        Assert.Equal(ParameterDirection.InputOutput, q[0].Direction);
        Assert.Equal("x", q[0].Value);
    }

    [Fact]
    public void ColumnCaptionsAndFiltersWorkWithoutAServer()
    {
        var helper = new SqlHelperEx();
        var dt = new DataTable();
        dt.Columns.Add("Name").Caption = "名称";
        dt.Columns.Add("Age", typeof(int));
        dt.Rows.Add("Ann", 25);
        dt.Rows.Add("Bob", 35);
        dt.Rows.Add("Cid", 41);

        // Returns a copy in which captions become column names; Age has no caption set, and
        // DataColumn.Caption defaults to the column name, so it keeps "Age". The source table is
        // left unchanged.
        DataTable cn = helper.ChgColNameToCN(dt);
        Assert.Equal(new[] { "名称", "Age" }, cn.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal("Name", dt.Columns[0].ColumnName);

        // The filter returns a new table and leaves all three source rows in place.
        DataTable old = helper.FilterDataTable(dt, "Age > 30");
        Assert.Equal(new[] { "Bob", "Cid" }, old.Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
        Assert.Equal(3, dt.Rows.Count);
    }

    [Fact]
    public void StoredProcedureCommandAndDataSet()
    {
        Assert.Equal(1, h.ExecuteCommand("AddLog", CommandType.StoredProcedure, new SqlParameter("@msg", "hello")));
        Assert.True(h.CheckIsExist("select 1 from Log where Msg = 'hello'"));

        // A name plus a parameter array runs as a stored procedure; @min 2 keeps Ids 2 and 3.
        DataSet ds = h.ExecuteDataSet("ItemsFrom", new[] { new SqlParameter("@min", 2) });
        Assert.Equal(new[] { 2, 3 }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => (int)r["Id"]));
    }

    [Fact]
    public void ProcedureDataSetNamesTablesInOrder()
    {
        // Table names are applied in result order. An empty name is replaced by 32 uppercase hex
        // characters, as the regex below checks. With @min 3, the first set holds only Id 3, and
        // the second holds all three names.
        DataSet ds = h.ExecuteDataSet("TwoSets", new[] { new SqlParameter("@min", 3) }, new[] { "ids", "" });
        Assert.Equal("ids", ds.Tables[0].TableName);
        Assert.Equal(3, ds.Tables[0].Rows[0]["Id"]);
        Assert.Matches("^[0-9A-F]{32}$", ds.Tables[1].TableName);
        Assert.Equal(3, ds.Tables[1].Rows.Count);
    }

    [Fact]
    public void ExecuteProcReturnsOutputParametersByName()
    {
        // Only the two output parameters are returned, keyed by name. With @min 2, @cnt counts Ids
        // 2 and 3, giving 2, and MAX(Name) gives "c".
        Hashtable ht = h.ExecuteProc("ItemStats", h.QucikCreatePrams(new[] { "@min~Int~Input~4~2", "@cnt~Int~Output~4~", "@top~NVarChar~Output~50~" }));
        Assert.Equal(2, ht.Count);
        Assert.Equal(2, ht["@cnt"]);
        Assert.Equal("c", ht["@top"]);
    }

    [Fact]
    public void ProcWithTransCommitsOnTAndRollsBackOtherwise()
    {
        // @istrue is 'T' only for a positive id; the helper commits on 'T' and rolls back
        // otherwise, so the row with Id -1 never stays.
        Func<int, string> add = id => (string)h.ExecuteProcWithTrans("AddChecked", new[]
        {
            new SqlParameter("@id", id), new SqlParameter("@name", "n" + id),
            new SqlParameter("@istrue", SqlDbType.Char, 1) { Direction = ParameterDirection.Output },
        })["@istrue"];
        Assert.Equal("T", add(5));
        Assert.Equal("F", add(-1));
        Assert.True(h.CheckIsExist("select 1 from Checked where Id = 5"));
        Assert.False(h.CheckIsExist("select 1 from Checked where Id = -1"));
    }

    /// <summary>
    /// Joins Id and Name from each row element; the using disposes the reader once reading ends.
    /// </summary>
    private static List<string> Ids(XmlReader xr)
    {
        var ids = new List<string>();
        using (xr)
            while (xr.Read())
                if (xr.NodeType == XmlNodeType.Element && xr.Name == "row") ids.Add(xr.GetAttribute("Id") + xr.GetAttribute("Name"));
        return ids;
    }

    [Fact]
    public void XmlReaderOnTextAndOnCachedProcedureParameters()
    {
        Assert.Equal(new[] { "1a" }, Ids(h.ExecuteXmlReader(CommandType.Text, "SELECT Id, Name FROM Items WHERE Id = 1 FOR XML RAW")));

        // Values are matched to the procedure's parameters by position; passing more values than
        // it has parameters throws ArgumentException.
        Assert.Equal(new[] { "2b", "3c" }, Ids(h.ExecuteXmlReader("ItemsXml", 2)));
        Assert.Equal(new[] { "3c" }, Ids(h.ExecuteXmlReader("ItemsXml", 3)));
        // The transaction overload must return the same rows; disposing the uncommitted
        // transaction rolls it back.
        using (SqlTransaction t = h.Connection.BeginTransaction()) Assert.Equal(new[] { "3c" }, Ids(h.ExecuteXmlReader(t, "ItemsXml", 3)));
        Assert.Throws<ArgumentException>(() => h.ExecuteXmlReader("ItemsXml", 1, 2));

        // with the procedure gone, only the cache can still give its parameters
        h.ExecuteCommand("DROP PROCEDURE ItemsXml");
        SqlParameter[] cached = SqlHelperParameterCache.GetSpParameterSet(fx.Conn, "ItemsXml");
        // The cached set still has the name and type found when the procedure existed.
        Assert.Equal(new[] { "@min" }, cached.Select(p => p.ParameterName));
        Assert.Equal(SqlDbType.Int, cached[0].SqlDbType);
    }

    [Fact]
    public void DatatableToSqlServerInsertsAddedRows()
    {
        var dt = new DataTable();
        dt.Columns.Add("Id", typeof(int));
        dt.Columns.Add("Name", typeof(string));
        dt.Rows.Add(7, "seven");
        dt.Rows.Add(8, "eight");
        // Rows in the Added state are inserted into Imported.
        h.DatatableToSqlServer(dt, "Imported");
        DataTable back = h.ExecuteDataTable("select Id, Name from Imported order by Id");
        Assert.Equal(new[] { "7seven", "8eight" }, back.Rows.Cast<DataRow>().Select(r => r["Id"] + (string)r["Name"]));
    }
}
