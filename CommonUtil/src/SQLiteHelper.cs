/*
 * Wraps one shared System.Data.SQLite connection behind static helpers. The Connection property
 * creates that connection on first use from DbName and DbPwd and reopens it when it is closed or
 * broken. PrepareCommand reads Connection for every command, so each query method implicitly opens
 * the database. Most query helpers turn SQLiteException into null or -1, while CheckIsExist,
 * ExecutePager, the password methods and DatatableToDataBase pass errors on. DbName and DbPwd must
 * be set before the first query, because the cached connection does not see later changes.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace CommonUtil
{
    /// <summary>
    /// 采用SQLite数据库处理数据
    /// </summary>
    public class SQLiteHelper
    {
        /// <summary>
        /// sqlite 数据连接对象
        /// </summary>
        public static SQLiteConnection SqliteConn = null;

        /// <summary>
        /// 数据库文件名
        /// </summary>
        private static string _DbName = string.Empty;

        /// <summary>
        /// 数据库密码
        /// </summary>
        private static string _DbPwd = string.Empty;

        /// <summary>设置数据库文件名</summary>
        public static string DbName
        {
            get { return _DbName; }
            set { _DbName = value; }
        }

        /// <summary>设置数据库密码</summary>
        public static string DbPwd
        {
            get { return _DbPwd; }
            set { _DbPwd = value; }
        }
        /// <summary>
        /// 检查数据库连接
        /// </summary>
        public static SQLiteConnection Connection
        {
            get
            {
                // The connection is built only once. After that, DbName and DbPwd are not read
                // again while SqliteConn stays non-null.
                if (SqliteConn == null)
                {
                    //得到数据库名
                    if (string.IsNullOrEmpty(_DbName))
                    {
                        // An empty name falls back to this default file in the application base
                        // directory.
                        _DbName = "JalvaRen.db";
                    }
                    string databaseFileFullPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + _DbName;
                    if (File.Exists(databaseFileFullPath) == false)
                    {
                        // A missing database file returns null and caches nothing, so the next
                        // access checks again. PrepareCommand then attaches no connection to the
                        // command.
                        return null;
                    }
                    string _ConnectionString;
                    if (string.IsNullOrEmpty(_DbPwd))
                    {
                        // Both branches use the same pooled connection string. When a password is
                        // set, it is applied with SetPassword, which has to happen before Open.
                        _ConnectionString = "Data Source=" + databaseFileFullPath + ";Pooling=True;Max Pool Size=100";
                        SqliteConn = new SQLiteConnection(_ConnectionString);
                        SqliteConn.Open();
                    }
                    else
                    {
                        _ConnectionString = "Data Source=" + databaseFileFullPath + ";Pooling=True;Max Pool Size=100";
                        SqliteConn = new SQLiteConnection(_ConnectionString);
                        SqliteConn.SetPassword(_DbPwd);
                        SqliteConn.Open();
                    }
                }
                else if (SqliteConn != null && SqliteConn.State == ConnectionState.Closed)
                {
                    // A closed connection, for example after CloseDbConn, is reopened here with
                    // its stored settings.
                    SqliteConn.Open();
                }
                else if (SqliteConn.State == ConnectionState.Broken)
                {
                    // A broken connection is closed first so that Open starts from the closed
                    // state.
                    SqliteConn.Close();
                    SqliteConn.Open();
                }
                return SqliteConn;
            }
        }

        #region 私有方法,在方法内部调用========================        
        /// <summary>
        /// 为执行命令准备参数
        /// </summary>
        /// <param name="cmd">SqlCommand 命令</param>
        /// <param name="transaction">SqlTransaction</param>
        /// <param name="cmdText">命令文本,例如:Select * from Products</param>
        /// <param name="p">SqlParameters to use in the command</param>
        private static void PrepareCommand(SQLiteCommand cmd, SQLiteTransaction transaction, string cmdText, SQLiteParameter[] p)
        {
            // Parameters are cleared so a reused command keeps no earlier ones; the caller's
            // SQLiteParameter objects are then attached directly.
            cmd.Parameters.Clear();
            //打开数据库连接
            cmd.Connection = Connection;
            cmd.CommandText = cmdText;
            cmd.CommandType = CommandType.Text;
            // The timeout is 60 seconds. A transaction is attached only when one is given, and
            // every caller in this class passes null.
            cmd.CommandTimeout = 60;
            if (transaction != null)
            {
                cmd.Transaction = transaction;
            }
            if (p != null)
            {
                AttachParameters(cmd, p);
            }
        }

        /// <summary>
        /// 为cmd命令附加参数
        /// </summary>
        /// <param name="command">SqlCommand 命令</param>
        /// <param name="parameters">SqlParameters to use in the command</param>
        private static void AttachParameters(SQLiteCommand command, SQLiteParameter[] parameters)
        {
            foreach (SQLiteParameter p in parameters)
            {
                //check for derived output value with no value assigned
                if (p.Direction == ParameterDirection.InputOutput && p.Value == null)
                {
                    // InputOutput parameters left null are sent as DBNull, so the missing value
                    // reaches SQLite as NULL.
                    p.Value = DBNull.Value;
                }
                command.Parameters.Add(p);
            }
        }
        #endregion

        #region common method... 常规方法,总觉得可以从中拆出一个接口========      

        #region 数据库文件操作

        /// <summary>
        /// 创建Sqlite数据库文件
        /// </summary>
        /// <param name="dbinfo">文件名(附带路径信息)</param>
        public static bool CreateDataBase(string dbinfo)
        {
            // Returns false without touching an existing file; any exception from CreateFile is
            // also reported as false.
            if (File.Exists(dbinfo)) return false;
            try
            {
                SQLiteConnection.CreateFile(dbinfo);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 创建加密的Sqlite数据库文件
        /// </summary>
        /// <param name="dbinfo">文件名(附带路径信息)</param>
        /// <param name="passWord">密码</param>
        public static bool CreateDataBaseEncrypted(string dbinfo, string passWord)
        {
            bool bOk = false;
            // Only a file created by this call gets a password, so an existing file returns false
            // and stays as it was.
            if (CreateDataBase(dbinfo))
            {
                SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbinfo);
                try
                {
                    conn.Open();
                    // ChangePassword on the open connection encrypts the new, empty database with
                    // passWord. A SQLiteException reaches the caller after finally has closed the
                    // connection.
                    conn.ChangePassword(passWord);
                    bOk = true;
                }
                catch (SQLiteException sqle)
                {
                    throw sqle;
                }
                finally
                {
                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return bOk;
        }

        #endregion


        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public static void CloseDbConn()
        {
            // Only closes the connection. SqliteConn keeps its object, and the next Connection
            // access reopens it.
            if (SqliteConn != null && SqliteConn.State == ConnectionState.Open) SqliteConn.Close();
        }

        /// <summary>
        /// 设置或更改数据库密码
        /// </summary>
        /// <param name="newPassWord">新密码</param>
        public static bool ChangePassWord(string newPassWord)
        {
            bool bState = false;
            try
            {
                // When no connection exists yet it is created through Connection, so the database
                // file must already exist for the rekey below to run.
                if (SqliteConn == null)
                    SqliteConn = Connection;
                else if (SqliteConn.State != ConnectionState.Open)
                    SqliteConn.Open();
                SqliteConn.ChangePassword(newPassWord);
                bState = true;
            }
            catch (SQLiteException sqle)
            {
                // A SQLiteException is rethrown, so a true result means the rekey succeeded.
                throw sqle;
            }
            return bState;
        }

        /// <summary> 
        /// 根据sql返回datatable 
        /// </summary> 
        public static DataTable ExecuteDataTable(string cmdText, SQLiteParameter[] p)
        {
            try
            {
                DataSet ds = ExecuteDataset(cmdText, p);
                if (ds != null)
                {
                    // ExecuteDataset already maps SQLite errors to null. Only the first table of
                    // the result is returned, so with several SELECT statements only the first
                    // result set is kept.
                    return ds.Tables[0];
                }
                return null;
            }
            catch (SQLiteException)
            {
                return null;
            }
        }

        /// <summary>
        /// 根据sql语句判断是否有数据
        /// </summary>
        /// <param name="cmdText">sql文本，例如:Select * from Products</param>
        /// <param name="p">SqlParameters 参数</param>
        public static bool CheckIsExist(string cmdText, SQLiteParameter[] p)
        {
            bool reObj = false;
            SQLiteDataReader dr = null;
            try
            {
                using (var cmd = new SQLiteCommand())
                {
                    PrepareCommand(cmd, null, cmdText, p);
                    dr = cmd.ExecuteReader();
                    // True as soon as one row can be read. The reader is closed in finally, and
                    // SQLite errors are rethrown rather than mapped to false.
                    if (dr.HasRows && dr.Read())
                    {
                        reObj = true;
                    }
                }
            }
            catch (SQLiteException e)
            {
                reObj = false;
                throw e;
            }
            finally
            {
                if (dr != null) dr.Close();
            }
            return reObj;
        }

        /// <summary>
        /// 根据sql语句返回Dataset 
        /// </summary>
        public static DataSet ExecuteDataset(string cmdText, SQLiteParameter[] p)
        {
            try
            {
                var ds = new DataSet();
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    PrepareCommand(cmd, null, cmdText, p);
                    var sda = new SQLiteDataAdapter(cmd);
                    // The adapter fills a new table in the DataSet; any SQLiteException, including
                    // a syntax error, becomes a null return.
                    sda.Fill(ds);
                    return ds;
                }
            }
            catch (SQLiteException)
            {
                return null;
            }
        }

        /// <summary>
        /// 根据sql返回DataRow
        /// </summary>
        public static DataRow ExecuteDataRow(string cmdText, SQLiteParameter[] p)
        {
            DataSet ds = ExecuteDataset(cmdText, p);
            // Null covers an error, no table and no rows alike; otherwise the first row of the
            // first table is returned.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) return ds.Tables[0].Rows[0];
            return null;
        }

        /// <summary>
        /// 执行SQL命令返回影响条数
        /// </summary>
        /// <param name="cmdText">命令文本</param>
        /// <param name="p">参数</param>
        public static int ExecuteNonQuery(string cmdText, SQLiteParameter[] p)
        {
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    PrepareCommand(cmd, null, cmdText, p);
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (SQLiteException)
            {
                // -1 marks a SQLite error here; on success the number of rows changed by the
                // statement is returned.
                return -1;
            }
        }

        /// <summary>
        /// 执行SQL语句返回SqlDataReader 
        /// </summary>
        /// <param name="cmdText">命令文本</param>
        /// <returns>SqlDataReader</returns>
        public static SQLiteDataReader ExecuteReader(string cmdText)
        {
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    PrepareCommand(cmd, null, cmdText, null);
                    // The reader runs on the shared connection, so the caller must close it when
                    // done. A SQLite error gives null instead of a reader.
                    return cmd.ExecuteReader();
                }
            }
            catch (SQLiteException)
            {
                return null;
            }
        }

        /// <summary>
        /// 执行SQL返回SqlDataReader
        /// </summary>
        /// <param name="cmdText">命令文本</param>
        /// <param name="p">参数</param>
        public static SQLiteDataReader ExecuteReader(string cmdText, SQLiteParameter[] p)
        {
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    PrepareCommand(cmd, null, cmdText, p);
                    return cmd.ExecuteReader();
                }
            }
            catch (SQLiteException)
            {
                return null;
            }
        }

        /// <summary>
        /// 执行命令返回第一行第一列
        /// </summary>
        /// <param name="cmdText">命令文本</param>
        /// <param name="p">参数</param>
        public static object ExecuteScalar(string cmdText, SQLiteParameter[] p)
        {
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    PrepareCommand(cmd, null, cmdText, p);
                    // Returns the first column of the first row. A SQLite error also returns null,
                    // so callers cannot tell an error from an empty result by the value alone.
                    return cmd.ExecuteScalar();
                }
            }
            catch (SQLiteException)
            {
                return null;
            }
        }
        #endregion

        #region method extensions... 方法扩展==============    

        /// <summary>
        /// 分页
        /// </summary>
        /// <param name="recordCount">总记录数</param>
        /// <param name="pageIndex">当前页数</param>
        /// <param name="pageSize">每页显示记录数</param>
        /// <param name="cmdText">命令</param>
        /// <param name="countText">求记录条数sql脚本</param>
        /// <param name="p">参数</param>
        public static DataSet ExecutePager(ref int recordCount, int pageIndex, int pageSize, string cmdText, string countText, SQLiteParameter[] p)
        {
            DataSet ds = new DataSet();
            try
            {
                // The count query runs only when recordCount comes in negative, so a caller passes
                // -1 for the first page and the known total afterwards. A null count converts to
                // 0.
                if (recordCount < 0) recordCount = Convert.ToInt32(ExecuteScalar(countText, p));
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    PrepareCommand(cmd, null, cmdText, p);
                    SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd);
                    // Paging happens in the adapter, and pageIndex is 1-based: pageIndex 3 with
                    // pageSize 20 skips 40 rows and loads the next 20 into a table named "result".
                    // cmdText itself still returns every row.
                    sda.Fill(ds, (pageIndex - 1) * pageSize, pageSize, "result");
                }
            }
            catch (SQLiteException e)
            {
                ds = null;
                throw e;
            }
            return ds;
        }

        /// <summary>
        /// 将DataTable的数据写入数据库
        /// </summary>
        /// <param name="TableName">数据小表名称</param>
        public static bool DatatableToDataBase(DataTable _dt, string TableName)
        {
            bool bl = false;
            try
            {
                // The condition 1=2 returns the table's columns without any rows, which gives the
                // adapter the schema it needs.
                string sSql = string.Format("select * from {0} where 1=2", TableName);
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sSql, Connection);
                // The command builder attaches itself to the adapter and generates the INSERT,
                // UPDATE and DELETE statements that Update uses.
                SQLiteCommandBuilder builder = new SQLiteCommandBuilder(adapter); //主要调用这个地方
                adapter.Fill(_dt);
                // Fill adds no rows here. Update writes rows according to their RowState, so only
                // Added, Modified or Deleted rows reach the table, and unchanged rows are skipped.
                // Any exception is rethrown.
                adapter.Update(_dt);
                bl = true;
            }
            catch (Exception up)
            {
                bl = false;
                throw up;
            }
            return bl;
        }
        #endregion
    }

}
