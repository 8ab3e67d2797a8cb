/*
 * Appends timestamped lines to one log file in the application's base directory. Record does the
 * write under a static lock, and DefaultLog only forwards to Record.
 */
using System;
using System.IO;

namespace CommonUtil
{
    /// <summary>
    /// 日志类：每条日志以"时间 类型 消息"一行追加到程序目录下的日志文件。
    /// </summary>
    public class Logger
    {
        private static readonly object lockObj = new object();

        /// <summary>
        /// 日志文件的完整路径
        /// </summary>
        public static string LogFile
        {
            get { return AppDomain.CurrentDomain.BaseDirectory + "CommonUtil.log"; }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public static void Record(string message, LogType logType)
        {
            // The lock keeps lines written from several threads of this process from interleaving;
            // it has no effect on other processes that write the same file.
            lock (lockObj)
            {
                File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, logType, message, Environment.NewLine));
            }
        }

        /// <summary>
        /// 记录默认日志
        /// </summary>
        public static void DefaultLog(string message, LogType logType)
        {
            Record(message, logType);
        }
    }
}
