/*
 * Checks FileHandle's helpers on files named relative to the base directory. It also covers the
 * parsing of name|version lists, picking DLLs out of a folder, reading an assembly's version, and
 * comparing versions part by part as numbers. The first test deletes its files in a finally block;
 * File.Delete does not throw for a file that is already gone.
 */
using System;
using System.Collections;
using System.IO;
using CommonUtil;
using Xunit;

public class FileHandleTests
{
    private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Lowercase hex MD5 of the three bytes "abc", which is the content written to cu_f.txt.
    /// </summary>
    private const string AbcMd5 = "900150983cd24fb0d6963f7d28e17f72";

    [Fact]
    public void FilesInApplicationDirectory()
    {
        File.WriteAllText(Dir + "cu_f.txt", "abc");
        File.WriteAllText(Dir + "cu_zero.txt", "");
        try
        {
            Assert.True(FileHandle.IsFileExists("cu_f.txt", false));
            Assert.False(FileHandle.IsFileExists("cu_none.txt", false));
            FileHandle.CopeFile("cu_f.txt", "cu_g.txt");
            Assert.Equal("abc", File.ReadAllText(Dir + "cu_g.txt"));
            Assert.Equal(AbcMd5, FileHandle.GetFileMD5Hash("cu_g.txt"));
            // a file that another reader holds open, like a DLL in use
            using (File.OpenRead(Dir + "cu_g.txt")) Assert.Equal(AbcMd5, FileHandle.GetFileMD5Hash("cu_g.txt"));
            Assert.True(FileHandle.FileVersionEqual("cu_f.txt", AbcMd5));
            // Each entry is name|hash, joined by commas; a file that does not exist gets an empty
            // hash.
            Assert.Equal("cu_f.txt|" + AbcMd5 + ",cu_none.txt|", FileHandle.FileMD5HashArray(new ArrayList { "cu_f.txt", "cu_none.txt" }));
            // Both the folder and the extension are dropped.
            Assert.Equal("cu_g", FileHandle.GetFileShortName(Dir + "cu_g.txt"));

            // The copy is kept under the same name with .bkp in place of the extension.
            FileHandle.DeleteFileAfterBackup("cu_g.txt");
            Assert.False(File.Exists(Dir + "cu_g.txt"));
            Assert.Equal("abc", File.ReadAllText(Dir + "cu_g.bkp"));
            FileHandle.DeletFile("cu_g.bkp");
            Assert.False(File.Exists(Dir + "cu_g.bkp"));

            // Only a file of zero length is removed; cu_f.txt holds three bytes and stays.
            FileHandle.DeleteZeroFile("cu_zero.txt");
            FileHandle.DeleteZeroFile("cu_f.txt");
            Assert.False(File.Exists(Dir + "cu_zero.txt"));
            Assert.True(File.Exists(Dir + "cu_f.txt"));
            // With true, IsFileExists keeps an existing file's content, and it creates a missing
            // file and still returns true.
            Assert.True(FileHandle.IsFileExists("cu_f.txt", true));
            Assert.Equal("abc", File.ReadAllText(Dir + "cu_f.txt"));
            Assert.True(FileHandle.IsFileExists("cu_new.txt", true));
            Assert.True(File.Exists(Dir + "cu_new.txt"));
        }
        finally
        {
            File.Delete(Dir + "cu_f.txt");
            File.Delete(Dir + "cu_g.txt");
            File.Delete(Dir + "cu_zero.txt");
            File.Delete(Dir + "cu_new.txt");
        }
    }

    [Fact]
    public void FileNameVersionString()
    {
        string list = "1.dll|1.0.0.1,1.exe|1.0.0.2";
        // Names come back in list order, and an empty list gives null rather than an empty
        // ArrayList.
        Assert.Equal(new ArrayList { "1.dll", "1.exe" }, FileHandle.GetNameFromStringOfFileNameVersion(list));
        Assert.Equal("1.0.0.2", FileHandle.GetVersionFromStringOfFileNameVersion("1.exe", list));
        // A name that is not in the list gives "".
        Assert.Equal("", FileHandle.GetVersionFromStringOfFileNameVersion("2.dll", list));
        Assert.Null(FileHandle.GetNameFromStringOfFileNameVersion(""));
    }

    [Fact]
    public void UpdateDllsAndVersions()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
        Directory.CreateDirectory(dir);
        foreach (string name in new[] { "YZ_Orders.dll", "CommonUtil.dll", "WinFrmCtrlLib.dll", "Other.dll", "YZ_Tool.exe" })
        {
            File.WriteAllText(dir + name, "");
        }
        // Other.dll ends in .dll but is not returned, so the result is not simply every file with
        // that extension. The sort is there so the check does not depend on the order in which
        // files are listed.
        ArrayList dlls = FileHandle.GetDllFileName(".dll", dir);
        dlls.Sort();
        Assert.Equal(new ArrayList { "CommonUtil.dll", "WinFrmCtrlLib.dll", "YZ_Orders.dll" }, dlls);
        Directory.Delete(dir, true);

        string built = Path.GetDirectoryName(typeof(FileHandle).Assembly.Location) + "/";
        Assert.Equal("1.0.0.0", FileHandle.GetFileVersion(built, "CommonUtil.dll"));
        Assert.Equal("", FileHandle.GetFileVersion(built, "None.dll"));
    }

    [Fact]
    public void FileVersionCompareByNumbers()
    {
        // FileVersionCompare returns 1 when the second version is newer, comparing each part as a
        // number, so 9 is less than 10 here. A string compare would rank "10" below "9". Equal
        // versions, or a newer first version, give 0, and an empty first version counts as older.
        Assert.Equal(1, FileHandle.FileVersionCompare("1.0.0.9", "1.0.0.10"));
        Assert.Equal(0, FileHandle.FileVersionCompare("1.0.0.10", "1.0.0.9"));
        Assert.Equal(0, FileHandle.FileVersionCompare("1.0.0.10", "1.0.0.10"));
        Assert.Equal(1, FileHandle.FileVersionCompare("", "1.0.0.1"));
    }
}
