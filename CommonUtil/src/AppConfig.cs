/*
 * Reads and edits .NET configuration in two ways. The first group works on the running
 * executable's own config through ConfigurationManager: reads come from the cached sections, and
 * each write opens the exe configuration, changes one entry, saves only modified parts, then
 * refreshes that section so the next read reloads it. The second group loads a named XML file from
 * the application base directory with XmlDocument and works on the add elements under appSettings
 * and connectionStrings, where connection entries carry name, zhangtao and connectionString
 * attributes. Among these, the Get methods return "" on any failure, while the Set, Add and Delete
 * methods pass errors to the caller.
 */
using System;
using System.Data;
using System.Xml;
using System.Configuration;
using System.Collections.Generic;

namespace CommonUtil
{
    /// <summary>
    /// AppConfig配置文件操作类
    /// 1.添加(Add) 2.删除(Del) 3.获取(Get) 4.修改(Set)
    /// AppSetting(AppSetting) ConnectionString(ConnectionString)
    /// </summary>
    public class AppConfig
    {
        #region 配置文件App.config基本操作
        ///<summary>
        ///<para>3.在configuration/appSettings节中获取个key对应的value值</para>
        ///<para>GetAppSetting("UID");GetAppSetting("PWD")</para>
        ///</summary>
        ///<param name="Key">key为App.config文件的configuration/appSettings节中的key值</param>
        ///<returns>返回App.config文件的configuration/appSettings节中的key对应的value值</returns>
        public static string GetAppSetting(string Key)
        {
            // Reads the section cached by ConfigurationManager. An absent key yields null. Values
            // written by the methods below become visible here because they call RefreshSection.
            return ConfigurationManager.AppSettings[Key];
        }
        ///<summary>
        ///<para>7.获取connectionStrings节中的ConnectionString属性值</para>
        ///<para>ConfigurationManager.ConnectionStrings("ConnectString1").ConnectionString</para>
        ///</summary>
        ///<param name="Name">App.config文件的configuration/connectionStrings节节中的name值</param>
        ///<returns>返回App.config文件connectionStrings节中的name值对应的ConnectionString属性</returns>
        public static string GetConnectionString(string Name)
        {
            // An unknown name makes the indexer return null, so reading ConnectionString then
            // throws a NullReferenceException.
            return ConfigurationManager.ConnectionStrings[Name].ConnectionString;
        }

