using System;
using System.IO;
using CommonUtil;
using Xunit;

public class CompressTests
{
    private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

    [Fact]
    public void EncryptedSevenZipRoundTrip()
    {
        File.WriteAllText(Dir + "c7src.txt", "seven zip content");
        CompressHelper.CompressFile("c7.7z", "c7src.txt", "pw1");
        File.Delete(Dir + "c7src.txt");
        CompressHelper.ExtractorFile("c7.7z", "pw1");
        Assert.Equal("seven zip content", File.ReadAllText(Dir + "c7src.txt"));
    }
}
