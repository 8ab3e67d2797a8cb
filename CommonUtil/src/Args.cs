/*
 * Holds one application session's shared state: the connection string and SqlConnection, login
 * identity fields, menu and special-right DataTables, the tab control and page currently shown,
 * and the Krypton palette mode. Every property is a plain get/set over its field, so the object
 * only carries values between the parts that set and read them. The class is serializable, but the
 * connection, tab control, tab page and palette fields are excluded, so after deserialization they
 * hold null or the palette enum's default. CloseTabPage is the only behavior: it removes the
 * current page from the current control, forces a garbage collection, and logs any exception
 * instead of throwing it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using ComponentFactory.Krypton.Toolkit;

namespace CommonUtil
{
    /// <summary>
    /// 应用程序上下文
    /// </summary>
    [Serializable]
    public class Args
    {
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        private string connectionString;
        /// <summary>
        /// 数据库连接
        /// </summary>
        [NonSerialized]
        private System.Data.SqlClient.SqlConnection databaseConnection;
        /// <summary>
        /// 英文中文名称对应表
        /// </summary>
        private DataTable engChsValueList;

        private string loginID;
        private string loginNum;
        private string loginName;
        private string userName;

        private DataTable menuDataTable;
        private DataTable mainMenuDataTable;
        private DataTable subMenuDataTable;
        private DataTable nodeMenuDataTable;

        /// <summary>
        /// Excluded from serialization, so a deserialized Args has a null control, and CloseTabPage
        /// does nothing until the control is set again.
        /// </summary>
        [NonSerialized]
        private TabControl currentTabControl;

        /// <summary>
        /// Also excluded, so it is null after deserialization.
        /// </summary>
        [NonSerialized]
        private TabPage currentTabPage;

        /// <summary>
        /// Stays null until a caller assigns a table.
        /// </summary>
        private DataTable specialRightDt = null;

        /// <summary>
        /// Not serialized, so a deserialized instance holds the enum's zero value.
        /// </summary>
        [NonSerialized]
        private PaletteMode mainPaletteMode;

        public string ConnectionString
        {
            get
            {
                return connectionString;
            }
            set
            {
                connectionString = value;
            }
        }
        /// <summary>
        /// The field behind this property is excluded from serialization, so the connection must be
        /// assigned again after deserialization.
        /// </summary>
        public System.Data.SqlClient.SqlConnection DatabaseConnection
        {
            get
            {
                return databaseConnection;
            }
            set
            {
                databaseConnection = value;
            }
        }
        public DataTable EngChsValueList
        {
            get
            {
                return engChsValueList;
            }
            set
            {
                engChsValueList = value;
            }
        }

        public string LoginID
        {
            get
            {
                return loginID;
            }
            set
            {
                loginID = value;
            }
        }

        public string LoginNum
        {
            get
            {
                return loginNum;
            }
            set
            {
                loginNum = value;
            }
        }

        public string LoginName
        {
            get
            {
                return loginName;
            }
            set
            {
                loginName = value;
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }

        public DataTable MenuDataTable
        {
            get
            {
                return menuDataTable;
            }
            set
            {
                menuDataTable = value;
            }
        }

        public DataTable MainMenuDataTable
        {
            get
            {
                return mainMenuDataTable;
            }
            set
            {
                mainMenuDataTable = value;
            }
        }

        public DataTable SubMenuDataTable
        {
            get
            {
                return subMenuDataTable;
            }
            set
            {
                subMenuDataTable = value;
            }
        }

        public DataTable NodeMenuDataTable
        {
            get
            {
                return nodeMenuDataTable;
            }
            set
            {
                nodeMenuDataTable = value;
            }
        }

        public TabControl CurrentTabControl
        {
            get
            {
                return currentTabControl;
            }
            set
            {
                currentTabControl = value;
            }
        }

        public TabPage CurrentTabPage
        {
            get
            {
                return currentTabPage;
            }
            set
            {
                currentTabPage = value;
            }
        }

        public DataTable SpecialRightDt
        {
            get
            {
                return specialRightDt;
            }
            set
            {
                specialRightDt = value;
            }
        }

        public PaletteMode MainPaletteMode
        {
            get
            {
                return mainPaletteMode;
            }
            set
            {
                mainPaletteMode = value;
            }
        }

        /// <summary>
        /// 关闭当前TabPage
        /// </summary>
        public void CloseTabPage()
        {
            try
            {
                // Both the control and the page must be set, otherwise the call does nothing.
                if (currentTabControl != null && currentTabPage != null)
                {
                    // The page at index 0 is never removed, so the first tab stays open.
                    if (currentTabControl.TabPages.IndexOf(currentTabPage) != 0)
                    {
                        currentTabControl.TabPages.Remove(currentTabPage);
                    }
                    // Waits for finalizers that are already queued, then collects. This runs even
                    // when the page was at index 0 and was not removed.
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }
            catch (System.Exception ex)
            {
                // Logs only the stack trace at Error level. The exception does not reach the
                // caller.
                Logger.DefaultLog("Args关闭当前TabPage异常：" + ex.StackTrace, LogType.Error);
            }
        }
    }
}
