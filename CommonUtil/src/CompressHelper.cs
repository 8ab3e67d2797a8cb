/*
 * Packs and unpacks files through the SevenZipSharp wrapper around the native 7z.dll. The static
 * constructor must run first: it records the application base directory and loads the library from
 * there. The three-argument CompressFile and the two-argument ExtractorFile treat their names as
 * relative to that base directory and let exceptions reach the caller. The other methods take
 * paths as given, log any failure through Logger and report success as a bool instead of throwing.
 */
using System;
using System.IO;

namespace CommonUtil
{
    /// <summary>
    /// 压缩、解压缩 帮助类
    /// </summary> 
    public class CompressHelper
    {
        /// <summary>
        /// Holds the application base directory once the static constructor has run, and is
        /// prefixed by plain string concatenation to relative names.
        /// </summary>
        private static string currentPath = "";
        static CompressHelper()
        {
            currentPath = System.AppDomain.CurrentDomain.BaseDirectory;
            // Runs before any compressor or extractor is created, so every method below finds
            // 7z.dll in the application base directory.
            SevenZip.SevenZipCompressor.SetLibraryPath(string.Format("{0}7z.dll", currentPath));
        }

        /// <summary>   
        /// 压缩文件  
        /// </summary>  
        /// <param name="ArchiveName">压缩包</param>  
        /// <param name="SrcFileName">源文件</param>  
        /// <param name="Pwd">密码</param>  
        public static void CompressFile(string ArchiveName, string SrcFileName, string Pwd)
        {
            try
            {
                SevenZip.SevenZipCompressor compressor = new SevenZip.SevenZipCompressor();
                compressor.ArchiveFormat = SevenZip.OutArchiveFormat.SevenZip;
                // Concatenation adds no separator, so a name like "out.7z" with base "C:\app\"
                // becomes "C:\app\out.7z" only if the base already ends with one.
                ArchiveName = currentPath + ArchiveName;
                SrcFileName = currentPath + SrcFileName;
                // Writes a 7z-format archive holding the single source file, encrypted with Pwd.
                compressor.CompressFilesEncrypted(ArchiveName, Pwd, SrcFileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Creates a Zip archive from full paths and creates its folder if needed. It returns false
        /// and logs, rather than throwing, when any input is missing or compression fails.
        /// </summary>
        public static bool CompressFile(string[] fileList, string zipedFilePath)
        {
            bool flag = true;
            try
            {
                //判断要被压缩的文件是否存在
                for (int i = 0; i < fileList.Length; i++)
                {
                    // The first missing file throws into the catch below, so no archive is written
                    // and the result is false.
                    if (!File.Exists(fileList[i]))
                    {
                        flag = false;
                        throw new Exception("需压缩文件不存在，退出压缩！");
                    }
                }

                string directoryName = Path.GetDirectoryName(zipedFilePath);
                // Makes sure the directory string ends in a backslash before the existence check
                // and creation.
                if (!directoryName.EndsWith(@"\"))
                    directoryName += @"\";
                if (!Directory.Exists(directoryName))
                    Directory.CreateDirectory(directoryName);
                SevenZip.SevenZipCompressor compressor = new SevenZip.SevenZipCompressor();
                compressor.ArchiveFormat = SevenZip.OutArchiveFormat.Zip;
                compressor.CompressionLevel = SevenZip.CompressionLevel.High; //指定压缩率
                // Uses a Zip container with BZip2 as the method inside it, at high compression,
                // always creating a new archive.
                compressor.CompressionMethod = SevenZip.CompressionMethod.BZip2; //指定使用的压缩方法
                compressor.CompressionMode = SevenZip.CompressionMode.Create;   //指定压缩模式

                //压缩
                compressor.CompressFiles(zipedFilePath, fileList); //压缩文件
            }
            catch (Exception ex)
            {
                flag = false;
                Logger.Record(String.Format("CompressFile异常: {0}~{1}~{2}", ex.Message, ex.Source, ex.StackTrace), LogType.Error);
            }
            return flag;
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="unZipFile"></param>
        /// <param name="unZipTo"></param>
        /// <returns></returns>
        public static bool ExtractorFileWTF(string unZipFile, string unZipTo)
        {
            bool flag = true;
            try
            {
                if (!File.Exists(unZipFile))
                {
                    flag = false;
                    throw new Exception("需解压文件不存在，退出解压缩！");
                }
                using (SevenZip.SevenZipExtractor extractor = new SevenZip.SevenZipExtractor(unZipFile))
                {
                    // Extracts one entry per call, using each entry's own Index from
                    // ArchiveFileData.
                    for (int i = 0; i < extractor.ArchiveFileData.Count; i++)
                    {
                        extractor.ExtractFiles(unZipTo, extractor.ArchiveFileData[i].Index);
                    }
                }
            }
            catch (Exception ex)
            {
                flag = false;
                Logger.Record(String.Format("ExtractorFile异常: {0}~{1}~{2}", ex.Message, ex.Source, ex.StackTrace), LogType.Error);
            }
            return flag;
        }

        /// <summary>   
        /// 解压文件
        /// </summary>   
        /// <param name="ArchiveName">压缩包</param>   
        /// <param name="Pwd">密码</param>   
        public static void ExtractorFile(string ArchiveName, string Pwd)
        {
            try
            {
                ArchiveName = currentPath + ArchiveName;
                using (SevenZip.SevenZipExtractor extractor = new SevenZip.SevenZipExtractor(ArchiveName, Pwd))
                {
                    for (int i = 0; i < extractor.ArchiveFileData.Count; i++)
                    {
                        // Entries land directly in the base directory, next to the executable.
                        extractor.ExtractFiles(currentPath, extractor.ArchiveFileData[i].Index);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="FilePath">压缩包</param>
        /// <param name="ExtractPath">解压路径</param>
        /// <param name="Pwd">密码</param>
        public static bool ExtractorFileEx(string FilePath, string ExtractPath, string Pwd)
        {
            try
            {
                using (SevenZip.SevenZipExtractor extractor = new SevenZip.SevenZipExtractor(FilePath, Pwd))
                {
                    for (int i = 0; i < extractor.ArchiveFileData.Count; i++)
                    {
                        extractor.ExtractFiles(ExtractPath, extractor.ArchiveFileData[i].Index);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Record(String.Format("ExtractorFileEx异常: {0}~{1}~{2}", ex.Message, ex.Source, ex.StackTrace), LogType.Error);
                return false;
            }
        }
    }
}
