using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using CommonUtil;

// A caller of CommonUtil: an account-set config file, a password-protected archive and database.
class Program
{
    static void Main()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;

        // Account-set file with an encrypted connection string, read back decrypted.
        File.WriteAllText(dir + "accounts.config", "<configuration><connectionStrings></connectionStrings></configuration>");
        string encrypted = EncryptHelper.DesEncode("Data Source=.;Initial Catalog=Shop", DESEncrypt.Key, DESEncrypt.Key);
        AppConfig.AddConnectionString("main", "Shop", encrypted, "accounts.config");
        DataTable accounts = AppConfig.GetDTConnectionStrings("accounts.config");
        Console.WriteLine("account set: " + AppConfig.GetDTConnectionStringsArray(accounts));

        // A file compressed with a password, then extracted again.
        File.WriteAllText(dir + "note.txt", "hello from the archive");
        CompressHelper.CompressFile("note.7z", "note.txt", "secret");
        File.Delete(dir + "note.txt");
        CompressHelper.ExtractorFile("note.7z", "secret");
        Console.WriteLine("extracted: " + File.ReadAllText(dir + "note.txt"));

        // A row stored in and read from a password-protected SQLite database.
        File.Delete(dir + "example.db");
        SQLiteHelper.CreateDataBaseEncrypted(dir + "example.db", "secret");
        SQLiteHelper.DbName = "example.db";
        SQLiteHelper.DbPwd = "secret";
        SQLiteHelper.ExecuteNonQuery("create table item(name text)", null);
        SQLiteHelper.ExecuteNonQuery("insert into item values(@name)", new[] { new SQLiteParameter("@name", "first item") });
        Console.WriteLine("database: " + SQLiteHelper.ExecuteScalar("select name from item", null));
        SQLiteHelper.CloseDbConn();
    }
}
