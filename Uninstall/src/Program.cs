/*
 * Grants user access to a database file after installation, and uninstalls products from the
 * command line. CustomActions is a setup custom action. Its AfterInstall handler finds the shared
 * application data folder through shell32 and builds the database path. It then grants the
 * BUILTIN\Users group read and write access to that file. Program.Main scans its arguments for
 * /u=<code> pairs and starts a separate msiexec process for each product code it finds.
 */
using System.Configuration.Install;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System;
using System.Text;
using System.IO;
using System.Security.AccessControl;

namespace Uninstall
{

    [RunInstaller(true)]
    public class CustomActions : Installer
    {
        public static string databasePath
        {
            get
            {
                //获得公共数据目录,Windows XP 是AppData,Windows Vista是ProgramData
                //C#中的Environment.SpecialFolder.CommonApplicationData项不一定包括了数据库目录
                StringBuilder mData = new StringBuilder(260);
                // The return value is ignored. With fCreate false, the shell does not create the
                // all-users data folder if it is missing.
                SHGetSpecialFolderPath(IntPtr.Zero, mData, CSIDL_COMMON_APPDATA, false);
                mData.Append("\\DalnoLio\\Ottant1\\Database.sdf");
                //数据库目录路径
                return mData.ToString();
            }
        }
        //CSIDL_COMMON_APPDATA:Application Data for all users 最重要的宏
        public const int CSIDL_COMMON_APPDATA = 0x0023;
        [DllImport("shell32.dll")]
        private static extern bool SHGetSpecialFolderPath(
           IntPtr hwndOwner,
           [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        /// <summary>
        /// InitializeComponent never assigns this, so Dispose only reaches the base call unless a
        /// designer adds components.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.CustomActions_AfterInstall);
        }

        #endregion
        public CustomActions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The rule set is built from scratch and holds one Users allow rule. It is then applied to
        /// databasePath, so the file must already exist when AfterInstall fires.
        /// </summary>
        private void CustomActions_AfterInstall(object sender, InstallEventArgs e)
        {
            //添加文件对Users的读写控制权限
            FileSecurity fileSecurity = new FileSecurity();
            FileSystemAccessRule accessRule = new FileSystemAccessRule("BUILTIN\\Users",
                FileSystemRights.ReadData
                | FileSystemRights.WriteData
                | FileSystemRights.AppendData
                | FileSystemRights.ReadAttributes
                | FileSystemRights.ReadExtendedAttributes
                | FileSystemRights.WriteAttributes
                | FileSystemRights.WriteExtendedAttributes
                | FileSystemRights.ReadPermissions
                ,
                AccessControlType.Allow);
            fileSecurity.AddAccessRule(accessRule);
            File.SetAccessControl(databasePath, fileSecurity);
        }
    }
    class Program
    {
        static void Main(string[] args)
        {
            foreach (string s in args)
            {
                // For example, "/U={A}" splits into "/U" and "{A}". An argument of just "/u" has
                // no second element, so ss[1] throws.
                string[] ss = s.Split('=');
                //如果传递进来的参数不是/U那么不用执行下面的代码
                if (ss[0].ToLower() == "/u")
                {
                    string productCode = ss[1];
                    //以下代码调用msiexec进行卸载，用规范的方式，实际上也是用过WindowsInstaller的函数
                    //既然可以用WindowsInstaller3.1的函数，现在用外部exe的模式并没有错，
                    //这里以笔记的方式记录下来都是为了开发方便。
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                    proc.StartInfo.FileName = path + "\\msiexec.exe";
                    // Quotes are removed so the code stays one quoted argument. For example,
                    // "/u={X}" runs msiexec.exe /x "{X}", which removes that product.
                    proc.StartInfo.Arguments = " /x \"" + productCode.Replace("\"", "") + "\"";
                    // Start returns without waiting, so several matching arguments launch several
                    // msiexec processes at once.
                    proc.Start();
                }
            }

        }
    }
}
