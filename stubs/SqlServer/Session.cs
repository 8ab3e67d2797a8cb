// Stand-in for Microsoft SQL Server, which cannot run on this machine. It is a small TDS 7.4
// endpoint that speaks just what Mono's System.Data.SqlClient sends (PRELOGIN without TLS, LOGIN7,
// SQL batches, RPC, transaction manager requests, attention) and runs every statement on SQLite.
// Start: mono SqlServer.exe PORT DATAFILE.db [PASSWORD]  (listens on 127.0.0.1:PORT, prints "listening");
// with PASSWORD, a login that does not carry it fails as SQL Server's does (error 18456).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            string file = Path.GetFullPath(args[1]);
            if (args.Length > 2) Session.Password = args[2];
            using (var db = Session.Open(file))
            using (var c = new SQLiteCommand(Session.Schema, db)) c.ExecuteNonQuery();
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening");
            Console.Out.Flush();
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new Session(client, file).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>An error that goes to the client as an ERROR token with this number.</summary>
    sealed class ServerError : Exception
    {
        public readonly int Number;
        public ServerError(string message, int number) : base(message) { Number = number; }
    }

    /// <summary>A parameter of an RPC request.</summary>
    sealed class Par
    {
        public string Name;
        public bool ByRef;
        public TType Type;
        public object Value;
    }

    /// <summary>One client connection with its own SQLite connection.</summary>
    sealed class Session
    {
        /// <summary>The stand-in's own tables: stored procedures and their parameters, as
        /// sp_procedure_params_100_managed lists them (column names and types are what the client reads).</summary>
        public const string Schema = @"PRAGMA journal_mode=WAL;
CREATE TABLE IF NOT EXISTS __procs(name TEXT PRIMARY KEY COLLATE NOCASE, body TEXT);
CREATE TABLE IF NOT EXISTS __procparams(proc TEXT COLLATE NOCASE, ord int, PARAMETER_NAME nvarchar(128),
 PARAMETER_TYPE smallint, MANAGED_DATA_TYPE smallint, CHARACTER_MAXIMUM_LENGTH int, NUMERIC_PRECISION smallint,
 NUMERIC_SCALE smallint, SS_DATETIME_PRECISION int, TYPE_CATALOG_NAME nvarchar(128), TYPE_SCHEMA_NAME nvarchar(128),
 TYPE_NAME nvarchar(128), XML_CATALOGNAME nvarchar(128), XML_SCHEMANAME nvarchar(128), XML_SCHEMACOLLECTIONNAME nvarchar(128),
 DEFAULT_VALUE text)";

        const string ParamsQuery = @"SELECT PARAMETER_NAME, PARAMETER_TYPE, MANAGED_DATA_TYPE, CHARACTER_MAXIMUM_LENGTH,
 NUMERIC_PRECISION, NUMERIC_SCALE, SS_DATETIME_PRECISION, TYPE_CATALOG_NAME, TYPE_SCHEMA_NAME, TYPE_NAME, XML_CATALOGNAME,
 XML_SCHEMANAME, XML_SCHEMACOLLECTIONNAME FROM __procparams WHERE proc = @procedure_name ORDER BY ord";

        /// <summary>The password every login must carry, or null to take any.</summary>
        public static string Password;

        const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
        const int MORE = 1, ERROR = 2, COUNT = 0x10;

        readonly TcpClient tcp;
        readonly Stream net;
        readonly SQLiteConnection db;
        TokenWriter w;
        int packetSize = 4096, packetId;
        long tranId, lastTran;
        bool fmtOnly, browse;

        public static SQLiteConnection Open(string file)
        {
            var c = new SQLiteConnection("Data Source=" + file + ";Pooling=False");
            c.Open();
            // Each session holds its own SQLite connection, and SQLite locks the whole database
            // file for a write. A second writer therefore waits up to 10 seconds and then fails
            // with SQLITE_BUSY, whereas SQL Server locks rows and by default waits without a time
            // limit.
            using (var cmd = new SQLiteCommand("PRAGMA busy_timeout=10000", c)) cmd.ExecuteNonQuery();
            return c;
        }

        public Session(TcpClient client, string file)
        {
            tcp = client;
            net = client.GetStream();
            db = Open(file);
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] msg;
                while ((msg = Receive(out type, out status)) != null)
                {
                    w = new TokenWriter();
                    if ((status & 0x18) != 0) Reset((status & 0x08) != 0);
                    int size = packetSize;
                    switch (type)
                    {
                        case 18: PreLogin(); break;
                        case 16: size = Login(msg); break;
                        case 1: Batch(msg); break;
                        case 3: Rpc(msg); break;
                        case 14: TransactionRequest(msg); break;
                        case 6: w.Done(DONE, 0x20, 0, 0); break; // attention: acknowledge
                        default: return;
                    }
                    Send(w.ToArray());
                    packetSize = size;
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is SocketException)) Console.Error.WriteLine(e);
            }
            finally
            {
                db.Dispose();
                tcp.Close();
            }
        }

        // ---- packets -----------------------------------------------------------------------

        byte[] Receive(out byte type, out byte status)
        {
            var all = new MemoryStream();
            type = status = 0;
            for (bool first = true; ; first = false)
            {
                var h = new byte[8];
                if (!ReadFull(h)) return null;
                if (first) { type = h[0]; status = h[1]; }
                var body = new byte[(h[2] << 8 | h[3]) - 8];
                if (!ReadFull(body)) return null;
                all.Write(body, 0, body.Length);
                if ((h[1] & 1) != 0) return all.ToArray();
            }
        }

        bool ReadFull(byte[] b)
        {
            for (int at = 0, n; at < b.Length; at += n)
                if ((n = net.Read(b, at, b.Length - at)) <= 0) return false;
            return true;
        }

        void Send(byte[] data)
        {
            int at = 0;
            do
            {
                int n = Math.Min(packetSize - 8, data.Length - at);
                var p = new byte[n + 8];
                p[0] = 4;
                p[1] = (byte)(at + n >= data.Length ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
                // Every response packet carries server process id 51, whatever the connection,
                // whereas SQL Server gives each session its own id.
                p[5] = 51;
                p[6] = (byte)++packetId;
                Buffer.BlockCopy(data, at, p, 8, n);
                net.Write(p, 0, p.Length);
                at += n;
            } while (at < data.Length);
        }

        // ---- login and transactions --------------------------------------------------------

        void PreLogin()
        {
            // options VERSION, ENCRYPTION (2 = not supported, so no TLS), MARS (off); offsets are big-endian
            w.Raw(new byte[] { 0, 0, 16, 0, 6, 1, 0, 22, 0, 1, 4, 0, 23, 0, 1, 0xFF, 11, 0, 0, 0, 0, 0, 2, 0 });
        }

        int Login(byte[] p)
        {
            int size = BitConverter.ToInt32(p, 8);
            int at = p[68] | p[69] << 8, chars = p[70] | p[71] << 8;
            // A login that names no database lands in master here, whereas SQL Server uses the
            // login's default database.
            string dbName = chars > 0 ? Encoding.Unicode.GetString(p, at, chars * 2) : "master";
            // offsets and lengths of the user name and password; the password's bytes come with
            // their nibbles swapped and XORed with 0xA5 (MS-TDS LOGIN7)
            var r = new RequestReader(p, 40);
            int userAt = r.U16(), userChars = r.U16(), pwdAt = r.U16(), pwdChars = r.U16();
            byte[] pwd = new RequestReader(p, pwdAt).Bytes(pwdChars * 2);
            for (int i = 0, b; i < pwd.Length; i++) { b = pwd[i] ^ 0xA5; pwd[i] = (byte)(b << 4 | b >> 4); }
            // Only the password is compared, and any user name passes, whereas SQL Server checks
            // the pair against its logins.
            if (Password != null && Encoding.Unicode.GetString(pwd) != Password)
            {
                Error(new ServerError("Login failed for user '" + new RequestReader(p, userAt).Str(userChars) + "'.", 18456), "");
                w.Done(DONE, ERROR, 0, 0);
                return packetSize;
            }
            EnvString(1, dbName, "master");
            w.Token(0xE3, b => { b.U8(7); b.U8(5); b.Raw(TType.Coll); b.U8(0); });
            EnvString(2, "us_english", "");
            w.Token(0xAD, b => { b.U8(1); b.Raw(new byte[] { 0x74, 0, 0, 4 }); b.BStr("SqlServer stand-in"); b.Raw(new byte[] { 11, 0, 0, 0 }); });
            size = size >= 512 && size <= 32767 ? size : 4096;
            EnvString(4, size.ToString(), "4096");
            w.Done(DONE, 0, 0, 0);
            return size;
        }

        void EnvString(int type, string now, string old)
        {
            w.Token(0xE3, b => { b.U8(type); b.BStr(now); b.BStr(old); });
        }

        /// <summary>Begin (5), commit (7) and rollback (8) map onto SQLite's BEGIN, COMMIT, ROLLBACK.</summary>
        void TransactionRequest(byte[] p)
        {
            // Only begin (5), commit (7) and rollback (8) act. Any other request, such as saving a
            // transaction point (9), gets a bare DONE, and the isolation level and transaction
            // name in the request are ignored, whereas SQL Server applies them.
            int request = BitConverter.ToUInt16(p, BitConverter.ToInt32(p, 0));
            try
            {
                if (request == 5)
                {
                    Exec("BEGIN");
                    tranId = ++lastTran;
                    w.Token(0xE3, b => { b.U8(8); b.U8(8); b.Raw(BitConverter.GetBytes(tranId)); b.U8(0); });
                }
                else if (request == 7 || request == 8)
                {
                    if (request == 7) Exec("COMMIT"); else Rollback();
                    long old = tranId;
                    tranId = 0;
                    w.Token(0xE3, b => { b.U8(request == 7 ? 9 : 10); b.U8(0); b.U8(8); b.Raw(BitConverter.GetBytes(old)); });
                }
                w.Done(DONE, 0, 0, 0);
            }
            catch (Exception e)
            {
                Error(e, "");
                w.Done(DONE, ERROR, 0, 0);
            }
        }

        void Rollback()
        {
            try { Exec("ROLLBACK"); } catch (SQLiteException) { } // SQLite may have ended it already
        }

        /// <summary>The reset-connection flag of a pooled connection that is used again.</summary>
        void Reset(bool endTransaction)
        {
            // Only these two settings are cleared, whereas SQL Server's reset also drops temporary
            // tables and returns the other SET options and the database to their login values.
            fmtOnly = browse = false;
            if (endTransaction && tranId != 0) { Rollback(); tranId = 0; }
        }

        // ---- requests ----------------------------------------------------------------------

        void Batch(byte[] p)
        {
            int at = BitConverter.ToInt32(p, 0); // ALL_HEADERS
            int ret = 0;
            bool ok = Run(Encoding.Unicode.GetString(p, at, p.Length - at), new Dictionary<string, object>(), DONE, ref ret, "");
            w.Done(DONE, ok ? 0 : ERROR, 0, 0);
        }

        void Rpc(byte[] p)
        {
            var r = new RequestReader(p, BitConverter.ToInt32(p, 0));
            while (!r.End)
            {
                int len = r.U16();
                // Procedure ids other than 10 become "?" and then fail as an unknown procedure,
                // whereas SQL Server also takes ids such as 11 (sp_prepare), 12 (sp_execute) and
                // 13 (sp_prepexec).
                string name = len != 0xFFFF ? r.Str(len) : r.U16() == 10 ? "sp_executesql" : "?";
                r.U16(); // option flags
                var pars = new List<Par>();
                Exception bad = null;
                try
                {
                    while (!r.End && r.B[r.P] != 0xFF && r.B[r.P] != 0x80)
                    {
                        var par = new Par { Name = r.Str(r.U8()), ByRef = (r.U8() & 1) != 0, Type = TType.Read(r) };
                        par.Value = par.Type.ReadValue(r);
                        pars.Add(par);
                    }
                }
                catch (NotSupportedException e) { bad = e; r.P = r.B.Length; }
                bool more = !r.End;
                if (more) r.U8();
                Call(Bare(name), pars, more, bad);
            }
        }

        static string Bare(string name)
        {
            // Only the last dotted part counts, so dbo.p and sales.p name the same procedure here,
            // whereas SQL Server keeps them apart by schema.
            return name.Split('.').Last().Trim('[', ']', '"', ' ');
        }

        void Call(string name, List<Par> pars, bool more, Exception bad)
        {
            var ps = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var par in pars.Where(x => x.Name.Length > 0)) ps[par.Name.TrimStart('@')] = par.Value;
            int ret = 0;
            bool ok;
            if (bad != null) { Error(bad, name); ok = false; }
            else if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var par in pars.Take(2)) ps.Remove(par.Name.TrimStart('@'));
                ok = Run(Convert.ToString(pars[0].Value), ps, DONEINPROC, ref ret, "");
            }
            else if (name.StartsWith("sp_procedure_params_", StringComparison.OrdinalIgnoreCase))
                ok = Run(ParamsQuery, ps, DONEINPROC, ref ret, name);
            else
                ok = RunProcedure(name, ps, ref ret);
            if (ok)
            {
                try
                {
                    var tail = new TokenWriter();
                    tail.U8(0x79); tail.U32(ret); // RETURNSTATUS
                    for (int i = 0; i < pars.Count; i++)
                    {
                        var par = pars[i];
                        if (!par.ByRef) continue;
                        object v;
                        ps.TryGetValue(par.Name.TrimStart('@'), out v);
                        tail.U8(0xAC); tail.U16(i); tail.BStr(par.Name); tail.U8(1); tail.U32(0); tail.U16(0);
                        par.Type.WriteInfo(tail);
                        par.Type.WriteValue(tail, v);
                    }
                    w.Raw(tail.ToArray());
                }
                catch (Exception e) { Error(e, name); ok = false; }
            }
            w.Done(DONEPROC, (ok ? 0 : ERROR) | (more ? MORE : 0), 0, 0);
        }

        bool RunProcedure(string name, Dictionary<string, object> ps, ref int ret)
        {
            var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            string body;
            try
            {
                body = Scalar("SELECT body FROM __procs WHERE name = @p0", name) as string;
                if (body == null) throw new ServerError("Could not find stored procedure '" + name + "'.", 2812);
                using (var c = Cmd("SELECT PARAMETER_NAME, DEFAULT_VALUE FROM __procparams WHERE proc = @p0 AND ord > 0 ORDER BY ord", name))
                using (var r = c.ExecuteReader())
                    while (r.Read())
                    {
                        string p = r.GetString(0).TrimStart('@');
                        object v;
                        // A declared parameter that the caller did not send takes its default, or
                        // NULL if it has none, whereas SQL Server fails such a call. Sent
                        // parameters that the procedure does not declare are dropped here rather
                        // than rejected.
                        if (!ps.TryGetValue(p, out v)) v = r.IsDBNull(1) ? DBNull.Value : Scalar("SELECT " + r.GetString(1));
                        args[p] = v;
                    }
            }
            catch (Exception e) { Error(e, name); return false; }
            bool ok = Run(body, args, DONEINPROC, ref ret, name);
            foreach (var a in args) if (ps.ContainsKey(a.Key)) ps[a.Key] = a.Value;
            return ok;
        }

        // ---- statements --------------------------------------------------------------------

        static Match Rx(string s, string pattern)
        {
            return Regex.Match(s, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>Runs T-SQL text statement by statement on SQLite; the first failure is sent as an
        /// ERROR token (what came of that statement so far is dropped) and ends the run.</summary>
        bool Run(string sql, Dictionary<string, object> ps, byte done, ref int ret, string proc)
        {
            long mark = w.Length;
            try
            {
                var m = Rx(sql, @"^\s*CREATE\s+PROC(?:EDURE)?\s+([\w.\[\]]+)\s*(.*?)\s+AS\s+(.*)$");
                if (m.Success)
                {
                    CreateProcedure(Bare(m.Groups[1].Value), m.Groups[2].Value, m.Groups[3].Value);
                    w.Done(done, MORE, 0, 0);
                    return true;
                }
                foreach (string s in Split(sql))
                {
                    mark = w.Length;
                    if (!Statement(s, ps, done, ref ret)) break;
                }
                return true;
            }
            catch (Exception e)
            {
                // SQL Server, by contrast, goes on with the batch's next statement after most
                // severity-16 errors.
                w.Cut(mark);
                Error(e, proc);
                return false;
            }
        }

        void Error(Exception e, string proc)
        {
            var se = e as ServerError;
            string msg = e is SQLiteException ? e.Message.Replace("\r\n", " ").Replace('\n', ' ') : e.Message;
            w.Token(0xAA, b =>
            {
                b.U32(se != null ? se.Number : 50000); b.U8(1); b.U8(16);
                b.UsStr(msg); b.BStr("SQLSTANDIN"); b.BStr(proc); b.U32(1);
            });
        }

        /// <summary>Splits a batch at semicolons outside quotes, brackets and comments; the SET options
        /// that the client puts before and after a statement without a semicolon are split off too.</summary>
        static List<string> Split(string sql)
        {
            sql = Regex.Replace(sql, @"\bSET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\b", ";$0;", RegexOptions.IgnoreCase);
            var list = new List<string>();
            var sb = new StringBuilder();
            char quote = '\0';
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '[') quote = ']';
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-') quote = '\n';
                else if (c == ';') { list.Add(sb.ToString()); sb.Clear(); continue; }
                sb.Append(c);
            }
            list.Add(sb.ToString());
            return list.Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        /// <summary>Runs one statement; false after RETURN.</summary>
        bool Statement(string s, Dictionary<string, object> ps, byte done, ref int ret)
        {
            Match m;
            // Options other than FMTONLY and NO_BROWSETABLE, such as NOCOUNT, are accepted and
            // have no effect, so row counts are still sent after SET NOCOUNT ON.
            if ((m = Rx(s, @"^SET\s+(\w+)\s+(ON|OFF)$")).Success)
            {
                bool on = m.Groups[2].Value.ToUpperInvariant() == "ON";
                string option = m.Groups[1].Value.ToUpperInvariant();
                if (option == "FMTONLY") fmtOnly = on;
                if (option == "NO_BROWSETABLE") browse = on;
            }
            else if ((m = Rx(s, @"^DROP\s+PROC(?:EDURE)?\s+([\w.\[\]]+)$")).Success)
            {
                string name = Bare(m.Groups[1].Value);
                if (Exec("DELETE FROM __procs WHERE name = @p0", name) == 0)
                    throw new ServerError("Cannot drop the procedure '" + name + "', because it does not exist.", 3701);
                Exec("DELETE FROM __procparams WHERE proc = @p0", name);
            }
            else if ((m = Rx(s, @"^SET\s+@(\w+)\s*=(.*)$")).Success)
                Assign(new List<string> { m.Groups[1].Value }, "SELECT " + m.Groups[2].Value, ps);
            else if (Rx(s, @"^SELECT\s+@\w+\s*=[^=]").Success)
            {
                var names = new List<string>();
                string q = Regex.Replace(s, @"(^SELECT\s+|,\s*)@(\w+)\s*=(?!=)",
                    x => { names.Add(x.Groups[2].Value); return x.Groups[1].Value; }, RegexOptions.IgnoreCase);
                Assign(names, q, ps);
            }
            else if ((m = Rx(s, @"^RETURN\b(.*)$")).Success)
            {
                ret = m.Groups[1].Value.Trim().Length == 0 ? 0 : Convert.ToInt32(Scalar("SELECT " + m.Groups[1].Value, ps));
                return false;
            }
            else
            {
                // Anything not matched above goes to SQLite as written, apart from a trailing FOR
                // XML RAW and a leading SELECT TOP n. T-SQL such as DECLARE, IF or EXEC is
                // therefore handed to SQLite's grammar, which has no such statements.
                bool xml = (m = Rx(s, @"^(.*?)\s+FOR\s+XML\s+RAW$")).Success;
                if (xml) s = m.Groups[1].Value;
                if ((m = Rx(s, @"^SELECT\s+TOP\s+(\d+)\s+(.*)$")).Success)
                    s = "SELECT " + m.Groups[2].Value + " LIMIT " + m.Groups[1].Value;
                Query(s, ps, done, xml);
                return true;
            }
            w.Done(done, MORE, 0, 0);
            return true;
        }

        /// <summary>SET @p = expr and SELECT @p = expr [FROM ...]: SQLite evaluates the SELECT, the
        /// last row's values go to the parameters in order.</summary>
        void Assign(List<string> names, string query, Dictionary<string, object> ps)
        {
            using (var c = Cmd(query, ps))
            using (var r = c.ExecuteReader())
                while (r.Read())
                    for (int i = 0; i < names.Count; i++) ps[names[i]] = r.GetValue(i);
        }

        /// <summary>One statement on SQLite: a result set (COLMETADATA, ROWs; with browse mode on, also
        /// TABNAME and COLINFO) or a row count, then DONE.</summary>
        void Query(string s, Dictionary<string, object> ps, byte done, bool xml)
        {
            string verb = Rx(s, @"^\w+").Value.ToUpperInvariant();
            bool select = verb == "SELECT" || verb == "WITH" || verb == "VALUES" || verb == "PRAGMA";
            bool schemaOnly = fmtOnly && select;
            if (fmtOnly && !select) { w.Done(done, MORE, 0, 0); return; }
            string[] names, tables = null, origins = null;
            TType[] types;
            var rows = new List<object[]>();
            using (var c = Cmd(s, ps))
            using (var r = c.ExecuteReader(schemaOnly ? CommandBehavior.SchemaOnly : CommandBehavior.Default))
            {
                int n = r.FieldCount;
                if (n == 0)
                {
                    bool dml = verb == "INSERT" || verb == "UPDATE" || verb == "DELETE" || verb == "REPLACE";
                    if (dml) w.Done(done, MORE | COUNT, 0xC3, r.RecordsAffected); else w.Done(done, MORE, 0, 0);
                    return;
                }
                while (!schemaOnly && r.Read())
                {
                    var row = new object[n];
                    r.GetValues(row);
                    rows.Add(row);
                }
                names = new string[n];
                types = new TType[n];
                for (int i = 0; i < n; i++)
                {
                    names[i] = r.GetName(i);
                    string decl = r.GetDataTypeName(i);
                    var first = rows.Select(x => x[i]).FirstOrDefault(x => !(x is DBNull));
                    var t = decl.Length > 0 || first == null ? r.GetFieldType(i) : first.GetType();
                    var dm = Regex.Match(decl, @"\(\s*\d+\s*,\s*(\d+)");
                    byte scale = dm.Success ? byte.Parse(dm.Groups[1].Value)
                        : (byte)rows.Select(x => x[i]).OfType<decimal>().Select(d => (decimal.GetBits(d)[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max();
                    types[i] = TType.For(t, scale);
                }
                if (browse)
                {
                    tables = Enumerable.Range(0, n).Select(i => r.GetTableName(i) ?? "").ToArray();
                    origins = Enumerable.Range(0, n).Select(i => r.GetOriginalName(i) ?? "").ToArray();
                }
            }
            if (xml)
            {
                var cols = names;
                rows = rows.Select(row => new object[] { XmlRow(cols, row) }).ToList();
                names = new[] { "XML_F52E2B61-18A1-11d1-B105-00805F49916B" };
                types = new[] { TType.NVarMax };
            }
            w.U8(0x81); w.U16(names.Length); // COLMETADATA
            for (int i = 0; i < names.Length; i++)
            {
                // Every column is flagged nullable, whatever NOT NULL the table declares, whereas
                // SQL Server reports each column's real nullability.
                w.U32(0); w.U16(0x09); // nullable, updatable
                types[i].WriteInfo(w);
                w.BStr(names[i]);
            }
            if (browse && !xml) BrowseInfo(names, tables, origins);
            foreach (var row in rows)
            {
                w.U8(0xD1);
                for (int i = 0; i < row.Length; i++) types[i].WriteValue(w, row[i]);
            }
            w.Done(done, MORE | COUNT, 0xC1, rows.Count);
        }

        static string XmlRow(string[] names, object[] row)
        {
            var sb = new StringBuilder("<row");
            for (int i = 0; i < names.Length; i++)
                if (!(row[i] is DBNull))
                    sb.Append(' ').Append(XmlConvert.EncodeLocalName(names[i])).Append("=\"").Append(SecurityElement.Escape(TType.Text(row[i]))).Append('"');
            return sb.Append("/>").ToString();
        }

        /// <summary>TABNAME and COLINFO: base table and column of each result column, and its key flag
        /// (from PRAGMA table_info), as SqlCommandBuilder needs them.</summary>
        void BrowseInfo(string[] names, string[] tables, string[] origins)
        {
            var tabs = tables.Where(t => t.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string t in tabs)
                using (var c = Cmd("PRAGMA table_info(\"" + t.Replace("\"", "\"\"") + "\")"))
                using (var r = c.ExecuteReader())
                    while (r.Read())
                        if (Convert.ToInt64(r["pk"]) > 0) keys.Add(t + "." + r["name"]);
            w.Token(0xA4, b => { foreach (string t in tabs) { b.U8(1); b.UsStr(t); } });
            w.Token(0xA5, b =>
            {
                for (int i = 0; i < names.Length; i++)
                {
                    int table = tabs.FindIndex(t => t.Equals(tables[i], StringComparison.OrdinalIgnoreCase)) + 1;
                    bool other = table > 0 && origins[i] != names[i];
                    b.U8(i + 1); b.U8(table);
                    b.U8((table == 0 ? 0x04 : 0) | (keys.Contains(tables[i] + "." + origins[i]) ? 0x08 : 0) | (other ? 0x20 : 0));
                    if (other) b.BStr(origins[i]);
                }
            });
        }

        /// <summary>CREATE PROCEDURE name @a int, @b nvarchar(50) OUTPUT AS body: kept in __procs and
        /// __procparams (with the @RETURN_VALUE row first, as SQL Server lists it).</summary>
        void CreateProcedure(string name, string paramList, string body)
        {
            // Creating a name that already exists fails on the primary key of __procs and reaches
            // the client as error 50000, whereas SQL Server reports 2714. The body is stored as
            // text without being parsed, so its syntax errors show only when it runs, whereas SQL
            // Server rejects them at creation.
            Exec("INSERT INTO __procs(name, body) VALUES(@p0, @p1)", name, body);
            const string insert = "INSERT INTO __procparams(proc, ord, PARAMETER_NAME, PARAMETER_TYPE, MANAGED_DATA_TYPE, " +
                "CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, TYPE_NAME, DEFAULT_VALUE) VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)";
            Exec(insert, name, 0, "@RETURN_VALUE", 4, (int)SqlDbType.Int, null, 10, 0, "int", null);
            var ms = Regex.Matches(paramList, @"@(\w+)\s+(\w+)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?\s*(?:=\s*('(?:[^']|'')*'|[-\w.]+))?\s*(OUT(?:PUT)?\b)?", RegexOptions.IgnoreCase);
            int ord = 0;
            foreach (Match m in ms)
            {
                var type = TypeOf(m.Groups[2].Value);
                string size = m.Groups[3].Value;
                bool sized = type == SqlDbType.Char || type == SqlDbType.NChar || type == SqlDbType.VarChar || type == SqlDbType.NVarChar
                    || type == SqlDbType.Binary || type == SqlDbType.VarBinary;
                bool dec = type == SqlDbType.Decimal;
                object length = !sized ? null : size == "" ? 1 : size.Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : (object)int.Parse(size);
                Exec(insert, name, ++ord, "@" + m.Groups[1].Value, m.Groups[6].Success ? 2 : 1, (int)type, length,
                    dec ? (object)(size == "" ? 18 : int.Parse(size)) : null, dec ? (object)(m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0) : null,
                    m.Groups[2].Value.ToLowerInvariant(), m.Groups[5].Success ? m.Groups[5].Value : null);
            }
        }

        static SqlDbType TypeOf(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "integer": return SqlDbType.Int;
                case "numeric": return SqlDbType.Decimal;
                case "sysname": return SqlDbType.NVarChar;
            }
            SqlDbType t;
            if (Enum.TryParse(name, true, out t) && !char.IsDigit(name[0])) return t;
            throw new ServerError("Column, parameter, or variable: Cannot find data type " + name + ".", 2715);
        }

        // ---- SQLite helpers ----------------------------------------------------------------

        /// <summary>A command with the named parameters bound (decimal as double, which SQLite has).</summary>
        SQLiteCommand Cmd(string sql, Dictionary<string, object> ps)
        {
            var c = new SQLiteCommand(sql, db);
            foreach (var p in ps)
                c.Parameters.AddWithValue("@" + p.Key, p.Value is decimal ? (double)(decimal)p.Value : p.Value ?? DBNull.Value);
            return c;
        }

        /// <summary>A command with positional values bound as @p0, @p1, ...</summary>
        SQLiteCommand Cmd(string sql, params object[] args)
        {
            var ps = new Dictionary<string, object>();
            for (int i = 0; i < args.Length; i++) ps["p" + i] = args[i];
            return Cmd(sql, ps);
        }

        int Exec(string sql, params object[] args)
        {
            using (var c = Cmd(sql, args)) return c.ExecuteNonQuery();
        }

        object Scalar(string sql, params object[] args)
        {
            using (var c = Cmd(sql, args)) return c.ExecuteScalar();
        }

        object Scalar(string sql, Dictionary<string, object> ps)
        {
            using (var c = Cmd(sql, ps)) return c.ExecuteScalar();
        }
    }
}
