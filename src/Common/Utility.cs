/*
 * Small shared helpers for trace logging, numeric type checks, tolerant integer conversion, AES
 * text encryption and file handling. Every method is static and keeps no state between calls.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Brarilia.Common
{
    public enum LogLevel { Notice, Error, Fatal }

    /// <summary>
    /// 将日志写入跟踪监听器
    /// </summary>
    public static class LogManage
    {
        public static void LogException(LogLevel level, string message, Exception ex, string source = null)
        {
            // Writes the level in brackets, the local time to milliseconds, the message, the
            // source in parentheses when one is given, and then the exception's text after a
            // colon. A null ex leaves that last part empty.
            Trace.WriteLine(string.Format("[{0}] {1:yyyy-MM-dd HH:mm:ss.fff} {2}{3}: {4}", level, DateTime.Now, message,
                string.IsNullOrEmpty(source) ? "" : " (" + source + ")", ex));
        }
    }

    /// <summary>
    /// 值的类型判断
    /// </summary>
    public static class TypeInfo
    {
        public static bool IsFloat(Type type)
        {
            return type == typeof(float) || type == typeof(double) || type == typeof(decimal);
        }

        public static bool IsNumber(Type type)
        {
            // Uses exact type comparisons, so char, bool, enums and nullable types do not count as
            // numbers.
            return IsFloat(type) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort)
                || type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong);
        }
    }

    public static class DataConvert
    {
        /// <summary>
        /// 值转换为int；无法转换时返回defaultValue
        /// </summary>
        public static int ToInt32(object value, int defaultValue)
        {
            try
            {
                // Convert.ToInt32 rounds half to even, so 2.5 gives 2 and 3.5 gives 4. Null gives
                // 0 rather than defaultValue. Text such as "abc", or an out-of-range number,
                // throws and gives defaultValue.
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }

    /// <summary>
    /// AES（CBC，PKCS7），密钥为16字节的文本；密文为base64，随机IV在密文前面
    /// </summary>
    public static class Encryption
    {
        public static string AESEncrypt(string plainText, string key)
        {
            using (Aes aes = Aes.Create())
            {
                // The UTF-8 bytes of key must have a valid AES key length of 16, 24 or 32, or
                // setting Key throws.
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    // A fresh IV on each call makes equal inputs encrypt differently. For a 5-byte
                    // plaintext, PKCS7 pads the cipher to 16 bytes, so result holds 32 bytes and
                    // the returned text has 44 base64 characters.
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        public static string AESDecrypt(string cipherText, string key)
        {
            byte[] data = Convert.FromBase64String(cipherText.Trim());
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                // BlockSize is 128 bits for AES, so the first 16 bytes are the IV written by
                // AESEncrypt and the rest is the cipher.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
            }
        }
    }

    /// <summary>
    /// 文件辅助方法
    /// </summary>
    public class FenvozaFile
    {
        /// <summary>
        /// 文件路径的目录不存在时创建；deleteExistingFile为true时删除路径上已有的文件。在所有系统上反斜杠都作为目录分隔符
        /// </summary>
        public static void CheckAndCreateFilepathDirectory(string filepath, bool deleteExistingFile = false)
        {
            // Backslashes become the platform separator only for finding the directory, and a
            // relative path is resolved against the current directory. CreateDirectory creates
            // every missing level.
            string directory = Path.GetDirectoryName(Path.GetFullPath(filepath.Replace('\\', Path.DirectorySeparatorChar)));
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            if (deleteExistingFile && File.Exists(filepath))
                File.Delete(filepath);
        }

        public static void WriteText(string filepath, string text, bool append)
        {
            if (append)
                File.AppendAllText(filepath, text);
            else
                File.WriteAllText(filepath, text);
        }

        /// <summary>
        /// 从内存读取图像，因此文件不会一直保持打开
        /// </summary>
        public static Image ReadImage(string filepath)
        {
            // The image is read from a MemoryStream that is not disposed, because GDI+ needs the
            // stream for as long as the Image is in use.
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(filepath)));
        }
    }

    /// <summary>
    /// 同一组文件辅助方法的另一个名称
    /// </summary>
    public class LhxFile : FenvozaFile { }
}
