namespace CommonUtil
{
    /// <summary>
    /// 账套连接串的DES加解密，密钥与向量均为同一固定的8位字符串。
    /// </summary>
    public class DESEncrypt
    {
        /// <summary>
        /// DES密钥及向量
        /// </summary>
        public const string Key = "CommUtil";

        /// <summary>
        /// 解密配置文件中保存的连接串
        /// </summary>
        public static string DecryptDES(string decryptString)
        {
            return EncryptHelper.DesDecode(decryptString, Key, Key);
        }
    }
}