        ///<summary>
        ///<para>2.在configuration/appSettings节中添加key和value值</para>
        ///<para>AddAppSetting("","")</para>
        ///</summary>
        ///<param name="Key">App.config文件的configuration/appSettings节中的key值</param>
        ///<param name="Value">App.config文件的configuration/appSettings节中的key对应的value值</param>
        ///<returns>无返回值</returns>
        public static void AddAppSetting(string Key, string Value)
        {
            // ConfigurationUserLevel.None opens the executable's own config file, not a per-user
            // file.
            Configuration obj = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            obj.AppSettings.Settings.Add(Key, Value);   //添加方法
            // Modified mode writes only the properties changed on this Configuration object.
            obj.Save(ConfigurationSaveMode.Modified);
            // Without this refresh, GetAppSetting would keep returning the value cached before the
            // save.
            ConfigurationManager.RefreshSection("appSettings");
        }
        ///<summary>
        ///<para>6.在configuration/connectionStrings节中添加一条connectionStrings记录</para>
        ///<para>ConfigurationSample.AddConnectionStrings("ConnectString1", "chuangjian");</para>
        ///</summary>
        ///<param name="Name">需要设置的connectionStrings(name)节点的名字</param>
        ///<returns>无返回值</returns>
        public static void AddConnectionString(string Name, string connectionString)
        {
            Configuration obj = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The provider name is always System.Data.SqlClient, whatever the connection string
            // holds.
            ConnectionStringSettings setting = new ConnectionStringSettings(Name, connectionString, "System.Data.SqlClient");
            obj.ConnectionStrings.ConnectionStrings.Add(setting);
            //保存对config的修改               
            obj.Save(ConfigurationSaveMode.Modified);
            // Lets GetConnectionString see the new entry without restarting the process.
            ConfigurationManager.RefreshSection("connectionStrings");
        }
        ///<summary>
        ///<para>4.修改configuration/appSettings节中key对应的value值</para>
        ///<para>SetAppSetting("UID","sample.user");SetAppSetting("PWD","1234");</para>
        ///</summary>
        ///<param name="Key">key为App.config文件的configuration/appSettings节中的key值</param>
        ///<param name="Value">Value为App.config文件的configuration/appSettings节中key对应的value值</param>
        ///<returns>无返回值</returns>
        public static void SetAppSetting(string Key, string Value)
        {
            Configuration obj = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // An absent key makes the indexer return null, so this line throws and nothing is
            // saved.
            obj.AppSettings.Settings[Key].Value = Value;   //修改方法
            obj.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
        ///<summary>
        ///<para>8.修改 configuration/connectionString 节中某个 key 对应的 value值</para>
        ///<para>如接口中所定义的参数 Name 在connectionStrings节中name为想要修改的，那么传递的参数connectionString值为修改后的值</para>
        ///</summary>
        ///<param name="Name">App.config文件的configuration/connectionStrings节中的name属性值</param>
        ///<param name="connectionString">指定name对应的connectionString值</param>
        ///<returns>无返回值</returns>
        public static void SetConnectionString(string Name, string connectionString)
        {
            Configuration obj = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // An unknown name throws here, before Save, so the file stays unchanged.
            obj.ConnectionStrings.ConnectionStrings[Name].ConnectionString = connectionString;
            obj.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("connectionStrings");
        }
        ///<summary>
        ///<para>1.删除configuration/appSettings中的一个key/value记录</para>
        ///<para>ConfigurationSample.DelAppSetting("");</para>
        ///</summary>
        ///<param name="Key">App.config文件的configuration/appSettings节中的key值</param>
        public static void DelAppSetting(string Key)
        {
            Configuration obj = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Save and refresh run after the removal whatever the key was.
            obj.AppSettings.Settings.Remove(Key);
            obj.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
        ///<summary>
        ///<para>5.删除 configuration/connectionStrings 节中的 key/value 记录</para>
        ///<para>key/value格式： name=XXX</para>
        ///<para>ConfigurationSample.DelConnectionString("");</para>
        ///</summary>
        ///<remarks>在App.config文件的configuration/connectionStrings/add节中删除一个name属性值对应的那条记录</remarks>
        public static void DelConnectionString(string Name)
        {
            Configuration obj = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            obj.ConnectionStrings.ConnectionStrings.Remove(Name);
            obj.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("connectionStrings");
        }
        ///<summary>
        ///<para>9.遍历AppSettings下所有节点值同GetAppSetting(参数) 不建议使用此方法，对于开发者来属强度太低</para>
        ///<para>key 和 value值分别做为参数GetAppSetting("")的参数</para>
        ///</summary>
        ///<param name="valCount">App.config文件中configuration/appSettings节中的节点数</param>
        ///<returns>返回按App.config文件中configuration/appSettings节点中顺序的value值给数组</returns>
        public static string[] GetAppSettings(int valCount)
        {
            // The array length is at least 10, valCount and the number of settings; fewer settings
            // leave trailing nulls.
            if (valCount <= 10) valCount = 10;//默认至少10条
            // Example: valCount 3 with 4 settings gives max(10, 4) = 10 slots, with 4 filled and 6
            // null. valCount 15 with 20 settings gives 20.
            string[] returnVal = new string[Math.Max(valCount, ConfigurationManager.AppSettings.Count)];
            int i = 0;
            //遍历AppSettings节中的Key
            foreach (string k in ConfigurationManager.AppSettings)
            {
                // Enumerating AppSettings yields keys, so each value is looked up by key in
                // collection order.
                returnVal[i] = ConfigurationManager.AppSettings[k];
                i++;
            }
            // The number of real entries can only be found by counting the leading non-null slots.
            return returnVal;
        }
        ///<summary>
        ///<para>10.遍历connectionStrings下所有节点值同GetConnectionString(参数) 不建议使用此方法，对于开发者来属强度太低</para>
        ///<para>key 和 value值分别做为参数GetConnectionString("")的参数</para>
        ///</summary>
        ///<param name="valCount">App.config文件中configuration/connectionStrings节中的节点数</param>
        ///<returns>返回按App.config文件中configuration/connectionStrings节点中顺序的value值给数组</returns>
        public static string[] GetConnectionStrings(int valCount)
        {
            // The collection includes entries inherited from machine.config, so the count can
            // exceed those in the app's own file; the array grows to hold them all.
            if (valCount <= 10) valCount = 10;//默认至少10条
            // Example: valCount 0 with 12 inherited and local entries gives max(10, 12) = 12
            // slots.
            string[] returnVal = new string[Math.Max(valCount, ConfigurationManager.ConnectionStrings.Count)];
            int i = 0;
            foreach (ConnectionStringSettings k in ConfigurationManager.ConnectionStrings)
            {
                // Returned as stored, with no decryption, unlike the DataTable readers below.
                returnVal[i] = k.ConnectionString;
                i++;
            }
            return returnVal;
        }
        #endregion

        #region 扩展应用，对任一已知的 .*config配置文件的操作类，该文件名已知即可。
        /// <summary>
        /// 返回DataTable结构的<connectionStrings></connectionStrings>节所有子节点
        /// </summary>
        /// <param name="AppName">app.config的文件名</param>
        /// <returns></returns>
        public static DataTable GetDTConnectionStrings(string AppName)
        {
            DataTable dt = null;
            // Unlike most file-based methods here, this one joins BaseDirectory and AppName with
            // "//".
            string path = AppDomain.CurrentDomain.BaseDirectory + "//" + AppName;
            XmlDocument xmldoc = new XmlDocument();
            try
            {
                xmldoc.Load(path);
                // Takes the first connectionStrings element anywhere in the document. If there is
                // none, xmlnode is null and the loop below throws.
                XmlNode xmlnode = xmldoc.SelectSingleNode("//connectionStrings");
                // A fresh GUID is used as the table name on every call.
                dt = new DataTable(Guid.NewGuid().ToString());
                dt.Columns.Add("Name", System.Type.GetType("System.String"));
                dt.Columns.Add("ZhangTao", System.Type.GetType("System.String"));
                dt.Columns.Add("ConnString", System.Type.GetType("System.String"));
                // Every child must be an element that has the name, zhangtao and connectionString
                // attributes. A comment node or an element missing any of them yields a null and
                // throws.
                foreach (XmlNode xn in xmlnode.ChildNodes)
                {
                    DataRow dr = dt.NewRow();
                    dr["Name"] = xn.Attributes["name"].Value;
                    dr["ZhangTao"] = xn.Attributes["zhangtao"].Value;
                    // Only this column is passed through DESEncrypt.DecryptDES; Name and ZhangTao
                    // are copied as they are.
                    dr["ConnString"] = DESEncrypt.DecryptDES(xn.Attributes["connectionString"].Value);
                    dt.Rows.Add(dr);
                }
            }
            catch (System.Exception ex)
            {
                // The caller receives load, XPath and attribute errors; no partial table is
                // returned.
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// 指定appSettings配置文件 查找所需key所对应的value
        /// </summary>
        /// <param name="Key">key为App.config文件的configuration/appSettings节中的key值</param>
        /// <param name="AppName">app.config的文件名</param>
        /// <returns></returns>
        public static string GetAppSetting(string Key, string AppName)
        {
            // AppName is appended directly to BaseDirectory, with no separator added.
            string path = AppDomain.CurrentDomain.BaseDirectory + AppName;
            XmlDocument xDoc = new XmlDocument();//实例化对象
            try
            {
                xDoc.Load(path);//加载程序集
                // 文档导航
                XmlNode xNode;
                XmlElement xElem1;
                // A file without appSettings leaves xNode null. The resulting exception is caught
                // and gives "".
                xNode = xDoc.SelectSingleNode("//appSettings");
                // The key is spliced into the XPath, so a key containing an apostrophe breaks the
                // query and falls to the catch. Only the add elements of appSettings are searched.
                xElem1 = (XmlElement)xNode.SelectSingleNode("add[@key='" + Key + "']");
                // GetAttribute returns "" when the attribute is absent. A missing file, key or
                // value and any error therefore all look the same to the caller.
                if (xElem1 != null) return xElem1.GetAttribute("value");
                else return "";
            }
            catch (System.Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 指定appSettings配置文件 查找所需Name所对应的connectionString
        /// </summary>
        /// <param name="Name">connectionStrings下name节点</param>
        /// <param name="AppName">app.config的文件名</param>
        /// <returns></returns>
        public static string GetConnectionString(string Name, string AppName)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + AppName;
            XmlDocument xDoc = new XmlDocument();//实例化对象
            try
            {
                xDoc.Load(path);//加载程序集
                // 文档导航
                XmlNode xNode;
                XmlElement xElem1;
                xNode = xDoc.SelectSingleNode("//connectionStrings");
                // The name is spliced into the XPath in the same way, and SelectSingleNode returns
                // the first match in document order.
                xElem1 = (XmlElement)xNode.SelectSingleNode("add[@name='" + Name + "']");
                // The attribute is returned raw, not decrypted as in GetDTConnectionStrings.
                if (xElem1 != null) return xElem1.GetAttribute("connectionString");
                else return "";
            }
            catch (System.Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 指定appSettings配置文件 查找所需Name所对应的账套
        /// </summary>
        /// <param name="Name">connectionStrings下name节点</param>
        /// <param name="AppName">app.config的文件名</param>
        /// <returns></returns>
        public static string GetZhangTaoString(string Name, string AppName)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + AppName;
            XmlDocument xDoc = new XmlDocument();//实例化对象
            try
            {
                xDoc.Load(path);//加载程序集
                // 文档导航
                XmlNode xNode;
                XmlElement xElem1;
                xNode = xDoc.SelectSingleNode("//connectionStrings");
                xElem1 = (XmlElement)xNode.SelectSingleNode("add[@name='" + Name + "']");
                // Same lookup as GetConnectionString, but it reads the zhangtao attribute.
                if (xElem1 != null) return xElem1.GetAttribute("zhangtao");
                else return "";
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 指定XML文件 查找所需Name所对应的账套Connection对象
        /// </summary>
        /// <param name="FilePath">XML文件的完整绝对路径<connectionStrings></param>
        /// <returns></returns>
        public static DataTable GetDTConnectionStringsEx(string FilePath)
        {
            DataTable dt = null;
            XmlDocument xmldoc = new XmlDocument();
            try
            {
                // A missing file returns null without throwing, whereas GetDTConnectionStrings
                // throws when its file is absent.
                if (System.IO.File.Exists(FilePath))
                {
                    xmldoc.Load(FilePath);
                    XmlNode xmlnode = xmldoc.SelectSingleNode("//connectionStrings");
                    dt = new DataTable(Guid.NewGuid().ToString());
                    dt.Columns.Add("Name", System.Type.GetType("System.String"));
                    dt.Columns.Add("ZhangTao", System.Type.GetType("System.String"));
                    dt.Columns.Add("ConnString", System.Type.GetType("System.String"));
                    foreach (XmlNode xn in xmlnode.ChildNodes)
                    {
                        DataRow dr = dt.NewRow();
                        dr["Name"] = xn.Attributes["name"].Value;
                        dr["ZhangTao"] = xn.Attributes["zhangtao"].Value;
                        // Same decryption and attribute requirements as in GetDTConnectionStrings.
                        dr["ConnString"] = DESEncrypt.DecryptDES(xn.Attributes["connectionString"].Value);
                        dt.Rows.Add(dr);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Because the exception is rethrown, this null is never returned.
                dt = null;
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// 从数据table中获取连接串  格式：账套|connectionstring,账套|connectionstring
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string GetDTConnectionStringsArray(DataTable dt)
        {
            string connStringHs = string.Empty;
            // A null table throws here. An empty table returns "".
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Example: rows (A, s1) and (B, s2) build "A|s1,B|s2,", which the trim turns
                    // into "A|s1,B|s2". Values are not escaped, so a ',' or '|' inside a value
                    // adds extra separators.
                    connStringHs = connStringHs + row["ZhangTao"].ToString() + "|" + row["ConnString"].ToString() + ",";
                }
                // TrimEnd removes every trailing comma, including any at the end of the last
                // connection string.
                connStringHs = connStringHs.TrimEnd(',');
            }
            return connStringHs;
        }

        /// <summary>
        /// 指定appSettings配置文件 修改所需key
        /// </summary>
        /// <param name="Key">key为App.config文件的configuration/appSettings节中的key值</param>
        /// <param name="Value">所要修改的value值</param>
        /// <param name="AppName">app.config的文件名</param>
        /// <returns></returns>
        public static void SetAppSetting(string Key, string Value, string AppName)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "//" + AppName;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(path);
                //--------------------------------文档导航------------------------//
                XmlNode node;
                XmlElement el1;
                node = doc.SelectSingleNode("//appSettings");
                // The key is spliced into the XPath, and only the first matching add element is
                // changed.
                el1 = (XmlElement)node.SelectSingleNode("add[@key='" + Key + "']");
                // A missing key makes el1 null; the exception is rethrown and the file is left
                // unchanged.
                el1.SetAttribute("value", Value);
                // Rewrites the whole file from the in-memory document.
                doc.Save(path);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 指定appSettings配置文件 修改所需节点对应的ConnectionString
        /// </summary>
        /// <param name="Name">connectionStrings节点</param>
        /// <param name="ZhangTao">所对应账套</param>
        /// <param name="connectionString">所要修改的节点的ConnectionString</param>
        /// <param name="AppName">app.config的文件名</param>
        public static void SetConnectionString(string Name, string ZhangTao, string connectionString, string AppName)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + AppName;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(path);
                XmlNode node;
                XmlElement el1;
                node = doc.SelectSingleNode("//connectionStrings");
                // An unknown name leaves el1 null, so the next line throws and the file is not
                // saved.
                el1 = (XmlElement)node.SelectSingleNode("add[@name='" + Name + "']");
                // SetAttribute creates the attribute if the element lacks it. Both attributes are
                // set before the single Save, so either both are written or neither is.
                el1.SetAttribute("zhangtao", ZhangTao);
                // Stored exactly as passed. The DataTable readers send this attribute through
                // DESEncrypt.DecryptDES, so a value meant for them must be in the form that method
                // accepts.
                el1.SetAttribute("connectionString", connectionString);
                doc.Save(path);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 指定appSettings配置文件 给<connectionstring>节添加节点
        /// </summary>
        /// <param name="Name">name节点值</param>
        /// <param name="ZhangTao">账套值</param>
        /// <param name="connectionString">链接字符串</param>
        /// <param name="AppName">app.config的文件名</param>
        public static void AddConnectionString(string Name, string ZhangTao, string connectionString, string AppName)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + AppName;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(path);
                //--------------------------------文档导航------------------------//
                XmlNode node;
                XmlElement el1;
                node = doc.SelectSingleNode("//connectionStrings");
                el1 = doc.CreateElement("add");
                el1.SetAttribute("name", Name);
                el1.SetAttribute("zhangtao", ZhangTao);
                // Existing names are not checked, so duplicates can be added. Lookups by name then
                // find only the first one.
                el1.SetAttribute("connectionString", connectionString);
                // Throws inside the try if connectionStrings is missing; that error is rethrown to
                // the caller, as in the Set methods.
                node.AppendChild(el1);
                doc.Save(path);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 指定appSettings配置文件 删除<connectionstring>节指定节点
        /// </summary>
        /// <param name="Name">connectionstring的name节点值</param>
        /// <param name="AppName">app.config的文件名</param>
        public static void DeleteConnectionString(string Name, string AppName)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + AppName;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(path);
                XmlNode node;
                XmlElement el1;
                node = doc.SelectSingleNode("//connectionStrings");
                el1 = (XmlElement)node.SelectSingleNode("add[@name='" + Name + "']");
                // An unknown name removes nothing, but the file is still saved.
                if (el1 != null)
                {
                    // The element is removed through its own parent, whichever connectionStrings
                    // element that is.
                    el1.ParentNode.RemoveChild(el1);
                }
                doc.Save(path);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
        #endregion

    }
}
