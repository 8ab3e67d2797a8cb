/*
 * Provides an MD5 hex digest for passwords and a DES round trip. DesEncode returns Base64 text,
 * and DesDecode turns that text back into the original string when it is given the same two key
 * strings.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CommonUtil
{
    /// <summary>
    /// 加解密类,提供 MES 系统一些常用的加解密功能
    /// </summary>
    public class EncryptHelper
    {
        /// <summary>
        /// 加密密码方法
        /// </summary>
        /// <param name="password">明文密码</param>
        public static string GetPassword(string password)
        {
            string result = "";
            MD5 md5 = MD5.Create();
            byte[] s = md5.ComputeHash(Encoding.UTF8.GetBytes(password));
            for (int i = 0; i < s.Length; i++)
            {
                // Each byte is written as uppercase hex without zero padding, so 0x0A gives "A"
                // and 0xFF gives "FF"; the result therefore runs from 16 to 32 characters.
                result += s[i].ToString("X");
            }
            return result;
        }

        /// <summary>
        /// Des加密方法.
        /// </summary>
        public static string DesEncode(string data, string keyCode1, string keyCode2)
        {
            // Key and IV are the Encoding.Default bytes of the two strings, and DES takes 8 bytes
            // for each.
            byte[] bKey = GetKey(keyCode1);
            byte[] bIV = GetKey(keyCode2);

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(bKey, bIV), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cs);
            sw.Write(data);
            sw.Flush();
            // FlushFinalBlock writes the padded last block. GetBuffer can be longer than the data
            // written, so only ms.Length bytes are encoded.
            cs.FlushFinalBlock();
            sw.Flush();
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
        }

        /// <summary>
        /// Des解密方法.
        /// </summary>
        public static string DesDecode(string data, string keyCode1, string keyCode2)
        {
            byte[] bKey = GetKey(keyCode1);
            byte[] bIV = GetKey(keyCode2);

            byte[] dataByte;
            try
            {
                dataByte = Convert.FromBase64String(data);
            }
            catch
            {
                // Text that is not valid Base64 yields null; errors raised by the decryptor itself
                // are not caught here.
                return null;
            }
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            MemoryStream ms = new MemoryStream(dataByte);
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(bKey, bIV), CryptoStreamMode.Read);
            StreamReader sw = new StreamReader(cs);
            return sw.ReadToEnd();
        }

        private static byte[] GetKey(string keyCode)
        {
            return Encoding.Default.GetBytes(keyCode);
        }
    }
}
