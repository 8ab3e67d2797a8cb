/*
 * Looks up a system message text by its code in the TSysMessage table.
 */
using System;
namespace CommonUtil
{
    /// <summary>
	/// 消息通知系统类。
	/// </summary>
    public class SysMessage
    {
        /// <summary>
        /// 获取系统消息
        /// </summary>
        public static string GetSysMsg(string msgCode)
        {
            string sysMes = "";
            try
            {
                // Quotes are doubled so the code stays a string literal, e.g. A'1 becomes A''1.
                // Any exception is logged and an empty string is returned.
                string sql = string.Format("SELECT SysMes FROM TSysMessage WHERE SysId='{0}'", (msgCode ?? string.Empty).Replace("'", "''"));
                sysMes = SqlHelper.ExecuteScalar(sql).ToString();
            }
            catch (Exception excp)
            {
                Logger.DefaultLog("获取系统代码信息异常：" + excp.Message + excp.StackTrace, LogType.Error);
            }
            return sysMes;
        }
    }
}
