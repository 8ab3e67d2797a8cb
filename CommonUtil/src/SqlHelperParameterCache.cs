/*
 * Caches the parameter lists of stored procedures, keyed by connection string and procedure name.
 * GetSpParameterSet asks the server once through DiscoverSpParameterSet and stores the array in a
 * synchronized Hashtable. Every caller then gets a fresh clone, so setting values on it never
 * changes the cached copy.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace CommonUtil
{
    /// <summary>
    /// 存储过程参数缓存：按连接串和存储过程名保存参数集，每次返回其副本。
    /// </summary>
    public sealed class SqlHelperParameterCache
    {
        private static Hashtable paramCache = Hashtable.Synchronized(new Hashtable());

        private SqlHelperParameterCache()
        {
        }

        /// <summary>
        /// 向数据库查询存储过程的参数（不含返回值参数）
        /// </summary>
        private static SqlParameter[] DiscoverSpParameterSet(string connectionString, string spName)
        {
            using (SqlConnection cn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(spName, cn))
            {
                cn.Open();
                cmd.CommandType = CommandType.StoredProcedure;
                SqlCommandBuilder.DeriveParameters(cmd);
                // DeriveParameters lists the return-value parameter first; dropping it leaves only
                // the procedure's declared parameters, in their declared order.
                if (cmd.Parameters.Count > 0 && cmd.Parameters[0].Direction == ParameterDirection.ReturnValue)
                {
                    cmd.Parameters.RemoveAt(0);
                }
                SqlParameter[] discoveredParameters = new SqlParameter[cmd.Parameters.Count];
                cmd.Parameters.CopyTo(discoveredParameters, 0);
                // Clearing detaches the copied parameters from this command, because SqlClient
                // refuses to add a parameter that still belongs to another collection.
                cmd.Parameters.Clear();
                return discoveredParameters;
            }
        }

        private static SqlParameter[] CloneParameters(SqlParameter[] originalParameters)
        {
            SqlParameter[] clonedParameters = new SqlParameter[originalParameters.Length];
            for (int i = 0, j = originalParameters.Length; i < j; i++)
            {
                clonedParameters[i] = (SqlParameter)((ICloneable)originalParameters[i]).Clone();
            }
            return clonedParameters;
        }

        /// <summary>
        /// 取得存储过程的参数集，第一次从数据库查询，之后从缓存取
        /// </summary>
        public static SqlParameter[] GetSpParameterSet(string connectionString, string spName)
        {
            // The key joins both strings with a colon, e.g. "Server=a;Database=b" + ":" +
            // "GetOrder". On a miss, a discovery exception reaches the caller and nothing is
            // cached for that key.
            string hashKey = connectionString + ":" + spName;
            SqlParameter[] cachedParameters = (SqlParameter[])paramCache[hashKey];
            if (cachedParameters == null)
            {
                cachedParameters = DiscoverSpParameterSet(connectionString, spName);
                paramCache[hashKey] = cachedParameters;
            }
            return CloneParameters(cachedParameters);
        }
    }
}
