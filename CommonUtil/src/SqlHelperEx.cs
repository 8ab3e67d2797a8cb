/*
 * Wraps ADO.NET calls to SQL Server around one shared SqlConnection held in conn and built from
 * connString. Every public execute method reaches the database through the Connection property,
 * which creates and opens a connection on first use or after it has been closed. Callers therefore
 * set the connection string first, through the constructor or ConnectionString, and call
 * CloseConnection or Close when finished. The execute families differ only in what they return: a
 * row count, a scalar, a reader, a DataSet, a DataTable, output parameters in a Hashtable, or an
 * XmlReader. Most of them log the statement and error through Logger.Record before rethrowing. The
 * transactional helpers begin a transaction on the shared connection and settle it themselves, and
 * the parameter builders turn parallel arrays or '~'-separated strings into SqlParameter arrays.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Collections;

namespace CommonUtil
{
    /// <summary>
    /// SQL访问基础类。
    /// </summary>
    public class SqlHelperEx
    {
        /// <summary>
        /// 数据库联接字符串。
        /// </summary>
        public string connString;
        /// <summary>
        /// Connection成员。
        /// </summary>
        public SqlConnection conn;

        /// <summary>
        /// 用户与数据库的连接器类之构造函数。
        /// </summary>
        /// <remarks>
        /// 最后需调用CloseConnection().
        /// </remarks>
        public SqlHelperEx()
        {

        }
        /// <summary>
        /// Only stores the string; no connection is created or opened until Connection is first
        /// read.
        /// </summary>
        public SqlHelperEx(string _connString)
        {
            this.connString = _connString;
        }
        /// <summary>
        /// The connection is closed only while it is still Open, and any exception from Close is
        /// swallowed so it cannot escape the finalizer.
        /// </summary>
        ~SqlHelperEx()
        {
            if (conn != null && conn.State == ConnectionState.Open)
            {
                try { conn.Close(); }
                catch { }
            }
        }

        /// <summary>
        /// 设置数据库连接字符串
        /// </summary>
        /// <param name="_connString"></param>
        public void ConnectionString(string _connString)
        {
            // The new string is not applied to a connection that is already open; it is used the
            // next time Connection has to build a new SqlConnection, which happens when conn is
            // null or Closed.
            this.connString = _connString;
        }
        /// <summary>
        /// 连接对象。可以从该函数获取当前连接，并可以实现开启连接，关闭连接等功能
        /// </summary>
        public SqlConnection Connection
        {
            // The getter has side effects. A missing or Closed connection is replaced by a new one
            // opened with connString, and a Broken one is closed and reopened as the same object.
            // Any other state, such as Open, returns conn untouched. Because of this, each read of
            // Connection may open a connection.
            get
            {
                if (this.conn == null)
                {
                    // First use: the connection is built from whatever connString holds at this
                    // moment, so connString must already be set.
                    this.conn = new SqlConnection(this.connString);
                    this.conn.Open();
                }
                else if (this.conn.State == ConnectionState.Closed)
                {
                    // A closed connection is not reopened. It is replaced, which also picks up any
                    // connection string set since it was built.
                    this.conn = new SqlConnection(this.connString);
                    this.conn.Open();
                }
                else if (this.conn.State == ConnectionState.Broken)
                {
                    // A Broken connection must be closed before Open can be called again on the
                    // same object.
                    this.conn.Close();
                    this.conn.Open();
                }
                return this.conn;
            }
        }

        /// <summary>
        /// 关闭与数据之连接
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                // Closes only an Open connection and keeps the object in conn, so a later read of
                // Connection sees Closed and builds a fresh connection.
                if (this.conn != null && this.conn.State == ConnectionState.Open)
                {
                    this.conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public virtual void Close()
        {
            try
            {
                // Unlike CloseConnection, this calls Close whenever conn exists, whatever its
                // state.
                if (this.conn != null)
                {
                    this.conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region private 小工具类方法

        /// <summary>
        /// 为Command和parameters在添加参数
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="parameters"></param>
        private void AttachParameters(SqlCommand cmd, SqlParameter[] parameters)
        {
            // Every element must be non-null; PrepareCommand is the only caller and skips the call
            // when the array itself is null.
            foreach (SqlParameter parameter in parameters)
            {
                // An InputOutput parameter left without a value is sent as SQL NULL through
                // DBNull.Value. Input parameters are added exactly as given.
                if ((parameter.Direction == ParameterDirection.InputOutput) && (parameter.Value == null))
                {
                    parameter.Value = DBNull.Value;
                }
                cmd.Parameters.Add(parameter);
            }
        }


        /// <summary>
        /// 将values的值赋给parameters
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="values"></param>
        private void AssignParameterValues(SqlParameter[] parameters, object[] values)
        {
            // A null array on either side means there is nothing to assign, and the method returns
            // without error.
            if (parameters == null || values == null)
            {
                return;
            }
            // Values are matched to parameters by position. For example, three parameters with two
            // values throw here before any value is assigned.
            if (parameters.Length != values.Length)
            {
                throw new ArgumentException("Parameter count does not match Parameter Value count!");
            }
            for (int i = 0, j = parameters.Length; i < j; i++)
            {
                parameters[i].Value = values[i];
            }
        }

        /// <summary>
        /// 设置一个SqlCommand的对象
        /// </summary>
        /// <param name="command"></param>
        /// <param name="transaction"></param>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameters"></param>
        private void PrepareCommand(SqlCommand command, SqlTransaction transaction, CommandType commandType, string commandText, SqlParameter[] parameters)
        {
            // The Connection getter already opens a missing or closed connection, so this is a
            // second check before the command is bound.
            if (this.Connection.State != ConnectionState.Open)
            {
                this.Connection.Open();
            }
            command.Connection = this.Connection;
            command.CommandText = commandText;
            // The transaction is attached only when one is given; it must belong to
            // this.Connection, which the command has just been bound to.
            if (transaction != null)
            {
                command.Transaction = transaction;
            }
            command.CommandType = commandType;
            if (parameters != null)
            {
                AttachParameters(command, parameters);
            }
        }
        #endregion

        #region ExecuteNonQuery
        /// <summary>
        /// 返回int类型
        /// </summary>
        /// <param name="sqlString"></param>
        /// <returns></returns>
        public int ExecuteCommand(string sqlString)
        {
            // Runs sqlString as CommandType.Text and returns the affected-row count reported by
            // ExecuteNonQuery. A SqlException is logged with the statement text and rethrown;
            // other exception types pass through without being logged.
            int val = 0;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlString, this.Connection))
                {
                    val = MyCommand.ExecuteNonQuery();
                }
            }
            catch (SqlException ex)
            {
                val = -1;
                Logger.Record(string.Format("执行ExecuteCommand[{0}]引起异常: {1}~{2}~{3}", sqlString, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                throw ex;
            }
            return val;
        }
        /// <summary>
        /// AddRange attaches the caller's own SqlParameter objects, and this command never clears
        /// them. ADO.NET rejects a parameter that is already in another command's collection, so
        /// pass new parameter objects on each call.
        /// </summary>
        public int ExecuteCommand(string sqlString, params SqlParameter[] parameters)
        {
            int val = 0;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlString, this.Connection))
                {
                    MyCommand.Parameters.AddRange(parameters);
                    val = MyCommand.ExecuteNonQuery();
                }
            }
            catch (SqlException ex)
            {
                val = -1;
                Logger.Record(string.Format("执行ExecuteCommand[{0}]引起异常: {1}~{2}~{3}", sqlString, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                throw ex;
            }
            return val;
        }
        /// <summary>
        /// With CommandType.StoredProcedure, sqlTypeString is the procedure name rather than SQL
        /// text.
        /// </summary>
        public int ExecuteCommand(string sqlTypeString, CommandType cmdType)
        {
            int val = 0;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlTypeString, this.Connection))
                {
                    MyCommand.CommandType = cmdType;
                    val = MyCommand.ExecuteNonQuery();
                }
            }
            catch (SqlException ex)
            {
                val = -1;
                Logger.Record(string.Format("执行ExecuteCommand[{0}]引起异常: {1}~{2}~{3}", sqlTypeString, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                throw ex;
            }
            return val;
        }
        /// <summary>
        /// Combines a chosen command type with parameters; the log line also records the command
        /// type.
        /// </summary>
        public int ExecuteCommand(string sqlTypeString, CommandType cmdType, params SqlParameter[] parameters)
        {
            int val = 0;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlTypeString, this.Connection))
                {
                    MyCommand.CommandType = cmdType;
                    MyCommand.Parameters.AddRange(parameters);
                    val = MyCommand.ExecuteNonQuery();
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteCommand[{0}, {1}]引起异常: {2}~{3}~{4}", sqlTypeString, cmdType.ToString(), ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                val = -1;
                throw ex;
            }
            return val;
        }
        #endregion

        #region ExecuteScalar
        /// <summary>
        /// 返回Object类型
        /// </summary>
        /// <param name="sqlString"></param>
        /// <returns></returns>
        public object ExecuteScalar(string sqlString)
        {
            // ExecuteScalar returns the first column of the first row. The result is null when no
            // row comes back and DBNull.Value when that cell is NULL, so callers must check for
            // both.
            object val = null;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlString, this.Connection))
                {
                    val = MyCommand.ExecuteScalar();
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteScalar[{0}]引起异常: {1}~{2}~{3}", sqlString, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                val = null;
                throw ex;
            }
            return val;
        }
        /// <summary>
        /// Same as the text overload, with the caller's parameters attached to the command.
        /// </summary>
        public object ExecuteScalar(string sqlString, params SqlParameter[] parameters)
        {
            object val = null;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlString, this.Connection))
                {
                    MyCommand.Parameters.AddRange(parameters);
                    val = MyCommand.ExecuteScalar();
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteScalar[{0}]引起异常: {1}~{2}~{3}", sqlString, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                val = null;
                throw ex;
            }
            return val;
        }
        /// <summary>
        /// Lets a stored procedure or text command return a single value; the log line also records
        /// the command type.
        /// </summary>
        public object ExecuteScalar(string sqlString, CommandType cmdType, params SqlParameter[] parameters)
        {
            object val = null;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlString, this.Connection))
                {
                    MyCommand.CommandType = cmdType;
                    MyCommand.Parameters.AddRange(parameters);
                    val = MyCommand.ExecuteScalar();
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteScalar[{0}, {1}]引起异常: {2}~{3}~{4}", sqlString, cmdType.ToString(), ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                val = null;
                throw ex;
            }
            return val;
        }
        #endregion

        #region ExecuteReader
        /// <summary>
        /// 返回SqlDataReader类型
        /// </summary>
        /// <param name="sqlString"></param>
        /// <returns></returns>
        public SqlDataReader ExecuteDataReader(string sqlString)
        {
            // The using block disposes only the command, not the returned reader. The reader stays
            // open on the shared connection, and the caller must close it before running another
            // command on this object.
            SqlDataReader val = null;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlString, this.Connection))
                {
                    val = MyCommand.ExecuteReader();
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteDataReader[{0}]引起异常: {1}~{2}~{3}", sqlString, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                val = null;
                throw ex;
            }
            return val;
        }
        /// <summary>
        /// Parameterised form; the open reader still holds the shared connection until the caller
        /// closes it.
        /// </summary>
        public SqlDataReader ExecuteDataReader(string sqlString, params SqlParameter[] parameters)
        {
            SqlDataReader val = null;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlString, this.Connection))
                {
                    MyCommand.Parameters.AddRange(parameters);
                    val = MyCommand.ExecuteReader();
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteDataReader[{0}]引起异常: {1}~{2}~{3}", sqlString, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                val = null;
                throw ex;
            }
            return val;
        }
        /// <summary>
        /// Command type chosen by the caller; the reader must still be closed by the caller.
        /// </summary>
        public SqlDataReader ExecuteDataReader(string sqlTypeString, CommandType cmdType)
        {
            SqlDataReader val = null;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlTypeString, this.Connection))
                {
                    MyCommand.CommandType = cmdType;
                    val = MyCommand.ExecuteReader();
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteDataReader[{0}, {1}]引起异常: {2}~{3}~{4}", sqlTypeString, cmdType.ToString(), ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                val = null;
                throw ex;
            }
            return val;
        }
        /// <summary>
        /// Command type and parameters together; the reader must still be closed by the caller.
        /// </summary>
        public SqlDataReader ExecuteDataReader(string sqlTypeString, CommandType cmdType, params SqlParameter[] parameters)
        {
            SqlDataReader val = null;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlTypeString, this.Connection))
                {
                    MyCommand.CommandType = cmdType;
                    MyCommand.Parameters.AddRange(parameters);
                    val = MyCommand.ExecuteReader();
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteDataReader[{0}, {1}]引起异常: {2}~{3}~{4}", sqlTypeString, cmdType.ToString(), ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                val = null;
                throw ex;
            }
            return val;
        }
        #endregion

        #region ExecuteDataSet
        /// <summary>
        /// 返回DataSet类型
        /// </summary>
        /// <param name="procName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public DataSet ExecuteDataSet(string procName, SqlParameter[] parameters, string[] DtNameList)
        {
            // Always runs procName as a stored procedure. parameters must be an array, even an
            // empty one, because AddRange rejects null. Fill adds one table per result set, named
            // Table, Table1 and so on.
            DataSet ds = new DataSet();
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(procName, this.Connection))
                {
                    MyCommand.CommandType = CommandType.StoredProcedure;
                    MyCommand.Parameters.AddRange(parameters);
                    SqlDataAdapter adapter = new SqlDataAdapter(MyCommand);
                    adapter.Fill(ds);
                    //根据传入的列表来命名表的名称
                    if (DtNameList != null && DtNameList.Length == ds.Tables.Count)
                    {
                        // Renaming happens only when the number of names equals the number of
                        // result sets. For example, two names for three result sets leave all
                        // three default names in place.
                        for (int i = 0; i < ds.Tables.Count; i++)
                        {
                            // An empty or null entry gets a 32-character uppercase GUID as its
                            // name, so {"Orders", ""} yields "Orders" plus a random name.
                            // Repeating a non-empty name makes the TableName assignment throw,
                            // since names in one DataSet must be unique.
                            ds.Tables[i].TableName = ((DtNameList[i] != "") && (DtNameList[i] != null)) ? DtNameList[i] : Guid.NewGuid().ToString("N").Replace("-", "").ToUpper();
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteDataSet[{0}]引起Exception异常: {1}~{2}~{3}", procName, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                ds = null;
                throw ex;
            }
            return ds;
        }
        /// <summary>
        /// Same stored-procedure fill without renaming. A non-SQL exception is also logged, under
        /// its own message, before it is rethrown.
        /// </summary>
        public DataSet ExecuteDataSet(string procName, SqlParameter[] parameters)
        {
            DataSet ds = new DataSet();
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(procName, this.Connection))
                {
                    MyCommand.CommandType = CommandType.StoredProcedure;
                    MyCommand.Parameters.AddRange(parameters);
                    SqlDataAdapter adapter = new SqlDataAdapter(MyCommand);
                    adapter.Fill(ds);
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteDataSet[{0}]引起SqlException异常: {1}~{2}~{3}", procName, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                ds = null;
                throw ex;
            }
            catch (Exception ex)
            {
                Logger.Record(string.Format("执行ExecuteDataSet[{0}]引起Exception异常: {1}~{2}~{3}", procName, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                ds = null;
                throw ex;
            }
            return ds;
        }
        /// <summary>
        /// Fills a DataSet from plain SQL text with no parameters, so every result set becomes its
        /// own table.
        /// </summary>
        public DataSet ExecuteDataSet(string sqlText)
        {
            DataSet ds = new DataSet();
            try
            {
                using (SqlCommand cmd = new SqlCommand(sqlText, this.Connection))
                {
                    cmd.CommandType = CommandType.Text;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(ds);
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteDataSet[{0}]引起SqlException异常: {1}~{2}~{3}", sqlText, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                ds = null;
                throw ex;
            }
            return ds;
        }
        #endregion

        #region ExecuteDataTable
        /// <summary>
        /// Only the first result set is returned. A statement that yields no result set makes
        /// Tables[0] throw, and that error is not a SqlException, so it is not logged here.
        /// </summary>
        public DataTable ExecuteDataTable(string sqlString)
        {
            DataSet ds = new DataSet();
            DataTable dt = null;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlString, this.Connection))
                {
                    SqlDataAdapter da = new SqlDataAdapter(MyCommand);
                    da.Fill(ds);
                    // Copy produces a table that belongs to no DataSet. Without it, the Clear in
                    // finally would empty the returned table and the Dispose would leave it
                    // attached to a disposed set.
                    dt = ds.Tables[0].Copy();
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteDataTable[{0}]引起异常: {1}~{2}~{3}", sqlString, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                dt = null;
                throw ex;
            }
            finally
            {
                // Runs on success and failure alike, releasing the working DataSet once the copy
                // has been taken.
                if (ds != null)
                {
                    ds.Clear();
                    ds.Dispose();
                }
            }
            return dt;
        }
        /// <summary>
        /// Parameterised form of the first-table query; the caller's parameter objects stay
        /// attached to the disposed command.
        /// </summary>
        public DataTable ExecuteDataTable(string sqlString, params SqlParameter[] parameters)
        {
            DataSet ds = new DataSet();
            DataTable dt = null;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlString, this.Connection))
                {
                    MyCommand.Parameters.AddRange(parameters);
                    SqlDataAdapter da = new SqlDataAdapter(MyCommand);
                    da.Fill(ds);
                    dt = ds.Tables[0].Copy();
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteDataTable[{0}]引起异常: {1}~{2}~{3}", sqlString, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                dt = null;
                throw ex;
            }
            finally
            {
                if (ds != null)
                {
                    ds.Clear();
                    ds.Dispose();
                }
            }
            return dt;
        }
        /// <summary>
        /// Chosen command type, for example a stored procedure whose first result set is wanted.
        /// </summary>
        public DataTable ExecuteDataTable(string sqlTypeString, CommandType cmdType)
        {
            DataSet ds = new DataSet();
            DataTable dt = null;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlTypeString, this.Connection))
                {
                    MyCommand.CommandType = cmdType;
                    SqlDataAdapter da = new SqlDataAdapter(MyCommand);
                    da.Fill(ds);
                    dt = ds.Tables[0].Copy();
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteDataTable[{0}, {1}]引起异常: {2}~{3}~{4}", sqlTypeString, cmdType.ToString(), ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                dt = null;
                throw ex;
            }
            finally
            {
                if (ds != null)
                {
                    ds.Clear();
                    ds.Dispose();
                }
            }
            return dt;
        }
        /// <summary>
        /// Command type and parameters together, with the same first-table copy and cleanup.
        /// </summary>
        public DataTable ExecuteDataTable(string sqlTypeString, CommandType cmdType, params SqlParameter[] parameters)
        {
            DataSet ds = new DataSet();
            DataTable dt = null;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlTypeString, this.Connection))
                {
                    MyCommand.CommandType = cmdType;
                    MyCommand.Parameters.AddRange(parameters);
                    SqlDataAdapter da = new SqlDataAdapter(MyCommand);
                    da.Fill(ds);
                    dt = ds.Tables[0].Copy();
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteDataTable[{0}, {1}]引起异常: {2}~{3}~{4}", sqlTypeString, cmdType.ToString(), ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                dt = null;
                throw ex;
            }
            finally
            {
                if (ds != null)
                {
                    ds.Clear();
                    ds.Dispose();
                }
            }
            return dt;
        }
        #endregion

        #region ExecuteProc
        /// <summary>
        /// 执行一个存储过程，并以HashTable的形式返回作为输出的参数
        /// </summary>
        /// <param name="procName">存储过程名</param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public Hashtable ExecuteProc(string procName, SqlParameter[] parameters)
        {
            // Unlike most methods here, this accepts a null parameters array. Once ExecuteNonQuery
            // has run, output values are readable, and only parameters with Direction Output are
            // collected. InputOutput and ReturnValue parameters are not included. Keys are the
            // ParameterName strings as the caller wrote them, e.g. "@count".
            Hashtable htReturn = new Hashtable();
            try
            {
                using (SqlCommand MyCommand = new SqlCommand())
                {
                    MyCommand.CommandText = procName;
                    MyCommand.CommandType = CommandType.StoredProcedure;
                    MyCommand.Connection = this.Connection;
                    if (parameters != null) MyCommand.Parameters.AddRange(parameters);
                    MyCommand.ExecuteNonQuery();
                    foreach (SqlParameter parameter in MyCommand.Parameters)
                    {
                        if (parameter.Direction == ParameterDirection.Output)
                        {
                            htReturn.Add(parameter.ParameterName, parameter.Value);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行ExecuteProc[{0}]引起异常: {1}~{2}~{3}", procName, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                htReturn = null;
                throw ex;
            }
            return htReturn;
        }
        /// <summary>
        /// 执行一个事务的存储过程，并以HashTable的形式返回作为输出的参数
        /// 若没有返回@istrue，则需要自己处理事务；若有@istrue,则当前方法会自动处理事务
        /// </summary>
        /// <param name="procName">存储过程名</param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public Hashtable ExecuteProcWithTrans(string procName, SqlParameter[] parameters)
        {
            // The transaction is begun before the try block, so a failure in BeginTransaction is
            // neither logged nor rolled back here.
            Hashtable htReturn = new Hashtable();
            SqlTransaction SqlTrans = this.Connection.BeginTransaction();
            try
            {
                using (SqlCommand MyCommand = new SqlCommand())
                {
                    MyCommand.CommandText = procName;
                    MyCommand.CommandType = CommandType.StoredProcedure;
                    MyCommand.Connection = this.Connection;
                    MyCommand.Transaction = SqlTrans;
                    if (parameters != null) MyCommand.Parameters.AddRange(parameters);
                    MyCommand.ExecuteNonQuery();
                    foreach (SqlParameter parameter in MyCommand.Parameters)
                    {
                        if (parameter.Direction == ParameterDirection.Output)
                        {
                            htReturn.Add(parameter.ParameterName, parameter.Value);
                        }
                    }
                    // An Output parameter named exactly "@istrue" decides the outcome. Its text,
                    // uppercased, equal to "T" commits, so "t" commits as well. Any other value,
                    // including "F" or DBNull (whose text is empty), rolls back. Without that
                    // parameter the transaction is left open for the caller.
                    if (htReturn.ContainsKey("@istrue"))
                    {
                        if (htReturn["@istrue"].ToString().ToUpper() == "T")
                        {
                            SqlTrans.Commit();
                        }
                        else
                        {
                            SqlTrans.Rollback();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Record(string.Format("执行ExecuteProcWithTrans[{0}]引起异常: {1}~{2}~{3}", procName, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                // Any exception from the procedure undoes all of its work in this transaction
                // before the exception is rethrown.
                SqlTrans.Rollback();
                htReturn = null;
                throw ex;
            }
            return htReturn;
        }
        #endregion

        #region 构建sqlparameter

        /// <summary>
        /// 构建sqlparameter
        /// </summary>
        /// <param name="PramsName"></param>
        /// <param name="DbType"></param>
        /// <param name="_dire"></param>
        /// <param name="_size"></param>
        /// <param name="_value"></param>
        /// <returns></returns>
        public SqlParameter[] CreatePrams(string[] PramsName, SqlDbType[] DbType, ParameterDirection[] _dire, int[] _size, string[] _value)
        {
            // PramsName sets the count. The other four arrays are read at the same index and must
            // be at least as long, or an IndexOutOfRangeException is thrown. Each parameter is
            // built from a name, a SqlDbType and a size.
            SqlParameter[] parameters = new SqlParameter[PramsName.Length];
            for (int i = 0, j = PramsName.Length; i < j; i++)
            {
                parameters[i] = new SqlParameter(PramsName[i], DbType[i], _size[i]);
                parameters[i].Direction = _dire[i];
                // Input and InputOutput parameters receive the value as a string; Output parameters
                // are left without a value.
                if (_dire[i] == System.Data.ParameterDirection.Input || _dire[i] == System.Data.ParameterDirection.InputOutput)
                {
                    parameters[i].Value = _value[i];
                }
            }
            return parameters;
        }

        /// <summary>
        /// 每项需按@para~SqlDbType~ParameterDirection~size~value的格式给出
        /// </summary>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public SqlParameter[] QucikCreatePrams(string[] paramList)
        {
            // Each entry is split on '~' into five fields. For example, "@id~Int~Input~4~15"
            // becomes name @id, SqlDbType.Int, ParameterDirection.Input, size 4 and value "15".
            // The type and direction names must match the enum member names exactly, and the size
            // must parse as an int.
            string[] PramsName = new string[paramList.Length];
            SqlDbType[] DbType = new SqlDbType[paramList.Length];
            int[] _size = new int[paramList.Length];
            string[] _value = new string[paramList.Length];
            ParameterDirection[] _dire = new ParameterDirection[paramList.Length];
            for (int i = 0; i < paramList.Length; i++)
            {
                PramsName[i] = paramList[i].Split('~')[0];
                DbType[i] = (SqlDbType)Enum.Parse(typeof(SqlDbType), paramList[i].Split('~')[1]);
                _dire[i] = (ParameterDirection)Enum.Parse(typeof(ParameterDirection), paramList[i].Split('~')[2]);
                _size[i] = int.Parse(paramList[i].Split('~')[3]);
                // Only field 4 is taken, so a value containing '~' is cut at its first '~'. An
                // entry with fewer than five fields throws, and Output entries still need a fifth
                // field, which CreatePrams then ignores.
                _value[i] = paramList[i].Split('~')[4];
            }
            return CreatePrams(PramsName, DbType, _dire, _size, _value);
        }
        #endregion

        #region 其他附加函数

        /// <summary>
        /// 将datatable列名转成中文说明，用于datagrid显示等
        /// 实质就是将datatable的columns.property.caption赋值给columns.property.columname
        /// </summary>
        /// <param name="dt"></param>
        public DataTable ChgColNameToCN(DataTable dt)
        {
            // Works on a copy so the caller's table keeps its names. A column with no Caption set
            // keeps its name, because Caption defaults to ColumnName. Two columns sharing a
            // caption make the rename throw.
            DataTable dt1 = dt.Copy();
            int dtCols = dt1.Columns.Count;
            try
            {
                for (int i = 0; i < dtCols; i++)
                {
                    dt1.Columns[i].ColumnName = dt1.Columns[i].Caption;
                }
            }
            catch (Exception ex)
            {
                dt1 = null;
                throw ex;
            }
            return dt1;
        }

        /// <summary>
        /// 检测某记录数据是否已经存在
        /// </summary>
        /// <param name="sqlTypeString"></param>
        /// <returns></returns>
        public bool CheckIsExist(string sqlTypeString, CommandType cmdType, params SqlParameter[] parameters)
        {
            // Returns true when the first result set has at least one row. The reader is closed in
            // finally, so the shared connection is free for the next command.
            bool val = false;
            SqlDataReader dr = null;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(sqlTypeString, this.Connection))
                {
                    MyCommand.CommandType = cmdType;
                    MyCommand.Parameters.AddRange(parameters);
                    dr = MyCommand.ExecuteReader();
                    if (dr.HasRows && dr.Read())
                    {
                        val = true;
                    }
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行CheckIsExist[{0}, {1}]引起异常: {2}~{3}~{4}", sqlTypeString, cmdType.ToString(), ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                val = false;
                throw ex;
            }
            finally
            {
                if (dr != null) dr.Close();
            }
            return val;
        }
        /// <summary>
        /// Plain-text form of the existence check; the reader is closed before returning.
        /// </summary>
        public bool CheckIsExist(string slqString)
        {
            bool val = false;
            SqlDataReader dr = null;
            try
            {
                using (SqlCommand MyCommand = new SqlCommand(slqString, this.Connection))
                {
                    dr = MyCommand.ExecuteReader();
                    if (dr.HasRows && dr.Read())
                    {
                        val = true;
                    }
                }
            }
            catch (SqlException ex)
            {
                Logger.Record(string.Format("执行CheckIsExist[{0}]引起异常: {1}~{2}~{3}", slqString, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                val = false;
                throw ex;
            }
            finally
            {
                if (dr != null) dr.Close();
            }
            return val;
        }
        /// <summary>
        /// 执行多条SQL语句，实现数据库事务
        /// </summary>
        /// <param name="sqlStringList"></param>
        /// <returns></returns>
        public void ExecuteSqlTransaction(ArrayList sqlStringList)
        {
            // All statements share one command and one transaction on the shared connection, so
            // they run in list order on the same connection.
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = this.Connection;
            //开启带事务的
            SqlTransaction trans = this.Connection.BeginTransaction();
            cmd.Transaction = trans;
            try
            {
                for (int i = 0; i < sqlStringList.Count; i++)
                {
                    string sqlstring = sqlStringList[i].ToString();
                    // Entries whose trimmed text is one character or shorter are skipped, so "" or
                    // ";" never reaches the server. A null element fails on ToString, and that
                    // failure rolls the transaction back through the catch.
                    if (sqlstring.Trim().Length > 1)
                    {
                        cmd.CommandText = sqlstring;
                        cmd.ExecuteNonQuery();
                    }
                }
                // Commit happens only after every statement has run; the first exception rolls
                // back everything done so far.
                trans.Commit();
            }
            catch (Exception ex)
            {
                Logger.Record(string.Format("执行ExecuteSqlTransaction[{0}]引起异常: {1}~{2}~{3}", sqlStringList.ToString(), ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                trans.Rollback();
                throw ex;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
            }
        }
        #endregion

        #region 不常用函数
        /// <summary>
        /// 返回XmlReader类型
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public XmlReader ExecuteXmlReader(CommandType commandType, string commandText)
        {
            // Passes a null parameter array, which PrepareCommand skips.
            return ExecuteXmlReader(commandType, commandText, null);
        }
        public XmlReader ExecuteXmlReader(CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            // The command text must produce an XML result (FOR XML). The returned XmlReader keeps
            // the shared connection busy until the caller closes it.
            SqlCommand cmd = new SqlCommand();
            PrepareCommand(cmd, null, commandType, commandText, parameters);
            XmlReader retval = cmd.ExecuteXmlReader();
            // Clearing detaches the parameter objects from this command so the same SqlParameter
            // instances can be attached to another command later.
            cmd.Parameters.Clear();
            return retval;
        }
        /// <summary>
        /// With values present, the procedure's parameters are looked up by name and filled in
        /// order. With no values, or a null array, the procedure runs without parameters.
        /// </summary>
        public XmlReader ExecuteXmlReader(string spName, params object[] paramValues)
        {
            if ((paramValues != null) && (paramValues.Length > 0))
            {
                // The parameter set is taken from the cache, keyed by connection string and
                // procedure name, and the values are assigned by position in that set's order.
                // connString is used, as an open connection's ConnectionString drops the password.
                SqlParameter[] commandParameters = SqlHelperParameterCache.GetSpParameterSet(this.connString, spName);
                AssignParameterValues(commandParameters, paramValues);
                return ExecuteXmlReader(CommandType.StoredProcedure, spName, commandParameters);
            }
            else
            {
                return ExecuteXmlReader(CommandType.StoredProcedure, spName);
            }
        }
        /// <summary>
        /// Transaction form without parameters; it forwards a null array, as the non-transaction
        /// overload does.
        /// </summary>
        public XmlReader ExecuteXmlReader(SqlTransaction transaction, CommandType commandType, string commandText)
        {
            return ExecuteXmlReader(transaction, commandType, commandText, null);
        }
        /// <summary>
        /// Same as the non-transaction form, with the transaction attached to the command by
        /// PrepareCommand.
        /// </summary>
        public XmlReader ExecuteXmlReader(SqlTransaction transaction, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            SqlCommand cmd = new SqlCommand();
            PrepareCommand(cmd, transaction, commandType, commandText, parameters);
            XmlReader retval = cmd.ExecuteXmlReader();
            cmd.Parameters.Clear();
            return retval;
        }
        /// <summary>
        /// Positional values are assigned to the looked-up parameter set, as in the non-transaction
        /// overload.
        /// </summary>
        public XmlReader ExecuteXmlReader(SqlTransaction transaction, string spName, params object[] paramValues)
        {
            if ((paramValues != null) && (paramValues.Length > 0))
            {
                // The command runs on this.Connection, which the transaction must belong to, so the
                // cache lookup uses the same connString.
                SqlParameter[] commandParameters = SqlHelperParameterCache.GetSpParameterSet(this.connString, spName);
                AssignParameterValues(commandParameters, paramValues);
                return ExecuteXmlReader(transaction, CommandType.StoredProcedure, spName, commandParameters);
            }
            else
            {
                return ExecuteXmlReader(transaction, CommandType.StoredProcedure, spName);
            }
        }

        /// <summary>
        /// 这个是真正将DataTable传入到SqlServer中的方法
        /// </summary>
        /// <param name="_dt"></param>
        /// <param name="TableInDB"></param>
        public void DatatableToSqlServer(DataTable _dt, string TableInDB)
        {
            // The column list comes from _dt. For columns Id and Name and table dbo.T it builds
            // "select top 0 Id,Name from dbo.T", which returns the target schema with no rows.
            // SqlCommandBuilder derives the insert command from that select. Fill therefore adds
            // no rows, and Update writes rows by RowState, so only rows marked Added are inserted.
            try
            {
                //设定目标表
                string _Columns = string.Empty;

                for (int j = 0; j < _dt.Columns.Count; j++)
                {
                    _Columns = _Columns + _dt.Columns[j].ColumnName.Trim() + ",";
                }

                string TargetTable = string.Format("select top 0 {0} from {1}", _Columns.TrimEnd(','), TableInDB);

                //初始化数据适配器
                SqlDataAdapter da = new SqlDataAdapter(TargetTable, this.Connection);

                //自动生成Update命令的CommandBuilder
                SqlCommandBuilder cmdBld = new SqlCommandBuilder(da);

                da.Fill(_dt);
                da.Update(_dt);
            }
            catch (Exception ex)
            {
                Logger.Record(string.Format("执行DatatableToSqlServer[{0}]引起异常: {1}~{2}~{3}", TableInDB, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// 根据DataTable过滤查询条件得到dt2（其实是dt的子集）
        /// </summary>
        /// <param name="dt">待过滤的数据集</param>
        /// <param name="expression">查询条件</param>
        /// <returns></returns>
        public DataTable FilterDataTable(DataTable dt, string expression)
        {
            // Clone copies the schema without rows, giving an empty table with the same columns to
            // import into.
            DataTable dt2 = new DataTable();
            try
            {
                dt2 = dt.Clone();
                // The expression uses DataTable filter syntax, for example "Age > 30". An empty
                // expression selects every row, and an invalid one throws, which is logged and
                // rethrown below.
                var foundRows = dt.Select(expression);
                for (int i = 0; i <= foundRows.Length - 1; i++)
                {
                    // ImportRow copies each row's values and RowState into dt2, so the source
                    // table is left unchanged.
                    dt2.ImportRow(foundRows[i]);
                }
            }
            catch (Exception ex)
            {
                dt2 = null;
                Logger.Record(string.Format("执行FilterDataTable[{0}]引起异常: {1}~{2}~{3}", expression, ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                throw ex;
            }
            return dt2;
        }

        #endregion

    }
}
