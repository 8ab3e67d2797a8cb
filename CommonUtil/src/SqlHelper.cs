/*
 * Each ExecuteScalar call builds its own SqlHelperEx on the static ConnectionString, so
 * ConnectionString has to be set before the first call.
 */
namespace CommonUtil
{
    /// <summary>
    /// 静态SQL访问类，在程序设置一次的连接串上通过SqlHelperEx执行。
    /// </summary>
    public class SqlHelper
    {
        /// <summary>
        /// 数据库联接字符串
        /// </summary>
        public static string ConnectionString;

        /// <summary>
        /// 返回第一行第一列
        /// </summary>
        public static object ExecuteScalar(string sqlString)
        {
            SqlHelperEx helper = new SqlHelperEx(ConnectionString);
            try
            {
                return helper.ExecuteScalar(sqlString);
            }
            finally
            {
                // Closing in finally releases the helper even when the query throws, so no
                // connection is left open.
                helper.Close();
            }
        }
    }
}
