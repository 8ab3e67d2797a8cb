/*
 * Checks CompressHelper's password-protected 7z round trip and its zip of a list of files, using
 * the base directory and fresh temp folders. Failures are judged in three ways: by a false return,
 * by a thrown Exception, and, for a missing input, by the text appended to Logger's log file. That
 * text is read from the offset recorded before the call, so earlier log entries don't count.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CommonUtil;
using Xunit;

public class CompressTests
{
    private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// Returns the log file's bytes past the given offset, decoded as UTF-8; a log that does not
    /// exist gives an empty string.
    /// </summary>
    internal static string LogSince(long offset)
    {
        byte[] log = File.Exists(Logger.LogFile) ? File.ReadAllBytes(Logger.LogFile) : new byte[0];
        return Encoding.UTF8.GetString(log.Skip((int)offset).ToArray());
    }

    internal static long LogLength()
    {
        return File.Exists(Logger.LogFile) ? new FileInfo(Logger.LogFile).Length : 0;
    }

    [Fact]
    public void EncryptedSevenZipRoundTrip()
    {
        string tmp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        try
        {
            File.WriteAllText(Dir + "cu_c7src.txt", "seven zip content");
            // Bare names are taken relative to the base directory: the source is written under
            // Dir, and only its name is passed here.
            CompressHelper.CompressFile("cu_c7.7z", "cu_c7src.txt", "pw1");
            File.Delete(Dir + "cu_c7src.txt");
            CompressHelper.ExtractorFile("cu_c7.7z", "pw1");
            Assert.Equal("seven zip content", File.ReadAllText(Dir + "cu_c7src.txt"));

            // A wrong password makes ExtractorFileEx return false, whereas ExtractorFile throws a
            // plain Exception for the same case.
            Assert.False(CompressHelper.ExtractorFileEx(Dir + "cu_c7.7z", tmp, "wrong"));
            Assert.True(CompressHelper.ExtractorFileEx(Dir + "cu_c7.7z", tmp, "pw1"));
            Assert.Equal("seven zip content", File.ReadAllText(Path.Combine(tmp, "cu_c7src.txt")));
            Assert.Throws<Exception>(() => CompressHelper.ExtractorFile("cu_c7.7z", "wrong"));
        }
        finally
        {
            File.Delete(Dir + "cu_c7src.txt");
            File.Delete(Dir + "cu_c7.7z");
        }
    }

    [Fact]
    public void ZipOfFileListRoundTripAndMissingFiles()
    {
        // The trailing slash matters because every path below is built by concatenation.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
        Directory.CreateDirectory(dir);
        File.WriteAllText(dir + "a.txt", "first");
        File.WriteAllText(dir + "b.txt", "second");
        // The zip subfolder does not exist yet, so success here shows that CompressFile creates
        // the target folder.
        Assert.True(CompressHelper.CompressFile(new[] { dir + "a.txt", dir + "b.txt" }, dir + "zip/out.zip"));
        Assert.True(CompressHelper.ExtractorFileWTF(dir + "zip/out.zip", dir + "x"));
        Assert.Equal("first", File.ReadAllText(dir + "x/a.txt"));
        Assert.Equal("second", File.ReadAllText(dir + "x/b.txt"));

        long offset = LogLength();
        // One missing input makes CompressFile return false, write no archive and log the message
        // checked below.
        Assert.False(CompressHelper.CompressFile(new[] { dir + "a.txt", dir + "none.txt" }, dir + "n.zip"));
        Assert.False(File.Exists(dir + "n.zip"));
        Assert.Contains("CompressFile异常: 需压缩文件不存在", LogSince(offset));
        Assert.False(CompressHelper.ExtractorFileWTF(dir + "none.zip", dir + "y"));
        Directory.Delete(dir, true);
    }
}
