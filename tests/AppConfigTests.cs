/*
 * Exercises AppConfig's reading and writing of appSettings and connectionStrings in two places:
 * the test host's own config file, and a named account-set file in the base directory. Each write
 * to the own file is followed by Reload, so the next read sees the file on disk. Afterwards the
 * file's saved text is written back and the configuration system is restarted. The account-set
 * tests write a fresh file before they start and delete it in a finally block, and a missing file
 * is checked separately.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;
using CommonUtil;
using Xunit;

public class AppConfigTests
{
    private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

    // Mono's RefreshSection does nothing (its configuration system keeps what it read first), so the
    // test starts that system anew where RefreshSection would reload the section on .NET Framework.
    private static void Reload()
    {
        FieldInfo system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
        // A new instance of the field's own runtime type, made through its non-public
        // parameterless constructor, replaces the static configSystem, so the next read parses the
        // files again.
        system.SetValue(null, Activator.CreateInstance(system.GetValue(null).GetType(), true));
    }

    // Under the test runner OpenExeConfiguration opens the test host's own .exe.config; it is put back afterwards.
    private static void WithOwnConfigFile(Action test)
    {
        string file = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
        string saved = File.ReadAllText(file);
        try
        {
            test();
        }
        finally
        {
            // The saved text goes back before Reload, so the restarted system reads the file
            // without the keys this test added.
            File.WriteAllText(file, saved);
            Reload();
        }
    }

    [Fact]
    public void OwnConfigFileAddSetAndList()
    {
        WithOwnConfigFile(() =>
        {
            AppConfig.AddAppSetting("cuKey", "v1");
            // Every write is followed by Reload before the read that checks it.
            Reload();
            Assert.Equal("v1", AppConfig.GetAppSetting("cuKey"));
            AppConfig.SetAppSetting("cuKey", "v2");
            Reload();
            Assert.Equal("v2", AppConfig.GetAppSetting("cuKey"));
            Assert.Contains("v2", AppConfig.GetAppSettings(0));

            AppConfig.AddConnectionString("cuConn", "Data Source=a");
            Reload();
            Assert.Equal("Data Source=a", AppConfig.GetConnectionString("cuConn"));
            AppConfig.SetConnectionString("cuConn", "Data Source=b");
            for (int i = 0; i < 9; i++) AppConfig.AddConnectionString("cuMore" + i, "Data Source=m");
            Reload();
            Assert.Equal("Data Source=b", AppConfig.GetConnectionString("cuConn"));
            // ten of its own, and more from machine.config
            Assert.Contains("Data Source=b", AppConfig.GetConnectionStrings(0));
        });
    }

    [Fact]
    public void AccountSetFileByNameAndPath()
    {
        string name = "cu_accounts.config";
        File.WriteAllText(Dir + name, "<configuration><appSettings><add key=\"k\" value=\"v\" /></appSettings><connectionStrings></connectionStrings></configuration>");
        try
        {
            // Stored connection strings are DES-encoded with DESEncrypt.Key as both key and IV.
            // GetDTConnectionStrings returns them decoded, as the next asserts show, while
            // GetConnectionString returns the encoded text as it is stored.
            string encrypted = EncryptHelper.DesEncode("Data Source=s1", DESEncrypt.Key, DESEncrypt.Key);
            AppConfig.AddConnectionString("n1", "A", encrypted, name);
            AppConfig.AddConnectionString("n2", "B", EncryptHelper.DesEncode("Data Source=s2", DESEncrypt.Key, DESEncrypt.Key), name);
            DataTable byName = AppConfig.GetDTConnectionStrings(name);
            Assert.Equal("Data Source=s1", byName.Rows[0]["ConnString"]);
            // Rows come back in insertion order, so n1 is row 0 and n2 is row 1, and the ZhangTao
            // column holds the second argument given to AddConnectionString.
            Assert.Equal("B", byName.Rows[1]["ZhangTao"]);
            DataTable byPath = AppConfig.GetDTConnectionStringsEx(Dir + name);
            // Each row becomes ZhangTao|ConnString, with the decoded string, and the rows are
            // joined by commas.
            Assert.Equal("A|Data Source=s1,B|Data Source=s2", AppConfig.GetDTConnectionStringsArray(byPath));

            Assert.Equal(encrypted, AppConfig.GetConnectionString("n1", name));
            Assert.Equal("A", AppConfig.GetZhangTaoString("n1", name));
            Assert.Equal("v", AppConfig.GetAppSetting("k", name));
            AppConfig.SetAppSetting("k", "w", name);
            Assert.Equal("w", AppConfig.GetAppSetting("k", name));
            // A key that is not in the file is not added; setting it throws NullReferenceException
            // for app settings and connection strings alike.
            Assert.Throws<NullReferenceException>(() => AppConfig.SetAppSetting("none", "w", name));
            Assert.Throws<NullReferenceException>(() => AppConfig.SetConnectionString("none", "C", "cs", name));
            AppConfig.SetConnectionString("n1", "C", "cs", name);
            Assert.Equal("C", AppConfig.GetZhangTaoString("n1", name));
            Assert.Equal("cs", AppConfig.GetConnectionString("n1", name));
            AppConfig.DeleteConnectionString("n1", name);
            // A deleted name reads as an empty string, and the other entry is left untouched.
            Assert.Equal("", AppConfig.GetConnectionString("n1", name));
            Assert.Equal("B", AppConfig.GetZhangTaoString("n2", name));
        }
        finally
        {
            File.Delete(Dir + name);
        }
    }

    [Fact]
    public void MissingAccountSetFile()
    {
        // For a file that does not exist, the DataTable reader gives null and each string getter
        // gives "".
        Assert.Null(AppConfig.GetDTConnectionStringsEx(Dir + "cu_none.config"));
        Assert.Equal("", AppConfig.GetAppSetting("k", "cu_none.config"));
        Assert.Equal("", AppConfig.GetConnectionString("n", "cu_none.config"));
        Assert.Equal("", AppConfig.GetZhangTaoString("n", "cu_none.config"));
    }
}
