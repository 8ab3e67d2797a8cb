// Stand-in for SevenZipSharp (namespace SevenZip) and its 7z.dll, which no registry serves.
// It has only the members CommonUtil's CompressHelper calls, and does the work by running the
// 7zz program of Debian's 7zip package; a failure of 7zz is thrown as an exception.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;

namespace SevenZip
{
    /// <summary>
    /// Only SevenZip and Zip exist here, whereas SevenZipSharp's OutArchiveFormat also offers GZip,
    /// BZip2, Tar and XZ.
    /// </summary>
    public enum OutArchiveFormat { SevenZip, Zip }

    /// <summary>
    /// SevenZipSharp's CompressionLevel also has None, Fast, Low and Ultra; here only Normal
    /// (-mx=5) and High (-mx=7) exist.
    /// </summary>
    public enum CompressionLevel { Normal, High }

    public enum CompressionMethod { Default, BZip2 }

    public enum CompressionMode { Create }

    internal static class SevenZipProgram
    {
        /// <summary>Runs 7zz with the given arguments and returns its output; a non-zero exit throws.</summary>
        internal static string Run(params string[] args)
        {
            StringBuilder line = new StringBuilder();
            foreach (string a in args)
            {
                line.Append(" \"").Append(a.Replace("\"", "\\\"")).Append('"');
            }
            ProcessStartInfo info = new ProcessStartInfo("7zz", line.ToString());
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process p = Process.Start(info))
            {
                p.StandardInput.Close();
                var error = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new Exception(string.Format("7zz exited with {0}: {1}", p.ExitCode, error.Result.Trim()));
                }
                return output;
            }
        }
    }

    public class SevenZipCompressor
    {
        /// <summary>For callers that name 7z.dll; 7zz is used in its place, so there is nothing to load.</summary>
        public static void SetLibraryPath(string path)
        {
        }

        public OutArchiveFormat ArchiveFormat { get; set; }
        public CompressionLevel CompressionLevel { get; set; }
        public CompressionMethod CompressionMethod { get; set; }
        public CompressionMode CompressionMode { get; set; }

        public void CompressFiles(string archiveName, params string[] fileFullNames)
        {
            Compress(archiveName, null, fileFullNames);
        }

        public void CompressFilesEncrypted(string archiveName, string password, params string[] fileFullNames)
        {
            Compress(archiveName, password, fileFullNames);
        }

        private void Compress(string archiveName, string password, string[] files)
        {
            // Create mode builds a new archive.
            if (System.IO.File.Exists(archiveName))
            {
                System.IO.File.Delete(archiveName);
            }
            List<string> args = new List<string>();
            args.Add("a");
            args.Add(ArchiveFormat == OutArchiveFormat.Zip ? "-tzip" : "-t7z");
            args.Add(CompressionLevel == CompressionLevel.High ? "-mx=7" : "-mx=5");
            if (CompressionMethod == CompressionMethod.BZip2)
            {
                args.Add(ArchiveFormat == OutArchiveFormat.Zip ? "-mm=BZip2" : "-m0=BZip2");
            }
            if (password != null)
            {
                args.Add("-p" + password);
            }
            args.Add(archiveName);
            args.AddRange(files);
            SevenZipProgram.Run(args.ToArray());
        }
    }

    /// <summary>
    /// This one carries only Index, unlike SevenZipSharp's ArchiveFileInfo, which also reports
    /// FileName, Size and IsDirectory among others.
    /// </summary>
    public struct ArchiveFileInfo
    {
        public int Index { get; set; }
    }

    public class SevenZipExtractor : IDisposable
    {
        private readonly string archiveName;
        private readonly string password;
        private readonly List<string> paths = new List<string>();

        public SevenZipExtractor(string archiveFullName) : this(archiveFullName, "")
        {
        }

        public SevenZipExtractor(string archiveFullName, string password)
        {
            if (!System.IO.File.Exists(archiveFullName))
            {
                throw new System.IO.FileNotFoundException("The archive does not exist.", archiveFullName);
            }
            this.archiveName = archiveFullName;
            this.password = password ?? "";
            // 7zz l -slt prints the archive's own block, a "----------" line, then a block a entry.
            string listing = SevenZipProgram.Run("l", "-slt", "-p" + this.password, archiveFullName);
            int start = listing.IndexOf("\n----------", StringComparison.Ordinal);
            if (start >= 0)
            {
                foreach (string line in listing.Substring(start).Split('\n'))
                {
                    if (line.StartsWith("Path = ", StringComparison.Ordinal))
                    {
                        paths.Add(line.Substring(7).TrimEnd('\r'));
                    }
                }
            }
            List<ArchiveFileInfo> data = new List<ArchiveFileInfo>();
            for (int i = 0; i < paths.Count; i++)
            {
                data.Add(new ArchiveFileInfo { Index = i });
            }
            ArchiveFileData = data.AsReadOnly();
        }

        public ReadOnlyCollection<ArchiveFileInfo> ArchiveFileData { get; private set; }

        public void ExtractFiles(string directory, params int[] indexes)
        {
            List<string> args = new List<string> { "x", "-y", "-spd", "-p" + password, "-o" + directory, archiveName };
            foreach (int index in indexes)
            {
                args.Add(paths[index]);
            }
            SevenZipProgram.Run(args.ToArray());
        }

        /// <summary>
        /// Empty here, since each 7zz run ends on its own; SevenZipSharp's extractor releases the
        /// archive it holds open.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
