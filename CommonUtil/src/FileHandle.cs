/*
 * Handles file and version chores for the running program, mostly for checking local files against
 * an update list. A static constructor stores the executable's base directory and full path. Every
 * method that takes a bare fileName resolves it by appending it to that base directory. Lists
 * travel as comma-separated "name|value" strings: FileMD5HashArray and FileNameAndVersion build
 * them, the two StringOfFileNameVersion methods take them apart, and FileVersionCompare and
 * FileVersionEqual decide whether a file differs.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace CommonUtil
{
    public class FileHandle
    {
        /// <summary>
        /// Base directory used as a prefix for every relative file name. It normally ends with a
        /// directory separator, so plain concatenation forms a valid path.
        /// </summary>
        private static string CurrentPath = string.Empty;

        /// <summary>
        /// Full path of the process's main module, used by the parameterless name, extension and
        /// version getters.
        /// </summary>
        private static string CurrentFullPath = string.Empty;

        static FileHandle()
        {
            CurrentPath = BaseDirectory();
            CurrentFullPath = FileFullName();
        }

        /// <summary>
        /// 验证文件是否存在，同时可以创建文件
        /// </summary>
        /// <param name="fileName">文件名，路径基于系统当前路径</param>
        /// <param name="isCreat">是否创建文件；true=创建</param>
        /// <returns>true：存在；false：不存在</returns>
        public static bool IsFileExists(string fileName, bool isCreat)
        {
            string fileFullPath = CurrentPath + fileName;
            // With isCreat true the method returns true whether or not the file existed, creating
            // an empty file first if needed. The existence check uses the untrimmed path, while
            // creation trims trailing whitespace.
            if (System.IO.File.Exists(fileFullPath) || isCreat)
            {
                if (isCreat)
                {
                    fileFullPath = fileFullPath.TrimEnd();
                    // OpenOrCreate leaves an existing file's content untouched; the stream is only
                    // opened and disposed.
                    FileStream fs = new FileStream(fileFullPath, FileMode.OpenOrCreate);
                    fs.Position = 0;
                    fs.Dispose();
                }
                return true;
            }
            else
                return false;
        }

        public static void DeletFile(string fileName)
        {
            if (FileHandle.IsFileExists(fileName, false))
            {
                string fileFullPath = CurrentPath + fileName;
                FileInfo mFi = new FileInfo(fileFullPath);
                mFi.Delete();
            }
        }
        
        /// <summary>
        /// 复制文件
        /// </summary>
        public static void CopeFile(string fileName, string destFileName)
        {
            // Copies only when the source exists and the destination does not, so an existing
            // destination is never overwritten and raises no exception.
            if (FileHandle.IsFileExists(fileName, false) && !FileHandle.IsFileExists(destFileName, false))
            { 
                FileInfo sFi=new FileInfo(CurrentPath + fileName);
                sFi.CopyTo(CurrentPath + destFileName);
            }
        }

        public static void DeleteFileAfterBackup(string fileName)
        {
            if (IsFileExists(fileName, false))
            {
                string folderFullPath = CurrentPath + fileName;
                // The backup keeps the base name and changes the extension, e.g. "config.xml"
                // becomes "config.bkp" in the same base directory. Any older backup is deleted
                // first because CopyTo does not overwrite.
                string backUpFileName = GetFileShortName(folderFullPath) + ".bkp";
                if (IsFileExists(backUpFileName, false))
                {
                    DeletFile(backUpFileName);
                }
                FileInfo mFi = new FileInfo(folderFullPath);
                mFi.CopyTo(CurrentPath + backUpFileName);
                // The original is deleted only after the copy succeeds; a failing copy throws
                // before this line.
                mFi.Delete();
            }
        }

        /// <summary>
        /// 如果文件大小为0则删除文件
        /// </summary>
        public static void DeleteZeroFile(string fileName)
        {
            if (IsFileExists(fileName, false))
            {
                string folderFullPath = CurrentPath + fileName;
                FileInfo mFi = new FileInfo(folderFullPath);
                // Only a file of length 0 is removed; other files are left as they are.
                if (mFi.Length <= 0)
                {
                    mFi.Delete();
                }
            }
        }

        /// <summary>
        /// 获取文件名称(带后缀名)
        /// </summary>
        public static string GetFileName()
        {
            return Path.GetFileName(CurrentFullPath);
        }

        /// <summary>
        /// 获取文件名称(带后缀名)
        /// </summary>
        public static string GetFileName(string fullPath)
        {
            // A missing file gives an empty string instead of a name.
            if (File.Exists(fullPath))
            {
                return Path.GetFileName(fullPath);
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取文件扩展名
        /// </summary>
        public static string GetFileExtension()
        {
            return Path.GetExtension(CurrentFullPath);
        }

        /// <summary>
        /// 获取文件扩展名
        /// </summary>
        public static string GetFileExtension(string fullPath)
        {
            return Path.GetExtension(fullPath);
        }

        /// <summary>
        /// 获取文件名称(不带后缀名)
        /// </summary>
        public static string GetFileShortName()
        {
            // The extension is removed by string replacement, which drops every occurrence of that
            // text in the name, not only the trailing one.
            return GetFileName().Replace(GetFileExtension(), string.Empty);
        }

        /// <summary>
        /// 获取文件名称(不带后缀名)
        /// </summary>
        public static string GetFileShortName(string fullPath)
        {
            return GetFileName(fullPath).Replace(GetFileExtension(fullPath), string.Empty);
        }

        public static string GetFileVersion()
        {
            FileVersionInfo vInfo = FileVersionInfo.GetVersionInfo(CurrentFullPath);
            return string.Format("{0}.{1}.{2}.{3}", vInfo.FileMajorPart, vInfo.FileMinorPart, vInfo.FileBuildPart, vInfo.FilePrivatePart);
        }

        /// <summary>
        /// 取得一个文件的版本
        /// </summary>
        public static string GetFileVersion(string filePath, string fileName)
        {
            // filePath is concatenated as is, so it must end with a separator; a missing file
            // yields an empty string.
            if (File.Exists(filePath + fileName))
            {
                FileVersionInfo vInfo = FileVersionInfo.GetVersionInfo(filePath + fileName);
                return string.Format("{0}.{1}.{2}.{3}", vInfo.FileMajorPart, vInfo.FileMinorPart, vInfo.FileBuildPart, vInfo.FilePrivatePart);
            }
            return string.Empty;
        }

        /// <summary>
        /// 比较文件版本
        /// </summary>
        /// <param name="oldVerStr">旧版本号</param>
        /// <param name="newVerStr">新版本号</param>
        /// <returns>小于返回1，否则返回0</returns>
        public static int FileVersionCompare(string oldVerStr, string newVerStr)
        {
            // 版本号逐段按数字比较；空版本（文件不存在）低于任何版本
            Version oldVer, newVer;
            int result = Version.TryParse(oldVerStr, out oldVer) && Version.TryParse(newVerStr, out newVer) ? oldVer.CompareTo(newVer) : oldVerStr.CompareTo(newVerStr);
            if (result < 0)
            {
                // 需要更新
                return 1;
            }
            else
            {
                // 不需要更新
                return 0;
            }
        }

        /// <summary>
        /// 将字符串"1.dll|1.0.0.1,1.exe|1.0.0.2,2.dll,|1.0.0.3"
        /// 得到字符串数组“
        //  1.dll
        //  1.exe
        //  2.dll
        /// </summary>
        public static ArrayList GetNameFromStringOfFileNameVersion(string fileNameVersionString)
        {
            // Null or empty input returns null rather than an empty list.
            if (string.IsNullOrEmpty(fileNameVersionString))
            {
                return null;
            } 
            ArrayList fileList = new ArrayList();
            foreach (string item in fileNameVersionString.Split(','))
            {
                fileList.Add(item.Split('|')[0]);
            }
            return fileList;  
        }

        /// <summary>
        /// 将字符串"1.dll|1.0.0.1,1.exe|1.0.0.2,2.dll,|1.0.0.3"
        /// 得到版本
        /// </summary>
        public static string GetVersionFromStringOfFileNameVersion(string fileName, string fileNameVersionString)
        {
            if (string.IsNullOrEmpty(fileNameVersionString))
            {
                return string.Empty;
            }
            string version = "";
            foreach (string item in fileNameVersionString.Split(','))
            {
                // Name matching is ordinal and case-sensitive and stops at the first match. A
                // matching entry must contain '|' for index 1 to exist, and no match returns an
                // empty string.
                if (fileName.Equals(item.Split('|')[0]))
                {
                    version = item.Split('|')[1];
                    break;
                }
            }
            return version;
        }

        /// <summary>
        /// 比较文件MD5码是否相同
        /// </summary>
        public static bool FileVersionEqual(string fileName, string VerMD5)
        {
            // GetFileMD5Hash yields lowercase hex, so VerMD5 must be lowercase to match. A missing
            // or unreadable file hashes to an empty string, which matches only an empty VerMD5.
            if (VerMD5.Equals(GetFileMD5Hash(fileName)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 获取文件的MD5值
        /// </summary>
        public static string GetFileMD5Hash(string fileName)
        {
            if (IsFileExists(fileName, false))
            {
                string fileFullPath = CurrentPath + fileName;
                try
                {
                    // Any exception while opening or hashing is reported as an empty string, the
                    // same value a missing file gives.
                    FileStream file = new FileStream(fileFullPath, System.IO.FileMode.Open, FileAccess.Read);
                    MD5 md5 = new MD5CryptoServiceProvider();
                    byte[] retVal = md5.ComputeHash(file);
                    file.Close();

                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < retVal.Length; i++)
                    {
                        // "x2" writes two lowercase hex digits per byte, so a successful hash is
                        // always 32 characters.
                        sb.Append(retVal[i].ToString("x2"));
                    }
                    return sb.ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 取得更新程序需要的DLL
        /// </summary>
        public static ArrayList GetDllFileName(string extName)
        {
            return GetDllFileName(extName,CurrentPath);
        }

        /// <summary>
        /// 取得更新程序需要的DLL
        /// </summary>
        public static ArrayList GetDllFileName(string extName,string url)
        {
            ArrayList dllList = new ArrayList();
            FileInfo[] dllFiles;
            DirectoryInfo dir = new DirectoryInfo(url);
            // The pattern matches file names ending in extName; only names are collected, not
            // paths.
            dllFiles = dir.GetFiles("*" + extName);
            if (dllFiles.Length > 0)
            {
                foreach (FileInfo dllFile in dllFiles)
                {
                    // Keeps files whose names start with "YZ_", plus the CommonUtil and
                    // WinFrmCtrlLib libraries, which are matched by their name with extName
                    // removed.
                    if (dllFile.Name.StartsWith("YZ_", StringComparison.Ordinal))
                    {
                        dllList.Add(dllFile.Name);
                    }
                    string dllName = dllFile.Name.Replace(extName, "");
                    switch (dllName)
                    {
                        case "CommonUtil":
                            dllList.Add(dllFile.Name);
                            break;
                        case "WinFrmCtrlLib":
                            dllList.Add(dllFile.Name);
                            break;
                    }
                }
            }
            return dllList;
        }

        /// <summary>
        /// 得到特定目录下的文件列表
        /// </summary>
        /// <param name="extName">扩展名</param>
        public static ArrayList GetFileNameByExt(string dirPath, string extName)
        {
            ArrayList dllList = new ArrayList();
            FileInfo[] dllFiles;
            DirectoryInfo dir = new DirectoryInfo(dirPath);
            // Unlike GetDllFileName, every file matching the extension is returned, by name only.
            dllFiles = dir.GetFiles("*" + extName);
            foreach (FileInfo dllFile in dllFiles)
            {
                dllList.Add(dllFile.Name);
            }
            return dllList;
        }

        /// <summary>
        /// 计算特定目录下文件的MD5值
        /// </summary>
        public static string FileMD5HashArray(ArrayList fileList)
        {
            string ret = string.Empty;
            string tempFileName = string.Empty;
            string tempFileMd5 = string.Empty;
            for (int i = 0; i < fileList.Count; i++)
            {
                tempFileName = fileList[i].ToString();
                // Names are resolved against the base directory, and a missing file contributes an
                // empty hash, e.g. "a.dll|".
                tempFileMd5 = GetFileMD5Hash(tempFileName);
                ret = ret + tempFileName + "|" + tempFileMd5 + ",";
            }
            // Trims the trailing comma to give "name|hash,name|hash"; an empty list gives an empty
            // string.
            return ret.TrimEnd(',');
        }

        /// <summary>
        /// 得到程序需要加载的DLL的版本
        /// </summary>
        public static string FileUtilDllVersion(ArrayList fileList)
        {
            if (fileList != null)
            {
                return FileNameAndVersion(fileList, ".dll");
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取文件名和文件版本
        /// </summary>
        public static string FileNameAndVersion(ArrayList fileList, string ext)
        {
            string ret = string.Empty;
            string fileName = string.Empty;
            string fileVersion = string.Empty;
            for (int i = 0; i < fileList.Count; i++)
            {
                fileName = fileList[i].ToString();
                //版本
                fileVersion = GetFileVersion(FileHandle.BaseDirectory() + "ClientUpdate\\", fileName);
                ret = ret + fileName + "|" + fileVersion + ",";
            }
            return ret.TrimEnd(',');
        }

        /// <summary>
        /// 不加载DLL的方式,直接读取dll
        /// </summary>
        public static string GetAssemblyVersion(string name, string ext)
        {
            // The path is name plus ext, resolved against the process working directory when
            // relative. Loading from a byte array reads the image without keeping the file open.
            byte[] bt = System.IO.File.ReadAllBytes(name + ext);
            Assembly ab = System.Reflection.Assembly.Load(bt);
            // Returns the assembly version from the assembly name, which can differ from the file
            // version that GetFileVersion reads.
            return ab.GetName().Version.ToString();
        }

        /// <summary>
        /// 获取当前程序集的文件版本
        /// </summary>
        public static string AssemblyFileVersion()
        {
            // GetExecutingAssembly is the assembly containing this code, so this reports the
            // library's own file version, or an empty string when the attribute is absent.
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
            if (attributes.Length == 0)
            {
                return "";
            }
            else
            {
                return ((AssemblyFileVersionAttribute)attributes[0]).Version;
            }
        }

        /// <summary>
        /// 获取执行文件的当前目录
        /// </summary>
        /// <returns>执行文件的目录</returns>
        public static string BaseDirectory()
        {
            // Same directory the static constructor stores in CurrentPath; it stays fixed for the
            // AppDomain, unlike the working directory below.
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// 获取执行文件的完整路径
        /// </summary>
        /// <returns>执行文件的目录</returns>
        public static string FileFullName()
        {
            return Process.GetCurrentProcess().MainModule.FileName;
        }

        /// <summary>
        /// 获取进程的当前路径
        /// </summary>
        public static string CurrentDirectory()
        {
            // Environment.CurrentDirectory and Directory.GetCurrentDirectory both return the
            // process working directory, which can change at run time and need not equal
            // BaseDirectory.
            return Environment.CurrentDirectory;
        }

        public static string CurrentAppDirectory()
        {
            return Directory.GetCurrentDirectory(); 
        }

        /// <summary>
        /// 获取应用程序的根路径 
        /// </summary>
        public static string ApplicationBase()
        {
            return AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        }

        /// <summary>
        /// 获取和设置包含该应用程序的目录的名称
        /// </summary>
        public static string StartupPath()
        {
            // This Windows Forms value comes without a trailing separator, unlike BaseDirectory.
            return Application.StartupPath;
        }

        /// <summary>
        /// 获取启动了应用程序的可执行文件的路径
        /// </summary>
        public static string ExecutablePath()
        {
            return Application.ExecutablePath;
        }
    }
}
